/*
 * Order item shape with pricing and descriptive data, plus a Sku holding four measurements:
 * Height, Length, Weight and Width. Each measurement is a unit string with an int value. The
 * constructors pre-create Sku, Categories and ExtensionAttributes on Item and all four
 * measurements on Sku, so a read like item.Sku.weight.value works on a fresh instance and returns
 * 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    public class Item
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string SkuId { get; set; }
        /// <summary>
        /// Discount, Price, SubTotal and BasePrice are stored values. No property here derives one
        /// from another.
        /// </summary>
        public decimal Discount { get; set; }
        public bool GiftPackage { get; set; }
        public bool GiftProduct { get; set; }
        public decimal Price { get; set; }
        public Sku Sku { get; set; }
        public decimal SubTotal { get; set; }
        public decimal BasePrice { get; set; }
        public string Brand { get; set; }
        public string Color { get; set; }
        public string Size { get; set; }
        public List<string> Categories { get; set; }
        public string Gtin { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// These nullable item dimensions are separate from the Sku measurement objects, and
        /// nothing here reconciles the two.
        /// </summary>
        public decimal? Weight { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Length { get; set; }
        public ExtensionAttributesItem ExtensionAttributes { get; set; }

        public Item()
        {
            this.Sku = new Sku();
            this.Categories = new List<string>();
            this.ExtensionAttributes = new ExtensionAttributesItem();
        }
    }

    public class Sku
    {
        /// <summary>
        /// sku and SkuId are both kept, and neither fills the other.
        /// </summary>
        public string sku { get; set; }
        public string SkuId { get; set; }
        public Height height { get;set; }
        public Length length { get; set; }
        public Weight weight { get; set; }
        public Width width { get; set; }

        public Sku()
        {
            this.height = new Height();
            this.length = new Length();
            this.weight = new Weight();
            this.width = new Width();
        }
    }

    public class Height
    {
        public string unit { get; set; }
        /// <summary>
        /// An int, so a fractional measurement such as 2.5 cannot be stored. The unit string says
        /// how to read the number.
        /// </summary>
        public int value { get; set; }
    }

    public class Length
    {
        public string unit { get; set; }
        public int value { get; set; }
    }

    public class Weight
    {
        public string unit { get; set; }
        public int value { get; set; }
    }

    public class Width
    {
        public string unit { get; set; }
        public int value { get; set; }
    }
}
