/*
 * Holds one result row of invoice fields as plain properties. INVOICE_NFE_XML keeps the whole
 * document in a single string, and INVOICE_NFE_ISSUEDAT may be null.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_NF_EXCEPTION_Result
{
    public string INVOICE_NFE_ELETRONICKEY { get; set; }
    public string INVOICE_NUMBER { get; set; }
    public string INVOICE_NFE_SERIALNUMBER { get; set; }
    public string INVOICE_NFE_OPERATION { get; set; }
    public string INVOICE_NFE_AUTORIZATION_PROTOCOL { get; set; }
    public string INVOICE_NFE_OBSERVATION { get; set; }
    public DateTime? INVOICE_NFE_ISSUEDAT { get; set; }
    public string INVOICE_NFE_XML { get; set; }
}
