/*
 * Holds a store order as flat properties, mapped through the LOJA_PEDIDO set of
 * WelroFenDBEntities. Most of LOJA_CONECTOR_PEDIDO's fields reappear here with the same names and
 * types. Here, though, the order is numbered by the int PEDIDO rather than a Guid, and many
 * further fields have no counterpart there. The class holds no logic; the nullability of each
 * property is the only constraint it expresses.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    /// <summary>
    /// Plain int, unlike the nullable PEDIDO on LOJA_CONECTOR_PEDIDO, so a new instance holds 0
    /// until a number is assigned.
    /// </summary>
    public int PEDIDO { get; set; }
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
    /// <summary>
    /// CANCELADO and ENTREGUE, like two later flags, are plain bools that read false when unset.
    /// The other flags are Nullable&lt;bool&gt; and can also be null.
    /// </summary>
    public bool CANCELADO { get; set; }
    public bool ENTREGUE { get; set; }
    /// <summary>
    /// OBS and the later OBSERVACOES are separate string properties; setting one leaves the other
    /// unchanged.
    /// </summary>
    public string OBS { get; set; }
    public Nullable<System.DateTime> DATA_PARA_TRANSFERENCIA { get; set; }
    public Nullable<System.DateTime> PREVISAO_RETORNO { get; set; }
    public bool DIGITACAO_ENCERRADA { get; set; }
    public Nullable<byte> LX_TIPO_PRE_VENDA { get; set; }
    public string SEQUENCIAL_PRE_VENDA { get; set; }
    public Nullable<int> COO_DAV { get; set; }
    public string CPF_CGC_ECF { get; set; }
    public Nullable<bool> PF_PJ_ECF { get; set; }
    public Nullable<bool> NAO_GRAVA_CPF_ECF { get; set; }
    public Nullable<decimal> FRETE { get; set; }
    public Nullable<int> CCF_VENDA { get; set; }
    public string ID_EQUIPAMENTO_DAV { get; set; }
    /// <summary>
    /// The only Guid here, and it is nullable, whereas the connector order's GUID_PEDIDO is a
    /// required Guid with no field of that name here.
    /// </summary>
    public Nullable<System.Guid> UID_ATENDIMENTO { get; set; }
    public string IDENTIFICACAO_CLIENTE { get; set; }
    /// <summary>
    /// One of two byte-array hash fields, with LX_HASH2 below; the connector classes pair LX_HASH
    /// with the string LX_HASH1 instead.
    /// </summary>
    public byte[] LX_HASH { get; set; }
    public Nullable<int> COO_VENDA { get; set; }
    public Nullable<int> ID_ACAO_CAMPANHA { get; set; }
    public Nullable<byte> LX_STATUS_PEDIDO { get; set; }
    public Nullable<bool> DAV_IMPRESSO { get; set; }
    public string SERIE_NF_VENDA { get; set; }
    public string NF_NUMERO_VENDA { get; set; }
    public string NOME_ENTREGA { get; set; }
    public string MENSAGEM_CARTAO { get; set; }
    public string TRANSPORTADORA { get; set; }
    public string TRACKING { get; set; }
    public Nullable<bool> B2C_LOJA { get; set; }
    public Nullable<int> MOTIVO_CANCELAMENTO { get; set; }
    public Nullable<bool> CONFERIDO { get; set; }
    public Nullable<int> VOLUME { get; set; }
    public Nullable<decimal> PESO { get; set; }
    public string CODIGO_SITE { get; set; }
    public string FORMA_ENVIO { get; set; }
    public string CNPJ_ESTABELECIMENTO { get; set; }
    public string MF_ADICIONAL { get; set; }
    public string TIPO_ECF { get; set; }
    public string MARCA { get; set; }
    public string MODELO { get; set; }
    public string TITULO_DAV { get; set; }
    public Nullable<short> SEQ_ECF_CF_DAV { get; set; }
    /// <summary>
    /// LX_PEDIDO_ORIGEM, ID_ENTREGA_ORIGEM, ID_PEDIDO_ORIGEM, SITUACAO_OMS and TIPO_ENTREGA match
    /// LOJA_CONECTOR_PEDIDO's properties by name and type.
    /// </summary>
    public Nullable<byte> LX_PEDIDO_ORIGEM { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public Nullable<byte> SITUACAO_OMS { get; set; }
    public Nullable<byte> TIPO_ENTREGA { get; set; }
    public string OBSERVACOES { get; set; }
    public string CHANNEL_ID { get; set; }
    /// <summary>
    /// OUTRAS_DESPESAS and OUTRAS_DESPESAS_ITENS are separate nullable decimals; the connector
    /// order has only the _ITENS one.
    /// </summary>
    public Nullable<decimal> OUTRAS_DESPESAS { get; set; }
    public Nullable<decimal> OUTRAS_DESPESAS_ITENS { get; set; }
    public Nullable<int> CRE { get; set; }
    public string NSU_FIDELIDADE { get; set; }
    public byte[] LX_HASH2 { get; set; }
    public Nullable<System.DateTime> DATA_ENTREGA { get; set; }
    /// <summary>
    /// STATUS_PEDIDO, SITUACAO_PEDIDO and LX_STATUS_PEDIDO are three separate nullable bytes, and
    /// nothing here keeps them in step.
    /// </summary>
    public Nullable<byte> STATUS_PEDIDO { get; set; }
    public Nullable<byte> SITUACAO_PEDIDO { get; set; }
    public string DADOS_ADICIONAIS { get; set; }
    public bool INDICA_LINXPAY { get; set; }
    public Nullable<int> ID_INTERMEDIADOR { get; set; }
    public Nullable<bool> PGTO_INTERMEDIADOR { get; set; }
    public string CANAL_OMS { get; set; }
    public Nullable<bool> PEDIDO_PAGO { get; set; }
    public Nullable<byte> UNICO_TIPO_PEDIDO { get; set; }
    public string UNICO_PEDIDO { get; set; }
    public string UNICO_RECIBO_CAMPANHA { get; set; }
    public string CNPJ_INTERMEDIADOR_TRANSACAO { get; set; }
    public string IDCADINTTRAN_INTERMEDIADOR_TRANSACAO { get; set; }
}
