using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    /// <summary>
    /// The constructor is private; Newtonsoft can still use it only if the serializer settings
    /// allow non-public default constructors, otherwise deserialization needs another path.
    /// </summary>
    [Serializable]
    public class Fulfillment
    {
        public string FulfillmentId { get; set; }
        public List<ItemFulFillment> Items { get; set; }
        public string LocationId { get; set; }
        public DateTime ScheduledDeliveryDate { get; set; }
        public ScheduledDeliveryHours ScheduledDeliveryHours { get; set; }
        public string ScheduledDeliveryPeriod { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public Shipment Shipment { get; set; }
        public Pickup Pickup { get; set; }

        /// <summary>
        /// All children are pre-created, so a delivery fulfilment still carries an empty Pickup and
        /// a pickup one an empty Shipment; Type decides which is meaningful.
        /// </summary>
        private Fulfillment()
        {
            this.Items = new List<ItemFulFillment>();
            this.ScheduledDeliveryHours = new ScheduledDeliveryHours();
            this.Shipment = new Shipment();
            this.Pickup = new Pickup();
        }
    }

    public class ScheduledDeliveryHours
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    public class ItemFulFillment
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string SkuId { get; set; }
    }
}
