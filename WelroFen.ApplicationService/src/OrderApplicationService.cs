/*
 * Exchanges fulfillment data between the local store database and an OMS web API over HTTP with
 * Basic authentication, reading URLs and credentials from per-branch parameters through Util.
 * GetFulfillmentList downloads fulfillments for a location and status via GetJSONWebFromOMSService
 * and filters them by payment capture and a failure-status check. CreateDAV then turns each
 * fulfillment into a DAV through OrderRepository and calls PutOrder to send its status back.
 * CancelDAV asks GetStatusOMS for each pending DAV's current OMS status and updates those reported
 * as CANCELED. The remaining methods pass through to repositories for parameters, logs and
 * returns, and most errors are handed to LogCustomException instead of being propagated.
 */
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using FulFillmentList = WelroFen.Core.ViewModels.Order.FulFillmentList;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WelroFen.ApplicationService
{
    public partial class OrderApplicationService
    {
        // Define de qual ambiente o downoload esta configurado
        public bool TypeSolution { get; set; }
        /// <summary>
        /// Plain SQL connection string given to repositories that take one; several methods instead
        /// build repositories with an empty string or with no argument.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Stays empty when the parameterless constructor is used, so BuscaParametro then passes an
        /// empty string as its connection.
        /// </summary>
        private string EntConnection = string.Empty;

        /// <summary>
        /// Leaves ConnectionString null and EntConnection empty, and methods that use either one
        /// receive those values.
        /// </summary>
        public OrderApplicationService()
        {
        }

        /// <summary>
        /// Stores the SQL connection string and derives EntConnection from it. The two are not kept
        /// in step if ConnectionString is later set through its property.
        /// </summary>
        public OrderApplicationService(string connectionString)
        {
            this.ConnectionString = connectionString;
            // Builds an Entity Framework connection string whose metadata resources are named
            // "WelroFenDB", wrapping the plain SQL connection string. BuscaParametro passes this
            // string to the parameter lookup.
            EntConnection = string.Format("metadata=res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl;provider=System.Data.SqlClient;provider connection string=\"{1}\"", "WelroFenDB", connectionString);
        }

        /// <summary>
        /// Returns a store parameter for the current branch, falling back to valor. If the lookup
        /// returns null, the parameter is first inserted with valor through CriarParametro. For
        /// example, with parameter X absent and valor "10", X is created with "10" and "10" is
        /// returned, and a stored empty value also returns valor.
        /// </summary>
        public string BuscaParametro(string nomeParametro, string valor = "")
        {
            var util = new Util();
            // The branch code comes from Util and not from a caller argument, so both the lookup
            // and any insert apply to the branch Util reports.
            string codFilial = util.GetCodigoNomeFilial().COD_FILIAL;
            var parametrovalor = util.DbGetFxParametroLojaValue(nomeParametro, codFilial, string.Empty, EntConnection);

            // Null means the parameter is not stored yet. After it is created the value is reset
            // to empty, so the next check returns the default.
            if (parametrovalor == null)
            {
                CriarParametro(nomeParametro, valor, codFilial);
                parametrovalor = String.Empty;
            }

            if (String.IsNullOrEmpty(parametrovalor))
            {
                return parametrovalor = valor;
            }
            return parametrovalor;
        }

        /// <summary>
        /// Returns the same DataTable as BuscaParametros.
        /// </summary>
        public DataTable BuscaParametroGeral()
        {
            return BuscaParametros();
        }

        /// <summary>
        /// Envio Fulfillments para o OMS
        /// </summary>
        /// <param name="dav"></param>
        /// <returns></returns>
        public async Task<string> PutOrder(DAV dav)
        {
            // Sends a DAV's fulfillment status to the OMS with an HTTP PUT. It returns "True" or
            // "False" from the response's success flag, or the exception message if anything
            // throws. A non-success response is recorded under code 1050 but does not throw.
            Util util = null;

            string omsUrlPut = String.Empty;
            string omsClientId = String.Empty;
            string omsSenha = String.Empty;

            HttpClient webapiservice = null;

            string urlData = String.Empty;
            string json = String.Empty;
            HttpResponseMessage response;

            try
            {
                // Iniciando variaveis internas
                util = new Util();
                // The URL and client id are trimmed and lowercased, and the password is only
                // trimmed so it keeps its case. The branch code is looked up again for each of the
                // three reads.
                omsUrlPut = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsClientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsSenha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                // The trailing slash makes HttpClient append the relative urlData to the base
                // path; without it, URI resolution would replace the last segment of the base.
                if (!omsUrlPut.EndsWith("/"))
                {
                    omsUrlPut = omsUrlPut + "/";
                }

                webapiservice = new HttpClient();

                // This null check comes after the parameter reads and client creation. The thrown
                // exception is caught below, so the caller receives its message as the return
                // string.
                if (dav == null)
                {
                    new LogCustomException(1049, "PutOrder", 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.BeltaroMicrovixSync, string.Empty, string.Empty
                        , "PutOrder Dav esta null"
                        , "PutOrder Dav esta null");

                    throw new Exception("PutOrder Dav esta null");
                }

                // ProcessedAt is sent only when it has a value and the status, upper-cased, is not
                // DELIVERY_FAILED. Otherwise the current local time is used. For example, a null
                // ProcessedAt gives now, and a status of "delivery_failed" with a ProcessedAt also
                // gives now.
                DateTime dtProcessedAt = (!dav.ProcessedAt.HasValue) ? DateTime.Now : dav.Status.ToUpper() == "DELIVERY_FAILED" ? DateTime.Now : Convert.ToDateTime(dav.ProcessedAt);

                var operador = new { Id = dav.OperatorId, Name = dav.OperatorName };

                string hostName = String.Empty;
                try
                {
                    // The host name identifies the point of sale in the pdv object. A DNS failure
                    // leaves it empty and the send goes on.
                    hostName = System.Net.Dns.GetHostName();
                }
                catch (Exception) { }

                var pdv = new { Id = hostName };

                // Converts local time to UTC. The ToString/Parse round trip goes through the
                // current culture's general format, which drops fractions of a second and leaves
                // Kind as Unspecified.
                DateTime dtProcessedAtUtc = System.TimeZoneInfo.ConvertTimeToUtc(dtProcessedAt, TimeZoneInfo.Local);
                dtProcessedAtUtc = DateTime.Parse(dtProcessedAtUtc.ToString());

                // The anonymous object shapes the OMS fulfillment body. processedAt is written
                // with a literal ".000Z", so milliseconds are always zero and the value is marked
                // as UTC.
                json = JsonConvert.SerializeObject(new
                {
                    id = dav.Id, // - A unique id for the fulfillment.
                    orderId = dav.OrderId,// - The fulfillment’s order. It is considered to be an external id as it refers an order in the BackOffice, not the one in Beltaro OMS.                    
                    channelId = dav.ChannelId, // - Channel id.
                    clientId = dav.ClientId, // - Client id for the channel.
                    status = dav.Status, // - Fulfillment’s status.
                    processedAt = dtProcessedAtUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"), // - Date in which the order was actually added to the BackOffice.
                    Operator = operador, // - Entity that represents the user who is operating the Beltaro POS, OMS or both. Usually that will be the seller,                    
                    pdvCode = dav.BackOfficeId,
                    pdv = pdv
                });

                // The member is declared as Operator and lowercased in the serialized text.
                // Replace works on the whole JSON string, not only on the key.
                json = json.Replace("Operator", "operator");

                // The Basic credential is the base64 of "clientId:password" encoded in ASCII, with
                // the client id already lowercased.
                var authenticationBytes = Encoding.ASCII.GetBytes(omsClientId + ":" + omsSenha);
                var credentials = Convert.ToBase64String(authenticationBytes);

                webapiservice.DefaultRequestHeaders.Add("Authorization", String.Format("Basic {0}", credentials));
                // The request body's Content-Type comes from the StringContent passed to PutAsync.
                // This line adds a header literally named ContentType.
                webapiservice.DefaultRequestHeaders.Add("ContentType", "application/json");

                webapiservice.BaseAddress = new Uri(omsUrlPut);

                // The path is relative to omsUrlPut, with client and channel ids lowercased. For
                // example, ClientId "ABC", ChannelId "Site", OrderId "123" and Id "9" give
                // "abc/channels/site/orders/123/fulfillments/9".
                urlData = dav.ClientId.ToLower() + "/channels/" + dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id;

                response = await webapiservice.PutAsync(urlData, new StringContent(json, Encoding.UTF8, "application/json"));

                // A failed status is not thrown. The response body and order identifiers are
                // recorded under code 1050, and the method still returns "False".
                if (!response.IsSuccessStatusCode)
                {
                    var msgInfo = String.Format(" Pedido: {0} OrderId: {1} Status: {2} Situacao_Oms: {3} ", dav.PEDIDO, dav.OrderId, dav.Status, dav.SITUACAO_OMS, dav.OrderId, dav.Id);
                    var contenxt = await response.Content.ReadAsStringAsync();

                    new LogCustomException(1050, "PutOrder", dav.PEDIDO, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.BeltaroMicrovixSync, contenxt, string.Empty
                        , string.Empty
                        , msgInfo, dav.OrderId, dav.Id);
                }
            }
            catch (Exception ex)
            {
                // dav can be null here because the null check above throws into this block, so its
                // fields are read conditionally.
                new LogCustomException(1050, "PutOrder", dav != null ? dav.PEDIDO : 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.BeltaroMicrovixSync, string.Empty, string.Empty
                    , ex.StackTrace
                    , ex.Message, dav?.OrderId, dav?.Id);

                return ex.Message;
            }

            return response.IsSuccessStatusCode.ToString();
        }

        /// <summary>
        /// Retorna a lista de Fullfilments a serem processados
        /// </summary>
        /// <param name="loja"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public FulFillmentList GetFulfillmentList(string loja = "L1", string status = "BILLING")
        {
            // Downloads fulfillments for a location and status and keeps those that pass the
            // filters. It returns null when loja or status is empty or the OMS yields no data, and
            // an empty list when an outer exception occurs. Otherwise it returns a list of the
            // items that passed. An item that fails to deserialize or filter is recorded under
            // code 1002 and skipped.
            FulFillmentList fulFilmentList = null;
            Fulfillment fulFilment = null;
            JToken jsonFulFilmentData = null;

            var util = new Util();
            var omsIndicaFalha = "";

            // Names a status value. When the requested status equals it, an item is kept only if
            // VerificaStatusFail accepts its order id.
            omsIndicaFalha = util.DbGetFxParametroLojaValue("OMS_INDICA_FALHA_DOWNLOAD", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

            try
            {
                if (!String.IsNullOrEmpty(loja) && !String.IsNullOrEmpty(status))
                {
                    // Blocks on the async download. A null result, from missing parameters or a
                    // logged HTTP error, makes the method return null.
                    jsonFulFilmentData = GetJSONWebFromOMSService(loja, status).GetAwaiter().GetResult();

                    var lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);

                    if (jsonFulFilmentData != null && jsonFulFilmentData.Count() > 0)
                    {
                        fulFilmentList = new FulFillmentList();

                        foreach (var item in jsonFulFilmentData)
                        {
                            try
                            {
                                // Read inside the loop, so the flag is fetched once per item.
                                // ".F." is the default, and any value other than ".T." after
                                // trimming and upper-casing turns the capture filter off.
                                string omsPaymentcaptured = util.DbGetFxParametroLojaValue("OMS_PAYMENT_CAPTURED", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), ".F.").Trim().ToUpper();

                                // Some empty objects arrive as empty arrays, and these
                                // replacements turn "key": [] into "key": {} so they deserialize
                                // as objects. They match only the form with one space after the
                                // colon, which is what JToken.ToString's indented output produces.
                                fulFilment = JsonConvert.DeserializeObject<Fulfillment>(item.ToString()
                                    .Replace("\"extensionAttributes\": []", "\"extensionAttributes\": {}")
                                    .Replace("\"totalsRounded\": []", "\"totalsRounded\": {}")
                                    .Replace("\"totalsRoundedDiff\": []", "\"totalsRoundedDiff\": {}")
                                    .Replace("\"PaymentProcessor\": []", "\"PaymentProcessor\": {}").ToString());


                                // Code 9220 records the flag value together with the raw item for
                                // every fulfillment, before any filtering.
                                new LogCustomException(9220, String.Format("omsPaymentCaptured = {0}", omsPaymentcaptured), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos,
                                    TipoServico.BeltaroMicrovixSync, item.ToString(), String.Empty, String.Empty, String.Empty);

                                // When capture is required, a fulfillment is kept only if every
                                // payment has IsCaptured equal to true, and an order with no
                                // payments counts as captured. For example, payments with
                                // IsCaptured true and null are excluded.
                                if (omsPaymentcaptured == ".T.")
                                {
                                    var captured = true;

                                    foreach (var itemPayment in fulFilment.Order.Payments)
                                    {
                                        if (itemPayment.IsCaptured != true)
                                        {
                                            captured = false;
                                        }
                                    }

                                    if (captured)
                                    {
                                        // Applies the same failure-status rule as the non-capture
                                        // branch below.
                                        if (status == omsIndicaFalha)
                                        {
                                            if (lojaPedidoRepository.VerificaStatusFail(fulFilment.OrderId))
                                            {
                                                fulFilmentList.Data.Add(fulFilment);
                                            }
                                        }
                                        else
                                        {
                                            fulFilmentList.Data.Add(fulFilment);
                                        }
                                    }
                                }
                                else
                                {
                                    if (status == omsIndicaFalha)
                                    {
                                        if (lojaPedidoRepository.VerificaStatusFail(fulFilment.OrderId))
                                        {
                                            fulFilmentList.Data.Add(fulFilment);
                                        }
                                    }
                                    else
                                    {
                                        fulFilmentList.Data.Add(fulFilment);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                new LogCustomException(1002, String.Format("GetFulfillmentList(LOJA={0}, STATUS={1})", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync,
                                    item.ToString(), String.Empty,
                                    e.StackTrace, e.Message);
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when loja or status is empty, and the method then returns null.
                    new LogCustomException(1003, String.Format("GetFulfillmentList(LOJA={0}, STATUS={1})", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync, String.Empty, String.Empty,
                            String.Empty, "Parâmetros inválidos");
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1004, String.Format("GetFulfillmentList(LOJA={0}, STATUS={1})", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync, String.Empty, String.Empty,
                    ex.StackTrace, "Erro ao fazer download dos fullfilments -" + ex.Message);

                // An outer failure, such as a Util or repository exception, gives the caller an
                // empty list instead of null.
                return new FulFillmentList();
            }

            return fulFilmentList;
        }

        /// <summary>
        /// Obtem os fullfilments do OMS
        /// </summary>
        /// <param name="loja"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private async Task<JToken> GetJSONWebFromOMSService(string loja, string status)
        {
            // Performs the GET for fulfillments at a location and status and returns the "data"
            // token of the JSON response. It returns null when any of the three OMS parameters is
            // empty, or when the request or parsing throws.
            HttpClient webapiservice = null;
            string urlData = String.Empty;
            JToken jsonConteudo = null;
            JObject jsonJob = null;

            Util util = new Util();

            string omsUrlGet = String.Empty;
            string omsClientId = String.Empty;
            string omsSenha = String.Empty;

            string credentials = String.Empty;

            // Starts as an empty response so the error log can call ToString on it even if the
            // diagnostic GET fails.
            var testeResult = new HttpResponseMessage();

            try
            {
                // Iniciando variaveis internas
                util = new Util();
                omsUrlGet = util.DbGetFxParametroLojaValue("OMS_URL_GET", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsClientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsSenha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                // The password appears in the log as **** when present and as empty when missing.
                if (String.IsNullOrEmpty(omsUrlGet) || String.IsNullOrEmpty(omsClientId) || String.IsNullOrEmpty(omsSenha))
                {
                    new LogCustomException(1005, String.Format("GetJSONWebFromOMSService(LOJA={0}, STATUS={1})", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync, String.Empty, String.Empty,
                           String.Format("OMS_URL_GET: {0} - OMS_CLIENT_ID: {1} - OMS_SENHA:{2}", omsUrlGet, omsClientId, String.IsNullOrEmpty(omsSenha) ? String.Empty : "****"), "Alguns paramêtros estão vazios.");
                    return null;
                }

                if (!omsUrlGet.EndsWith("/"))
                {
                    omsUrlGet = omsUrlGet + "/";
                }

                var authenticationBytes = Encoding.ASCII.GetBytes(omsClientId + ":" + omsSenha);
                credentials = Convert.ToBase64String(authenticationBytes);

                // loja and status go into the path unchanged after the lowercased client id. For
                // example, client id "abc", loja "L1" and status "BILLING" give
                // "abc/fulfillments/locations/L1/status/BILLING".
                urlData = omsClientId + "/fulfillments" + "/locations/" + loja + "/status/" + status;
                webapiservice = new HttpClient();

                webapiservice.DefaultRequestHeaders.Add("Authorization", String.Format("Basic {0}", credentials));
                webapiservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                webapiservice.BaseAddress = new Uri(omsUrlGet);
                // GetStringAsync throws on a non-success status, which moves control to the catch.
                // A response without a data property gives a null token.
                jsonJob = JObject.Parse(await webapiservice.GetStringAsync(urlData));
                jsonConteudo = jsonJob["data"];

            }
            catch (Exception e)
            {
                // webapiservice is still null if the failure happened before it was created. The
                // resulting exception goes to the inner handler, which records code 1006 with the
                // empty testeResult.
                try
                {
                    // Repeats the request synchronously so the status line and headers of the
                    // failed response can be recorded.
                    testeResult = webapiservice.GetAsync(urlData).Result;
                }
                catch (Exception ex)
                {
                    new LogCustomException(1006, String.Format("falha ao obter o HttpResponseMessage testeResult", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync,
                   testeResult.ToString(), urlData.ToString(),
                   ex.StackTrace, "Erro ao fazer Download dos fullfilments: " + ex.Message);
                }

                new LogCustomException(1006, String.Format("GetJSONWebFromOMSService(LOJA={0}, STATUS={1})", loja, status), 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync,
                    testeResult.ToString(), urlData.ToString(),
                    e.StackTrace, "Erro ao fazer Download dos fullfilments: " + e.Message);
            }

            return jsonConteudo;
        }

        /// <summary>
        /// Obtem os status de pendentes do orders
        /// </summary>
        /// <returns></returns>
        public List<PendingDAV> GetPendingDAV()
        {
            // Reads pending DAVs through a repository built with an empty connection string, not
            // with ConnectionString.
            PendingDavRepository pendingDavRepository = new PendingDavRepository("");

            var pendingDav = pendingDavRepository.GetPendingDav();

            return pendingDav;
        }

        /// <summary>
        /// Cancela o DAV de acordo com a busca por status dos Fulfillment no OMS
        /// </summary>
        /// <param name="pendingDav"></param>
        /// <returns></returns>
        public List<PendingDAV> CancelDAV(List<PendingDAV> pendingDav)
        {
            // The status lookup runs for the whole list first. GetStatusOMS sets statusOms on the
            // same PendingDAV objects and returns that list, so the list returned below carries
            // those statuses.
            var pendingDavOms = GetStatusOMS(pendingDav);

            foreach (var item in pendingDavOms.GetAwaiter().GetResult())
            {
                // Only a trimmed status of exactly CANCELED triggers cancellation. Items without a
                // status, such as those left after a lookup failure, are skipped.
                if (item.statusOms != null && item.statusOms.Trim() == "CANCELED")
                {
                    new LogCustomException(1011, "INTEGRAÇÃO PEDIDO CANCELADO OMS", 0, Envio.Nenhum,
                        TipoEnvio.DownloadPedidos, TipoServico.CancelarDAV, item.ToString(), string.Empty,
                        string.Empty,
                        string.Format(" PEDIDO PDV: {0}, ORDER_ID: {1}, FULFILLMENT_ID: {2}, STATUS_OMS: {3}, CHANNEL_ID: {4}",
                            item.pedido.ToString(), item.orderId, item.fulfillmentId, item.statusOms, item.channelId));
                    // executa o cancelamento do DAV
                    PendingDavRepository pendingDavRepository = new PendingDavRepository("");
                    // A new repository, also built with an empty connection string, is created for
                    // each canceled item.
                    pendingDavRepository.UpdatePendingDAV(item);
                }
            }

            return pendingDav;
        }

        /// <summary>
        /// Verifica o status no OMS
        /// </summary>
        /// <param name="pendingDavList"></param>
        /// <returns></returns>
        public async Task<List<PendingDAV>> GetStatusOMS(List<PendingDAV> pendingDavList)
        {
            // Sets statusOms for each pending DAV by fetching its fulfillment from the OMS. Any
            // exception, whether from a parameter read, a null id, an HTTP error or
            // deserialization, ends the loop without a log entry. Items after the failing one then
            // keep their previous statusOms, and the list is returned in every case.
            Util util = null;

            string omsUrlGet = String.Empty;
            string omsClientId = String.Empty;
            string omsSenha = String.Empty;

            HttpClient webApiService = null;

            try
            {
                // Iniciando variaveis internas
                util = new Util();
                omsUrlGet = util.DbGetFxParametroLojaValue("OMS_URL_GET", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsClientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                omsSenha = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

                if (!omsUrlGet.EndsWith("/"))
                {
                    omsUrlGet = omsUrlGet + "/";
                }

                var authenticationBytes = Encoding.ASCII.GetBytes(omsClientId + ":" + omsSenha);
                var credentials = Convert.ToBase64String(authenticationBytes);

                foreach (var item in pendingDavList)
                {
                    // A new client is created and disposed for each item, and the shared
                    // credential header is added to each one.
                    using (webApiService = new HttpClient())
                    {
                        webApiService.DefaultRequestHeaders.Add("Authorization", String.Format("Basic {0}", credentials));
                        webApiService.DefaultRequestHeaders.Add("ContentType", "application/json");
                        webApiService.BaseAddress = new Uri(omsUrlGet);
                        // The channel id is lowercased and the order and fulfillment ids are
                        // trimmed. For example, client "abc", channel "Site", order " 123" and
                        // fulfillment "9 " give "abc/channels/site/orders/123/fulfillments/9".
                        var url = omsClientId.ToLower() + "/channels/" + item.channelId.ToLower() + "/orders/" + item.orderId.Trim() + "/fulfillments/" + item.fulfillmentId.Trim();
                        var returnOMS = await webApiService.GetStringAsync(url); // Executa Get na URL informada

                        // The raw response text is used, so the replacements cover both the spaced
                        // and the compact form of each empty-array key.
                        Fulfillment fulFilment = JsonConvert.DeserializeObject<Fulfillment>(returnOMS.ToString()
                            .Replace("\"extensionAttributes\": []", "\"extensionAttributes\": {}")
                            .Replace("\"totalsRounded\": []", "\"totalsRounded\": {}")
                            .Replace("\"totalsRoundedDiff\": []", "\"totalsRoundedDiff\": {}").ToString()
                            .Replace("\"extensionAttributes\":[]", "\"extensionAttributes\":{}")
                            .Replace("\"totalsRounded\":[]", "\"totalsRounded\":{}")
                            .Replace("\"totalsRoundedDiff\":[]", "\"totalsRoundedDiff\":{}").ToString());

                        item.statusOms = fulFilment.Status.Trim();
                    }
                }
            }
            catch (Exception)
            {

            }

            return pendingDavList;
        }

        /// <summary>
        /// Cria uma lista de bojetos de DAV´s
        /// </summary>
        /// <param name="fulFilmentList"></param>
        /// <returns></returns>
        public string CreateDAV(FulFillmentList fulFilmentList)
        {
            // Converts each fulfillment into a DAV and sends its status to the OMS. A failure on
            // one item is recorded under code 1009 with its OMS key, and the loop continues. The
            // returned count covers items whose creation and PutOrder call completed the try
            // block.
            DAV dav = null;

            OrderRepository pedidoRepository = null;
            int quantidadeProcessa = 0;
            string pedidoOms = string.Empty;

            try
            {
                pedidoRepository = new OrderRepository("");

                foreach (Fulfillment item in fulFilmentList.Data)
                {
                    try
                    {
                        // Concatenates order id and fulfillment id with no separator for log
                        // messages only. For example, "123" and "9" give "1239".
                        pedidoOms = item.OrderId.Trim() + item.Id.Trim();

                        // Contains is case-sensitive and matches anywhere in Type, so any type
                        // holding the substring SHIPMENT takes the ship-from path, and every other
                        // type goes to CreateDav.
                        if (item.Type.Contains("SHIPMENT"))
                        {
                            dav = pedidoRepository.CreateDavShipFrom(item);
                        }
                        else
                        {
                            dav = pedidoRepository.CreateDav(item);
                        }

                        // The returned task is not awaited. PutOrder catches its own errors, and
                        // quantidadeProcessa does not depend on its outcome.
                        PutOrder(dav);
                        quantidadeProcessa++;
                    }
                    catch (Exception e)
                    {
                        new LogCustomException(1009, "CreateDAV", 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.CreateDAV, item.ToString(), String.Empty,
                            ExceptionExtension.GetCompleteExceptionMessage(e), String.Format("Pedido OMS: {0} ", pedidoOms) + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached if fulFilmentList or its Data is null or the repository constructor
                // throws. The count processed so far is recorded with code 1008.
                new LogCustomException(1008, "CreateDAV", 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.CreateDAV, String.Empty, String.Empty,
                    ExceptionExtension.GetCompleteExceptionMessage(e), String.Format("Fulfillments processados: {0} ", quantidadeProcessa) + e.Message);
            }

            return quantidadeProcessa + " processo(s) realizado(s) com sucesso";
        }

        /// <summary>
        /// Cria uma lista de bojetos de DAV´s
        /// </summary>
        /// <param name="fulFilmentList"></param>
        /// <returns></returns>
        public string CreateDAV(VelviTix.Core.ViewModels.Conector.PedidosConector fulFilmentList)
        {
            // Same flow for connector orders: each Pedido is passed to OrderRepository.CreateDav
            // and counted, and no status is sent to the OMS here.
            OrderRepository pedidoRepository = null;
            int quantidadeProcessa = 0;
            string pedidoOms = string.Empty;

            try
            {
                pedidoRepository = new OrderRepository("");

                foreach (var item in fulFilmentList.Pedidos)
                {
                    try
                    {
                        // The log key joins ID_PEDIDO_ORIGEM and ID_ENTREGA_ORIGEM, both trimmed,
                        // with no separator.
                        pedidoOms = item.Cabecalho.ID_PEDIDO_ORIGEM.Trim() + item.Cabecalho.ID_ENTREGA_ORIGEM.Trim();

                        pedidoRepository.CreateDav(item);

                        quantidadeProcessa++;
                    }
                    catch (Exception e)
                    {
                        new LogCustomException(1009, "CreateDAVConector", 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.CreateDAV, item.ToString(), String.Empty,
                            ExceptionExtension.GetCompleteExceptionMessage(e), String.Format("Pedido OMS: {0} ", pedidoOms) + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                new LogCustomException(1008, "CreateDAVConector", 0, Envio.Nenhum, TipoEnvio.ConfirmaEnvio, TipoServico.CreateDAV, String.Empty, String.Empty,
                    ExceptionExtension.GetCompleteExceptionMessage(e), String.Format("Fulfillments processados: {0} ", quantidadeProcessa) + e.Message);
            }

            return quantidadeProcessa + " processo(s) realizado(s) com sucesso";
        }

        /// <summary>
        /// Organiza os fulfillments, colocando o nome a invee do código, flat itens
        /// </summary>
        /// <param name="fulFilmentList"></param>
        /// <returns></returns>
        public FulFillmentList OrganizeFulfilment(FulFillmentList fulFilmentList)
        {
            // Replaces country codes with names from GetNomePais on three addresses, turning null
            // countries into empty strings. It also copies the Value of each Items entry into
            // ItemsT. One try covers the whole list, so an exception, for example from a null
            // Shipment, stops at that fulfillment, leaves later ones unchanged and still returns
            // the list.
            try
            {
                OrderRepository pedidoRepository = new OrderRepository(ConnectionString);

                foreach (var fulFilment in fulFilmentList.Data)
                {
                    fulFilment.Order.BillingAddress.Country = (fulFilment.Order.BillingAddress.Country != null) ? pedidoRepository.GetNomePais(fulFilment.Order.BillingAddress.Country) : String.Empty;
                    fulFilment.Order.Customer.Addresses.Billing.Country = (fulFilment.Order.Customer.Addresses.Billing.Country != null) ? pedidoRepository.GetNomePais(fulFilment.Order.Customer.Addresses.Billing.Country) : String.Empty;
                    fulFilment.Shipment.Address.Country = (fulFilment.Shipment.Address.Country != null) ? pedidoRepository.GetNomePais(fulFilment.Shipment.Address.Country) : String.Empty;

                    List<ItemFulfillment> itemsT = new List<ItemFulfillment>();

                    foreach (var item in fulFilment.Items)
                    {
                        ItemFulfillment itemFulfilment = new ItemFulfillment();
                        itemFulfilment = item.Value;
                        itemsT.Add(itemFulfilment);
                    }
                    // ItemsT is rebuilt on each call, in the enumeration order of Items.
                    fulFilment.ItemsT = itemsT;
                }
            }
            catch (Exception e)
            {
                new LogCustomException(1007, "OrganizeFulfilment", 0, Envio.Nenhum, TipoEnvio.DownloadPedidos, TipoServico.BeltaroMicrovixSync, String.Empty, fulFilmentList.ToString(),
                    e.StackTrace, e.Message);
            }
            return fulFilmentList;
        }

        /// <summary>
        /// Faz a consulta dos log´s.
        /// </summary>
        /// <returns></returns>
        public object ConsultaLog(string connection)
        {
            // The connection string is passed on each call instead of coming from
            // ConnectionString.
            return new LojaPedidoRepository().ConsultaLog(connection);
        }

        /// <summary>
        /// Limpa os log´s
        /// </summary>
        /// <returns></returns>
        public object LimparLog(string connection)
        {
            // Also takes its connection string per call, like ConsultaLog.
            return new LojaPedidoRepository().LimparLog(connection);
        }


        /// <summary>
        /// Pega os Pedidos ou se for reversa pega pelo caminho inverso.
        /// </summary>
        /// <param name="codigoFilial"></param>
        /// <param name="changeVersion"></param>
        public List<DAV> GetOmsPedido(string codigoFilial, long changeVersion)
        {
            // Builds the repository without a connection string and passes the branch code and
            // change version straight through.
            return new LojaPedidoRepository().GetOmsPedido(codigoFilial, changeVersion);
        }

        /// <summary>
        /// Retorno de Exeções Customizadas
        /// </summary>
        /// <param name="codigoFilial"></param>
        /// <param name="changeVersion"></param>
        /// <returns></returns>
        public List<ReturnException> GetOmsReturnException(string codigoFilial, long changeVersion)
        {
            // Calls LoadOMSReturns and then GetOMSReturns on the same repository instance, and
            // returns the list from the second call.
            var exceptionRepository = new ExceptionRepository(ConnectionString);
            exceptionRepository.LoadOMSReturns();
            return exceptionRepository.GetOMSReturns();
        }

        /// <summary>
        /// Inserts a parameter for the given branch. BuscaParametro calls this when its lookup
        /// returns null.
        /// </summary>
        public void CriarParametro(string nomeParametro, string valor, string filial)
        {
            var lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);
            lojaPedidoRepository.InserirParametro(nomeParametro, valor, filial);
        }

        public DataTable BuscaParametros()
        {
            // Uses ConnectionString, so it receives null after the parameterless constructor.
            var lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);
            return lojaPedidoRepository.BuscarParametros();
        }

        public void AlterarParametro(string nomeParametro, string valor, string codigoFilial)
        {
            var lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);
            // Updates an existing parameter for the given branch through the repository built from
            // ConnectionString.
            lojaPedidoRepository.AlteracaoParametro(nomeParametro, valor, codigoFilial);
        }

        /// <summary>
        /// Teste Pedido
        /// </summary>
        /// <param name="codigoFilial"></param>
        /// <param name="changeVersion"></param>
        /// <param name="pedido"></param>
        public List<DAV> GetOmsPedido(string codigoFilial, long changeVersion, string pedido)
        {
            // Makes the same repository call as the two-argument overload and returns its result.
            return new LojaPedidoRepository().GetOmsPedido(codigoFilial, changeVersion);
        }

    }

}
