/*
 * SmartSales enums that share leading members, and thus numeric values, with the same-named Utils
 * enums.
 */
namespace WelroFen.Repository.SmartSales.Utils
{
    public enum Envio
    {
        Download,
        Upload,
        Indefinido,
        OutgoingRequest,
        IncomingRequest,
        Exception_
    }

    public enum TipoEnvio
    {
        PUT,
        POST,
        GET,
        DADOS,
        /// <summary>
        /// Erro is 4 here, where the Utils TipoEnvio has API, so casts between the two diverge from
        /// this member on.
        /// </summary>
        Erro,
        Aviso,
        OutboundCall
    }

    public enum TipoServico
    {
        SHIPFROM,
        SHIPTO,
        PICKUP,
        RESERVE,
        BANCO,
        FULLFILMENTS,
        APLICACAO,
        INDEFINIDO,
        PICKUP_PAID,
        CANCELED,
        DELIVERY_FAILED,
        BILLED,
        SHOWROOMER,
        LOG,
        EXCEPTION,
        TREATMENT,
        IncomingRequest,
        HangFire,
        Aviso
    }
}
