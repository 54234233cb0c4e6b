/*
 * Payment row with exactly the properties of FX_OMS_PEDIDO_PGTO_Result, but as a distinct type, so
 * data passes between them only by copying field by field.
 */
namespace WelroFen.DataAccess;

using System;

public class FX_OMS_PEDIDO_PGTO_Result2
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
    /// <summary>
    /// isCaptured stays a string, so a null, empty or textual flag can occur, and nothing here
    /// parses it.
    /// </summary>
    public string isCaptured { get; set; }
    public string method { get; set; }
    public string bankCode { get; set; }
    public string bankBranch { get; set; }
    public string bankAccount { get; set; }
    public string bankCheckNumber { get; set; }
    public string code { get; set; }
}
