/*
 * Holds one payment line of a connector order, sharing that order's CODIGO_FILIAL_ORIGEM and
 * GUID_PEDIDO.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_CONECTOR_PEDIDO_PGTO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public System.Guid GUID_PEDIDO { get; set; }
    /// <summary>
    /// Text, not a number, so sorting lines by it is a string sort: "10" comes before "2".
    /// </summary>
    public string PARCELA { get; set; }
    public string TIPO_PGTO { get; set; }
    /// <summary>
    /// VALOR and VENCIMENTO are non-nullable; when left unset they hold 0 and DateTime.MinValue
    /// rather than null.
    /// </summary>
    public decimal VALOR { get; set; }
    public System.DateTime VENCIMENTO { get; set; }
    public string NUMERO_TITULO { get; set; }
    public string MOEDA { get; set; }
    public Nullable<decimal> VALOR_MOEDA { get; set; }
    public string NUMERO_APROVACAO_CARTAO { get; set; }
    public Nullable<int> PARCELAS_CARTAO { get; set; }
    public Nullable<decimal> VALOR_CANCELADO { get; set; }
    public Nullable<decimal> COTACAO { get; set; }
    public Nullable<decimal> TROCO { get; set; }
    public string CHEQUE_CARTAO { get; set; }
    public Nullable<decimal> VALOR_TAC { get; set; }
    public byte[] LX_HASH { get; set; }
    public string LX_HASH1 { get; set; }
}
