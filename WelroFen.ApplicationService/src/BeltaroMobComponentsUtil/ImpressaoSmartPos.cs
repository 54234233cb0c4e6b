/*
 * One print entry, with an integer type, an order position and text content; items of
 * ResultUrl.SmartPosImpressao.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class ImpressaoSmartPos
    {
        public int TipoImpressao { get; set; }
        public int OrdemImpressao { get; set; }
        public string ConteudoImpressao { get; set; }
    }
}
