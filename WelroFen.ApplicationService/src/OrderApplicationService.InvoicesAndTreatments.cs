/*
 * Reports return and exchange exceptions for an order fulfillment to a remote order-management
 * HTTP API and attaches fiscal invoices to that fulfillment. Every call reads its endpoint URLs
 * and client credentials from per-branch parameters through Util, sends JSON with a Basic
 * Authorization header, and logs failures through LogCustomException instead of throwing. A
 * successful exception POST triggers a read-modify-write cycle: the fulfillment document is
 * fetched from the GET endpoint, a return invoice built from the branch's NF record for the ticket
 * is appended, and the whole document is PUT back. Sale invoices carried on a DAV follow the same
 * GET-append-PUT path, and treatments are opened by POST and then marked processed by PUT, both
 * built from ReturnException rows. The methods share no fields; they are linked only through the
 * database and the remote fulfillment state.
 */
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using VelviTix.Core.ViewModels.Order;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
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

        /// <summary>
        /// Posts an exception of the given type for dav's fulfillment and returns true only when
        /// the POST gets a success status. Any exception, including one from parameter lookup or
        /// URL building, is logged and turns into false.
        /// </summary>
        public async Task<bool> PostException(DAV dav, string type, bool geraCredito = true)
        {
            Util util = new Util();
            // The POST base URL and the client id are lowercased, so the client id is lowercase
            // both in the credentials and in the request path.
            var baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_POST", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();
            // The flag is 1 only when the stored parameter, after trimming, is exactly ".T."; any
            // other value, including an empty or missing one, gives 0.
            int atualizaReturn = util.DbGetFxParametroLojaValue("OMS_ATUALIZA_RETURN", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim() == ".T." ? 1 : 0;

            // When dav has no processing time, the current local time is used as the placement
            // time.
            DateTime processedAt = !dav.ProcessedAt.HasValue ? DateTime.Now : Convert.ToDateTime(dav.ProcessedAt);


            // A trailing slash makes the relative path below resolve under the last segment of the
            // base URL instead of replacing it; for example, ".../api" plus "c1/channels/..."
            // would otherwise drop "api".
            if (!baseAddress.EndsWith("/"))
            {
                baseAddress = baseAddress + "/";
            }

            using (var welrofenservice = new HttpClient())
            {
                try
                {
                    // The credit amount is the cancelled value when one is set, or else total plus
                    // freight. For example, VALOR_CANCELADO 0, VALOR_TOTAL 100 and FRETE 15 give
                    // 115, while VALOR_CANCELADO 40 gives 40 whatever the total is.
                    dynamic instruction = new
                    {
                        amount = (dav.VALOR_CANCELADO == 0 ? dav.VALOR_TOTAL + dav.FRETE : dav.VALOR_CANCELADO),
                        code = "GIFTCARD",
                        shippingCost = dav.FRETE,
                        totalPrice = dav.VALOR_TOTAL
                    };

                    // When geraCredito is false, instruction is serialized as a JSON null rather
                    // than left out. placedAt converts the local processing time to UTC and
                    // formats it with a literal ".000Z", so milliseconds are always sent as zero.
                    dynamic dados = new
                    {
                        clientId = dav.ClientId,
                        channelId = dav.ChannelId,
                        orderId = dav.OrderId,
                        fulfillmentId = dav.Id,
                        type = type.ToLower(),
                        origin = "REFUND",
                        instruction = geraCredito ? instruction : null,
                        atualizaReturn = atualizaReturn,
                        deliveryFees = dav.OUTRAS_DESPESAS_ITENS,
                        placedAt = (DateTime.Parse(System.TimeZoneInfo.ConvertTimeToUtc(processedAt, TimeZoneInfo.Local).ToString())).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'"),
                    };

                    string data = JsonConvert.SerializeObject(dados);
                    // The credentials are "clientId:senha" encoded as ASCII and then Base64, as
                    // HTTP Basic authentication requires.
                    var authenticationString = $"{clientId}:{senhaId}";

                    var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));

                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", base64EncodedAuthenticationString));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");

                    welrofenservice.BaseAddress = new Uri(baseAddress);
                    // The client and channel segments are lowercased, while the order and
                    // fulfillment ids go in as they are. The last segment is the same lowercased
                    // type that is sent in the body.
                    var urlData = dav.ClientId.ToLower() + "/channels/" + dav.ChannelId.ToLower() + "/orders/" + dav.OrderId + "/fulfillments/" + dav.Id + "/" + type.ToLower();
                    HttpResponseMessage responseMessage = await welrofenservice.PostAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));
                    // On failure, the request body, the path, the response text and an order
                    // summary are recorded before the method returns false below.
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string msgInfo = $" Pedido: {dav.PEDIDO} OrderId: {dav.OrderId} Status: {dav.Status} Situacao_Oms: {dav.SITUACAO_OMS} ";
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        LogCustomException log = new LogCustomException(1250, "PostException", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, data, urlData, details, msgInfo);
                    }

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        // The invoice attachment is started without being awaited, so its outcome
                        // and any errors it logs do not change this method's return value.
                        PutInvoiceException(dav);
                    }

                    return responseMessage.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    // The stack trace and message are logged with empty body and URL fields, since
                    // the failure may come before either is built.
                    LogCustomException log = new LogCustomException(1251, "PostException", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                    return false;
                }

            }


        }




        /// <summary>
        /// Appends the return invoice from the branch's NF record for the ticket to the fulfillment
        /// fetched from the API, then PUTs the whole fulfillment back. It never throws to the
        /// caller: errors are caught and logged, and when no usable NF record exists nothing is
        /// sent and nothing is logged.
        /// </summary>
        public async void PutInvoiceException(DAV dav = null, string channel = null, string order = null, string idFulfillment = null, string ticket = null)
        {
            Invoices invoice = null;
            Util util = new Util();
            Invoices.Invoice myInvoice = new Invoices.Invoice();
            var baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();
            var gurlData = util.DbGetFxParametroLojaValue("OMS_URL_GET", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();



            // When dav is given, its fields take precedence and the loose channel, order,
            // fulfillment and ticket arguments are ignored.
            string canalId = dav == null ? channel : dav.ChannelId;
            string orderId = dav == null ? order : dav.OrderId;
            string fulfillmentId = dav == null ? idFulfillment : dav.Id;
            string ticketException = dav == null ? ticket : dav.Ticket;


            try
            {
                // The NF rows are looked up by branch code and exception ticket.
                var nfe = util.DbGetFxOmsNfException(util.GetCodigoNomeFilial().COD_FILIAL.Trim(), ticketException);
                // The method goes on only when at least one row exists and the first row has a
                // non-empty electronic key; in every other case the method ends without any HTTP
                // call.
                if (nfe != null && nfe.Count > 0 && !string.IsNullOrEmpty(nfe.FirstOrDefault()["INVOICE_NFE_ELETRONICKEY"].ToString()))
                {
                    var httpClient = new HttpClient();

                    if (!gurlData.EndsWith("/"))
                    {
                        gurlData += "/";
                    }


                    // The Basic credential is built once and reused for both the GET and the PUT.
                    var senha = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senhaId));
                    var urlData = gurlData + clientId + "/channels/" + canalId + "/orders/" + orderId + "/fulfillments/" + fulfillmentId;


                    httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", senha));
                    httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");
                    httpClient.BaseAddress = new Uri(gurlData);
                    // The fulfillment is fetched synchronously. An empty extensionAttributes array
                    // is rewritten to an empty object before deserializing, so the field is read
                    // as an object. The replacement only matches the exact text with one space
                    // after the colon.
                    invoice = JsonConvert.DeserializeObject<Invoices>(httpClient.GetStringAsync(urlData).GetAwaiter().GetResult().ToString().Replace("\"extensionAttributes\": []", "\"extensionAttributes\": {}").ToString());

                    // The loop body always reads the first row and ends with break, so at most one
                    // return invoice is appended whatever the row count is.
                    foreach (var nfce in nfe)
                    {
                        myInvoice.type = "return";
                        myInvoice.id = nfe.FirstOrDefault()["INVOICE_NFE_ELETRONICKEY"].ToString().Trim();
                        myInvoice.number = nfe.FirstOrDefault()["INVOICE_NUMBER"].ToString().Trim();
                        // processedAt is the current time, while issuedAt comes from the row. The
                        // direct DateTime cast throws when that column is null in the database,
                        // and the catch below then logs the error.
                        myInvoice.processedAt = FormatDataUTCApi(DateTime.Now);
                        myInvoice.issuedAt = FormatDataUTCApi((DateTime)nfe.FirstOrDefault()["INVOICE_NFE_ISSUEDAT"]);
                        myInvoice.nfe.authorizationProtocol = nfe.FirstOrDefault()["INVOICE_NFE_AUTORIZATION_PROTOCOL"].ToString().Trim();
                        myInvoice.nfe.serialNumber = nfe.FirstOrDefault()["INVOICE_NFE_SERIALNUMBER"].ToString().Trim();
                        myInvoice.nfe.eletronicKey = nfe.FirstOrDefault()["INVOICE_NFE_ELETRONICKEY"].ToString().Trim();
                        myInvoice.nfe.operation = nfe.FirstOrDefault()["INVOICE_NFE_OPERATION"].ToString().Trim();
                        myInvoice.nfe.observation = nfe.FirstOrDefault()["INVOICE_NFE_OBSERVATION"].ToString().Trim();
                        myInvoice.nfe.invoicePdf = string.Empty;
                        myInvoice.nfe.invoiceXml = nfe.FirstOrDefault()["INVOICE_NFE_XML"].ToString().Trim();
                        // The invoice is added to the fetched document's existing list, so the PUT
                        // body carries the prior invoices plus this one.
                        invoice.invoices.Add(myInvoice);
                        break;
                    }

                    using (var welrofenservice = new HttpClient())
                    {
                        if (!baseAddress.EndsWith("/"))
                        {
                            baseAddress = baseAddress + "/";
                        }


                        // The PUT path is rebuilt from the channel, order and fulfillment ids
                        // returned by the GET, not from the values chosen above.
                        urlData = gurlData + clientId + "/channels/" + invoice.channelId + "/orders/" + invoice.orderId + "/fulfillments/" + invoice.id;

                        welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", senha));
                        welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                        welrofenservice.BaseAddress = new Uri(baseAddress);


                        // The body is the complete fetched fulfillment document, so the fields
                        // read in the GET are sent back unchanged.
                        string data = JsonConvert.SerializeObject(invoice);
                        HttpResponseMessage responseMessage = await welrofenservice.PutAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));
                        // The summary text fills each of its labels from orderId, fulfillmentId
                        // and the ticket as written; the stored order number argument is 0.
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            string msgInfo = $" Pedido: {orderId} OrderId: {orderId} Status: {fulfillmentId} Situacao_Oms: {ticketException} ";
                            string details = await responseMessage.Content.ReadAsStringAsync();
                            LogCustomException log = new LogCustomException(2001, "PutInvoiceException", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_PUT, data, urlData, details, msgInfo);
                        }

                        return;
                    }
                }




            }
            catch (Exception ex)
            {
                // Errors from the lookup, the GET, deserialization or the PUT all end here and are
                // logged.
                LogCustomException log = new LogCustomException(2000, "PutInvoiceException", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_PUT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
            }

        }



        /// <summary>
        /// Attaches the sale, CF and donation invoices carried on dav to its fulfillment, skipping
        /// the kind already named by dav.Invoice.Type. When dav is null nothing is sent, so the
        /// channel, order, idFulfillment and ticket parameters are never used; dav's values are
        /// used instead.
        /// </summary>
        public async void PutInvoices(DAV dav = null, string channel = null, string order = null, string idFulfillment = null, string ticket = null)
        {
            bool isMark = true;
            bool processDFE = false;
            bool processCF = false;
            bool processNFCE = false;
            // isMark is false when there is no dav or when none of the three invoice ids is set,
            // so nothing below is sent.
            if (dav == null || (string.IsNullOrEmpty(dav.InvoiceDFEVenda.Id) && string.IsNullOrEmpty(dav.InvoiceCFVenda.Id) && string.IsNullOrEmpty(dav.InvoiceNFEDoacao.Id)))
            {
                isMark = false;
            }

            // Each kind is sent only when its id is set and it is not the kind already held in
            // dav.Invoice.Type. For example, with Type "DFE_VENDA" and both DFE and CF ids set,
            // only the CF invoice is added.
            if (isMark && dav.Invoice.Type != "DFE_VENDA" && !string.IsNullOrEmpty(dav.InvoiceDFEVenda.Id))
            {
                processDFE = true;
            }

            if (isMark && dav.Invoice.Type != "CF_VENDA" && !string.IsNullOrEmpty(dav.InvoiceCFVenda.Id))
            {
                processCF = true;
            }

            if (isMark && dav.Invoice.Type != "NFE_DOACAO" && !string.IsNullOrEmpty(dav.InvoiceNFEDoacao.Id))
            {
                processNFCE = true;
            }
            // The && binds tighter than ||, but processCF and processNFCE already require isMark,
            // so the block runs exactly when isMark holds and at least one kind was selected.
            if (isMark && processDFE || processCF || processNFCE)
            {
                Util util = new Util();
                Invoices invoice = null;
                Invoices.Invoice myDFE = new Invoices.Invoice();
                Invoices.Invoice myCF = new Invoices.Invoice();
                Invoices.Invoice myNFCE = new Invoices.Invoice();
                var baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();
                string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();
                var gurlData = util.DbGetFxParametroLojaValue("OMS_URL_GET", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();


                // dav is never null here, so these always take dav's values.
                string canalId = dav == null ? channel : dav.ChannelId;
                string orderId = dav == null ? order : dav.OrderId;
                string fulfillmentId = dav == null ? idFulfillment : dav.Id;
                string ticketException = dav == null ? ticket : dav.Ticket;


                try
                {
                    var httpClient = new HttpClient();

                    if (!gurlData.EndsWith("/"))
                    {
                        gurlData += "/";
                    }

                    var senha = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senhaId));
                    var urlData = gurlData + clientId + "/channels/" + canalId + "/orders/" + orderId + "/fulfillments/" + fulfillmentId;

                    httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", senha));
                    httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");
                    httpClient.BaseAddress = new Uri(gurlData);
                    // The same fetch and extensionAttributes rewrite as in PutInvoiceException: a
                    // synchronous GET of the current fulfillment document, which the invoices
                    // below are added to.
                    invoice = JsonConvert.DeserializeObject<Invoices>(httpClient.GetStringAsync(urlData).GetAwaiter().GetResult().ToString().Replace("\"extensionAttributes\": []", "\"extensionAttributes\": {}").ToString());

                    // Every selected kind is sent with type "sale"; its fiscal fields come from
                    // the matching DFEVenda, CFVenda or NFEDoacao object on dav.
                    if (processDFE)
                    {
                        myDFE.type = "sale";
                        myDFE.id = dav.InvoiceDFEVenda.Id.Trim();
                        myDFE.number = dav.InvoiceDFEVenda.Number.ToString().Trim();
                        myDFE.processedAt = FormatDataUTCApi(DateTime.Now);
                        // IssueaAt.Value and the Trim calls throw when the issue date or a fiscal
                        // field is missing; the catch below logs this and nothing is sent.
                        myDFE.issuedAt = FormatDataUTCApi(dav.InvoiceDFEVenda.IssueaAt.Value);
                        myDFE.nfe.serialNumber = dav.DFEVenda.SerialNumber.Trim();
                        myDFE.nfe.eletronicKey = dav.DFEVenda.Eletronickey.Trim();
                        myDFE.nfe.operation = dav.DFEVenda.Operation.Trim();
                        myDFE.nfe.authorizationProtocol = dav.DFEVenda.AutorizationProtocol.Trim();
                        myDFE.nfe.observation = dav.DFEVenda.Observation.Trim();
                        myDFE.nfe.invoiceXml = dav.DFEVenda.Xml;
                        myDFE.nfe.invoicePdf = string.Empty;
                        invoice.invoices.Add(myDFE);
                    }

                    if (processCF)
                    {
                        myCF.type = "sale";
                        myCF.id = dav.InvoiceCFVenda.Id.Trim();
                        myCF.number = dav.InvoiceCFVenda.Number.ToString().Trim();
                        myCF.processedAt = FormatDataUTCApi(DateTime.Now);
                        myCF.issuedAt = FormatDataUTCApi(dav.InvoiceCFVenda.IssueaAt.Value);
                        myCF.nfe.serialNumber = dav.CFVenda.SerialNumber.Trim();
                        myCF.nfe.eletronicKey = dav.CFVenda.Eletronickey.Trim();
                        myCF.nfe.operation = dav.CFVenda.Operation.Trim();
                        myCF.nfe.authorizationProtocol = dav.CFVenda.AutorizationProtocol.Trim();
                        myCF.nfe.observation = dav.CFVenda.Observation.Trim();
                        myCF.nfe.invoiceXml = dav.CFVenda.Xml;
                        myCF.nfe.invoicePdf = string.Empty;
                        invoice.invoices.Add(myCF);
                    }

                    // The donation invoice is also typed "sale" and is taken from the NFEDoacao
                    // fields.
                    if (processNFCE)
                    {
                        myNFCE.type = "sale";
                        myNFCE.id = dav.InvoiceNFEDoacao.Id.Trim();
                        myNFCE.number = dav.InvoiceNFEDoacao.Number.ToString().Trim();
                        myNFCE.processedAt = FormatDataUTCApi(DateTime.Now);
                        myNFCE.issuedAt = FormatDataUTCApi(dav.InvoiceNFEDoacao.IssueaAt.Value);
                        myNFCE.nfe.serialNumber = dav.NFEDoacao.SerialNumber.Trim();
                        myNFCE.nfe.eletronicKey = dav.NFEDoacao.Eletronickey.Trim();
                        myNFCE.nfe.operation = dav.NFEDoacao.Operation.Trim();
                        myNFCE.nfe.authorizationProtocol = dav.NFEDoacao.AutorizationProtocol.Trim();
                        myNFCE.nfe.observation = dav.NFEDoacao.Observation.Trim();
                        myNFCE.nfe.invoiceXml = dav.NFEDoacao.Xml;
                        myNFCE.nfe.invoicePdf = string.Empty;
                        invoice.invoices.Add(myNFCE);
                    }


                    using (var welrofenservice = new HttpClient())
                    {
                        if (!baseAddress.EndsWith("/"))
                        {
                            baseAddress = baseAddress + "/";
                        }

                        // The PUT path uses the ids from the fetched document, as in
                        // PutInvoiceException.
                        urlData = gurlData + clientId + "/channels/" + invoice.channelId + "/orders/" + invoice.orderId + "/fulfillments/" + invoice.id;

                        welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", senha));
                        welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                        welrofenservice.BaseAddress = new Uri(baseAddress);


                        // One PUT carries the fetched document with all selected invoices, so the
                        // kinds added above succeed or fail together.
                        string data = JsonConvert.SerializeObject(invoice);
                        HttpResponseMessage responseMessage = await welrofenservice.PutAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            string msgInfo = $" Pedido: {orderId} OrderId: {orderId} Status: {fulfillmentId} Situacao_Oms: {ticketException} ";
                            string details = await responseMessage.Content.ReadAsStringAsync();
                            LogCustomException log = new LogCustomException(2010, "PutInvoices", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_PUT, data, urlData, details, msgInfo);
                        }

                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Request and response errors are logged under the same code as a failed
                    // status above.
                    LogCustomException log = new LogCustomException(2010, "PutInvoices", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_PUT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }

            }


        }

        /// <summary>
        /// Builds one treatment from all rows and POSTs it to the fulfillment's treatments path. It
        /// returns true on success, and also when the service reports that the fulfillment is
        /// already in treatment.
        /// </summary>
        public async Task<bool> PostTreatment(List<ReturnException> listaException)
        {
            Util util = new Util();
            bool processado = false;
            var baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_POST", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

            if (!baseAddress.EndsWith("/"))
            {
                baseAddress = baseAddress + "/";
            }




            try
            {
                // nfeVenda keeps the invoice number of the first row whose NF record has an
                // electronic key, and later rows do not change it.
                string nfeVenda = "";
                Treatment treatment = new Treatment();
                foreach (var test in listaException)
                {
                    var nfe = util.DbGetFxOmsNfException(util.GetCodigoNomeFilial().COD_FILIAL.Trim(), test.TICKET);
                    // The NF rows for each row's ticket are looked up, but only until a usable
                    // invoice number has been found.
                    if (nfe != null && nfe.Count > 0 && !string.IsNullOrEmpty(nfe.FirstOrDefault()["INVOICE_NFE_ELETRONICKEY"].ToString()) && string.IsNullOrEmpty(nfeVenda))
                    {
                        nfeVenda = nfe.FirstOrDefault()["INVOICE_NUMBER"].ToString().Trim();
                    }

                    // Each row becomes one item keyed by its SKU, with the stock type fixed to
                    // PHYSICAL.
                    ItemTreatment teste = new ItemTreatment();
                    teste.sku = test.SKU;
                    teste.stockType = "PHYSICAL";
                    teste.quantity = test.Qty;
                    treatment.item.Add(test.SKU, teste);
                    // The header fields are overwritten on every pass, so the channel, order,
                    // fulfillment and location of the last row are the ones sent.
                    treatment.channelId = test.ChannelID;
                    treatment.fulfillmentId = test.FulfillmentID;
                    treatment.orderId = test.OrderID;
                    treatment.clientId = clientId;
                    treatment.returnInvoice = nfeVenda;
                    treatment.locationId = test.LocationID;
                    // The type follows the last row only: QTDE_VENDA above 0 gives
                    // EXCHANGE_REQUEST, and 0 or less gives RETURN_REQUEST.
                    treatment.type = test.QTDE_VENDA > 0 ? "EXCHANGE_REQUEST" : "RETURN_REQUEST";
                    treatment.placedAt = FormatDataUTCApi(DateTime.Now);
                }


                // The body is serialized before the client is set up, so the failure log below can
                // include it.
                string data = JsonConvert.SerializeObject(treatment);

                using (var welrofenservice = new HttpClient())
                {
                    var authenticationString = $"{clientId}:{senhaId}";

                    var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));

                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", base64EncodedAuthenticationString));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");

                    welrofenservice.BaseAddress = new Uri(baseAddress);

                    // The path uses the lowercased client id and channel, with "/treatments"
                    // appended to the fulfillment.
                    var urlData = clientId + "/channels/" + treatment.channelId.ToLower() + "/orders/" + treatment.orderId + "/fulfillments/" + treatment.fulfillmentId + "/treatments";

                    HttpResponseMessage responseMessage = await welrofenservice.PostAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string msgInfo = $" OrderId: {treatment.orderId}, FulfillmentId: {treatment.fulfillmentId}, Situacao_Oms: 0 ";
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        // A failure whose body contains this message means the fulfillment is
                        // already in treatment, so it counts as success and is not logged.
                        if (details.Contains("This fulfillment is already in status treatment"))
                        {
                            return true;
                        }
                        new LogCustomException(2259, "PostTreatment", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_TREATMENT, data, urlData, details, msgInfo);
                    }
                    else
                    {
                        processado = true;
                    }

                }
            }
            catch (Exception ex)
            {
                LogCustomException log = new LogCustomException(2260, "PostTreatment", 0, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_TREATMENT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
            }

            // processado is false after any non-success status other than the one above and after
            // any caught exception.
            return processado;
        }
        /// <summary>
        /// Marks a fulfillment's treatment as processed with one PUT built from the first row only,
        /// and returns true when the PUT succeeds.
        /// </summary>
        public async Task<bool> PutTreatment(List<ReturnException> listaException)
        {
            Util util = new Util();
            bool processado = false;
            var baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_PUT", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), string.Empty).Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim();

            PutTreatment treatment = null;

            try
            {
                // The loop ends at the break below, so only the first row gives the ids and the
                // return invoice number, which stays empty when that row's NF record has no
                // electronic key.
                foreach (var test in listaException)
                {
                    string nfeVenda = "";
                    var nfe = util.DbGetFxOmsNfException(util.GetCodigoNomeFilial().COD_FILIAL.Trim(), test.TICKET);
                    if (nfe != null && nfe.Count > 0 && !string.IsNullOrEmpty(nfe.FirstOrDefault()["INVOICE_NFE_ELETRONICKEY"].ToString()))
                    {
                        nfeVenda = nfe.FirstOrDefault()["INVOICE_NUMBER"].ToString().Trim();
                    }

                    treatment = new PutTreatment();
                    treatment.orderId = test.OrderID;
                    treatment.fulfillmentId = test.FulfillmentID;
                    treatment.clientId = clientId;
                    treatment.channelId = test.ChannelID;
                    treatment.returnInvoice = nfeVenda;
                    treatment.processed = true;
                    break;
                }
                // With an empty list, treatment stays null; reading its channel for the path below
                // then throws, and the catch logs it and returns false.
                string data = JsonConvert.SerializeObject(treatment);
                using (var welrofenservice = new HttpClient())
                {
                    var authenticationString = $"{clientId}:{senhaId}";

                    var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));

                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", base64EncodedAuthenticationString));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");

                    welrofenservice.BaseAddress = new Uri(baseAddress);

                    // The path has the same shape as in PostTreatment, but under the PUT base URL.
                    var urlData = clientId + "/channels/" + treatment.channelId.ToLower() + "/orders/" + treatment.orderId + "/fulfillments/" + treatment.fulfillmentId + "/treatments";
                    HttpResponseMessage responseMessage = await welrofenservice.PutAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string msgInfo = $" OrderId: {treatment.orderId}, FulfillmentId: {treatment.fulfillmentId}, Situacao_Oms: 0 ";
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        new LogCustomException(2260, "PutTreatment", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_TREATMENT, data, urlData, details, msgInfo);
                    }
                    else
                    {
                        processado = true;
                    }

                }
            }
            catch (Exception ex)
            {
                LogCustomException log = new LogCustomException(2262, "PutTreatment", 0, Envio.Enviado, TipoEnvio.OMS_RETORNO, TipoServico.OMS_FUNCAO_TREATMENT, string.Empty, string.Empty, ex.StackTrace, ex.Message);
            }

            // processado is true only when the PUT returned a success status.
            return processado;
        }



    }
}
