/*
 * Sends fulfillment status updates for an order (a DAV) to an external order-management HTTP API.
 * Each method reads the base URL, client id and password from branch parameters through Util,
 * builds an anonymous object shaped for the case at hand, serializes it with Json.NET and sends it
 * with Basic authentication to a path built from the client, channel, order and fulfillment ids.
 * PutFinalStatus and ShipToPutFinalStatus choose among several payload shapes by payments, status
 * and delivery type; PutStatusBilledShip always sends invoice and NF-e data;
 * AtualizacaoStatusPedidoShipFrom posts to a treatments endpoint instead of a status endpoint.
 * Each result is the response's success flag, or false when an exception is caught, and failures
 * are recorded with LogCustomException in the branches that construct one.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using WelroFen.Repository.Utils;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using WelroFen.Repository;
using VelviTix.Core.ViewModels.DAV;

namespace WelroFen.ApplicationService
{
    public partial class OrderApplicationService
    {
        /// <summary>
        /// Picks one of five payload shapes: with payments; plain; with invoice and delivery
        /// company; with delivery company only; or a minimal one without operator data. It returns
        /// the response's IsSuccessStatusCode, or false from any catch block.
        /// </summary>
        public async Task<bool> PutFinalStatus(DAV dav)
        {
            HttpClient httpClient = null;
            Util util = null;

            string urlPut = string.Empty;
            string clientId = string.Empty;
            string senha = string.Empty;
            string objSerialize = string.Empty;
            string bytesData = string.Empty;
            string urlData = string.Empty;
            DateTime strDate;

            HttpResponseMessage responseMessage;

            try
            {
                util = new Util();
                // Each read calls GetCodigoNomeFilial again and passes the trimmed branch code.
                // The URL and client id are lower-cased, while the password is only trimmed so
                // that its case is kept in the Authorization header.
                urlPut = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                senha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                // Uses the current local time when ProcessedAt is missing or when the status is
                // DELIVERY_FAILED in any letter case; otherwise it uses ProcessedAt. For example,
                // status "delivery_failed" with ProcessedAt set still yields DateTime.Now.
                strDate = !dav.ProcessedAt.HasValue ? DateTime.Now : (dav.Status.ToUpper() == "DELIVERY_FAILED" ? DateTime.Now : Convert.ToDateTime(dav.ProcessedAt));

                if (!urlPut.EndsWith("/"))
                    urlPut += "/";

                httpClient = new HttpClient();

                // This nested object becomes the value of operatorId. Its PascalCase property
                // names are lower-cased later by the text replacement after serialization.
                var objeto = new
                {
                    OperatorId = dav.OperatorId,
                    OperatorName = dav.OperatorName
                };

                object objFinal;
                // Payments are sent only when there is at least one and the trimmed, upper-cased
                // status is not CANCELED. Payments must not be null, or the NullReferenceException
                // lands in the general catch.
                if (dav.Payments.Count > 0 && dav.Status.Trim().ToUpper() != "CANCELED")
                {
                    // The array is sized to Payments.Count and filled in enumeration order, with
                    // indice as the write position.
                    object[] paymentsFinal = new object[dav.Payments.Count];

                    int indice = 0;

                    foreach (var pay in dav.Payments)
                    {
                        // transactionDate is turned into text and parsed back under the current
                        // culture, then written with milliseconds fixed at 000 and a literal "Z"
                        // suffix. No time-zone conversion is applied to this value.
                        paymentsFinal[indice] = new
                        {
                            paymentNumber = pay.PaymentNumber,
                            type = pay.Type,
                            amount = pay.Amount,
                            transactionDate = DateTime.Parse(pay.TransactionDate.ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                            creditCardNumber = pay.CreditCardNumber,
                            administratorCode = pay.AdministratorCode,
                            transactionNumber = pay.TransactionNumber,
                            installments = pay.Installments,
                            fraudCheckStatus = pay.FraudCheckStatus,
                            brand = pay.Brand,
                            currency = pay.Currency,
                            isCaptured = pay.IsCaptured,
                            method = pay.Method,
                            bankCode = pay.BankCode,
                            bankBranch = pay.BankBranch,
                            bankAccount = pay.BankAccount,
                            bankCheckNumber = pay.BankCheckNumber,
                            code = pay.Code,
                            authorizationCode = pay.authorizationCode,
                            methodType = pay.methodType
                        };

                        indice += 1;
                    }

                    // date converts strDate from local time to UTC before formatting; at UTC-3,
                    // 10:00 local becomes "...T13:00:00.000Z". payments = new { paymentsFinal }
                    // serializes as "payments":{"paymentsFinal":[...]}, so the array is nested
                    // under a property named after the variable.
                    objFinal = new
                    {
                        id = dav.Id,
                        orderId = dav.OrderId,
                        channelId = dav.ChannelId,
                        clientId = dav.ClientId,
                        status = dav.Status,
                        date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                        operatorId = objeto,
                        payments = new { paymentsFinal },
                    };

                }
                else
                {

                    // The plain payload is chosen when the status is not CANCELED, not exactly
                    // "BILLED" (a case-sensitive match), and is either not "PICKUP_PAID" or has an
                    // empty Invoice.Type. Invoice is read only for PICKUP_PAID, because of
                    // short-circuit evaluation.
                    if (dav.Status.Trim().ToUpper() != "CANCELED" && !dav.Status.Equals("BILLED")
                        && (!dav.Status.Equals("PICKUP_PAID") || string.IsNullOrEmpty(dav.Invoice.Type)))
                    {
                        // This shape carries identifiers, status, date and operator, with no
                        // payments, delivery company or invoice.
                        objFinal = new
                        {
                            id = dav.Id,
                            orderId = dav.OrderId,
                            channelId = dav.ChannelId,
                            clientId = dav.ClientId,
                            status = dav.Status,
                            date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                            operatorId = objeto
                        };
                    }
                    else if (dav.TipoEntrega.Equals(1) || dav.TipoEntrega.Equals(2))
                    {
                        
                        // Reached for CANCELED, BILLED, or PICKUP_PAID with an invoice type, and
                        // only when TipoEntrega is 1 or 2. The invoice payload further needs
                        // LX_PEDIDO_ORIGEM equal to 4, a status other than CANCELED and a
                        // non-empty Invoice.Id.
                        if (dav.LX_PEDIDO_ORIGEM == 4 && dav.Status.Trim().ToUpper() != "CANCELED" && !string.IsNullOrEmpty(dav.Invoice.Id))
                        {
                            // The invoice total is VALOR_TOTAL plus FRETE, so 100 and 15 send 115.
                            // deliveryCode repeats the NF-e electronic key, and currency and
                            // transactionId are sent as empty strings. Invoice and NFE must both
                            // be non-null here.
                            objFinal = new
                            {
                                id = dav.Id,
                                orderId = dav.OrderId,
                                channelId = dav.ChannelId,
                                clientId = dav.ClientId,
                                status = dav.Status,
                                date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                                operatorId = objeto,
                                deliveryCompanyId = dav.BackOfficeId,
                                invoice = new
                                {
                                    id = dav.Invoice.Id,
                                    number = dav.Invoice.Number,
                                    processedAt = FormatDataUTCApi(dav.ProcessedAt),
                                    issueAt = FormatDataUTCApi(dav.Invoice.IssueaAt),
                                    nfe = new
                                    {
                                        serialNumber = dav.NFE.SerialNumber,
                                        eletronicKey = dav.NFE.Eletronickey,
                                        operationNature = dav.NFE.Operation,
                                        autorizationProtocol = dav.NFE.AutorizationProtocol,
                                        observation = dav.NFE.Observation,
                                        link = string.Empty,
                                        xml = dav.NFE.Xml
                                    },
                                    amount = new
                                    {
                                        total = dav.VALOR_TOTAL + dav.FRETE,
                                        currency = "",
                                        transactionId = ""
                                    }
                                },
                                deliveryCode = dav.NFE.Eletronickey
                            };
                        }
                        else
                        {

                            // Covers the remaining TipoEntrega 1 or 2 cases, such as CANCELED or
                            // another LX_PEDIDO_ORIGEM. It adds deliveryCompanyId from
                            // BackOfficeId but no invoice.
                            objFinal = new
                            {
                                id = dav.Id,
                                orderId = dav.OrderId,
                                channelId = dav.ChannelId,
                                clientId = dav.ClientId,
                                status = dav.Status,
                                date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                                operatorId = objeto,
                                deliveryCompanyId = dav.BackOfficeId
                            };
                        }



                    }
                    else
                    {
                        // Covers statuses that failed the plain-payload test when TipoEntrega is
                        // neither 1 nor 2. It has no operator data, and date comes from
                        // FormatDataUTCApi(ProcessedAt) instead of strDate, so the DELIVERY_FAILED
                        // rule above does not apply to it.
                        objFinal = new
                        {
                            clientId = dav.ClientId,
                            orderId = dav.OrderId,
                            channelId = dav.ChannelId,
                            id = dav.Id,
                            status = dav.Status,
                            date = FormatDataUTCApi(dav.ProcessedAt)
                        };
                    }

                }
                // Serialization uses Json.NET's defaults, so property names keep the exact casing
                // given in the anonymous objects.
                objSerialize = JsonConvert.SerializeObject(objFinal);
                // Replaces every "Operator" substring in the JSON text, values included, not just
                // property names. This turns OperatorId and OperatorName inside the nested object
                // into operatorId and operatorName.
                objSerialize =  objSerialize.Replace("Operator", "operator");
                // Basic credentials are the Base64 of ASCII "clientId:senha". Encoding.ASCII
                // writes any non-ASCII character as '?'.
                bytesData = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId.ToString().Trim() + ":" + senha.ToString().Trim()));
                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", bytesData));
                // The body's real Content-Type comes from the StringContent passed to PutAsync.
                // This header is a separate custom header named ContentType.
                httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");
                // A request running longer than one minute ends in a TaskCanceledException. That
                // exception is not an HttpRequestException, so it is handled by the general catch,
                // which records code 1072.
                httpClient.Timeout = TimeSpan.FromMinutes(1);
                httpClient.BaseAddress = new Uri(urlPut);


                // Client and channel ids are lower-cased and the status is upper-cased, while
                // order and fulfillment ids keep their case. For example, "ABC", "Site", 123, 1
                // and "shipped" give "abc/channels/site/orders/123/fulfillments/1/status/SHIPPED".
                urlData = dav.ClientId.ToLower() + "/channels/" + dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id + "/status/" + dav.Status.ToUpper();
                responseMessage = await httpClient.PutAsync(urlData, new StringContent(objSerialize, Encoding.UTF8, "application/json"));

                string msgInfo;
                // On a non-success response, the body is read and a 1070 log is built with the
                // payload, path, body and a summary. The method then falls through to return false
                // at the end.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    msgInfo = string.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS, dav.OrderId, dav.Id);

                    var response = await responseMessage.Content.ReadAsStringAsync();
                                                                                                                                                      
                    var erro = new LogCustomException(1070, "PutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarCompleto, objSerialize, urlData, response, msgInfo, dav.OrderId, dav.Id);
                }

            }
            catch (HttpRequestException)
            {
                // Connection-level failures surfacing as HttpRequestException return false without
                // constructing a log entry.
                return false;
            }
            catch (WebException ex)
            {
                // The message for code 1071 starts with "inicio " followed by the HTTP status name
                // taken from the exception's response.
                string msgInfo = "inicio " + ((HttpWebResponse)ex.Response).StatusCode.ToString();


                var erro = new LogCustomException(1071, "PutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarCompleto, string.Empty, string.Empty, ex.StackTrace, msgInfo, dav.OrderId, dav.Id);

                var response = ex.Response as HttpWebResponse;

                if (response != null)
                {
                    var statuscode = response.StatusCode.ToString();
                }

                return false;
            }
            catch (Exception ex)
            {

                // Covers every other exception, including timeouts and null members of dav. It
                // records code 1072 with the message and stack trace, but with empty payload and
                // path.
                var erro = new LogCustomException(1072, "PutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarCompleto, string.Empty, string.Empty, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
            // Only reached when no exception was thrown, so responseMessage has been assigned by
            // then.
            return responseMessage.IsSuccessStatusCode;
        }

        /// <summary>
        ///  Faturarmentos
        /// </summary>
        public async Task<bool> PutStatusBilledShip(DAV dav)
        {
            HttpClient httpClient = null;
            Util util = null;
            string urlPut = string.Empty;
            string clientId = string.Empty;
            string senha = string.Empty;
            string objSerialize = string.Empty;
            string bytesData = string.Empty;
            string urlData = string.Empty;
            HttpResponseMessage responseMessage;

            try
            {
                util = new Util();
                urlPut =util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                clientId =util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                senha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                // Unlike PutFinalStatus, the DELIVERY_FAILED status does not change the date
                // choice here.
                var strDate = dav.ProcessedAt.HasValue ? Convert.ToDateTime(dav.ProcessedAt) : DateTime.Now;

                if (!urlPut.EndsWith("/"))
                    urlPut += "/";

                httpClient = new HttpClient();

                // This single shape is used for every status: invoice and NF-e data plus the
                // delivery code, with no operator or payments. Invoice and NFE must be non-null,
                // or the failure becomes a 1062 log. The total is VALOR_TOTAL plus FRETE.
                var objFinal = new
                {
                    clientId = dav.ClientId,
                    orderId = dav.OrderId,
                    channelId = dav.ChannelId,
                    id = dav.Id,
                    status = dav.Status,
                    date = FormatDataUTCApi(dav.ProcessedAt),
                    invoice = new
                    {
                        id = dav.Invoice.Id,
                        number = dav.Invoice.Number,
                        processedAt = FormatDataUTCApi(dav.ProcessedAt),
                        issueAt = FormatDataUTCApi(dav.Invoice.IssueaAt),
                        nfe = new
                        {
                            serialNumber = dav.NFE.SerialNumber,
                            eletronicKey = dav.NFE.Eletronickey,
                            operationNature = dav.NFE.Operation,
                            autorizationProtocol = dav.NFE.AutorizationProtocol,
                            observation = dav.NFE.Observation,
                            link = string.Empty,
                            xml = dav.NFE.Xml
                        },
                        amount = new
                        {
                            total = dav.VALOR_TOTAL + dav.FRETE,
                            currency = "",
                            transactionId = ""
                        }
                    },
                    deliveryCode = dav.NFE.Eletronickey
                };


                // No "Operator" replacement is done here, since this payload has no operator
                // fields.
                objSerialize = JsonConvert.SerializeObject(objFinal);

                // The credentials were already trimmed when read, so they are concatenated as they
                // are.
                var bytes = Encoding.ASCII.GetBytes(clientId + ":" + senha);

                bytesData = Convert.ToBase64String(bytes);

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", bytesData));
                httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");
                httpClient.Timeout = TimeSpan.FromMinutes(1);
                httpClient.BaseAddress = new Uri(urlPut);

                // The path has the same form as in PutFinalStatus, ending in /status/ and the
                // upper-cased status.
                urlData = dav.ClientId.ToLower() + "/channels/" + dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id + "/status/" + dav.Status.ToUpper();

                responseMessage = await httpClient.PutAsync(urlData, new StringContent(objSerialize, Encoding.UTF8, "application/json"));

                string msgInfo;

                // On a non-success response, the body is read but no LogCustomException is
                // constructed here. The method returns false at the end.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    msgInfo = string.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS, dav.OrderId, dav.Id);

                    var response = await responseMessage.Content.ReadAsStringAsync();
                }

            }
            catch (HttpRequestException ex)
            {
                // Here HttpRequestException is recorded, with code 1099, the payload, the path and
                // the exception message.
                var erro = new LogCustomException(1099, "PutStatusBilledShip", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarSipFrom, objSerialize, urlData, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
            catch (WebException ex)
            {
                string msgInfo = "inicio " + ((HttpWebResponse)ex.Response).StatusCode.ToString();


                // Code 1061 leaves the payload, path, order id and fulfillment id empty.
                var erro = new LogCustomException(1061, "PutStatusBilledShip", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarSipFrom, string.Empty, string.Empty, ex.StackTrace, msgInfo, "", "");

                var response = ex.Response as HttpWebResponse;

                if (response != null)
                {
                    var statuscode = response.StatusCode.ToString();
                }

                return false;
            }
            catch (Exception ex)
            {

                // Catches everything else, including timeouts and null Invoice or NFE, as code
                // 1062.
                var erro = new LogCustomException(1062, "PutStatusBilledShip", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.FaturarSipFrom, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                return false;
            }
            return responseMessage.IsSuccessStatusCode;
        }

        /// <summary>
        /// Marks a fulfillment as in treatment with a POST to the /treatments endpoint. The status
        /// is sent only in the body, not in the path.
        /// </summary>
        public async Task<bool> AtualizacaoStatusPedidoShipFrom(DAV dav)
        {
            string codFilial = string.Empty;
            string urlPut = string.Empty;
            string clientId = string.Empty;
            string senha = string.Empty;

            string objSerialize = string.Empty;
            string urlData = string.Empty;

            HttpResponseMessage responseMessage;

            try
            {
                Util util = new Util();

                // The branch code is fetched once, then trimmed and lower-cased before being used
                // as the parameter key. The other methods pass it trimmed but with its case
                // unchanged.
                codFilial = util.GetCodigoNomeFilial().COD_FILIAL.Trim().ToLower();
                // The credentials are neither trimmed nor lower-cased, unlike in the other methods.
                // The URL is trimmed and gets a trailing "/" so that urlData appends to the full
                // configured base path.
                urlPut = util.DbGetFxParametroLojaValue("OMS_URL_PUT", codFilial, "").Trim();
                clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", codFilial, "");
                senha = util.DbGetFxParametroLojaValue("OMS_SENHA", codFilial, "");

                if (!urlPut.EndsWith("/"))
                    urlPut += "/";

                // branchCustomerId carries dav.CodigoFilial, which the status payloads do not
                // send.
                var requestModel = new
                {
                    clientId = dav.ClientId,
                    channelId = dav.ChannelId,
                    branchCustomerId = dav.CodigoFilial,
                    orderId = dav.OrderId,
                    id = dav.Id,
                    status = dav.Status,
                    date = FormatDataUTCApi(dav.ProcessedAt)
                };

                objSerialize = JsonConvert.SerializeObject(requestModel);

                // With "ABC", "Site", 123 and 1, the path is
                // "abc/channels/site/orders/123/fulfillments/1/treatments".
                urlData = string.Format("{0}/channels/{1}/orders/{2}/fulfillments/{3}/treatments", dav.ClientId.ToLower(), dav.ChannelId.ToLower(), dav.OrderId, dav.Id);

                var httpClient = new HttpClient();
                var bytes = Encoding.ASCII.GetBytes(clientId + ":" + senha);
                var bytesData = Convert.ToBase64String(bytes);

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", bytesData));
                httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");

                httpClient.Timeout = TimeSpan.FromMinutes(1);

                httpClient.BaseAddress = new Uri(urlPut);

                // This call uses POST, while the status updates use PUT.
                responseMessage = await httpClient.PostAsync(urlData, new StringContent(objSerialize, Encoding.UTF8, "application/json"));

                string msgInfo;

                if (!responseMessage.IsSuccessStatusCode)
                {
                    msgInfo = string.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS);

                    var response = await responseMessage.Content.ReadAsStringAsync();

                    // A reply saying the fulfillment is already in treatment counts as success.
                    // Repeating the call for such a fulfillment returns true without building a
                    // log entry.
                    if (response.Contains("This fulfillment is already in status treatment"))
                        return true;

                    // Other non-success replies build a 1057 log with the payload, path and
                    // response body, and then return false.
                    var erro = new LogCustomException(1057, "AtualizacaoStatusPedidoShipFrom", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.Treatment, objSerialize, urlData, response, msgInfo, "", "");
                }

                // The return sits inside the try block, so every path through this method ends in
                // either this line or a catch.
                return responseMessage.IsSuccessStatusCode;
            }
            catch (HttpRequestException ex)
            {
                // Transport failures are recorded as 1058 with the payload and path that were
                // being sent.
                var erro = new LogCustomException(1058, "AtualizacaoStatusPedidoShipFrom", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.Treatment, objSerialize, urlData, ex.StackTrace, ex.Message, "", "");
                return false;
            }
            catch (WebException ex)
            {
                string msgInfo = "inicio " + ((HttpWebResponse)ex.Response).StatusCode.ToString();
                // As in the other methods, code 1059 carries the status name from the
                // WebException's response.
                var erro = new LogCustomException(1059, "AtualizacaoStatusPedidoShipFrom", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.Treatment, string.Empty, string.Empty, ex.StackTrace, msgInfo, "", "");
                var response = ex.Response as HttpWebResponse;

                if (response != null)
                {
                    var statuscode = response.StatusCode.ToString();
                }

                return false;
            }
            catch (Exception ex)
            {

                // Timeouts and any other errors are recorded as 1060 and return false.
                var erro = new LogCustomException(1060, "AtualizacaoStatusPedidoShipFrom", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.Treatment, string.Empty,
                    string.Empty, ex.StackTrace, ex.Message, "", ""); return false;
            }
        }

        /// <summary>
        /// Parameters are read before the try block, so an exception from Util or from a null
        /// COD_FILIAL is not caught here and faults the returned task.
        /// </summary>
        public async Task<bool> ShipToPutFinalStatus(DAV dav)
        {
            Util util = new Util();
            string urlPut = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string senha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

            // The date is ProcessedAt whenever it has a value; the DELIVERY_FAILED rule of
            // PutFinalStatus is not applied.
            var strDate = dav.ProcessedAt.HasValue ? Convert.ToDateTime(dav.ProcessedAt) : DateTime.Now;

            if (!urlPut.EndsWith("/"))
                urlPut += "/";

            // The using block disposes the client after the response status has been read and the
            // result returned.
            using (var welrofenservice = new HttpClient())
            {
                try
                {
                    var objeto = new
                    {
                        OperatorId = dav.OperatorId,
                        OperatorName = dav.OperatorName
                    };

                    object objFinal;
                    // As in PutFinalStatus, payments are sent only when there is at least one and
                    // the status is not CANCELED.
                    if (dav.Payments.Count > 0 && dav.Status.Trim().ToUpper() != "CANCELED")
                    {
                        object[] paymentsFinal = new object[dav.Payments.Count];

                        int indice = 0;

                        foreach (var pay in dav.Payments)
                        {
                            paymentsFinal[indice] = new
                            {
                                paymentNumber = pay.PaymentNumber,
                                type = pay.Type,
                                amount = pay.Amount,
                                transactionDate = DateTime.Parse(pay.TransactionDate.ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                                creditCardNumber = pay.CreditCardNumber,
                                administratorCode = pay.AdministratorCode,
                                transactionNumber = pay.TransactionNumber,
                                installments = pay.Installments,
                                fraudCheckStatus = pay.FraudCheckStatus,
                                brand = pay.Brand,
                                currency = pay.Currency,
                                isCaptured = pay.IsCaptured,
                                method = pay.Method,
                                bankCode = pay.BankCode,
                                bankBranch = pay.BankBranch,
                                bankAccount = pay.BankAccount,
                                bankCheckNumber = pay.BankCheckNumber,
                                code = pay.Code,
                                authorizationCode = pay.authorizationCode,
                                methodType = pay.methodType
                            };

                            indice += 1;
                        }

                        // As in PutFinalStatus, the payments array ends up nested as
                        // "payments":{"paymentsFinal":[...]}.
                        objFinal = new
                        {
                            id = dav.Id,
                            orderId = dav.OrderId,
                            channelId = dav.ChannelId,
                            clientId = dav.ClientId,
                            status = dav.Status,
                            date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                            operatorId = objeto,
                            payments = new { paymentsFinal }
                        };

                    }
                    else if (dav.Status.Trim().ToUpper() != "CANCELED")
                    {
                        // A status other than CANCELED with no payments gets the plain payload,
                        // with no delivery type or invoice checks.
                        objFinal = new
                        {
                            id = dav.Id,
                            orderId = dav.OrderId,
                            channelId = dav.ChannelId,
                            clientId = dav.ClientId,
                            status = dav.Status,
                            date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                            operatorId = objeto
                        };
                    }
                    else
                    {
                        // Only CANCELED reaches this branch. It adds deliveryCompanyId from
                        // BackOfficeId.
                        objFinal = new
                        {
                            id = dav.Id,
                            orderId = dav.OrderId,
                            channelId = dav.ChannelId,
                            clientId = dav.ClientId,
                            status = dav.Status,
                            date = DateTime.Parse(TimeZoneInfo.ConvertTimeToUtc(strDate, TimeZoneInfo.Local).ToString()).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                            operatorId = objeto,
                            deliveryCompanyId = dav.BackOfficeId
                        };
                    }

                    string objSerialize = JsonConvert.SerializeObject(objFinal);
                    // Lower-cases every "Operator" substring in the JSON, which renames the nested
                    // operator properties.
                    objSerialize = objSerialize.Replace("Operator", "operator");
                    var bytes = Encoding.ASCII.GetBytes(clientId + ":" + senha);

                    string bytesData = Convert.ToBase64String(bytes);
                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", bytesData));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");

                    // No Timeout is set here, so HttpClient's default of 100 seconds applies.
                    welrofenservice.BaseAddress = new Uri(urlPut);

                    string urlData = dav.ClientId.ToLower() + "/channels/" + dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id + "/status/" + dav.Status.ToUpper();
                    var responseMessage = await welrofenservice.PutAsync(urlData, new StringContent(objSerialize, Encoding.UTF8, "application/json"));

                    string msgInfo;

                    // On a non-success response, a 1094 log is built under TipoServico.ShipFrom
                    // with the payload, path and body, and false is returned on the next line.
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        msgInfo = string.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS);

                        var response = await responseMessage.Content.ReadAsStringAsync();

                        var erro = new LogCustomException(1094, "ShipToPutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.ShipFrom, objSerialize, urlData, response, msgInfo, "", "");
                    }
                    return responseMessage.IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    // HttpRequestException returns false without constructing a log entry.
                    return false;
                }
                catch (WebException ex)
                {
                    string msgInfo = "inicio " + ((HttpWebResponse)ex.Response).StatusCode.ToString();

                    // Code 1095 is recorded under TipoServico.ChangePayment, with empty payload
                    // and path.
                    var erro = new LogCustomException(1095, "ShipToPutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.ChangePayment, string.Empty, string.Empty, ex.StackTrace, msgInfo, "", "");

                    var response = ex.Response as HttpWebResponse;

                    if (response != null)
                    {
                        var statuscode = response.StatusCode.ToString();
                    }

                    return false;
                }
                catch (Exception ex)
                {

                    // All other exceptions inside the client block are recorded as 1096 under
                    // TipoServico.ChangePayment and return false.
                    var erro = new LogCustomException(1096, "ShipToPutFinalStatus", dav.PEDIDO, Envio.SIM, TipoEnvio.API, TipoServico.ChangePayment,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message, "", ""); return false;
                }
            }
        }
    }
}
