namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_VENDEDOR
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
    public short ID_VENDEDOR { get; set; }
    public string VENDEDOR { get; set; }
    public Nullable<byte> TIPO_VENDEDOR { get; set; }
}
