/*
 * Payment row whose properties are identical to FX_OMS_PEDIDO_PGTO_Result5, including methodType,
 * yet it is a separate class with no common base, so instances of the two are not interchangeable.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result6
{
    public int? paymentNumber { get; set; }
    public string type { get; set; }
    public decimal? amount { get; set; }
    public DateTime? transactionDate { get; set; }
    public string administratorCode { get; set; }
    public string transactionNumber { get; set; }
    /// <summary>
    /// installments is a nullable int, so a missing count is null rather than 0.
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
    public string methodType { get; set; }
}
