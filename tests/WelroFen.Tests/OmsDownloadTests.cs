using Newtonsoft.Json;
using Xunit;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;

namespace WelroFen.Tests
{
    public class OmsDownloadTests
    {
        [Fact]
        public void Fulfillment_MembersTheOmsSendsAsNullDeserialise()
        {
            // GetFulfillmentList deserialises each item like this; one null in a non-nullable
            // member threw "Error converting value {null}" and the fulfillment was skipped.
            string json = @"{ ""id"": ""F1"", ""orderId"": ""O1"",
                ""totals"": { ""itemsAmount"": null, ""giftPackageAmount"": null, ""price"": null },
                ""totalsRounded"": { ""itemsAmount"": null, ""priceDiscounted"": null, ""totalDiscount"": null },
                ""order"": { ""id"": ""O1"",
                    ""customer"": { ""birthdate"": null, ""registeredAt"": null },
                    ""payments"": [ { ""amount"": null, ""paymentNumber"": null, ""isCaptured"": null } ],
                    ""items"": [ { ""sku"": ""S1"", ""weight"": null, ""width"": null, ""height"": null, ""length"": null } ],
                    ""totals"": { ""giftPackageAmount"": null, ""giftPackagePrice"": null } } }";

            Fulfillment fulfillment = JsonConvert.DeserializeObject<Fulfillment>(json);

            Assert.Equal("O1", fulfillment.Order.Id);
            Assert.Null(fulfillment.Order.Payments[0].Amount);
            Assert.Equal("S1", fulfillment.Order.Items[0].Sku);
        }
    }
}
