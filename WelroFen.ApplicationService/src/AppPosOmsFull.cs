/*
 * Drives the store's exchange with the OMS: UpLoad pushes order status changes, return exceptions
 * and, optionally, stock balances out; Download pulls orders in through either the OMS API or the
 * connector tables; GeraVenda bills the downloaded orders. A store parameter read through Util,
 * OMS_UTILIZA_CONECTOR, selects the mode. When it equals ".T." the upload path does nothing and
 * Download takes the connector route. The upload queries are bounded by the change-tracking
 * version read at the start, and each processed order or exception is recorded back through
 * ChangeTrackingApplicationService. The private upload steps, both download routes and GeraVenda
 * catch their own errors and log them through LogCustomException with a numeric code instead of
 * throwing.
 */
using WelroFen.ApplicationService.BeltaroMobComponentsUtil;
using WelroFen.ApplicationService.UtilApp;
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
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;

namespace WelroFen.ApplicationService
{
    public class AppPosOmsFull
    {
        public bool usaMre;

        /// <summary>
        /// The service instances are created once per object and reused on every call. Only the
        /// change-tracking and stock services receive the constructor's connection string; the
        /// order service is not given it.
        /// </summary>
        private ChangeTrackingApplicationService changeTrackingApplicationService = new ChangeTrackingApplicationService();
        private OrderApplicationService orderApplicationService = new OrderApplicationService();
        private StockApplicationService stockApplicationService = new StockApplicationService();

        private string connectionString = string.Empty;

        private static string base64ImageRepresentation = string.Empty;

        public AppPosOmsFull()
        {
        }

        /// <summary>
        /// Stores the connection string and passes it to the change-tracking and stock services.
        /// The parameterless constructor leaves it empty and sets neither service's
        /// ConnectionString.
        /// </summary>
        public AppPosOmsFull(string connectionString)
        {
            this.connectionString = connectionString;
            this.changeTrackingApplicationService.ConnectionString = this.connectionString;
            this.stockApplicationService.ConnectionString = this.connectionString;
        }

        /// <summary>
        /// Runs one upload cycle in a fixed order: orders, then return exceptions, then optionally
        /// stock. pedido narrows only the order query, while exceptions are fetched for the whole
        /// store.
        /// </summary>
        public void UpLoad(string codigoLoja, string pedido = "")
        {
            Util util = new Util();
            string usaConector = util.DbGetFxParametroLojaValue("OMS_UTILIZA_CONECTOR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

            // ".T." is the parameter's true value here; with the connector in use nothing is
            // uploaded and no version is read.
            if (usaConector == ".T.")
            {
                return;
            }

            // GetVersion yields 0 when the repository read fails, so both queries below then run
            // with version 0.
            long version = this.changeTrackingApplicationService.GetVersion();

            List<DAV> reccords = this.orderApplicationService.GetOmsPedido(codigoLoja, version, pedido);
            List<ReturnException> exceptions = this.orderApplicationService.GetOmsReturnException(codigoLoja, version);

            // Orders are processed before exceptions, and both lists were read against the same
            // version.
            this.ServiceApplicationPOSOMS(reccords, codigoLoja);
            this.ServiceApplicationPOSOMSException(exceptions, codigoLoja);

            // Stock is sent only when OMS_ENVIAR_ESTOQUE is ".T.".
            if (util.DbGetFxParametroLojaValue("OMS_ENVIAR_ESTOQUE", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "") == ".T.")
            {
                this.ServiceApplicationPOSOMSStock(codigoLoja);
            }
        }

        #region Metodo Privado UpLoad

        /// <summary>
        /// Sends return exceptions to the OMS in two passes and records each outcome through change
        /// tracking. It then flushes pending invoice-change requests and ages out old ones. A
        /// failure anywhere is logged with code 1054, and the remaining groups and both
        /// invoice-change steps are skipped.
        /// </summary>
        private void ServiceApplicationPOSOMSException(List<ReturnException> exceptions, string codigoLoja)
        {
            Util util = new Util();
            // Repeats the connector check from UpLoad, so this step also does nothing when the
            // connector is used.
            string usaConector = util.DbGetFxParametroLojaValue("OMS_UTILIZA_CONECTOR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

            if (usaConector == ".T.")
            {
                return;
            }

            // success is shared across iterations. In the first pass it is only read when
            // isException is true for the same group, so a value left from an earlier group is
            // never used there.
            bool success = false;

            try
            {
                // Pedidos de notas Rejeitadas
                foreach (var item in exceptions
                                     .Where(it => string.IsNullOrEmpty(it.ID_EXCEPTION))
                                     .GroupBy(it => new { it.TICKET })
                                     .Select(x => x.ToList())
                                     .ToList())
                {
                    // Rows without an ID_EXCEPTION are grouped by TICKET, so one treatment call
                    // covers all rows of a ticket: three rows with ticket T and two with ticket U
                    // give two calls. Only a group for which PostTreatment returns true gets its
                    // final status posted with false and its tracking saved.
                    bool isException = this.orderApplicationService.PostTreatment(item).GetAwaiter().GetResult();

                    if (isException)
                    {
                        success = this.orderApplicationService.PostReturnFinalStatus(item, false).GetAwaiter().GetResult();

                        //gravar dados da exception
                        this.changeTrackingApplicationService.SaveOmsExceptionChangeTracking(item, success);
                    }

                    // The invoice-change request is queued only when the final status post
                    // succeeded and the group's first row has NOTA_AUTORIZADA equal to 0.
                    if (isException && success && item.FirstOrDefault().NOTA_AUTORIZADA == 0)
                    {
                        //Gravar troca de nota para atualização
                        this.changeTrackingApplicationService.AddOmsChangeInvoiceStatus(item, success);
                    }
                }

                // Pedidos de Exceptions Tratados
                foreach (var item in exceptions
                                     .Where(it => !string.IsNullOrEmpty(it.ID_EXCEPTION))
                                     .GroupBy(it => new { it.ID_EXCEPTION })
                                     .Select(x => x.ToList())
                                     .ToList())
                {
                    // Groups here are keyed by ID_EXCEPTION. The filter admits both flag values,
                    // so single is the group's first row, and its INDICA_TREATMENT decides the
                    // route for the whole group.
                    ReturnException single = item.Where(x => x.INDICA_TREATMENT == false || x.INDICA_TREATMENT == true).FirstOrDefault();

                    // Treated exceptions get the final status posted with true, while untreated
                    // ones go through PutExceptionSac. Both outcomes are saved to change tracking
                    // with the returned flag.
                    if (single.INDICA_TREATMENT)
                    {
                        success = this.orderApplicationService.PostReturnFinalStatus(item, single.INDICA_TREATMENT).GetAwaiter().GetResult();

                        //gravar dados da exception
                        this.changeTrackingApplicationService.SaveOmsExceptionChangeTracking(item, success);
                    }
                    else
                    {
                        success = this.orderApplicationService.PutExceptionSac(item).GetAwaiter().GetResult();

                        //gravar dados da exception
                        this.changeTrackingApplicationService.SaveOmsExceptionChangeTracking(item, success);
                    }

                    // Same queueing rule as the first pass, without the isException gate, because
                    // every group here was sent.
                    if (success && item.FirstOrDefault().NOTA_AUTORIZADA == 0)
                    {
                        //Gravar troca de nota para atualização
                        this.changeTrackingApplicationService.AddOmsChangeInvoiceStatus(item, success);
                    }
                }

                //Processar as trocas de nota pendentes
                this.changeTrackingApplicationService.SendChangeInvoicePending();

                //Setar as pendentes para não enviadas depois de x dias
                this.changeTrackingApplicationService.SetChangeInvoiceToNotSended();
            }
            catch (Exception ex)
            {
                // Reuses code 1054 and the ServiceApplicationPOSOMS label, so exception-pass
                // failures share an entry type with order-pass failures.
                new LogCustomException(1054, "ServiceApplicationPOSOMS", 0, Envio.POS, TipoEnvio.POST, TipoServico.CHANGE_TRACKING, string.Empty, string.Empty, ex.StackTrace, "Erro ao fazer Upload dos fullfilments: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// Pushes each downloaded order line to the OMS according to its origin (LX_PEDIDO_ORIGEM 4
        /// or 5) and its state. For each line whose call succeeds, it saves change tracking and
        /// deletes the order's pending log entry. Lines of any other origin leave success false and
        /// are skipped.
        /// </summary>
        private void ServiceApplicationPOSOMS(List<DAV> listDav, string codigoLoja)
        {
            Util util = new Util();
            string usaConector = util.DbGetFxParametroLojaValue("OMS_UTILIZA_CONECTOR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

            if (usaConector == ".T.")
            {
                return;
            }

            // counterPayment numbers the payment posts within one order and restarts at 1 for each
            // order. valorCreditoGerado and GeraCreditoOMS are reset before each credit lookup.
            int counterPayment = 0;
            bool success = false;
            decimal valorCreditoGerado = 0;
            int GeraCreditoOMS = 0;
            try
            {
                Util utilGeraCredito = new Util();


                // Distinct order numbers. Each order's lines are then taken from listDav in their
                // original order.
                var fulfillmentGroups = listDav.GroupBy(x => new { PEDIDO = x.PEDIDO }).Select(g => new { PEDIDO = g.Key.PEDIDO });
                var fulfillmentCount = fulfillmentGroups.Count();

                foreach (var fulfillmentGroup in fulfillmentGroups)
                {
                    string pedido = fulfillmentGroup.PEDIDO.ToString();

                    counterPayment = 1;
                    foreach (var item in listDav.Where(x => x.PEDIDO == fulfillmentGroup.PEDIDO))
                    {
                        // Reset for every line, so a previous line's result never triggers
                        // tracking for this one.
                        success = false;
                        switch (item.LX_PEDIDO_ORIGEM)
                        {
                            case 4:
                                // The origin-4 cases are tested in order, and only the first match
                                // runs. TipoEntrega 2 with a CANCELED status, compared trimmed and
                                // upper-cased, posts an exception whose type comes from
                                // ObtemExceptionType.
                                if (item.TipoEntrega == 2 && item.Status.Trim().ToUpper() == "CANCELED")
                                {
                                    string tipoException = utilGeraCredito.ObtemExceptionType(item);
                                    success = this.orderApplicationService.PostException(item, tipoException).GetAwaiter().GetResult();
                                }
                                else if ((item.SITUACAO_OMS.Equals(6) ||
                                        item.SITUACAO_OMS.Equals(7))
                                        && item.TipoEntrega.Equals(3))
                                {
                                    //Quando é ShipFromStore (3) devemos informar que o produto não está disponível
                                    success = this.orderApplicationService.AtualizacaoStatusPedidoShipFrom(item).GetAwaiter().GetResult();
                                    //Devemos também enviar o Faile do Fulfillment
                                    if (success == false)
                                    {
                                        // continue skips both the delivery-failed post and the
                                        // change-tracking save, so the line stays untracked and is
                                        // picked up again in a later cycle only if the query
                                        // returns it.
                                        continue;
                                    }
                                    // From here, success reflects only the delivery-failed post.
                                    success = this.orderApplicationService.PostExceptionDeliveryFailed(item, false).GetAwaiter().GetResult();
                                }
                                else if (item.SITUACAO_OMS.Equals(4) 
                                        && item.TipoEntrega.Equals(3)
                                        && item.Status.Equals("BILLED"))
                                {
                                    // Enviar informação de emissão de nota no Fulfilment para pedidos com entrega do tipo ShipFrom
                                    success = this.orderApplicationService.PutStatusBilledShip(item).GetAwaiter().GetResult();
                                    // On failure, no invoice is sent and nothing is tracked for
                                    // the line.
                                    if (success == false)
                                        continue;
                                    // PutInvoices runs after a successful billed-status update,
                                    // and its result does not affect success.
                                    if (item.Status.Equals("BILLED"))
                                    {
                                        this.orderApplicationService.PutInvoices(item, null, null, null, null);
                                    }
                                }
                                else if (item.Status.Trim().ToUpper() == "PICKUP_FAIL") //Fulfillment, Pickup Fail
                                {
                                    // PICKUP_FAIL is matched trimmed and upper-cased. It uses the
                                    // same status update as the ship-from failure, without the
                                    // delivery-failed post.
                                    success = this.orderApplicationService.AtualizacaoStatusPedidoShipFrom(item).GetAwaiter().GetResult();
                                }
                                else
                                {
                                    // Default route for origin 4: post the final status, and only
                                    // if that succeeds, send invoices and check for a partial
                                    // cancellation.
                                    success = this.orderApplicationService.PutFinalStatus(item).GetAwaiter().GetResult();

                                    if (success)
                                    {
                                        // Invoices go out for BILLED lines, or for PICKUP_PAID
                                        // lines that carry an invoice type. These status
                                        // comparisons are exact and case-sensitive.
                                        if (item.Status.Equals("BILLED") ||
                                           (!string.IsNullOrEmpty(item.Invoice.Type) && item.Status.Equals("PICKUP_PAID")))
                                        {
                                            this.orderApplicationService.PutInvoices(item, null, null, null, null);
                                        }
                                    }
                                    if (success)
                                    {
                                        // When several credit rows come back, the loop keeps the
                                        // values of the last row. Null or DBNull columns count as
                                        // 0.
                                        List<DbDataRecord> credit = utilGeraCredito.DbGetFxOmsPedidoCreditoValue(util.GetCodigoNomeFilial().COD_FILIAL.Trim(), item.PEDIDO);
                                        valorCreditoGerado = 0;
                                        GeraCreditoOMS = 0;
                                        foreach (var registroCredito in credit)
                                        {
                                            valorCreditoGerado = registroCredito["VALOR_CREDITO"] == null || registroCredito["VALOR_CREDITO"] is DBNull ? 0:Convert.ToDecimal(registroCredito["VALOR_CREDITO"].ToString());
                                            GeraCreditoOMS = registroCredito["GERA_CREDITO_OMS"] == null || registroCredito["GERA_CREDITO_OMS"] is DBNull ? 0 : Convert.ToInt32(registroCredito["GERA_CREDITO_OMS"].ToString());
                                        }

                                        // A partial cancellation is posted when a positive credit
                                        // differs from the line total: a total of 100 with a
                                        // credit of 30 posts it, while a credit of 100 or 0 does
                                        // not. GERA_CREDITO_OMS equal to 1 turns on credit
                                        // generation. The call's result is not used and does not
                                        // change success.
                                        if (item.VALOR_TOTAL != valorCreditoGerado && valorCreditoGerado > 0)
                                        {
                                            bool geracredito = GeraCreditoOMS ==1 ?true:false;
                                            var PostCancelamentoParcial = this.orderApplicationService.PostCancelamentoParcial(item, geracredito).GetAwaiter().GetResult();
                                            //GetAwaiter = Buscar o resultado da tarefa em background
                                            //GetResult = Pegar o resultado da tarefa em background
                                        }

                                    }
                                }
                                break;
                            case 5:

                                // Origin 5 in state 3 or 4 with nothing canceled posts the payment
                                // with the current counter and then advances it, so the second
                                // such line of the same order is sent with 2.
                                if (item.LX_PEDIDO_ORIGEM == 5)
                                {
                                    if (item.SITUACAO_OMS == 3 ||
                                        item.SITUACAO_OMS == 4)
                                    {
                                        if (item.VALOR_CANCELADO == 0)
                                        {
                                            success = this.orderApplicationService.PostGetPedido(item, counterPayment, item.Sequencial).GetAwaiter().GetResult();
                                            counterPayment++;
                                        }
                                    }
                                }

                                // State 2 cancels the order, and state 3 with a canceled amount
                                // posts the final status. Neither overlaps with the payment post
                                // above, so success comes from at most one call.
                                if (item.LX_PEDIDO_ORIGEM == 5 && item.SITUACAO_OMS == 2)
                                {
                                    success = this.orderApplicationService.PutCancelPedido(item).GetAwaiter().GetResult();
                                }
                                else if (item.LX_PEDIDO_ORIGEM == 5 &&
                                    item.SITUACAO_OMS == 3 &&
                                    item.VALOR_CANCELADO > 0)
                                {
                                    success = this.orderApplicationService.PutFinalStatus(item).GetAwaiter().GetResult();
                                }
                                break;
                        }

                        // Tracking is saved per successful line, but DeleteLogOmsPedido is keyed
                        // by order, so it runs once for each successful line of that order.
                        // SaveOmsChangeTracking rethrows its errors into the catch below, which
                        // stops all remaining orders.
                        if (success)
                        {
                            this.changeTrackingApplicationService.SaveOmsChangeTracking(item);
                            this.orderApplicationService.DeleteLogOmsPedido(item.PEDIDO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure ends the whole batch; lines already tracked stay tracked.
                new LogCustomException(1054, "ServiceApplicationPOSOMS", 0, Envio.POS, TipoEnvio.POST, TipoServico.CHANGE_TRACKING, string.Empty, string.Empty, ex.StackTrace, "Erro ao fazer Upload dos fullfilments: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// If the calculation throws, nothing is sent. A failure in either step is logged with code
        /// 6000 and is not rethrown.
        /// </summary>
        private void ServiceApplicationPOSOMSStock(string codigoLoja)
        {
            try
            {
                //Calcula o SALDO DISPONIVEL do PDV e envia para cruzamento
                this.stockApplicationService.CalculateStockAppServ(codigoLoja);

                //Envia para OMS o SALDO DISPONIVEL calculado para cruzamento
                this.stockApplicationService.SendStock(codigoLoja);
            }
            catch (Exception ex)
            {
                new LogCustomException(6000, "ServiceApplicationPOSOMSStock", 0, Envio.POS, TipoEnvio.POST, TipoServico.CHANGE_TRACKING, string.Empty, string.Empty, ex.StackTrace, "Erro ao fazer Upload do estoque: " + ex.Message, "", "");
            }
        }
        #endregion Metodo Privado UpLoad

        #region Metodo Public Download

        /// <summary>
        /// Chooses the route by OMS_UTILIZA_CONECTOR: ".T." uses the connector, and any other value
        /// uses the API.
        /// </summary>
        public void Download(string codigoLojaOMS, string diretorio)
        {
            Util util = new Util();
            string usaConector = util.DbGetFxParametroLojaValue("OMS_UTILIZA_CONECTOR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

            if (usaConector != ".T.")
            {
                this.DownloadApi(codigoLojaOMS, diretorio);
            }
            else
            {
                this.DownloadConector(codigoLojaOMS, diretorio);
            }
        }

        /// <summary>
        /// Runs the SQL scripts for the directory and cancels pending DAVs. It then downloads
        /// fulfillments in two passes: first with status BILLING, then with the status named by
        /// OMS_INDICA_FALHA_DOWNLOAD. Each non-empty pass is organized and turned into DAVs.
        /// </summary>
        public void DownloadApi(string codigoLojaOMS, string diretorio)
        {
            OrderApplicationService orderApp = null;
            Envio envio = Envio.OMS;
            TipoEnvio tipoEnvio = TipoEnvio.GET;
            TipoServico tipoServico = TipoServico.PEDIDOS_PENDENTES;
            FulFillmentList fulfillmentList = null;
            List<PendingDAV> pendingDav = null;
            // identificacaoProcesso is filled only after the scripts run, so a script failure is
            // logged with an empty process id.
            string identificacaoProcesso = string.Empty;
            int totalReccord = 0;

            try
            {
                // The executable path is the directory followed by \WelroFen.Service.exe.
                string locationExe = string.Format("{0}\\WelroFen.Service.exe", diretorio);
                UtilApp.UtilApp ut = new UtilApp.UtilApp();
                ut.ExecutaScriptSQL(diretorio, locationExe);

                identificacaoProcesso = string.Format("Download: {0} - {1}", codigoLojaOMS, diretorio);

                orderApp = new OrderApplicationService();

                pendingDav = orderApp.GetPendingDAV();

                // CancelDAV is called only when pending DAVs exist, and its returned list is not
                // used further.
                if (pendingDav != null && pendingDav.Count.Equals(0) == false)
                {
                    pendingDav = orderApp.CancelDAV(pendingDav);
                }

                fulfillmentList = orderApp.GetFulfillmentList(codigoLojaOMS, "BILLING");
                // totalReccord sums the sizes of both fetches, counting a null list or null Data
                // as 0.
                totalReccord = totalReccord + ((fulfillmentList != null && fulfillmentList.Data != null) ? fulfillmentList.Data.Count : 0); 
                if (fulfillmentList != null && fulfillmentList.Data != null && fulfillmentList.Data.Count.Equals(0) == false)
                {
                    fulfillmentList = orderApp.OrganizeFulfilment(fulfillmentList);
                    orderApp.CreateDAV(fulfillmentList);
                }

                Util util = new Util();
                string parametroLojaOmsDownloadFaileStatus = "";

                parametroLojaOmsDownloadFaileStatus = util.DbGetFxParametroLojaValue("OMS_INDICA_FALHA_DOWNLOAD", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

                fulfillmentList = orderApp.GetFulfillmentList(codigoLojaOMS, parametroLojaOmsDownloadFaileStatus);
                totalReccord = totalReccord + ((fulfillmentList != null && fulfillmentList.Data != null) ? fulfillmentList.Data.Count : 0);
                if (fulfillmentList != null && fulfillmentList.Data != null && fulfillmentList.Data.Count.Equals(0) == false)
                {
                    fulfillmentList = orderApp.OrganizeFulfilment(fulfillmentList);
                    orderApp.CreateDAV(fulfillmentList);
                }

                // When both passes are empty, the method throws into its own catch, so an empty
                // run becomes a log entry with code 1001 instead of reaching the caller.
                if (totalReccord == 0)
                {
                    throw new Exception("Nenhum pedido para processar.");
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1001, identificacaoProcesso, 0, envio, tipoEnvio, tipoServico, string.Empty, string.Empty, ex.StackTrace, "Download dos fullfilments: " + ex.Message, "", "");
            }
        }

        /// <summary>
        /// Connector route: the same script and pending-DAV steps as DownloadApi, but orders are
        /// read with GetPedidosConector and turned into DAVs in a single pass.
        /// </summary>
        public void DownloadConector(string codigoLojaOMS, string diretorio)
        {
            OrderApplicationService orderApp = null;
            Envio envio = Envio.OMS;
            TipoEnvio tipoEnvio = TipoEnvio.GET;
            TipoServico tipoServico = TipoServico.PEDIDOS_PENDENTES;
            // This repository is built with an empty string, not with the instance's connection
            // string.
            OrderRepository orderRepo = new OrderRepository("");
            VelviTix.Core.ViewModels.Conector.PedidosConector pedidosConector = null;
            List<PendingDAV> pendingDav = null;
            string identificacaoProcesso = string.Empty;

            try
            {
                string locationExe = string.Format("{0}\\WelroFen.Service.exe", diretorio);
                UtilApp.UtilApp ut = new UtilApp.UtilApp();
                ut.ExecutaScriptSQL(diretorio, locationExe);

                identificacaoProcesso = string.Format("Download: {0} - {1}", codigoLojaOMS, diretorio);

                orderApp = new OrderApplicationService();

                pendingDav = orderApp.GetPendingDAV();

                if (pendingDav != null && pendingDav.Count.Equals(0) == false)
                {
                    pendingDav = orderApp.CancelDAV(pendingDav);
                }

                pedidosConector = orderRepo.GetPedidosConector(codigoLojaOMS, 1);

                // An absent or empty order set throws into the catch and is logged with code 1001,
                // like the API route.
                if (pedidosConector != null && pedidosConector.Pedidos.Count > 0)
                {
                    orderApp.CreateDAV(pedidosConector);
                }
                else
                {
                    throw new Exception("Nenhum pedido para processar.");
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1001, identificacaoProcesso, 0, envio, tipoEnvio, tipoServico, string.Empty, string.Empty, ex.StackTrace, "Download dos Pedidos Conector: " + ex.Message, "", "");
            }
        }
        #endregion Metodo Public Download

        /// <summary>
        /// Bills the downloaded orders for one store and terminal through BeltaroAppPedidoPedido.
        /// Failures are logged with code 1002, with the store and terminal in the message.
        /// </summary>
        public void GeraVenda(string codigoLojaOMS, string terminal)
        {
            // The process id uses the Download: prefix, with the terminal in place of the
            // directory.
            string identificacaoProcesso = string.Format("Download: {0} - {1}", codigoLojaOMS, terminal);

            try
            {
                BeltaroAppPedidoPedido rota = new BeltaroAppPedidoPedido();
                rota.FaturarPedidos(codigoLojaOMS, terminal);
            }
            catch (Exception ex)
            {
                new LogCustomException(1002, identificacaoProcesso, 0, Envio.WS, TipoEnvio.POST, TipoServico.FINALIZAR_VENDA, string.Empty, string.Empty, ex.StackTrace, "Erro ao fazer Faturar pedidos OMS Loja: " + codigoLojaOMS + " Terminal: " + terminal + ex.Message, "", "");
            }
        }
    }
}
