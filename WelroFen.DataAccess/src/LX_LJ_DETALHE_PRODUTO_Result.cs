namespace WelroFen.DataAccess;

using System;

public class LX_LJ_DETALHE_PRODUTO_Result
{
    public string DESC_PROD_NF { get; set; }
    public string UNIDADE { get; set; }
    public Nullable<decimal> ALIQUOTA { get; set; }
}
