/*
 * Holds four fields. ATIQUOTA_ICMS is nullable, so an absent value stays null instead of reading
 * as 0.
 */
namespace VelviTix.Core.ViewModels.Produtos
{
    public class Produto
    {
        public string DESC_PROD_NF { get; set; }
        public string UNIDADE { get; set; }
        public string SITUACAO_TRIBUTARIA { get; set; }
        public decimal? ATIQUOTA_ICMS { get; set; }
    }
}
