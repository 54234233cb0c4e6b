/*
 * Plain data for one transaction: client and host NSU, voucher number and decimal value.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class ValeTrocaTransaction
    {
        public string NsuCliente { get; set; }
        public string NsuHost { get; set; }
        public string NumeroValeTroca { get; set; }
        public decimal ValorValeTroca { get; set; }
    }
}
