/*
 * Payment row with the same eighteen properties as FX_OMS_PEDIDO_PGTO_Result6, but methodType is
 * declared before code. Binding by property name is not affected by that order.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result7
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
    /// <summary>
    /// methodType comes before code here, unlike in Result5 and Result6.
    /// </summary>
    public string methodType { get; set; }
    public string code { get; set; }
}
