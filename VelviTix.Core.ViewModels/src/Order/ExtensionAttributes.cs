using System;

namespace VelviTix.Core.ViewModels.Order
{
    public class ExtensionAttributesOrder
    {
        public string BillingAddressId { get; set; }
        public string DiscountCode { get; set; }
        public string IdCampaign { get; set; }
        public string Salesman { get; set; }
        public string SalesmanType { get; set; }
        public string SalesmanCode { get; set; }
    }

    public class ExtensionAttributesCustumer
    {
        public string Newsletter { get; set; }
        public DateTime RegisterDate { get; set; }
    }

    public class ExtensionAttributesAddress
    {
        public string AddressId { get; set; }
        public string AddressType { get; set; }
        public string CityCode { get; set; }
        public string IsDefaultAddress { get; set; }
    }

    public class ExtensionAttributesItem
    {
        public string ProductId { get; set; }
        public string ProductColorId { get; set; }
        public string Salesman { get; set; }
        public int GiftWrap { get; set; }
        public int PromotionalItem { get; set; }
        public string CustomizationText { get; set; }
        public string fabricPrintingTemplateURL { get; set; }
        public string fabricPrintingCost { get; set; }
        public bool hasCustomPrinting { get; set; }
        public string printingTypeData { get; set; }
    }

    public class ExtensionAttributesFulfillment
    {
        public string CardMessage { get; set; }
        public string BackOfficeId { get; set; }
        public string DeliveryAddressId { get; set; }
    }

    public class ExtensionAttributesPayment
    {
        public string CreditCardNumber { get; set; }
        public string AdministratorCode { get; set; }
        public DateTime? TransactionDate { get; set; }
        public string MethodType { get; set; }
        public string AuthorizationCode { get; set; }
        public string BankCode { get; set; }
        public string BankBranch { get; set; }
        public string BankAccount { get; set; }
        public string BankCheckNumber { get; set; }
        public Fisco fisco { get; set; }

        public ExtensionAttributesPayment()
        {
            this.fisco = new Fisco();
        }
    }

    public class Fisco
    {
        public string PaymentType { get; set; }
        public PaymentProcessor PaymentProcessor { get; set; }
        public CardGroup CardGroup { get; set; }

        public Fisco()
        {
            this.PaymentProcessor = new PaymentProcessor();
            this.CardGroup = new CardGroup();
        }
    }

    public class PaymentProcessor
    {
        public string Cnpj { get; set; }
        public string Uf { get; set; }
    }

    public class CardGroup
    {
        public int IntegrationType { get; set; }
        public string IntermediaryCnpj { get; set; }
        public string Brand { get; set; }
        public string Authorization { get; set; }
        public string BeneficiaryCnpj { get; set; }
        public string IdTermPag { get; set; }
    }
}
