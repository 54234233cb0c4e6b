namespace WelroFen.DataAccess;

using System;

public class CADASTRO_CLI_FOR
{
    public string CLIFOR { get; set; }
    public string CGC_CPF { get; set; }
}
