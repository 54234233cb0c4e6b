/*
 * Data shapes built around DAV, which gathers order, customer, address, item, payment and invoice
 * data and reuses the Order view models for customer, address, document and item parts.
 * DAVPayments, Invoice and NFE are its member types, while ExecuteUpdateHash, PendingDAV and
 * SequencialDav are separate small carriers. The DAV constructor pre-creates the payment list and
 * all four Invoice and four NFE objects, so callers can set their fields without null checks.
 * Customer, Addresses, BillingAddress, Document and Items are left null. No type here has logic or
 * validation.
 */
using System;
using System.Collections.Generic;
using VelviTix.Core.ViewModels.Order;

namespace VelviTix.Core.ViewModels.DAV
{
    public class DAV
    {
        public string Id { get; set; }
        public string OrderId {  get; set; }
        public string ChannelId { get; set; }
        public string ClientId { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string CodigoFilial { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than reading as DateTime.MinValue.
        /// </summary>
        public DateTime? ProcessedAt { get; set; }
        public string pointOfSaleId { get; set; }
        public string OperatorId { get; set; }
        public string OperatorName { get; set; }
        public string BackOfficeId { get; set; }
        public long SysChangeVersion { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Nullable, unlike PEDIDO and LX_PEDIDO_ORIGEM, so an absent value can be told apart from
        /// 0.
        /// </summary>
        public int? Sequencial { get; set; }
        public int TipoEntrega { get; set; }
        public decimal VALOR_TOTAL { get; set; }
        public decimal VALOR_CANCELADO { get; set; }
        public int LX_PEDIDO_ORIGEM { get; set; }
        public int SITUACAO_OMS { get; set; }
        /// <summary>
        /// FRETE and OUTRAS_DESPESAS_ITENS are nullable, so null differs from 0 here. VALOR_TOTAL
        /// and VALOR_CANCELADO above start at 0 instead.
        /// </summary>
        public decimal? FRETE { get; set; }
        public decimal? OUTRAS_DESPESAS_ITENS { get; set; }
        public List<DAVPayments> Payments { get; set; }
        /// <summary>
        /// Fully qualified to the Order namespace. Unlike the Invoice and NFE members, the
        /// constructor leaves it null.
        /// </summary>
        public VelviTix.Core.ViewModels.Order.Customer Customer { get; set; }
        public VelviTix.Core.ViewModels.Order.Addresses Addresses { get; set; }
        public VelviTix.Core.ViewModels.Order.Address BillingAddress { get; set; }
        /// <summary>
        /// Each entry is a DocumentNumber with cpf and rg fields, not the Order Document type with
        /// Type and Number.
        /// </summary>
        public List<VelviTix.Core.ViewModels.Order.DocumentNumber> Document { get; set; }
        public List<VelviTix.Core.ViewModels.Order.Item> Items { get; set; }
        public int PEDIDO { get; set; }
        /// <summary>
        /// Invoice and NFE form a pair alongside the three pairs below, and all eight start as
        /// empty objects.
        /// </summary>
        public Invoice Invoice { get; set; }
        public NFE NFE { get; set; }
        public string Ticket { get; set; }
        public Invoice InvoiceDFEVenda { get; set; }
        public Invoice InvoiceCFVenda { get; set; }
        public Invoice InvoiceNFEDoacao { get; set; }
        public NFE DFEVenda { get; set; }
        public NFE CFVenda { get; set; }
        public NFE NFEDoacao { get; set; }

        /// <summary>
        /// Pre-creating these means a write like dav.CFVenda.Xml on a fresh instance finds an
        /// object. A caller or deserializer that assigns null to one of them replaces it.
        /// </summary>
        public DAV()
        {
            Payments = new List<DAVPayments>();
            this.Invoice = new Invoice();
            this.NFE = new NFE();
            this.InvoiceDFEVenda = new Invoice();
            this.InvoiceCFVenda = new Invoice();
            this.InvoiceNFEDoacao = new Invoice();
            this.DFEVenda = new NFE();
            this.CFVenda = new NFE();
            this.NFEDoacao = new NFE();


        }
    }
    /// <summary>
    /// Amount and PaymentNumber are nullable, but TransactionDate and Installments read
    /// DateTime.MinValue and 0 when unset.
    /// </summary>
    public class DAVPayments
    {
        public int? PaymentNumber { get; set; }
        public string Type { get; set; }
        public decimal? Amount { get; set; }
        public DateTime TransactionDate { get; set; }
        public string CreditCardNumber { get; set; }
        public string AdministratorCode { get; set; }
        public string TransactionNumber { get; set; }
        public int Installments { get; set; }
        public string FraudCheckStatus { get; set; }
        public string Brand { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// A string, not a bool, so it holds whatever text is assigned and nothing here checks it.
        /// </summary>
        public string IsCaptured { get; set; }
        public string Method { get; set;  }
        public string BankCode { get; set; }
        public string BankBranch { get; set; }
        public string BankAccount { get; set; }
        public string BankCheckNumber { get; set; }
        public string Code { get; set; }
        public string methodType { get; set; }
        public string authorizationCode { get; set; }
    }

    /// <summary>
    /// Four independent string slots with no logic.
    /// </summary>
    public class ExecuteUpdateHash
    {
        public string UpdateLojaPedidoHash { get; set; }
        public string UpdateLjTabelaPafLojaPedido { get; set; }
        public string UpdateLojaPedidoProdutoHash { get; set; }
        public string UpdateLjTabelaPafLojaPedidoProduto { get; set; }
    }

    public class Invoice
    {
        public string Id { get; set; }
        public int? Number { get; set; }
        /// <summary>
        /// Spelt IssueaAt; nullable, so an invoice with no issue time keeps null.
        /// </summary>
        public DateTime? IssueaAt { get; set; }
        public string Type { get; set; }
    }

    public class NFE
    {
        public string SerialNumber { get; set; }
        public string Operation { get; set; }
        public string Eletronickey { get; set; }
        public string AutorizationProtocol { get; set; }
        public string Observation { get; set; }
        public string Xml { get; set; }
    }

    /// <summary>
    /// Names are lower case here, unlike DAV. pedido is a plain int, so an absent value reads as 0.
    /// </summary>
    public class PendingDAV
    {
        public string orderId { get; set; }
        public string fulfillmentId { get; set; }
        public int pedido { get; set; }
        public string channelId { get; set; }
        public string statusOms { get; set; }

    }

    /// <summary>
    /// Both are non-nullable ints that default to 0 when not set.
    /// </summary>
    public class SequencialDav
    {
        public int SeqDav { get; set; }
        public int SeqPedido { get; set; }
    }
}
