using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.DAV
{
    public class Invoices
    {
        public string id { get; set; }
        public string orderId { get; set; }
        public string channelId { get; set; }
        public List<Invoice> invoices { get; set; }

        public class Invoice
        {
            public string type { get; set; }
            public string id { get; set; }
            public string number { get; set; }
            public string processedAt { get; set; }
            public string issuedAt { get; set; }
            public Nfe nfe { get; set; }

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
        }
    }
}
