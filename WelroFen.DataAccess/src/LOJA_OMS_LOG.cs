/*
 * Holds one error entry with a text description, stack text and timestamp, mapped through the
 * LOJA_OMS_LOG set of WelroFenDBEntities; only ID is non-nullable.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_OMS_LOG
{
    public int ID { get; set; }
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public string SKU { get; set; }
    public string DESCR_ERRO { get; set; }
    public Nullable<System.DateTime> DATA_HORA { get; set; }
    public string ERRO_STACK { get; set; }
}
