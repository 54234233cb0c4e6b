/*
 * Plain property class for the LOJAS_VAREJO set of WelroFenDBEntities, with no behavior or checks
 * of its own, so any value a caller assigns is kept as is.
 */
namespace WelroFen.DataAccess;

using System;

public class LOJAS_VAREJO
{
    public string CODIGO_FILIAL { get; set; }
    public string FILIAL { get; set; }
    public string SEQUENCIA_RESERVA { get; set; }
    public string SEQUENCIA_SAIDAS { get; set; }
    public string SEQUENCIA_ENTRADAS { get; set; }
    public string SEQUENCIA_CLIENTES { get; set; }
    public string SENHA_TECNICA { get; set; }
    /// <summary>
    /// The sequence fields mix types: SEQUENCIA_PEDIDO, SEQUENCIA_VENDA_SAT and SEQUENCIA_RE are
    /// Nullable&lt;int&gt;, the rest are strings, so they can't be compared or incremented the same
    /// way.
    /// </summary>
    public Nullable<int> SEQUENCIA_PEDIDO { get; set; }
    public Nullable<System.DateTime> DATA_PARA_TRANSFERENCIA { get; set; }
    public string SEQUENCIA_FATURA { get; set; }
    public string SEQUENCIA_RECIBO { get; set; }
    public string SEQUENCIA_PRE_VENDA { get; set; }
    public string SEQUENCIA_DAV { get; set; }
    /// <summary>
    /// The only non-nullable value type in the class, so a new instance starts at 0 rather than
    /// null.
    /// </summary>
    public int LX_STATUS_LOJA { get; set; }
    public Nullable<int> PERG_FUNCIONARIO { get; set; }
    public string SEQUENCIA_VALE { get; set; }
    public Nullable<int> SEQUENCIA_VENDA_SAT { get; set; }
    public string SEQUENCIA_TICKET { get; set; }
    public Nullable<int> SEQUENCIA_RE { get; set; }
    public byte[] LX_HASH { get; set; }
    public Nullable<int> ID_LOJA { get; set; }
}
