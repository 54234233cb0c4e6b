using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    /// <summary>
    /// Omnichannel order as received; every list and child object is created in the constructor, so
    /// a freshly built order has empty collections, never null ones.
    /// </summary>
    public class Order
    {
        public string BrandId { get; set; }
        public string ChannelType { get; set; } 
        public string CompanyId { get; set; }
        public string Device { get; set; }
        public decimal Discount { get; set; }
        public string OrderId { get; set; }
        public string PaymentStatus { get; set; }
        public DateTime PlacedAt { get; set; }
        public string PointOfSaleId { get; set; }
        public string Status { get; set; }
        public decimal Total { get; set; }
        public List<Attribute> Attributes { get; set; }
        public Address BillingAddress { get; set; }
        public List<Payment> Payments { get; set; }
        public List<Fulfillment> Fulfillments { get; set; }
        public List<Item> Items { get; set; }
        public Customer Customer { get; set; }
        public SalesAgent SalesAgent { get; set; }
        /// <summary>
        /// The only int identifier on the order; all other ids are strings.
        /// </summary>
        public int Id_maker { get; set; }
        public string Id { get; set; }
        public string ChannelId { get; set; }
        public string ClientId { get; set; }
        public ExtensionAttributesOrder ExtensionAttributes { get; set; }
        public string IdReserve { get; set; }
        public string Method { get; set; }
        public string Time { get; set; }
        public string Type { get; set; }
        public string Price { get; set; }
        public List<Fulfillment> fulfillmentList { get; set; }
        public Totals totals { get; set; }

        public Order()
        {
            this.Attributes = new List<Attribute>();
            this.BillingAddress = new Address();
            this.Payments = new List<Payment>();
            this.Fulfillments = new List<Fulfillment>();
            this.Items = new List<Item>();
            this.Customer = new Customer();
            this.SalesAgent = new SalesAgent();
            this.fulfillmentList = new List<Fulfillment>();
        }
    }

    public class Payment
    {
        public Balance Balance { get; set; }
        public string Currency { get; set; }
        public Details Details { get; set; }
        public string PaymentId { get; set; }
        public string Status { get; set; }
        public decimal? Amount { get; set; }
        public DateTime? BoletoExpiresAt { get; set; }
        public string TransactionNumber { get; set; }
        public string FraudCheckStatus { get; set; }
        public string Brand { get; set; }
        public bool? IsCaptured { get; set; }
        public string Installments { get; set; }
        public int? PaymentNumber { get; set; }
        public string Type { get; set; }
        public string Method { get; set; }
        public string paymentOperatorNumber { get; set; }
        public string Code { get; set; }
        public DateTime? BillingDate { get; set; }
        public DateTime? CaptureDate { get; set; }
        public string TransactionId { get; set; }
        public decimal Tariff { get; set; }
        public string Acquirer { get; set; }
        public string Bank { get; set; }
        public decimal? ValorPagoPDV { get; set; }
        public decimal? ValorTotalPagoPDV { get; set; }
        public ExtensionAttributesPayment extensionAttributes { get; set; }

        public Payment()
        {
            this.Balance = new Balance();
            this.Details = new Details();
        }
    }

    public class Balance
    {
        public Due Due { get; set; }
        public Paid Paid { get; set; }
    }

    public class Due
    {
        public decimal Amount { get; set; }
        public string ApplicationId { get; set; }
    }

    public class Paid
    {
        public decimal Amount { get; set; }
        public string ApplicationId { get; set; }
        public DateTime date { get; set; }
    }

    /// <summary>
    /// Pix and CreditCard are both always present; Type, not which one is null, tells which details
    /// apply.
    /// </summary>
    public class Details
    {
        public Pix Pix { get; set; }
        public string Provider { get; set; }
        public string Type { get; set; }
        public CreditCard CreditCard { get; set; }

        public Details()
        {
            this.Pix = new Pix();
            this.CreditCard = new CreditCard();
        }
    }

    public class Pix
    {
        public string Acquirer { get; set; }
        public string BankCode { get; set; }
        public string TransactionId { get; set; }
    }

    public class Issuer
    {
        public string standard { get; set; }
    }

    public class CreditCard
    {
        public string Acquirer { get; set; }
        public DateTime AuthorizationDate { get; set; }
        public string AuthorizationNumber { get; set; }
        public DateTime CapturedDate { get; set; }
        public decimal InstallmentAmount { get; set; }
        public int Installments { get; set; }
        /// <summary>
        /// InterestTotal is int while InstallmentAmount is decimal; e.g. 3 installments of 33.33
        /// fit, but interest with cents does not.
        /// </summary>
        public int InterestTotal { get; set; }
        public Issuer Issuer { get; set; }
        public string Nsu { get; set; }
        public string NumberBin { get; set; }

        public CreditCard()
        {
            this.Issuer = new Issuer();
        }
    }

    public class PersonToPickup
    {
        public string DocumentNumber { get; set; }
        public string DocumentType { get; set; }
        public string Name { get; set; }
    }

    public class Pickup
    {
        public int Amount { get; set; }
        public int DaysToPickup { get; set; }
        public PersonToPickup PersonToPickup { get; set; }
        public string Type { get; set; }

        public Pickup()
        {
            this.PersonToPickup = new PersonToPickup();
        }
    }

    /// <summary>
    /// List wrapper for a payload whose orders sit under Data; starts empty rather than null.
    /// </summary>
    public class FulFillmentList
    {
        public FulFillmentList()
        {
            this.Data = new List<Order>();
        }

        public List<Order> Data { get; set; }
    }

    public class SalesAgent
    {
        public int Amount { get; set; }
        public string Id { get; set;}
        public string Name { get; set; }
        public DocumentNumber DocumentNumber { get; set; }

        public SalesAgent()
        {
            this.DocumentNumber = new DocumentNumber();
        }
    }

    /// <summary>
    /// Amount is decimal, Cost double and Discount int, so mixing them needs explicit conversions
    /// and can lose precision.
    /// </summary>
    public class Shipment
    {
        public Address Address { get; set; }
        public decimal Amount { get; set; }
        public string Carrier { get; set; }
        public double Cost { get; set; }
        public int DaysToDelivery { get; set; }
        public DateTime DeliveryDate { get; set; }
        public int Discount { get; set; }
        public string Method { get; set; }
        public string Type { get; set; }
        public string CarrierName { get; set; }
        public string CarrierId { get; set; }

        public Shipment()
        {
            this.Address = new Address();
        }
    }
}
