/*
 * Ties Produto, Cor and a short Tamanho to a CodBarra string. Tamanho defaults to 0 when unset.
 */
namespace VelviTix.Core.ViewModels.Produtos
{
    public class ProdutoBarra
    {
        public string Produto { get; set; }
        public string Cor { get; set; }
        public short Tamanho { get; set; }
        public string CodBarra { get; set; }
    }
}
