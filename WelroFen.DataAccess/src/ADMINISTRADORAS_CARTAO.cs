/*
 * Holds one card administrator record as public get/set properties, with no methods, validation or
 * shared state, so callers fill and read it freely.
 */
namespace WelroFen.DataAccess;

using System;

public class ADMINISTRADORAS_CARTAO
{
    public string CODIGO_ADMINISTRADORA { get; set; }
    public string ADMINISTRADORA { get; set; }
    public decimal? TAXA_ADMINISTRACAO { get; set; }
    public int? DIA_ACERTO { get; set; }
    public string CARTAO_TELEFONE { get; set; }
    public string CARTAO_NOSSO_NUM { get; set; }
    public string CARTAO_TEL_VOZ { get; set; }
    /// <summary>
    /// CARTAO_PRE_PARCELAS is a plain int, unlike the nullable counts around it, so an unset value
    /// reads as 0 rather than null.
    /// </summary>
    public int CARTAO_PRE_PARCELAS { get; set; }
    /// <summary>
    /// ACEITA_PARCELAMENTO and INATIVO are non-nullable bools, so each reads false when never
    /// assigned.
    /// </summary>
    public bool ACEITA_PARCELAMENTO { get; set; }
    public short? PARCELAS_JUROS_LOJA { get; set; }
    public short? TIPO_CARTAO { get; set; }
    public int? DIAS_ENTRE_PARCELAS { get; set; }
    public short? PARCELAS_MES_FECHADO { get; set; }
    public short? SUGESTAO_PARCELAMENTO { get; set; }
    public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }
    public string REDE_CONTROLADORA { get; set; }
    public string LX_COD_ADMINISTRADORA { get; set; }
    public bool INATIVO { get; set; }
    public string COD_REDE_CONTROLADORA { get; set; }
    public string COD_CLIFOR { get; set; }
    public short? COD_CREDENCIADORA { get; set; }
    public byte? MODALIDADE_QR { get; set; }
    public string COD_ADM_LINXPAY { get; set; }
}
