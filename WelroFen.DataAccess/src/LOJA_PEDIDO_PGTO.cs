namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_PGTO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
    public string PARCELA { get; set; }
    public string TIPO_PGTO { get; set; }
    public decimal VALOR { get; set; }
    public System.DateTime VENCIMENTO { get; set; }
    public string NUMERO_TITULO { get; set; }
    public string BANCO { get; set; }
    public string AGENCIA { get; set; }
    public string CONTA_CORRENTE { get; set; }
    public string MOEDA { get; set; }
    public Nullable<decimal> VALOR_MOEDA { get; set; }
    public string CODIGO_ADMINISTRADORA { get; set; }
    public string NUMERO_APROVACAO_CARTAO { get; set; }
    public Nullable<int> PARCELAS_CARTAO { get; set; }
    public Nullable<decimal> VALOR_CANCELADO { get; set; }
    public Nullable<decimal> COTACAO { get; set; }
    public Nullable<System.DateTime> DATA_PARA_TRANSFERENCIA { get; set; }
    public Nullable<decimal> TROCO { get; set; }
    public string CHEQUE_DIGITO { get; set; }
    public string CHEQUE_CARTAO { get; set; }
    public Nullable<int> ID_PLANO_FINANCIAMENTO { get; set; }
    public Nullable<decimal> VALOR_PARCELA_FINANC { get; set; }
    public Nullable<decimal> VALOR_TAC { get; set; }
    public Nullable<System.DateTime> DATA_HORA_TEF { get; set; }
}
