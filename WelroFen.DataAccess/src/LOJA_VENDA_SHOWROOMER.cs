namespace WelroFen.DataAccess;

using System;

public class LOJA_VENDA_SHOWROOMER
{
    public string CODIGO_FILIAL { get; set; }
    public string TICKET { get; set; }
    public System.DateTime DATA_VENDA { get; set; }
    public Nullable<int> PEDIDO { get; set; }
    public Nullable<decimal> VALOR_PAGO { get; set; }
}
