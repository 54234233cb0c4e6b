using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelviTix.Core.ViewModels.DAV
{
    public class Invoices
    {
        public string id { get; set; }
        public string orderId { get; set; }
        public string channelId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Invoice> invoices { get; set; } = new List<Invoice>();

        /// <summary>
        /// Every other field of the fulfillment that was read, so that the PUT sends the whole
        /// document back with the invoices added.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> others { get; set; } = new Dictionary<string, JToken>();

        public class Invoice
        {
            public string type { get; set; }
            public string id { get; set; }
            public string number { get; set; }
            public string processedAt { get; set; }
            public string issuedAt { get; set; }
            public Nfe nfe { get; set; }
            [JsonExtensionData]
            public IDictionary<string, JToken> others { get; set; } = new Dictionary<string, JToken>();

            public Invoice()
            {
                this.nfe = new Nfe();
            }
        }

        public class Nfe
        {
            public string authorizationProtocol { get; set; }
            public string serialNumber { get; set; }
            public string eletronicKey { get; set; }
            public string operation { get; set; }
            public string observation { get; set; }
            public string invoicePdf { get; set; }
            public string invoiceXml { get; set; }
            [JsonExtensionData]
            public IDictionary<string, JToken> others { get; set; } = new Dictionary<string, JToken>();
        }
    }
}
