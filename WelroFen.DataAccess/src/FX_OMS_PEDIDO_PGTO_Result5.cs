/*
 * Payment row that adds a methodType string after code to the seventeen properties shared with
 * FX_OMS_PEDIDO_PGTO_Result. It defines no methods or defaults.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result5
{
    public int? paymentNumber { get; set; }
    public string type { get; set; }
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
    /// <summary>
    /// methodType is new in this variant and, like the other strings, is null when unset.
    /// </summary>
    public string methodType { get; set; }
}
