/*
 * Holds a connector order as a flat set of properties, repeating many LOJA_PEDIDO fields with the
 * same names and types and adding GUID_PEDIDO, ID_CONECTOR, SITUACAO_PROCESSAMENTO and LX_HASH1.
 * The delivery, payment and product classes in LOJA_CONECTOR_PEDIDO_* carry the same
 * CODIGO_FILIAL_ORIGEM and GUID_PEDIDO pair as this order.
 */
namespace WelroFen.DataAccess;

using System;

/// <summary>
/// Connector order staged under a Guid rather than the int PEDIDO. PEDIDO stays null until the
/// order gets a store number. This class has no DbSet on WelroFenDBEntities.
/// </summary>
public class LOJA_CONECTOR_PEDIDO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    /// <summary>
    /// Non-nullable Guid, so an instance that never had it set holds Guid.Empty, and every child
    /// row copying it would share that value.
    /// </summary>
    public System.Guid GUID_PEDIDO { get; set; }
    /// <summary>
    /// A byte, so at most 256 connector ids (0 to 255) fit.
    /// </summary>
    public byte ID_CONECTOR { get; set; }
    public string CODIGO_FILIAL_RETIRADA { get; set; }
    public Nullable<System.DateTime> DATA { get; set; }
    public short TIPO_PEDIDO { get; set; }
    public string VENDEDOR { get; set; }
    public string CODIGO_CLIENTE { get; set; }
    public Nullable<int> QTDE_TOTAL { get; set; }
    public Nullable<decimal> VALOR_TOTAL { get; set; }
    public Nullable<decimal> DESCONTO { get; set; }
    public string OPERACAO_VENDA { get; set; }
    public string COD_FORMA_PGTO { get; set; }
    public string CODIGO_TAB_PRECO { get; set; }
    public bool CANCELADO { get; set; }
    public bool ENTREGUE { get; set; }
    public Nullable<System.DateTime> PREVISAO_RETORNO { get; set; }
    public bool DIGITACAO_ENCERRADA { get; set; }
    public string CPF_CGC_ECF { get; set; }
    public Nullable<bool> PF_PJ_ECF { get; set; }
    public Nullable<bool> NAO_GRAVA_CPF_ECF { get; set; }
    public Nullable<decimal> FRETE { get; set; }
    public string IDENTIFICACAO_CLIENTE { get; set; }
    public Nullable<byte> LX_STATUS_PEDIDO { get; set; }
    public string CNPJ_ESTABELECIMENTO { get; set; }
    public string MARCA { get; set; }
    public string CHANNEL_ID { get; set; }
    public Nullable<byte> LX_PEDIDO_ORIGEM { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public Nullable<byte> SITUACAO_OMS { get; set; }
    public Nullable<byte> TIPO_ENTREGA { get; set; }
    public string TRANSPORTADORA { get; set; }
    public Nullable<decimal> OUTRAS_DESPESAS_ITENS { get; set; }
    /// <summary>
    /// Plain byte, unlike the nullable SITUACAO_OMS above, so it is never null and starts at 0.
    /// </summary>
    public byte SITUACAO_PROCESSAMENTO { get; set; }
    /// <summary>
    /// Nullable here while LOJA_PEDIDO.PEDIDO is a plain int. Copying it into a LOJA_PEDIDO needs
    /// .Value or a default, and .Value throws InvalidOperationException while this is still null.
    /// </summary>
    public Nullable<int> PEDIDO { get; set; }
    /// <summary>
    /// LX_HASH is raw bytes and LX_HASH1 is a string; LOJA_PEDIDO has LX_HASH but no LX_HASH1
    /// property.
    /// </summary>
    public byte[] LX_HASH { get; set; }
    public string LX_HASH1 { get; set; }
    public string CNPJ_INTERMEDIADOR_TRANSACAO { get; set; }
    public string IDCADINTTRAN_INTERMEDIADOR_TRANSACAO { get; set; }
}
