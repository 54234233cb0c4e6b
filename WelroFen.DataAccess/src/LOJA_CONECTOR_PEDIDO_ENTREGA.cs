/*
 * Holds one delivery row of a connector order, numbered by the byte SEQ_ENTREGA, which can take
 * only 256 values (0 to 255).
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_CONECTOR_PEDIDO_ENTREGA
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public System.Guid GUID_PEDIDO { get; set; }
    public byte SEQ_ENTREGA { get; set; }
    public string ITEM_ENDERECO { get; set; }
    public byte[] LX_HASH { get; set; }
    public string LX_HASH1 { get; set; }
}
