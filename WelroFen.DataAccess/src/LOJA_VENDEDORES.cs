namespace WelroFen.DataAccess;

using System;

public class LOJA_VENDEDORES
{
    public string VENDEDOR { get; set; }
    public string CODIGO_FILIAL { get; set; }
    public string NOME_VENDEDOR { get; set; }
    public string CPF { get; set; }
    public string RG { get; set; }
    public Nullable<System.DateTime> DATA_DESATIVACAO { get; set; }
}
