/*
 * Holds one credit result row. Every numeric property is nullable, so callers must check PEDIDO,
 * QTDE and VALOR_CREDITO for null before using them.
 */
namespace WelroFen.DataAccess;

public class FX_OMS_PEDIDO_CREDITO_Result
{
    public int? PEDIDO { get; set; }
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public int? TIPO_ENTREGA { get; set; }
    public decimal? VALOR_CREDITO { get; set; }
    public string SKU { get; set; }
    public int? QTDE { get; set; }
}
