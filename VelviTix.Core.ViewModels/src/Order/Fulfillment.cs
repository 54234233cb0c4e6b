/*
 * Fulfillment shape linking a fulfillment to its order, items, delivery schedule, shipment, pickup
 * and totals. Alongside it sit the supporting types ScheduledDeliveryHours, ItemFulFillment,
 * TransactionIntermediary, Carrier and Totals. The constructor pre-creates both item lists and the
 * schedule, shipment, pickup, extension and intermediary objects. Order, Totals, totalsRounded and
 * Carrier stay null until assigned.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    /// <summary>
    /// The constructor is protected; Newtonsoft can still use it only if the serializer settings
    /// allow non-public default constructors, otherwise deserialization needs another path.
    /// </summary>
    [Serializable]
    public class Fulfillment
    {
        public string FulfillmentId { get; set; }
        /// <summary>
        /// Uses ItemFulFillment with a capital F, while ItemsT below uses the differently named
        /// ItemFulfillment. The two lists are independent.
        /// </summary>
        public List<ItemFulFillment> Items { get; set; }
        public string LocationId { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date reads DateTime.MinValue.
        /// </summary>
        public DateTime ScheduledDeliveryDate { get; set; }
        public ScheduledDeliveryHours ScheduledDeliveryHours { get; set; }
        public string ScheduledDeliveryPeriod { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public Shipment Shipment { get; set; }
        public Pickup Pickup { get; set; }
        public string Id { get; set; }
        public string OrderId { get; set; }
        public string ChannelId { get; set; }
        public string DependsOn { get; set; }
        public string Ownership { get; set; }
        public string ReservationId { get; set; }
        /// <summary>
        /// A plain decimal, so a missing amount reads as 0.
        /// </summary>
        public decimal ShippingAmount { get; set; }
        public Order Order { get; set; }
        public List<ItemFulfillment> ItemsT { get; set; }
        public ExtensionAttributesFulfillment ExtensionAttributes { get; set; }
        public TransactionIntermediary TransactionIntermediary { get; set; }
        public Totals Totals { get; set; }
        /// <summary>
        /// The same Totals type as Totals above but a separate instance, and nothing here keeps the
        /// two in step.
        /// </summary>
        public Totals totalsRounded { get; set; }
        public Carrier Carrier { get; set; }

        /// <summary>
        /// Derived classes get the pre-created members by chaining to this constructor.
        /// </summary>
        protected Fulfillment()
        {
            this.Items = new List<ItemFulFillment>();
            this.ScheduledDeliveryHours = new ScheduledDeliveryHours();
            this.Shipment = new Shipment();
            this.Pickup = new Pickup();
            this.ItemsT = new List<ItemFulfillment>();
            this.ExtensionAttributes = new ExtensionAttributesFulfillment();
            this.TransactionIntermediary = new TransactionIntermediary();
        }
    }

    public class ScheduledDeliveryHours
    {
        /// <summary>
        /// From and To are plain strings, so no time parsing or ordering check happens here.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
    }

    public class ItemFulFillment
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string SkuId { get; set; }
    }

    public class TransactionIntermediary
    {
        public string cnpj { get; set; }
        public string salesPersonId { get; set; }
    }

    public class Carrier
    {
        public string TradingName { get; set; }
    }

    /// <summary>
    /// All fields are nullable, so null means not supplied and 0 is a real value.
    /// </summary>
    public class Totals
    {
        public decimal? itemsAmount { get; set; }
        public decimal? giftPackageAmount { get; set; }
        public decimal? giftPackagePrice { get; set; }
        public decimal? price { get; set; }
        public decimal? priceDiscounted { get; set; }
        public decimal? totalDiscount { get; set; }
    }
}
