/*
 * Serializable payload that groups client, channel, order and fulfillment ids with a list of SKU
 * quantities and a single refund value and type. The nested Items and Refund classes keep those
 * two shapes scoped to this type.
 */
using System;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Credito
{
    [Serializable]
    public class Credito
    {
        public string clientId { get; set; }
        public string channelId { get; set; }
        public string orderId { get; set; }
        public string fulfillmentId { get; set; }
        /// <summary>
        /// No constructor creates these, so items and refund stay null until they are assigned or
        /// deserialized.
        /// </summary>
        public List<Items> items { get; set; }
        public Refund refund { get; set; }


        public class Items
        {
            public string sku { get; set; }
            public int quantity { get; set; }
        }

        public class Refund
        {
            public decimal refundValue { get; set; }
            public string refundType { get; set; }
        }
    }
}
