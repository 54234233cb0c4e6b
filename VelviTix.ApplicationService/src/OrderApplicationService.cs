using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using VelviTix.Core.ViewModels.Order;
using WelroFen.Repository.SmartSales;
using WelroFen.Repository.SmartSales.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VelviTix.ApplicationService
{
    public class OrderApplicationService
    {
        private const string FormatoDataApi = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'";

        // The store code the service passes to GetOrdertList; the Smart Sales parameters are read
        // under it, as the service reads them to decide that Smart Sales is configured.
        private string codigoLojaOMS;

        #region Download

        public List<Order> GetOrdertList(string codigoLoja)
        {
            codigoLojaOMS = codigoLoja;
            string json = EnviaSmartSales(HttpMethod.Get, "orders/locations/" + codigoLoja, null).GetAwaiter().GetResult();

            return json == null ? null : JsonConvert.DeserializeObject<FulFillmentList>(json).Data;
        }

        public FulFillmentList OrganizeFulfilment(FulFillmentList fulFilmentList)
        {
            try
            {
                OrderRepository pedidoRepository = new OrderRepository("");

                foreach (Order order in fulFilmentList.Data)
                {
                    order.BillingAddress.Country = (order.BillingAddress.Country != null) ? pedidoRepository.GetNomePais(order.BillingAddress.Country) : String.Empty;

                    foreach (Fulfillment fulfillment in order.Fulfillments)
                    {
                        fulfillment.Shipment.Address.Country = (fulfillment.Shipment.Address.Country != null) ? pedidoRepository.GetNomePais(fulfillment.Shipment.Address.Country) : String.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                new LogCustomException(1007, "OrganizeFulfilment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.FULLFILMENTS, String.Empty, String.Empty, e.StackTrace, e.Message);
            }
            return fulFilmentList;
        }

        public void CreateDAV(FulFillmentList fulFilmentList, int lxPedidoOrigem)
        {
            OrderRepository pedidoRepository = new OrderRepository("");

            foreach (Order order in fulFilmentList.Data)
            {
                try
                {
                    DAV dav = order.Fulfillments.First().Type.Contains("SHIPMENT") ? pedidoRepository.CreateDavShipFrom(order) : pedidoRepository.CreateDav(order);

                    // Confirms the import, as the OMS download does with PutOrder, so Smart Sales
                    // does not send the order again.
                    PutOrder(dav).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    new LogCustomException(1009, "CreateDAV", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.FULLFILMENTS, JsonConvert.SerializeObject(order), String.Empty,
                        e.GetCompleteExceptionMessage(), String.Format("Pedido Smart Sales: {0} Origem: {1} ", order.OrderId, lxPedidoOrigem) + e.Message);
                }
            }
        }

        public List<PendingDAV> GetPendingDAV()
        {
            return new PendingDavRepository("").GetPendingDav();
        }

        public List<PendingDAV> CancelDAV(List<PendingDAV> pendingDav)
        {
            foreach (PendingDAV item in pendingDav)
            {
                string json = EnviaSmartSales(HttpMethod.Get, "orders/" + item.orderId.Trim(), null).GetAwaiter().GetResult();

                if (json == null)
                    continue;

                item.statusOms = JsonConvert.DeserializeObject<Order>(json).Status;

                if (item.statusOms != null && item.statusOms.Trim() == "CANCELED")
                {
                    new LogCustomException(1011, "INTEGRAÇÃO PEDIDO CANCELADO SMART SALES", item.pedido, Envio.Download, TipoEnvio.GET, TipoServico.CANCELED, json, string.Empty, string.Empty,
                        string.Format(" PEDIDO PDV: {0}, ORDER_ID: {1}, FULFILLMENT_ID: {2}, STATUS: {3}", item.pedido, item.orderId, item.fulfillmentId, item.statusOms));
                    new PendingDavRepository("").UpdatePendingDAV(item);
                }
            }

            return pendingDav;
        }

        /// <summary>
        /// Confirms an imported order to Smart Sales with the status, operator and pre-sale number
        /// that CreateDav set, in the body the OMS download's PutOrder sends.
        /// </summary>
        public Task<string> PutOrder(DAV dav)
        {
            var dados = new { id = dav.Id, orderId = dav.OrderId, channelId = dav.ChannelId, clientId = dav.ClientId, status = dav.Status, processedAt = FormatDataUTCApi(dav.ProcessedAt),
                @operator = new { id = dav.OperatorId, name = dav.OperatorName }, pdvCode = dav.BackOfficeId };

            return EnviaSmartSales(HttpMethod.Put, "orders/" + dav.OrderId, dados);
        }

        // Returns the response body, or null when the parameters are empty or the request fails
        // (both logged).
        private async Task<string> EnviaSmartSales(HttpMethod metodo, string urlData, object dados)
        {
            TipoEnvio tipoEnvio = metodo == HttpMethod.Get ? TipoEnvio.GET : TipoEnvio.PUT;
            string json = dados == null ? String.Empty : JsonConvert.SerializeObject(dados, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            try
            {
                Util util = new Util();
                string urlGet = util.DbGetFxParametroLojaValue("SMARTSALES_URL_GET", codigoLojaOMS, "").Trim();
                string apiKey = util.DbGetFxParametroLojaValue("SMARTSALES_APIKEY", codigoLojaOMS, "").Trim();

                if (String.IsNullOrEmpty(urlGet) || String.IsNullOrEmpty(apiKey))
                {
                    new LogCustomException(1005, "EnviaSmartSales", 0, Envio.Download, tipoEnvio, TipoServico.FULLFILMENTS, json, urlData, String.Empty, "Alguns paramêtros estão vazios.");
                    return null;
                }

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("x-api-key", apiKey);
                    httpClient.BaseAddress = new Uri(urlGet.EndsWith("/") ? urlGet : urlGet + "/");

                    HttpRequestMessage request = new HttpRequestMessage(metodo, urlData);
                    if (dados != null)
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1006, "EnviaSmartSales", 0, Envio.Download, tipoEnvio, TipoServico.FULLFILMENTS, json, urlData, ex.StackTrace, "Erro ao comunicar com a Smart Sales: " + ex.Message);
                return null;
            }
        }

        #endregion

        #region Upload

        public List<DAV> GetOmsPedido(string codigoFilial, long changeVersion, string pedido)
        {
            LojaPedidoRepository lojaPedidoRepository = new LojaPedidoRepository();

            return String.IsNullOrEmpty(pedido) ? lojaPedidoRepository.GetOmsPedido(codigoFilial, changeVersion) : lojaPedidoRepository.GetOmsPedido(codigoFilial, changeVersion, pedido);
        }

        public List<ReturnException> GetOmsReturnException(string codigoFilial, long changeVersion)
        {
            ExceptionRepository exceptionRepository = new ExceptionRepository();
            exceptionRepository.LoadOMSReturns();
            return exceptionRepository.GetOMSReturns();
        }

        public void DeleteLogOmsPedido(int pedido)
        {
            new LogPedidoOmsRepository().Delete(pedido);
        }

        public Task<bool> PostException(DAV dav, string type)
        {
            return PostExceptionOms(dav, type, true);
        }

        public Task<bool> PostExceptionDeliveryFailed(DAV dav, bool geraCredito)
        {
            return PostExceptionOms(dav, "DELIVERY_FAILED", geraCredito);
        }

        public Task<bool> PostCancelamentoParcial(DAV dav, bool geraCredito)
        {
            return PostExceptionOms(dav, "CANCEL", geraCredito);
        }

        public Task<bool> AtualizacaoStatusPedidoShipFrom(DAV dav)
        {
            var dados = new { clientId = dav.ClientId, channelId = dav.ChannelId, branchCustomerId = dav.CodigoFilial, orderId = dav.OrderId, id = dav.Id, status = dav.Status, date = FormatDataUTCApi(dav.ProcessedAt) };

            return EnviaOms(HttpMethod.Post, "OMS_URL_PUT", UrlFulfillment(dav, dav.OrderId, dav.Id) + "/treatments", dados, dav, 1057, "AtualizacaoStatusPedidoShipFrom", TipoServico.TREATMENT);
        }

        public Task<bool> PutStatusBilledShip(DAV dav)
        {
            var dados = new { clientId = dav.ClientId, orderId = dav.OrderId, channelId = dav.ChannelId, id = dav.Id, status = dav.Status, date = FormatDataUTCApi(dav.ProcessedAt), invoice = Invoice(dav), deliveryCode = dav.NFE.Eletronickey };

            return EnviaOms(HttpMethod.Put, "OMS_URL_PUT", UrlFulfillment(dav, dav.OrderId, dav.Id) + "/status/" + dav.Status.ToUpper(), dados, dav, 1061, "PutStatusBilledShip", TipoServico.SHIPFROM);
        }

        public Task<bool> PutFinalStatus(DAV dav)
        {
            bool cancelado = dav.Status.Trim().ToUpper() == "CANCELED";
            Dictionary<string, object> dados = StatusFulfillment(dav, dav.OrderId, dav.Id, dav.Status);

            if (dav.Payments.Count > 0 && !cancelado)
            {
                dados.Add("payments", new { paymentsFinal = dav.Payments });
            }
            else if (cancelado || dav.Status.Equals("BILLED") || (dav.Status.Equals("PICKUP_PAID") && !String.IsNullOrEmpty(dav.Invoice.Type)))
            {
                if (dav.TipoEntrega.Equals(1) || dav.TipoEntrega.Equals(2))
                {
                    dados.Add("deliveryCompanyId", dav.BackOfficeId);

                    if (dav.LX_PEDIDO_ORIGEM == 4 && !cancelado && !String.IsNullOrEmpty(dav.Invoice.Id))
                    {
                        dados.Add("invoice", Invoice(dav));
                        dados.Add("deliveryCode", dav.NFE.Eletronickey);
                    }
                }
                else
                {
                    dados.Remove("operatorId");
                    dados["date"] = FormatDataUTCApi(dav.ProcessedAt);
                }
            }

            return EnviaOms(HttpMethod.Put, "OMS_URL_PUT", UrlFulfillment(dav, dav.OrderId, dav.Id) + "/status/" + dav.Status.ToUpper(), dados, dav, 1070, "PutFinalStatus", TipoServico.BILLED);
        }

        public Task<bool> PostGetPedido(DAV dav, int contador, int? sequencial)
        {
            Order order = new OrderRepository("").GetOrder(dav.PEDIDO, dav.CodigoFilial, dav.ClientId, dav.ChannelId, dav.OrderId, contador, sequencial);

            if (order == null)
                return Task.FromResult(false);

            return EnviaOms(HttpMethod.Post, "OMS_URL_POST", String.Format("{0}/channels/{1}/orders", dav.ClientId.ToLower(), dav.ChannelId.ToLower()), order, dav, 1063, "PostGetPedido", TipoServico.RESERVE);
        }

        public async Task<bool> PutCancelPedido(DAV dav)
        {
            bool enviado = false;

            foreach (CancelReserva reserva in new OrderRepository("").GetFulffilmentID(dav.PEDIDO))
            {
                enviado = await EnviaOms(HttpMethod.Put, "OMS_URL_PUT", UrlFulfillment(dav, reserva.OrderId, reserva.FulfilmentId) + "/status/CANCELED",
                    StatusFulfillment(dav, reserva.OrderId, reserva.FulfilmentId, "CANCELED"), dav, 1065, "PutCancelPedido", TipoServico.CANCELED);

                if (!enviado)
                    break;
            }

            return enviado;
        }

        private Task<bool> PostExceptionOms(DAV dav, string type, bool geraCredito)
        {
            Util util = new Util();

            var dados = new
            {
                clientId = dav.ClientId,
                channelId = dav.ChannelId,
                orderId = dav.OrderId,
                fulfillmentId = dav.Id,
                type = type.ToLower(),
                origin = "REFUND",
                instruction = geraCredito ? new { amount = (dav.VALOR_CANCELADO == 0 ? dav.VALOR_TOTAL + dav.FRETE : dav.VALOR_CANCELADO), code = "GIFTCARD", shippingCost = dav.FRETE, totalPrice = dav.VALOR_TOTAL } : null,
                atualizaReturn = util.DbGetFxParametroLojaValue("OMS_ATUALIZA_RETURN", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim() == ".T." ? 1 : 0,
                deliveryFees = dav.OUTRAS_DESPESAS_ITENS,
                placedAt = FormatDataUTCApi(dav.ProcessedAt)
            };

            return EnviaOms(HttpMethod.Post, "OMS_URL_POST", UrlFulfillment(dav, dav.OrderId, dav.Id) + "/" + type.ToLower(), dados, dav, 1250, "PostException", TipoServico.EXCEPTION);
        }

        private Dictionary<string, object> StatusFulfillment(DAV dav, string orderId, string id, string status)
        {
            return new Dictionary<string, object>
            {
                { "id", id },
                { "orderId", orderId },
                { "channelId", dav.ChannelId },
                { "clientId", dav.ClientId },
                { "status", status },
                { "date", FormatDataUTCApi(dav.Status.ToUpper() == "DELIVERY_FAILED" ? DateTime.Now : dav.ProcessedAt) },
                { "operatorId", new { operatorId = dav.OperatorId, operatorName = dav.OperatorName } }
            };
        }

        private object Invoice(DAV dav)
        {
            return new
            {
                id = dav.Invoice.Id,
                number = dav.Invoice.Number,
                processedAt = FormatDataUTCApi(dav.ProcessedAt),
                issueAt = FormatDataUTCApi(dav.Invoice.IssueaAt),
                nfe = new { serialNumber = dav.NFE.SerialNumber, eletronicKey = dav.NFE.Eletronickey, operationNature = dav.NFE.Operation, autorizationProtocol = dav.NFE.AutorizationProtocol, observation = dav.NFE.Observation, link = String.Empty, xml = dav.NFE.Xml },
                amount = new { total = dav.VALOR_TOTAL + dav.FRETE, currency = "", transactionId = "" }
            };
        }

        private string UrlFulfillment(DAV dav, string orderId, string id)
        {
            return String.Format("{0}/channels/{1}/orders/{2}/fulfillments/{3}", dav.ClientId.ToLower(), dav.ChannelId.ToLower(), orderId, id);
        }

        private async Task<bool> EnviaOms(HttpMethod metodo, string parametroUrl, string urlData, object dados, DAV dav, int codigoErro, string origem, TipoServico tipoServico)
        {
            string json = String.Empty;
            TipoEnvio tipoEnvio = metodo == HttpMethod.Put ? TipoEnvio.PUT : TipoEnvio.POST;

            try
            {
                Util util = new Util();
                string codigoFilial = util.GetCodigoNomeFilial().COD_FILIAL.Trim();
                string baseAddress = util.DbGetFxParametroLojaValue(parametroUrl, codigoFilial, "").Trim().ToLower();
                string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", codigoFilial, "").Trim().ToLower();
                string senha = util.DbGetFxParametroLojaValue("OMS_SENHA", codigoFilial, "").Trim();

                json = JsonConvert.SerializeObject(dados, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), DateFormatString = FormatoDataApi });

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", String.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senha))));
                    httpClient.Timeout = TimeSpan.FromMinutes(1);
                    httpClient.BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");

                    HttpResponseMessage responseMessage = await httpClient.SendAsync(new HttpRequestMessage(metodo, urlData) { Content = new StringContent(json, Encoding.UTF8, "application/json") });

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string response = await responseMessage.Content.ReadAsStringAsync();

                        if (response.Contains("This fulfillment is already in status treatment"))
                            return true;

                        new LogCustomException(codigoErro, origem, dav.PEDIDO, Envio.Upload, tipoEnvio, tipoServico, json, urlData, response,
                            String.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS), dav.OrderId, dav.Id);
                    }

                    return responseMessage.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(codigoErro + 1, origem, dav.PEDIDO, Envio.Upload, tipoEnvio, tipoServico, json, urlData, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
        }

        private string FormatDataUTCApi(DateTime? date)
        {
            return (date ?? DateTime.Now).ToUniversalTime().ToString(FormatoDataApi);
        }

        #endregion
    }
}
