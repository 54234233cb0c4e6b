/*
 * Address shape used by customers, DAV and fulfillments, with Addresses wrapping a single Billing
 * entry. The constructors pre-create ExtensionAttributes and the telephone list, and Addresses
 * pre-creates Billing, so a fresh object graph accepts writes without null checks.
 */
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    /// <summary>
    /// Latitude and Longitude are not nullable, so 0 is indistinguishable from "not sent".
    /// </summary>
    public class Address
    {
        public string AddressId { get; set; }
        /// <summary>
        /// AddressLine1 and AddressLine2, Address1 and Address2, and ZipCode and Zip are separate
        /// properties. Nothing here copies one into the other, so a reader must use whichever one
        /// was filled.
        /// </summary>
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressName { get; set; }
        public string City { get; set; }
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Non-nullable, so it reads false when not sent.
        /// </summary>
        public bool Default { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Neighbourhood { get; set; }
        public string Notes { get; set; }
        public string Number { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Status { get; set; }
        public string Zip { get; set; }
        public ExtensionAttributesAddress ExtensionAttributes { get; set; }
        /// <summary>
        /// Lower-case name, unlike Customer.Telephones, which holds the same Telephone type.
        /// </summary>
        public List<Telephone> telephones { get; set; }

        public Address()
        {
            this.ExtensionAttributes = new ExtensionAttributesAddress();
            this.telephones = new List<Telephone>();
        }
    }

    public class Addresses
    {
        /// <summary>
        /// Never null on a new Addresses, because the constructor assigns an empty Address.
        /// </summary>
        public Address Billing { get; set;}

        public Addresses()
        {
            this.Billing = new Address();
        }
    }
}
