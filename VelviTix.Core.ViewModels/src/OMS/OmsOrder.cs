using System.Collections.Generic;

namespace WelroFen.Core.ViewModels.Order
{
    /// <summary>
    /// The OMS shape of the order classes: the OMS sends sku as a string, keys a fulfillment's items
    /// by sku and lists fulfillments, not orders, under Data.
    /// </summary>
    public class Order : VelviTix.Core.ViewModels.Order.Order
    {
        public new List<Item> Items { get; set; } = new List<Item>();
    }

    public class Item : VelviTix.Core.ViewModels.Order.Item
    {
        public new string Sku { get; set; }
    }

    public class Fulfillment : VelviTix.Core.ViewModels.Order.Fulfillment
    {
        public Fulfillment() { }

        public new Dictionary<string, VelviTix.Core.ViewModels.Order.ItemFulfillment> Items { get; set; } = new Dictionary<string, VelviTix.Core.ViewModels.Order.ItemFulfillment>();
        public new Order Order { get; set; }
    }

    public class FulFillmentList : VelviTix.Core.ViewModels.Order.FulFillmentList
    {
        public new List<Fulfillment> Data { get; set; } = new List<Fulfillment>();
    }
}
