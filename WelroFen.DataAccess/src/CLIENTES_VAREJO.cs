/*
 * Holds one retail customer record as public auto-properties with no behaviour. Any string may be
 * null, and nothing here checks the format or length of values such as CPF_CGC, CEP or EMAIL.
 */
namespace WelroFen.DataAccess;

using System;

public class CLIENTES_VAREJO
{
    public string CODIGO_CLIENTE { get; set; }
    public string CONCEITO { get; set; }
    public string TIPO_VAREJO { get; set; }
    public string CLIENTE_VAREJO { get; set; }
    public string FILIAL { get; set; }
    public string PONTUALIDADE { get; set; }
    public string TIPO_BLOQUEIO { get; set; }
    public string ENDERECO { get; set; }
    /// <summary>
    /// PF_PJ is a non-nullable bool, so it always holds one of two states and reads false when
    /// unset.
    /// </summary>
    public bool PF_PJ { get; set; }
    public string RG_IE { get; set; }
    public string CPF_CGC { get; set; }
    public string CIDADE { get; set; }
    public string COMPLEMENTO { get; set; }
    public string CEP { get; set; }
    public string TELEFONE { get; set; }
    public string FAX { get; set; }
    /// <summary>
    /// LIMITE_CREDITO and LIMITE_CREDITO_TOTAL are nullable, so a missing limit must be told apart
    /// from a zero one before amounts are compared.
    /// </summary>
    public decimal? LIMITE_CREDITO { get; set; }
    public DateTime? ANIVERSARIO { get; set; }
    public bool SEM_CREDITO { get; set; }
    /// <summary>
    /// CADASTRAMENTO is non-nullable, so an instance where it was never set carries
    /// DateTime.MinValue rather than null.
    /// </summary>
    public DateTime CADASTRAMENTO { get; set; }
    public string DDD { get; set; }
    public string SEXO { get; set; }
    public string TIPO_TELEFONE { get; set; }
    public string UF { get; set; }
    public string OBS { get; set; }
    public string EMAIL { get; set; }
    public DateTime? ULTIMA_COMPRA { get; set; }
    public string BAIRRO { get; set; }
    public short? STATUS { get; set; }
    public decimal? LIMITE_CREDITO_TOTAL { get; set; }
    public short? NAO_CONSULTA_CHEQUE { get; set; }
    public string CARTAO_AFINIDADE { get; set; }
    public string NUMERO { get; set; }
    public string TIPO_LOGRADOURO { get; set; }
    public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }
    public string APELIDO { get; set; }
    public string VENDEDOR { get; set; }
    public byte? ESTADO_CIVIL { get; set; }
    public string PROFISSAO { get; set; }
    public int? CHECKSUM_ORIGEM { get; set; }
    public string DDD_CELULAR { get; set; }
    public string CELULAR { get; set; }
    public string CODIGO_CONTATO { get; set; }
    public string PAIS { get; set; }
    public int? ID_ACAO_CAMPANHA { get; set; }
    /// <summary>
    /// LX_STATUS_CLIENTE is a plain int that defaults to 0, unlike the nullable ids around it.
    /// </summary>
    public int LX_STATUS_CLIENTE { get; set; }
    public int? ID_CRM_PFJ { get; set; }
}
