/*
 * Print content kinds, numbered from 1: LineFeed is 1, CodigoBarra is 6.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public enum TipoImpressao
    {
        LineFeed = 1,
        Texto,
        Imagem,
        BMP,
        QRCode,
        CodigoBarra
    }
}
