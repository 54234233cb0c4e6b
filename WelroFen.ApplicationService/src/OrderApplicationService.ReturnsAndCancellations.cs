using VelviTix.Core.ViewModels.Credito;
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WelroFen.ApplicationService
{
    public partial class OrderApplicationService
    {
        // OMS bodies are camelCase; dictionary keys (the items keyed by sku) stay as they are.
        private static readonly JsonSerializerSettings CamelCase = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } };

        /// <summary>
        /// Sends the final status of the return for every row, with its returned, damaged, refused
        /// and not-returned quantities, refund value and customer-service freight. With
        /// indicaTreatment it goes to the fulfillment's treatment (the path PutTreatment uses);
        /// without, to the fulfillment's return. True only when every row was accepted.
        /// </summary>
        public async Task<bool> PostReturnFinalStatus(List<ReturnException> listaException, bool indicaTreatment)
        {
            bool success = listaException.Count > 0;

            try
            {
                foreach (var item in listaException)
                {
                    var dados = new
                    {
                        clientId = item.ClientID,
                        channelId = item.ChannelID,
                        orderId = item.OrderID,
                        fulfillmentId = item.FulfillmentID,
                        locationId = item.LocationID,
                        exceptionId = item.ID_EXCEPTION,
                        sku = item.SKU,
                        quantity = item.Qty,
                        returnedQuantity = item.QTDE_DEVOLVIDA,
                        damagedQuantity = item.QTDE_AVARIA,
                        refusedQuantity = item.QTDE_RECUSADA,
                        notReturnedQuantity = item.QTDE_NAO_DEVOLVIDA,
                        refundValue = item.RefundValue,
                        shippingCost = item.FRETE_TOTAL_TREATMENT,
                        processed = true,
                        placedAt = FormatDataUTCApi(item.PlacedAt)
                    };

                    // The return path is assumed from PostException, which posts a "RETURN" exception
                    // to .../fulfillments/{id}/return.
                    string caminho = item.ChannelID.ToLower() + "/orders/" + item.OrderID + "/fulfillments/" + item.FulfillmentID + (indicaTreatment ? "/treatments" : "/return");
                    success = await EnviaOms(HttpMethod.Put, "OMS_URL_PUT", caminho, dados, 2263, "PostReturnFinalStatus") && success;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2264, "PostReturnFinalStatus", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_TREATMENT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Updates the exception that is already open on the OMS for customer service, with the
        /// items and the refund payment the store recorded for the ticket (or, without one, for
        /// the order).
        /// </summary>
        public async Task<bool> PutExceptionSac(List<ReturnException> listaException)
        {
            ReturnException first = listaException.FirstOrDefault();
            if (first == null)
            {
                return false;
            }

            try
            {
                ExceptionRepository exceptionRepository = new ExceptionRepository(ConnectionString);
                DadosPagamento pagamento = exceptionRepository.GetParcelaOmni(first.TICKET);
                if (string.IsNullOrEmpty(pagamento.tipoPgto))
                {
                    pagamento = exceptionRepository.GetOMSTipoPgtoByOrder(first.OrderID);
                }

                var dados = new
                {
                    clientId = first.ClientID,
                    channelId = first.ChannelID,
                    orderId = first.OrderID,
                    fulfillmentId = first.FulfillmentID,
                    exceptionId = first.ID_EXCEPTION,
                    locationId = first.LocationID,
                    items = listaException.Select(x => new { sku = x.SKU, quantity = x.Qty, returnedQuantity = x.QTDE_DEVOLVIDA, damagedQuantity = x.QTDE_AVARIA, refusedQuantity = x.QTDE_RECUSADA, notReturnedQuantity = x.QTDE_NAO_DEVOLVIDA }).ToList(),
                    refund = new
                    {
                        refundValue = listaException.Sum(x => x.RefundValue),
                        shippingCost = first.FRETE_TOTAL_TREATMENT,
                        refundType = pagamento.tipoPgto,
                        voucherNumber = pagamento.numeroValeOmni,
                        customerId = pagamento.codigoCliente,
                        nsuHost = pagamento.nsuHost,
                        transactionDate = pagamento.dataTransacao == DateTime.MinValue ? null : FormatDataUTCApi(pagamento.dataTransacao)
                    },
                    placedAt = FormatDataUTCApi(DateTime.Now)
                };

                // Assumed path: nothing in the code names the OMS route of an existing exception.
                string caminho = first.ChannelID.ToLower() + "/orders/" + first.OrderID + "/fulfillments/" + first.FulfillmentID + "/exceptions/" + first.ID_EXCEPTION;
                return await EnviaOms(HttpMethod.Put, "OMS_URL_PUT", caminho, dados, 2265, "PutExceptionSac");
            }
            catch (Exception ex)
            {
                new LogCustomException(2266, "PutExceptionSac", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_PUT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports the delivery failure; atualizaReturn turns the gift-card credit on or off.
        /// </summary>
        public Task<bool> PostExceptionDeliveryFailed(DAV dav, bool atualizaReturn)
        {
            return PostException(dav, "DELIVERY_FAILED", atualizaReturn);
        }

        /// <summary>
        /// Posts the partial cancellation of the items FX_OMS_PEDIDO_CREDITO gives for the order,
        /// with the credit (VALOR_CREDITO, the last row's as in the caller) only when geraCredito.
        /// </summary>
        public async Task<bool> PostCancelamentoParcial(DAV dav, bool geraCredito)
        {
            try
            {
                Util util = new Util();
                Credito credito = new Credito { clientId = dav.ClientId, channelId = dav.ChannelId, orderId = dav.OrderId, fulfillmentId = dav.Id, items = new List<Credito.Items>() };

                foreach (DbDataRecord registroCredito in util.DbGetFxOmsPedidoCreditoValue(util.GetCodigoNomeFilial().COD_FILIAL.Trim(), dav.PEDIDO))
                {
                    credito.items.Add(new Credito.Items { sku = registroCredito["SKU"].ToString().Trim(), quantity = registroCredito["QTDE"] == null || registroCredito["QTDE"] is DBNull ? 0 : Convert.ToInt32(registroCredito["QTDE"].ToString()) });
                    if (geraCredito)
                    {
                        credito.refund = new Credito.Refund { refundValue = registroCredito["VALOR_CREDITO"] == null || registroCredito["VALOR_CREDITO"] is DBNull ? 0 : Convert.ToDecimal(registroCredito["VALOR_CREDITO"].ToString()), refundType = "GIFTCARD" };
                    }
                }

                // The path of a cancellation is the one PostException gives the "CANCEL" type.
                string caminho = dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id + "/cancel";
                return await EnviaOms(HttpMethod.Post, "OMS_URL_POST", caminho, credito, 1252, "PostCancelamentoParcial");
            }
            catch (Exception ex)
            {
                new LogCustomException(1253, "PostCancelamentoParcial", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, string.Empty, string.Empty, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
        }

        /// <summary>
        /// Puts every fulfillment of the order in the cancelled status; true only when all were
        /// accepted. dav keeps its own status afterwards.
        /// </summary>
        public async Task<bool> PutCancelPedido(DAV dav)
        {
            bool success = false;
            string status = dav.Status;
            dav.Status = "CANCELED";
            foreach (var fulfillment in new OrderRepository("").GetFulffilmentID(dav.PEDIDO))
            {
                dav.OrderId = fulfillment.OrderId;
                dav.Id = fulfillment.FulfilmentId;
                success = await ShipToPutFinalStatus(dav);
                if (!success)
                {
                    break;
                }
            }
            dav.Status = status;
            return success;
        }

        private async Task<bool> EnviaOms(HttpMethod metodo, string parametroUrl, string caminho, object dados, int codigoErro, string origem)
        {
            string data = string.Empty;
            string urlData = string.Empty;
            try
            {
                Util util = new Util();
                string codFilial = util.GetCodigoNomeFilial().COD_FILIAL.Trim();
                string baseAddress = util.DbGetFxParametroLojaValue(parametroUrl, codFilial, "").Trim().ToLower();
                string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", codFilial, "").Trim().ToLower();
                string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", codFilial, "").Trim();

                if (!baseAddress.EndsWith("/"))
                {
                    baseAddress = baseAddress + "/";
                }

                data = JsonConvert.SerializeObject(dados, CamelCase);
                urlData = clientId + "/channels/" + caminho;

                using (var welrofenservice = new HttpClient())
                {
                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senhaId))));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                    welrofenservice.BaseAddress = new Uri(baseAddress);

                    HttpResponseMessage responseMessage = await welrofenservice.SendAsync(new HttpRequestMessage(metodo, urlData) { Content = new StringContent(data, Encoding.UTF8, "application/json") });
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        new LogCustomException(codigoErro, origem, 0, Envio.Enviado, TipoEnvio.OMS_ENVIO, metodo == HttpMethod.Put ? TipoServico.OMS_FUNCAO_PUT : TipoServico.OMS_FUNCAO_POST, data, urlData, details, origem);
                    }

                    return responseMessage.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(codigoErro + 1, origem, 0, Envio.Enviado, TipoEnvio.OMS_ENVIO, metodo == HttpMethod.Put ? TipoServico.OMS_FUNCAO_PUT : TipoServico.OMS_FUNCAO_POST, data, urlData, ex.StackTrace, ex.Message);
                return false;
            }
        }

        public void DeleteLogOmsPedido(int pedido)
        {
            new LogPedidoOmsRepository().Delete(pedido);
        }

        public async Task<bool> PostGetPedido(DAV dav, int contador, int? sequencial)
        {
            Util util = new Util();
            string codFilial = util.GetCodigoNomeFilial().COD_FILIAL.Trim();
            string baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_POST", codFilial, "").Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", codFilial, "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", codFilial, "").Trim();
            string data = string.Empty;
            string urlData = string.Empty;

            if (!baseAddress.EndsWith("/"))
            {
                baseAddress = baseAddress + "/";
            }

            try
            {
                var order = new OrderRepository("").GetOrder(dav.PEDIDO, codFilial, clientId, dav.ChannelId, dav.OrderId, contador, sequencial);
                if (order == null)
                {
                    return false;
                }

                data = JsonConvert.SerializeObject(order, CamelCase);
                urlData = clientId + "/channels/" + dav.ChannelId.ToLower() + "/orders";

                using (var welrofenservice = new HttpClient())
                {
                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senhaId))));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                    welrofenservice.BaseAddress = new Uri(baseAddress);

                    HttpResponseMessage responseMessage = await welrofenservice.PostAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        new LogCustomException(1270, "PostGetPedido", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, data, urlData, details, $" Pedido: {dav.PEDIDO} OrderId: {dav.OrderId} ", dav.OrderId, dav.Id);
                    }

                    return responseMessage.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1271, "PostGetPedido", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, data, urlData, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
        }
    }
}
