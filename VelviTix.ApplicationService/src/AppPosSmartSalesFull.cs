/*
 * Synchronizes a store's orders between the local POS database and an order-management service, in
 * both directions. UpLoad reads the current change-tracking version and fetches the store's DAV
 * rows and return exceptions for that version. It then sends each DAV to the remote call chosen by
 * its origin, delivery type and status. Each DAV the remote side accepts is recorded through
 * ChangeTrackingApplicationService and its pending log entry is deleted. Download runs a SQL
 * script step, turns the store's fulfilments into DAVs and cancels pending DAVs. Errors inside the
 * DAV loop and inside Download are caught and handed to a new LogCustomException instead of
 * propagating.
 */
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.SmartSales;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.ApplicationService.UtilApp;
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Order;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;


namespace VelviTix.ApplicationService
{
    public class AppPosSmartSalesFull
    {
        /// <summary>
        /// Each instance builds its own services. The connection-string constructor passes the
        /// string only to the change-tracking service, not to orderApplicationService.
        /// </summary>
        ChangeTrackingApplicationService changeTrackingApplicationService = new ChangeTrackingApplicationService();
        OrderApplicationService orderApplicationService = new OrderApplicationService();

        string connectionString = string.Empty;
        public AppPosSmartSalesFull()
        {
        }

        /// <summary>
        /// Construtor com connection string especfica da filial a qual este POSSMS vai se concetar
        /// </summary>
        /// <param name="connectionString"></param>
        public AppPosSmartSalesFull(string connectionString)
        {
            this.connectionString = connectionString;
            changeTrackingApplicationService.ConnectionString = this.connectionString;
        }
        public bool usaMre = false;
        /// <summary>
        /// The version is read once, so the DAV query and the exception query share the same
        /// baseline. If GetVersion fails it returns 0, and 0 is passed on. DAVs are processed
        /// before exceptions. The pedido argument defaults to empty and goes only to GetOmsPedido.
        /// </summary>
        public void UpLoad(string codigoLoja, string pedido = "")
        {
            long version = changeTrackingApplicationService.GetVersion();

            List<DAV> list = orderApplicationService.GetOmsPedido(codigoLoja, version, pedido);

            List<ReturnException> returnException = orderApplicationService.GetOmsReturnException(codigoLoja, version);

            ServiceApplicationPOSSmartSales(list, codigoLoja);

            ServiceApplicationPOSSmartSalesException(returnException, codigoLoja);

        }

        private void ServiceApplicationPOSSmartSalesException(List<ReturnException> exceptions, string codigoLoja)
        {
            Util Util = new Util();
        }

        /// <summary>
        /// Groups the DAVs by order and makes one remote call (two for a failed ship-from-store
        /// delivery) per DAV. Only accepted DAVs go on to change tracking.
        /// </summary>
        private void ServiceApplicationPOSSmartSales(List<DAV> listDav, string codigoLoja)
        {
            string numero = string.Empty;
            string orderformid = string.Empty;
            int count = 0;
            bool enviado = false;
            Util Util = new Util();
            decimal valorCreditoCancelado = 0;
            int geraCreditoOms = 0;

            try
            {
                Util = new Util();

                // Orders are handled one group at a time. count restarts at 1 for each order, so
                // sequence numbers passed to PostGetPedido are per order. For example, an origin-5
                // order with three available, uncancelled DAVs sends counts 1, 2 and 3.
                var groupListDav = listDav.GroupBy(x => new { x.PEDIDO });
                var totReg = groupListDav.Count();

                foreach (var gListDav in groupListDav)
                {
                    string numeroPedido = gListDav.Key.PEDIDO.ToString();

                    // Re-filtering listDav by the group key yields the same rows as the group, but
                    // as a List.
                    var listDavPedido = listDav.Where(x => x.PEDIDO.Equals(gListDav.Key.PEDIDO)).ToList();
                    var totRow = listDavPedido.Count();
                    numero = numeroPedido;
                    count = 1;
                    foreach (DAV dav in listDavPedido)
                    {

                        // Reset per DAV, so a DAV whose origin is neither 4 nor 5, or that matches
                        // no branch, is not recorded and keeps its log entry.
                        enviado = false;

                        switch (dav.LX_PEDIDO_ORIGEM)
                        {
                            //Pedido SHIH
                            case 4:
                                // Cancelled orders with delivery type 2 go out as an exception
                                // whose type Util derives from the DAV. All other origin-4 rows go
                                // to the status branches below.
                                if ((dav.TipoEntrega.Equals(2) && dav.Status.Trim().ToUpper().Equals("CANCELED")))
                                {
                                    string exceptionType = Util.ObtemExceptionType(dav);
                                    enviado = orderApplicationService.PostException(dav, exceptionType).GetAwaiter().GetResult();
                                }
                                else
                                {
                                    if ((dav.SITUACAO_OMS.Equals(6) || dav.SITUACAO_OMS.Equals(7)) // Deliverfailed (6) / DeliverFailedForException (7)
                                        && dav.TipoEntrega.Equals(3)) //Ship from store
                                    {
                                        enviado = orderApplicationService.AtualizacaoStatusPedidoShipFrom(dav).GetAwaiter().GetResult();
                                        // This break leaves the switch, so a failed status update
                                        // skips the delivery-failed post and the DAV is not
                                        // recorded.
                                        if (!enviado) break;
                                        // Both calls must succeed for the DAV to be recorded,
                                        // because enviado now holds only the second result.
                                        enviado = orderApplicationService.PostExceptionDeliveryFailed(dav, false).GetAwaiter().GetResult();

                                    }

                                    else if ((dav.SITUACAO_OMS.Equals(4)) // DELIVER
                                        && dav.TipoEntrega.Equals(3) && dav.Status.Equals("BILLED")) //Ship from store
                                    {
                                        // Billed ship-from-store deliveries (status 4) only need
                                        // the billed status update.
                                        enviado = orderApplicationService.PutStatusBilledShip(dav).GetAwaiter().GetResult();
                                    }
                                    else
                                    {
                                        if (dav.Status.Trim().ToUpper().Equals("PICKUP_FAIL"))
                                        {
                                            enviado = orderApplicationService.AtualizacaoStatusPedidoShipFrom(dav).GetAwaiter().GetResult();
                                        }
                                        else
                                        {
                                            // Any other status is sent as a final status. Only
                                            // when that is accepted is the stored credit checked
                                            // for a partial cancellation.
                                            enviado = orderApplicationService.PutFinalStatus(dav).GetAwaiter().GetResult();
                                            if (enviado)
                                            {
                                                // The branch's credit rows are read for this order.
                                                // Both values are reset first, so an order with no
                                                // rows counts as no credit.
                                                List<DbDataRecord> fxOmsPedidoCreditoValue = Util.DbGetFxOmsPedidoCreditoValue(Util.GetCodigoNomeFilial().COD_FILIAL.Trim(), dav.PEDIDO);
                                                valorCreditoCancelado = 0;
                                                geraCreditoOms = 0;

                                                foreach (var item in fxOmsPedidoCreditoValue)
                                                {
                                                    // A database null comes through as DBNull rather
                                                    // than null, so these checks cover both a missing
                                                    // reference and DBNull.
                                                    valorCreditoCancelado = item["VALOR_CREDITO"] == null || item["VALOR_CREDITO"] == DBNull.Value ? 0 : Convert.ToDecimal(item["VALOR_CREDITO"].ToString());
                                                    // Each row overwrites both values, so only the last
                                                    // row's values are used below.
                                                    geraCreditoOms = item["GERA_CREDITO_OMS"] == null || item["GERA_CREDITO_OMS"] == DBNull.Value ? 0 : Convert.ToInt32(item["GERA_CREDITO_OMS"].ToString());
                                                }

                                                // A partial cancellation is posted only when there
                                                // is a positive credit that differs from the order
                                                // total. For example, with a total of 100, a credit
                                                // of 30 posts one, while a credit of 100 or 0 does
                                                // not. Its result does not change enviado.
                                                if (dav.VALOR_TOTAL != valorCreditoCancelado && valorCreditoCancelado > 0)
                                                {
                                                    // The flag is true only when GERA_CREDITO_OMS is
                                                    // exactly 1; null, DBNull or any other number gives
                                                    // false.
                                                    bool temParcial = geraCreditoOms == 1 ? true : false;

                                                    orderApplicationService.PostCancelamentoParcial(dav, temParcial).GetAwaiter().GetResult();
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case 5:
                                // Available or reserved DAVs (3 or 4) with no cancelled value are
                                // sent as an order with the running count. The inner break leaves
                                // the switch, so they skip the cancel checks below.
                                if (dav.LX_PEDIDO_ORIGEM == 5)
                                {
                                    if (dav.SITUACAO_OMS == 3 || dav.SITUACAO_OMS == 4) //Disponiv / Reservado
                                    {
                                        if (dav.VALOR_CANCELADO.Equals(Decimal.Zero))
                                        {
                                            enviado = orderApplicationService.PostGetPedido(dav, count, dav.Sequencial).GetAwaiter().GetResult();
                                            count++;
                                            break;
                                        }
                                    }
                                }
                                // Status 2 cancels the whole order. Status 3 with a cancelled
                                // value above 0 is sent as a final status. Status 4 with a nonzero
                                // cancelled value matches neither branch and is not recorded.
                                if (dav.LX_PEDIDO_ORIGEM == 5 && dav.SITUACAO_OMS == 2) //Cancelado
                                {
                                    enviado = orderApplicationService.PutCancelPedido(dav).GetAwaiter().GetResult();
                                }
                                else if (dav.LX_PEDIDO_ORIGEM == 5 && dav.SITUACAO_OMS == 3 && dav.VALOR_CANCELADO > 0) //Cancelado Parcial
                                {
                                    enviado = orderApplicationService.PutFinalStatus(dav).GetAwaiter().GetResult();
                                }
                                break;
                        }

                        // Only accepted DAVs are written to change tracking and removed from the
                        // pending log. A DAV whose call returned false keeps its log entry.
                        if (enviado)
                        {
                            changeTrackingApplicationService.SaveSmartSalesChangeTracking(dav);
                            orderApplicationService.DeleteLogOmsPedido(dav.PEDIDO);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // The catch sits outside both loops, so one exception, including one rethrown by
                // SaveSmartSalesChangeTracking, ends processing of every remaining DAV and order
                // in this run.
                LogCustomException log = new LogCustomException(1054, "ServiceApplicationPOSOMS", 0,
                                                                      Envio.OutgoingRequest, TipoEnvio.Erro, TipoServico.IncomingRequest, string.Empty, string.Empty, ex.StackTrace,
                                                                      "Erro ao fazer Upload dos fullfilments: " + ex.Message, "", ""
                                                                    );
            }
        }

        /// <summary>
        /// Prepares the local database, then creates DAVs from the store's fulfilments, then
        /// cancels pending DAVs.
        /// </summary>
        public void Download(string codigoLoja, string diretorio)
        {
            OrderApplicationService orderApp = null;
            FulFillmentList listFufillment = new FulFillmentList();
            List<PendingDAV> listPending = null;
            string message = string.Empty;
            string merchantName = string.Empty;

            try
            {
                // The executable path is joined with a backslash onto the given directory. It is
                // passed to ExecutaScriptSQL with the directory before any order is fetched.
                string sFile = string.Format("{0}\\WelroFen.Service.exe", diretorio);

                UtilApp.UtilApp utilApp = new UtilApp.UtilApp();
                utilApp.ExecutaScriptSQL(diretorio, sFile);

                // Built before any fetch so that the error log in the catch names the store and
                // directory.
                message = string.Format("Download: {0} - {1}", codigoLoja, diretorio);
                orderApp = new OrderApplicationService();
                // listFufillment was created at declaration and is not null here, so only Data and
                // its count decide whether DAVs are created.
                listFufillment.Data = orderApp.GetOrdertList(codigoLoja);

                if (listFufillment != null)
                {
                    if (listFufillment.Data != null)
                    {
                        if (!listFufillment.Data.Count().Equals(0))
                        {
                            // Fulfilments are organized before CreateDAV receives them, and only
                            // when at least one was returned.
                            listFufillment = orderApp.OrganizeFulfilment(listFufillment);
                            orderApp.CreateDAV(listFufillment, 6);
                        }
                    }
                }

                //Cancelar NFC - TEF não pagas
                listPending = orderApp.GetPendingDAV();
                // Pending DAVs are cancelled whether or not any fulfilments were downloaded. A
                // null or empty list skips the call.
                if (listPending != null)
                {
                    if (!listPending.Count().Equals(0))
                    {
                        listPending = orderApp.CancelDAV(listPending);
                    }
                }

            }
            catch (Exception ex)
            {
                LogCustomException log = new LogCustomException(1001, message, 0,
                                                                              Envio.IncomingRequest, TipoEnvio.Aviso, TipoServico.HangFire, string.Empty, string.Empty, ex.StackTrace,
                                                                              "Erro ao fazer Download dos fullfilments: " + ex.Message, "", ""
                                                                            );
            }
        }

    }
}
