/*
 * Discount reason record; the id and both flags are nullable, so absent values stay null rather
 * than defaulting.
 */
namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class MotivosDesconto
    {
        public long? IdMotivoDesconto { get; set; }
        public string DescMotivoDesconto { get; set; }
        public bool? Inativo { get; set; }
        public bool? IgoneAssociations { get; set; }
    }
}
