/*
 * Has the same payment fields as FX_OMS_PEDIDO_PGTO_Result, except that the type value is exposed
 * as type2. Code that binds by property name must use that spelling for this class.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result1
{
    public int? paymentNumber { get; set; }
    /// <summary>
    /// The property is named type2 here, so code that reads a property called type from this class
    /// does not compile.
    /// </summary>
    public string type2 { get; set; }
    public decimal? amount { get; set; }
    public DateTime? transactionDate { get; set; }
    public string administratorCode { get; set; }
    public string transactionNumber { get; set; }
    public int? installments { get; set; }
    public string fraudCheckStatus { get; set; }
    public string brand { get; set; }
    public string currency { get; set; }
    public string isCaptured { get; set; }
    public string method { get; set; }
    public string bankCode { get; set; }
    public string bankBranch { get; set; }
    public string bankAccount { get; set; }
    public string bankCheckNumber { get; set; }
    public string code { get; set; }
}
