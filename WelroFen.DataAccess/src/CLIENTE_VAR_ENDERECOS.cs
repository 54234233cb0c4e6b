/*
 * Carries one address entry as plain settable properties. It links to a customer only through the
 * CODIGO_CLIENTE string, and nothing here enforces that link.
 */
namespace WelroFen.DataAccess;

using System;

public class CLIENTE_VAR_ENDERECOS
{
    public string BAIRRO { get; set; }
    public string CEP { get; set; }
    public string CIDADE { get; set; }
    public string CODIGO_CLIENTE { get; set; }
    public string COMPLEMENTO { get; set; }
    public string DDD { get; set; }
    public string ENDERECO { get; set; }
    public string ITEM_ENDERECO { get; set; }
    public string NOME { get; set; }
    public string PAIS { get; set; }
    public string TELEFONE { get; set; }
    /// <summary>
    /// TIPO_ENDERECO is a nullable int, so a missing type reads as null, not 0.
    /// </summary>
    public int? TIPO_ENDERECO { get; set; }
    public string TIPO_TELEFONE { get; set; }
    public string UF { get; set; }
    public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }
}
