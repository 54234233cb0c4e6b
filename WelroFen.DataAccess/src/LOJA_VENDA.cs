namespace WelroFen.DataAccess;

using System;

public class LOJA_VENDA
{
    public string CODIGO_FILIAL { get; set; }
    public string TICKET { get; set; }
    public System.DateTime DATA_VENDA { get; set; }
    public string LANCAMENTO_CAIXA { get; set; }
    public string TERMINAL { get; set; }
}
