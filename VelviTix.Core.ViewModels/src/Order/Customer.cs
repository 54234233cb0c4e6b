/*
 * Customer shape with identity, contact, date and address data, plus the small types it uses:
 * DocumentNumber, Telephone and Document. The constructor pre-creates DocumentNumber, Addresses
 * (which itself pre-creates Billing) and the Telephones and Documents lists. ExtensionAttributes
 * stays null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Order
{
    public class Customer
    {
        public bool AcceptsMarketing { get; set; }
        /// <summary>
        /// CreatedAt, DateOfBirth and UpdatedAt are non-nullable and read DateTime.MinValue when
        /// unset. Birthdate and RegisteredAt below are nullable instead.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public string CustomerId { get; set; }
        public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// A single DocumentNumber and the Documents list exist side by side, and nothing here
        /// keeps them in step.
        /// </summary>
        public DocumentNumber DocumentNumber { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string Gender { get; set; }
        public string LastName { get; set; }
        public string MobilePhone { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Separate from CustomerId above; neither is derived from the other.
        /// </summary>
        public string Id { get; set; }
        public DateTime? Birthdate { get; set; }
        public DateTime? RegisteredAt { get; set; }
        public Addresses Addresses { get; set; }
        public List<Telephone> Telephones { get; set; }
        public List<Document> Documents { get; set; }
        public ExtensionAttributesCustumer ExtensionAttributes { get; set; }

        public Customer()
        {
            this.DocumentNumber = new DocumentNumber();
            this.Addresses = new Addresses();
            this.Telephones = new List<Telephone>();
            this.Documents = new List<Document>();
        }
    }

    public class DocumentNumber
    {
        public string cpf { get; set; }
        public string rg { get; set; }
    } 

    public class Telephone
    {
        public string Number { get; set; }
        public string Type { get; set; }
        public string CountryCode { get; set; }
    }

    public class Document
    {
        public string Type { get; set; }
        public string Number { get; set; }
    }
}
