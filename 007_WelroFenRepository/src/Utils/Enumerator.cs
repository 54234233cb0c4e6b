namespace WelroFen.Repository.Utils
{
    /// <summary>
    /// Values start at 0; FatAuto is appended last, so the first three keep the same numbers as in
    /// the other Envio.
    /// </summary>
    public enum Envio
    {
        Download,
        Upload,
        Indefinido,
        FatAuto
    }

    public enum TipoEnvio
    {
        PUT,
        POST,
        GET,
        DADOS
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
        ESTOQUE
    }
}
