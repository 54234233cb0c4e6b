namespace WelroFen.DataAccess;

using System;

public class LOJA_VENDA_PARCELAS
{
    public string CODIGO_FILIAL { get; set; }
    public string TERMINAL { get; set; }
    public string LANCAMENTO_CAIXA { get; set; }
    public string PARCELA { get; set; }
    public string TIPO_PGTO { get; set; }
    public Nullable<decimal> VALOR { get; set; }
    public System.DateTime VENCIMENTO { get; set; }
    public string NUMERO_TITULO { get; set; }
    public string BANCO { get; set; }
    public string AGENCIA { get; set; }
    public string CONTA_CORRENTE { get; set; }
    public string CODIGO_ADMINISTRADORA { get; set; }
    public string NUMERO_APROVACAO_CARTAO { get; set; }
    public Nullable<int> PARCELAS_CARTAO { get; set; }
}
