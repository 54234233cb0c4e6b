namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_ENTREGA_LISTA
{
    public int PEDIDO { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string FULFILLMENTID { get; set; }
    public string OPCAO_ENTREGA { get; set; }
    public Nullable<decimal> FRETE { get; set; }
}
