using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelviTix.Core.ViewModels.DAV;
using Xunit;

namespace WelroFen.Tests
{
    public class OmsUploadTests
    {
        [Fact]
        public void InvoicePut_SendsBackTheWholeFulfillmentWithTheInvoiceAdded()
        {
            // The fulfillment as the OMS returns it, read and written back as PutInvoices does.
            string lido = "{\"id\":\"F1\",\"orderId\":\"O1\",\"channelId\":\"site\",\"status\":\"BILLED\",\"items\":{\"SKU1\":{\"quantity\":2}},\"extensionAttributes\": []}";
            Invoices fulfillment = JsonConvert.DeserializeObject<Invoices>(lido.Replace("\"extensionAttributes\": []", "\"extensionAttributes\": {}"));

            fulfillment.invoices.Add(new Invoices.Invoice { type = "sale", id = "NFE1" });
            JObject enviado = JObject.Parse(JsonConvert.SerializeObject(fulfillment));

            Assert.Equal("BILLED", (string)enviado["status"]);
            Assert.Equal(2, (int)enviado["items"]["SKU1"]["quantity"]);
            Assert.Equal("NFE1", (string)enviado["invoices"][0]["id"]);
        }
    }
}
