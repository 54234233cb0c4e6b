/*
 * Pushes data to an external order management service over HTTP with Basic authentication. One
 * method posts a SKU's stock quantity for a store; the other puts a new fulfillment status on a
 * stored order. Both read the service URL and credentials from store parameters keyed by the
 * current branch code, and both add a trailing slash to the base URL. Each serializes an anonymous
 * object to JSON whose version field carries the lowercased client id, with a timestamp from
 * FormatDataUTCApi. Failures are handed to LogCustomException with a numeric code, and the outcome
 * is reported as a bool.
 */
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WelroFen.ApplicationService
{
    public partial class OrderApplicationService
    {
        /// <summary>
        /// Returns true only when the service answers with a success status. A non-success answer
        /// is passed to LogCustomException with code 6004, together with the request body, relative
        /// URL and response body. Any exception goes to LogCustomException with code 6005. Both
        /// cases return false. codigoLoja only fills storeCode; the URL and credentials come from
        /// the current branch's parameters.
        /// </summary>
        public async Task<bool> PostStock(string codigoLoja, string sku, int estoque)
        {
            Util util = new Util();
            object stocks = null;
            bool processado = false;
            string hostName = util.DbGetFxParametroLojaValue("OMS_URL_POST", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            // The client id is lowercased, and that same lowercased value serves as the version
            // field, the Basic user name and the first URL segment.
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string password = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

            if (!hostName.EndsWith("/"))
            {
                hostName = hostName + "/";
            }

            try
            {
                stocks = new
                {
                    version = clientId,
                    storeCode = codigoLoja,
                    quantity = estoque,
                    sku = sku,
                    environment = "PHYSICAL",
                    eventDateTime = FormatDataUTCApi(DateTime.Now)
                };

                     
                var data = JsonConvert.SerializeObject(stocks);
                using (var welrofenservice = new HttpClient())
                {
                    // The Basic credential is the Base64 of the ASCII text clientId:password, with
                    // clientId already lowercased.
                    var byteArray = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + password));
                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", byteArray));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                    welrofenservice.BaseAddress = new Uri(hostName);
                    // For client id "abc" the request goes to the base URL plus "abc/stocks".
                    string urlData = clientId + "/stocks";
                    HttpResponseMessage response = await welrofenservice.PostAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        string msgInfo = string.Format("Erro no upload do estoque - Sku: {0}, Quantity: {1}", sku, estoque);
                        string responseContent = await response.Content.ReadAsStringAsync();
                        LogCustomException logPost = new LogCustomException(6004, "PostStock", 0, Envio.Servidor_PDV, TipoEnvio.Envio_Cadastro, TipoServico.OMS, data, urlData, responseContent,
                        msgInfo, "", "");
                    }
                    else
                    {
                        processado = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogCustomException logPost = new LogCustomException(6005, "PostStock", 0, Envio.Servidor_PDV, TipoEnvio.Envio_Cadastro, TipoServico.OMS, string.Empty, string.Empty, ex.StackTrace,
                        ex.Message, "", ""
                        );
            }

            return processado;
        }


        /// <summary>
        /// Converts a local time to UTC and writes it in ISO 8601 form with a literal ".000Z"
        /// suffix, so milliseconds always print as zeros. A null date falls back to the current
        /// time. Example: 14:30:15.742 local on a UTC-3 machine yields a time part of
        /// 17:30:15.000Z.
        /// </summary>
        private string FormatDataUTCApi(DateTime? date)
        {
            #region api_beltaro
            var _date = date.HasValue ? Convert.ToDateTime(date) : DateTime.Now;
            var _dateUtc = TimeZoneInfo.ConvertTimeToUtc(_date, TimeZoneInfo.Local);

            // Round-trips through the culture's default string form, which has no fractional
            // seconds.
            _dateUtc = DateTime.Parse(_dateUtc.ToString());

            var dateFormatted = _dateUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'");
            return dateFormatted;
            #endregion api_beltaro
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(OrderApplicationService));

        /// <summary>
        /// Sends status for order pedido of store codigoLoja. An empty status is replaced by the
        /// store parameter named paramStatus. If that is empty too, or the order has no origin
        /// order id, false is returned before any request is made. Returns true only on a success
        /// status. Non-success answers go to LogCustomException with code 1265, WebException with
        /// 1266 and other exceptions with 1267. HttpRequestException returns false with no log
        /// call.
        /// </summary>
        public async Task<bool> PutStatusOMS(string status, string paramStatus, string codigoLoja, int pedido)
        {
            Util util = new Util();
            if (string.IsNullOrEmpty(status))
            {
                status = util.DbGetFxParametroLojaValue(paramStatus, codigoLoja, "").Trim();
                if (string.IsNullOrEmpty(status))
                {
                    return false;
                }
            }

            OrderRepository orderRepository = new OrderRepository("");
            string orderId = null;
            string channelId = null;
            string shippingId = null;
            int situacaoOMS = 0;
            string vendedor = null;
            // Each returned row overwrites the five fields, so with several rows the last one
            // wins. With no rows orderId stays null and the check below returns false.
            dynamic pedidosOMS = orderRepository.GetDadosPedido(codigoLoja, pedido);
            foreach (dynamic pedidoOMS in pedidosOMS)
            {
                orderId = pedidoOMS.ID_PEDIDO_ORIGEM;
                channelId = pedidoOMS.CHANNEL_ID;
                shippingId = pedidoOMS.ID_ENTREGA_ORIGEM;
                situacaoOMS = pedidoOMS.SITUACAO_OMS;
                vendedor = pedidoOMS.VENDEDOR;
            }
            if (string.IsNullOrEmpty(orderId))
            {
                return false;
            }


            HttpClient welrofenservice = null;
            string hostName = string.Empty;
            string clientId = string.Empty;
            string password = string.Empty;
            string data = string.Empty;
            string byteArray = string.Empty;
            string urlData = string.Empty;
            DateTime utcDate = DateTime.Now;
            object updatOrder = null;
            string operatorName = util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", codigoLoja, "OMS-PDV");
            HttpResponseMessage response;

            try
            {
                welrofenservice = new HttpClient();

                // Connection settings come from the current branch's parameters; codigoLoja only
                // selects the order and the status parameter.
                hostName = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                password = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                if (!hostName.EndsWith("/"))
                {
                    hostName = hostName + "/";
                }

                dynamic operatorOMS = new
                {
                    code = vendedor,
                    name = operatorName
                };
                updatOrder = new
                {
                    version = clientId, 
                    orderId = orderId,
                    channelId = channelId,
                    shippingId = shippingId,
                    status = status,
                    @operator = operatorOMS,
                    eventDateTime = FormatDataUTCApi(utcDate)
                };



                data = JsonConvert.SerializeObject(updatOrder);
                // Replaces every occurrence of the text "Operator" in the serialized JSON, in
                // values as well as names, with lowercase "operator".
                data = data.Replace("Operator", "operator");

                byteArray = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId.ToString().Trim() + ":" + password.ToString().Trim()));
                welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", byteArray));
                welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                // A request running past one minute is cancelled. That cancellation is not an
                // HttpRequestException, so it reaches the general catch and is logged as 1267.
                welrofenservice.Timeout = TimeSpan.FromMinutes(1);
                welrofenservice.BaseAddress = new Uri(hostName);
                // Example: client "abc", channel "SITE", order "123", shipping "123-1" and status
                // "shipped" give "abc/channels/site/orders/123/fulfillments/123-1/status/SHIPPED",
                // while the body keeps the status as given. A null channelId throws here and ends
                // in the general catch.
                urlData = clientId.ToLower() + "/channels/" + channelId.ToLower() + "/orders/" + orderId + "/fulfillments/" + shippingId + "/status/" + status.ToUpper();

                response = await welrofenservice.PutAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));

                if (!response.IsSuccessStatusCode)
                {
                    string msgInfo = " Pedido: " + pedido + " OrderId: " + orderId + " Status: " + status + " Situacao_Oms: " + situacaoOMS + " ";
                    string responseContent = await response.Content.ReadAsStringAsync();
                    LogCustomException logOMS = new LogCustomException(1265, "PutStatusOMS", pedido, Envio.Servidor_PDV, TipoEnvio.Envio_movto, TipoServico.NFe, data, urlData, responseContent,
                            msgInfo, orderId, shippingId);
                }
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {

                return false;
            }
            catch (WebException we)
            {
                // The log text is "inicio " followed by the name of the HTTP status code of the
                // response carried by the exception.
                var result = "inicio " + ((HttpWebResponse)we.Response).StatusCode.ToString();
                LogCustomException logOMS = new LogCustomException(1266, "PutStatusOMS", pedido, Envio.Servidor_PDV, TipoEnvio.Envio_movto, TipoServico.NFe, string.Empty, string.Empty, we.StackTrace,
                        result, orderId, shippingId);

                WebException webEx = (WebException)we;
                if (webEx.Response is HttpWebResponse)
                {
                    var errorResult = ((HttpWebResponse)webEx.Response).StatusCode.ToString();
                }
                return false;
            }
            catch (Exception ex)
            {
                LogCustomException logOMS = new LogCustomException(1267, "PutStatusOMS", pedido, Envio.Servidor_PDV, TipoEnvio.Envio_movto, TipoServico.NFe, string.Empty, string.Empty, ex.StackTrace,
                        ex.Message, orderId, shippingId);

                return false;
            }
        }
    }
}
