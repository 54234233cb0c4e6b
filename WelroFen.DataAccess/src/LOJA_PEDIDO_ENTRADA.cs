namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_ENTRADA
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
}
