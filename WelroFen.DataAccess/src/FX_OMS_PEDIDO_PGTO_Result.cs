/*
 * Holds one payment row as mutable properties. Amounts, dates, installment counts and
 * paymentNumber are nullable, while isCaptured is kept as a string, not a bool, so callers compare
 * its text.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result
{
    public int? paymentNumber { get; set; }
    public string type { get; set; }
    public decimal? amount { get; set; }
    public DateTime? transactionDate { get; set; }
    public string administratorCode { get; set; }
    public string transactionNumber { get; set; }
    /// <summary>
    /// installments is a nullable int, so an absent count (null) stays distinct from zero.
    /// </summary>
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
