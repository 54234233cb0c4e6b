using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VelviTix.ApplicationService;
using VelviTix.Core.ViewModels.DAV;
using Xunit;

namespace WelroFen.Tests
{
    public class SmartSalesTests
    {
        [Fact]
        public void OrderItems_RepeatedSkuTakesPriceAndDiscountFromTheSameItem()
        {
            var itens = new List<VelviTix.Core.ViewModels.Order.Item>
            {
                new VelviTix.Core.ViewModels.Order.Item { Sku = new VelviTix.Core.ViewModels.Order.Sku { sku = "P1" }, Price = 100m, Discount = 10m },
                new VelviTix.Core.ViewModels.Order.Item { Sku = new VelviTix.Core.ViewModels.Order.Sku { sku = "P1" }, Price = 100m, Discount = 30m },
            };
            var repositorio = new WelroFen.Repository.SmartSales.LojaPedidoProdutoRepository();

            Assert.Equal(70m, repositorio.GetPriceProdutoWithDescont(itens, "P1"));
            Assert.Equal(30m, repositorio.GetDescontProduto(itens, "P1"));
        }

        [Fact]
        public void OrderList_PaymentAmountsWithCentsAndFractionalCoordinatesDeserialise()
        {
            // GetOrdertList reads the API's answer like this; an int member threw on 10.5.
            string json = @"{ ""Data"": [ { ""OrderId"": ""O1"",
                ""BillingAddress"": { ""Latitude"": -23.5505, ""Longitude"": -46.6333 },
                ""Payments"": [ { ""Balance"": { ""Due"": { ""Amount"": 10.5 } } } ] } ] }";

            var order = JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.Order.FulFillmentList>(json).Data[0];

            Assert.Equal((-23.5505, -46.6333, 10.5m), (order.BillingAddress.Latitude, order.BillingAddress.Longitude, order.Payments[0].Balance.Due.Amount));
            Assert.Equal(10.5m, JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.OMS.OmsPedidoPgto>(@"{ ""amount"": 10.5 }").amount);
        }

        [Fact]
        public void Download_FailureIsSwallowedAndSkipsTheRest()
        {
            string diretorio = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(diretorio);
            File.WriteAllText(Path.Combine(diretorio, "01_script.sql"), "SELECT 1");

            new AppPosSmartSalesFull().Download("L1", diretorio);

            Assert.True(File.Exists(Path.Combine(diretorio, "01_script.sql")));
            Assert.False(Directory.Exists(Path.Combine(diretorio, "Scripts Executados")));
        }

        [Fact]
        public void Upload_SendThatFailsReturnsFalseSoTheRowStaysPending()
        {
            DAV dav = new DAV { Id = "F1", OrderId = "O1", ClientId = "client", ChannelId = "site", Status = "BILLED", TipoEntrega = 1, LX_PEDIDO_ORIGEM = 4, PEDIDO = 1 };

            Assert.False(new OrderApplicationService().PutFinalStatus(dav).GetAwaiter().GetResult());
        }
    }
}
