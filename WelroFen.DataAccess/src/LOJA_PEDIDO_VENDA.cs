namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_VENDA
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
    public string CODIGO_FILIAL { get; set; }
    public string TICKET { get; set; }
    public System.DateTime DATA_VENDA { get; set; }
}
