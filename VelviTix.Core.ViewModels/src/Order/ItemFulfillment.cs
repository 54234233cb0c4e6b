namespace VelviTix.Core.ViewModels.Order
{
    public class ItemFulfillment
    {
        public string Sku { get; set; }
        public int Quantity { get; set; }
        public decimal giftPackage { get; set; }
        public decimal giftPackagePrice { get; set; }
        public ExtensionAttributesItem extensionAttributes { get; set; }
        public string acquisitionType { get; set; }
        public Totals totals { get; set; }
        public Totals totalsRounded { get; set; }
        public Totals totalsRoundedDiff { get; set; }

        public ItemFulfillment()
        {
            this.extensionAttributes = new ExtensionAttributesItem();
        }
    }
}
