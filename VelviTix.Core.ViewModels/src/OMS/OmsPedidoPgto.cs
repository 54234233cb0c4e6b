/*
 * Flat payment record with only public settable properties and no logic; each field starts at its
 * type's default, so strings are null, numbers 0 and transactionDate DateTime.MinValue until set.
 */
using System;

namespace VelviTix.Core.ViewModels.OMS
{
    public class OmsPedidoPgto
    {
        public string MyProperty { get; set; }
        public int paymentNumber { get; set; }
        public string type { get; set; }
        public decimal amount { get; set; }
        public DateTime transactionDate { get; set; }
        public string administratorCode { get; set; }
        public string transactionNumber { get; set; }
        /// <summary>
        /// installments and paymentNumber are plain int, so a missing value and a sent 0 look the
        /// same.
        /// </summary>
        public int installments { get; set; }
        public string fraudCheckStatus { get; set; }
        public string brand { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// Kept as a string, not a bool, so whatever text the source sends passes through
        /// unchanged.
        /// </summary>
        public string isCaptured { get; set; }
        public string method { get; set; }
        public string bankCode { get; set; }
        public string bankBranch { get; set; }
        public string bankAccount { get; set; }
        public string bankCheckNumber { get; set; }
        public string code { get; set; }
    }
}
