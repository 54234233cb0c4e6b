namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_ENTREGA
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
    public byte SEQ_ENTREGA { get; set; }
    public string ITEM_ENDERECO { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string OPCAO_ENTREGA { get; set; }
    public Nullable<decimal> FRETE { get; set; }
    public Nullable<decimal> VALOR_TOTAL { get; set; }
}
