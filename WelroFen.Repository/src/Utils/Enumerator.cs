/*
 * General enums with the same names as the SmartSales ones but separate types; both sets number
 * members from zero by position.
 */
namespace WelroFen.Repository.Utils
{
    public enum Envio
    {
        Download,
        Upload,
        Indefinido,
        /// <summary>
        /// FatAuto is 3 here, matching OutgoingRequest in the SmartSales Envio, so only Download
        /// through Indefinido line up.
        /// </summary>
        FatAuto,
        BD,
        Enviado,
        Nenhum,
        OMS,
        OMSPedidoOMS,
        POS,
        SIM,
        Servidor_PDV,
        WS,
        nNC,
        LOJA_SERVIDOR,
        RETORNO,
        SERVIDOR_LOJA
    }

    public enum TipoEnvio
    {
        PUT,
        POST,
        GET,
        DADOS,
        API,
        ConfirmaEnvio,
        DownloadPedidos,
        ERRO,
        Envio_Cadastro,
        Envio_Estoque,
        Envio_movto,
        FaturamentoAutomatico,
        OMS_ENVIO,
        OMS_RETORNO,
        LOJA_SERVIDOR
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
        /// <summary>
        /// ESTOQUE is 16, where the SmartSales TipoServico has IncomingRequest; members up to
        /// TREATMENT share values.
        /// </summary>
        ESTOQUE,
        ATUALIZACAO_STATUS,
        BeltaroMicrovixSync,
        CHANGE_TRACKING,
        CancelarDAV,
        ChangePayment,
        CreateDAV,
        FINALIZAR_VENDA,
        FaturarCompleto,
        FaturarSipFrom,
        NFe,
        Nenhum,
        OMS,
        OMS_FUNCAO_POST,
        OMS_FUNCAO_PUT,
        OMS_FUNCAO_TREATMENT,
        PEDIDOS_PENDENTES,
        PreparaVenda,
        /// <summary>
        /// ShipFrom (34) and Treatment (35) are distinct from SHIPFROM (0) and TREATMENT (15),
        /// since enum names are case-sensitive.
        /// </summary>
        ShipFrom,
        Treatment,
        DOWNLOAD,
        DOWNLOAD_TESTE,
        UPLOAD
    }
}
