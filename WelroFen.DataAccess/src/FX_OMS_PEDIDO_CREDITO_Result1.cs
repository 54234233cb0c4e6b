/*
 * Has the same shape as FX_OMS_PEDIDO_CREDITO_Result plus a nullable GERA_CREDITO_OMS int. The two
 * types are unrelated, so one cannot be assigned to the other without copying each property.
 */
namespace WelroFen.DataAccess;

public class FX_OMS_PEDIDO_CREDITO_Result1
{
    public int? PEDIDO { get; set; }
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public int? TIPO_ENTREGA { get; set; }
    public decimal? VALOR_CREDITO { get; set; }
    public string SKU { get; set; }
    public int? QTDE { get; set; }
    public int? GERA_CREDITO_OMS { get; set; }
}
