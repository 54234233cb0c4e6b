namespace WelroFen.DataAccess;

using System;

public class LOJA_VENDA_PARCELA_SHOWROOMING
{
    public string CODIGO_FILIAL { get; set; }
    public string TERMINAL { get; set; }
    public string LANCAMENTO_CAIXA { get; set; }
    public string PARCELA { get; set; }
    public int ORDEM_ENVIO { get; set; }
    public string COD_CREDENCIADORA { get; set; }
    public Nullable<decimal> VALOR { get; set; }
    public string CNPJ_CREDENCIADORA { get; set; }
    public string AUTORIZACAO { get; set; }
    public string BANDEIRA { get; set; }
    public Nullable<int> TIPO_INTEGRA { get; set; }
    public string TIPO_PGTO { get; set; }
    public string TIPO_PAGAMENTO { get; set; }
    public string CODIGO_ADMINISTRADORA { get; set; }
    public Nullable<System.DateTime> DATA_HORA_PGTO { get; set; }
    public string CNPJ_BENEF { get; set; }
    public string UF_PAG { get; set; }
    public string CNPJ_PAG { get; set; }
    public string LX_METODO_PGTO { get; set; }
}
