using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Exceptions
{
    public class Treatment
    {
        public string clientId { get; set; }
        public string channelId { get; set; }
        public string orderId { get; set; }
        public string fulfillmentId { get; set; }
        public string locationId { get; set; }
        public string type { get; set; }
        public string placedAt { get; set; }
        public string returnInvoice { get; set; }
        public Dictionary<string, ItemTreatment> item { get; set; }

        public Treatment()
        {
            this.item = new Dictionary<string, ItemTreatment>();
        }
    }

    public class ItemTreatment
    {
        public string sku { get; set; }
        public string stockType { get; set; }
        public int quantity { get; set; }
    }

    public class PutTreatment
    {
        public string clientId { get; set; }
        public string channelId { get; set; }
        public string orderId { get; set; }
        public string fulfillmentId { get; set; }
        public string returnInvoice { get; set; }
        public bool processed { get; set; }
    }
}
