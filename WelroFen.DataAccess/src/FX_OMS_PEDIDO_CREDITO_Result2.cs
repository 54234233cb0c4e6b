/*
 * Matches FX_OMS_PEDIDO_CREDITO_Result1 property for property, yet stays a separate type, so
 * values move between the two only by copying each property.
 */
namespace WelroFen.DataAccess;

public class FX_OMS_PEDIDO_CREDITO_Result2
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
