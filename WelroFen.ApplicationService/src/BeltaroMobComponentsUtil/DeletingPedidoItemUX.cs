/*
 * Plain data holder with an article code, an original price kept as a string, a quantity and an
 * order item id.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class DeletingPedidoItemUX
    {
        public string CodArtigo { get; set; }

        public string PrecoOriginal { get; set; }

        public int Qtd { get; set; }

        public int IdPedidoItem { get; set; }
    }
}
