/*
 * Holds one product line of a connector order. It shares that order's CODIGO_FILIAL_ORIGEM and
 * GUID_PEDIDO and is numbered by the int ITEM.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_CONECTOR_PEDIDO_PRODUTO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public System.Guid GUID_PEDIDO { get; set; }
    public int ITEM { get; set; }
    public short ID_VENDEDOR { get; set; }
    public string CODIGO_BARRA { get; set; }
    public string PRODUTO { get; set; }
    public string COR_PRODUTO { get; set; }
    public Nullable<short> TAMANHO { get; set; }
    /// <summary>
    /// The four quantity fields are nullable ints, so null is distinct from zero. Arithmetic such
    /// as QTDE - QTDE_DEVOLVIDA yields null if either side is null.
    /// </summary>
    public Nullable<int> QTDE { get; set; }
    public Nullable<int> QTDE_VENDA { get; set; }
    public Nullable<int> QTDE_TERCEIRO { get; set; }
    public Nullable<int> QTDE_DEVOLVIDA { get; set; }
    public Nullable<decimal> PRECO_LIQUIDO { get; set; }
    public Nullable<decimal> DESCONTO_ITEM { get; set; }
    public bool CANCELADO { get; set; }
    public Nullable<System.DateTime> DATA_INCLUSAO { get; set; }
    public string DESCR_PRODUTO { get; set; }
    public string UNIDADE { get; set; }
    public string SITUACAO_TRIBUTARIA { get; set; }
    /// <summary>
    /// A plain decimal that starts at 0, while PRECO_LIQUIDO and DESCONTO_ITEM above may be null.
    /// </summary>
    public decimal ALIQUOTA { get; set; }
    /// <summary>
    /// DECIMAIS_QTDE and DECIMAIS_PREC_UNIT are bytes, holding 0 to 255 when set.
    /// </summary>
    public Nullable<byte> DECIMAIS_QTDE { get; set; }
    public Nullable<byte> DECIMAIS_PREC_UNIT { get; set; }
    public Nullable<bool> EMBRULHA_PRESENTE { get; set; }
    public string DADOS_ADICIONAIS { get; set; }
    public Nullable<decimal> OUTRAS_DESPESAS { get; set; }
    public byte[] LX_HASH { get; set; }
    public string LX_HASH1 { get; set; }
    public Nullable<int> TIPO_BONIFICACAO { get; set; }
}
