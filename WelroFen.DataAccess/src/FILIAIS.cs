namespace WelroFen.DataAccess;

using System;

public class FILIAIS
{
    public string FILIAL { get; set; }
    public string COD_FILIAL { get; set; }
    public string CLIFOR { get; set; }
    public string CGC_CPF { get; set; }
}
