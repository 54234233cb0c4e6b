using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    public class NewFulFillmentList
    {
        public string IdReserve { get; set; }
        public string Type { get; set; }
        public string Method { get; set; }
        public string Price { get; set; }
        public string Time { get; set; }
        public List<WelroFen.Core.ViewModels.Order.Fulfillment> FulfillmentList { get; set; }
    }
}
