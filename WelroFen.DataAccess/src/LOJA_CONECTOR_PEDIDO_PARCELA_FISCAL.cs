/*
 * Holds one fiscal instalment of a connector order. Unlike its sibling rows, it has CODIGO_FILIAL
 * rather than CODIGO_FILIAL_ORIGEM, carries no LX_HASH fields, and repeats ID_PEDIDO_ORIGEM and
 * ID_ENTREGA_ORIGEM.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJA_CONECTOR_PEDIDO_PARCELA_FISCAL
{
    public System.Guid GUID_PEDIDO { get; set; }
    public string ID_ENTREGA_ORIGEM { get; set; }
    public string ID_PEDIDO_ORIGEM { get; set; }
    public string CODIGO_FILIAL { get; set; }
    public string TERMINAL { get; set; }
    /// <summary>
    /// The one non-nullable int here; it defaults to 0, so two rows left unset share the same send
    /// order.
    /// </summary>
    public int ORDEM_ENVIO { get; set; }
    public string COD_CREDENCIADORA { get; set; }
    /// <summary>
    /// Nullable, so a sum over these rows has to skip or default null values.
    /// </summary>
    public Nullable<decimal> VALOR { get; set; }
    public string CNPJ_CREDENCIADORA { get; set; }
    public string AUTORIZACAO { get; set; }
    public string BANDEIRA { get; set; }
    public Nullable<int> TIPO_INTEGRA { get; set; }
    public string TIPO_PAGAMENTO { get; set; }
    public string CODIGO_ADMINISTRADORA { get; set; }
    public Nullable<System.DateTime> DATA_PARA_TRANSFERENCIA { get; set; }
    public Nullable<System.DateTime> DATA_HORA_PGTO { get; set; }
    public string CNPJ_BENEF { get; set; }
    public string UF_PAG { get; set; }
    public string CNPJ_PAG { get; set; }
    public string TERMINAL_PGTO { get; set; }
}
