/*
 * Records what has been sent to the OMS and manages the queue of invoice-change requests. It reads
 * the change-tracking version that bounds the upload queries and saves a tracking row per
 * processed order or exception. It also queues invoice-change requests, sends the pending ones and
 * marks stale ones as not sent. Apart from GetVersion, which logs and returns 0, every method lets
 * exceptions reach the caller, and SaveOmsChangeTracking also logs before rethrowing.
 */
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace WelroFen.ApplicationService
{
    public class ChangeTrackingApplicationService
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// Returns the repository's current version, or 0 when the read fails; the failure is
        /// logged with code 1051.
        /// </summary>
        public long GetVersion()
        {
            long version = 0;

            try
            {
                ChangeTrackingRepository changeTrackingRepository = new ChangeTrackingRepository();

                version = changeTrackingRepository.CurrentVersion();
            }
            catch (Exception ex)
            {
                new LogCustomException(1051, "GetVersion", 0, Envio.BD, TipoEnvio.POST, TipoServico.CHANGE_TRACKING, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }

            return version;
        }

        /// <summary>
        /// Returns false for a null DAV.
        /// </summary>
        public bool SaveOmsChangeTracking(DAV dav)
        {
            bool success = false;
            ChangeTrackingRepository changeTrackingRepository = new ChangeTrackingRepository();

            try
            {
                if (dav != null)
                {
                    // For origin 5 in state 2, one tracking row is saved per partial fulfillment
                    // of the order, overwriting OrderId and Id on the passed DAV each time.
                    // Afterwards the caller's DAV holds the last fulfillment's ids. With no
                    // fulfillments, nothing is saved and false is returned.
                    if (dav.LX_PEDIDO_ORIGEM == 5 &&
                        dav.SITUACAO_OMS == 2)
                    {
                        OrderRepository orderRepository = new OrderRepository(string.Empty);
                        var fulfillments = orderRepository.GetFulfilmentIdPartial(dav.PEDIDO);

                        foreach (var fulfillment in fulfillments)
                        {
                            dav.OrderId = fulfillment.OrderId;
                            dav.Id = fulfillment.FulfilmentId;

                            changeTrackingRepository.SaveChangeTracking(dav);
                            success = true;
                        }
                    }
                    else
                    {
                        changeTrackingRepository.SaveChangeTracking(dav);
                        success = true;
                    }
                }
                

                // Returns true once at least one save has been made.
                return success;
            }
            catch (Exception ex)
            {
                // Logged with code 1077 and the DAV's ids, which the loop may already have
                // overwritten, then rethrown to the caller.
                new LogCustomException(1077, "SaveOmsChangeTracking", dav.PEDIDO, Envio.POS, TipoEnvio.PUT, TipoServico.ATUALIZACAO_STATUS, string.Empty, string.Empty, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                throw ex;
            }
        }

        /// <summary>
        /// Saves one exception row with the given outcome flag. A null argument saves nothing and
        /// returns false.
        /// </summary>
        public bool SaveOmsExceptionChangeTracking(ReturnException returnException, bool success = true)
        {
            bool saveSuccess = false;

            try
            {
                ExceptionChangeTrackingRepository exceptionChangeTrackingRepository = new ExceptionChangeTrackingRepository(string.Empty);

                if (returnException != null)
                {
                    saveSuccess = exceptionChangeTrackingRepository.SaveChangeTracking(returnException, success);
                }

                return saveSuccess;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each row is saved with the same outcome flag. The return value is the last row's result,
        /// so an earlier false is overwritten, and an empty or null list gives false.
        /// </summary>
        public bool SaveOmsExceptionChangeTracking(List<ReturnException> returnException, bool success = true)
        {
            bool saveSuccess = false;

            try
            {
                ExceptionChangeTrackingRepository exceptionChangeTrackingRepository = new ExceptionChangeTrackingRepository(string.Empty);

                if (returnException != null)
                {
                    foreach (ReturnException item in returnException)
                    {
                        saveSuccess = exceptionChangeTrackingRepository.SaveChangeTracking(item, success);
                    }
                }

                return saveSuccess;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only the first row of the list is queued. An empty list passes null to the repository,
        /// and a null list returns false.
        /// </summary>
        public bool AddOmsChangeInvoiceStatus(List<ReturnException> returnException, bool success = true)
        {
            bool actionSuccess = false;

            try
            {
                ChangeInvoiceStatusRepository changeInvoiceStatusRepository = new ChangeInvoiceStatusRepository(string.Empty);

                if (returnException != null)
                {
                    actionSuccess = changeInvoiceStatusRepository.AddChangeInvoiceStatus(returnException.FirstOrDefault(), success);
                }

                return actionSuccess;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For each pending request, loads its detail by ID_OECT and sends the invoice exception
        /// with channel, order, fulfillment and ticket. It then marks the request row, by ID, as E.
        /// Requests with no detail row stay pending for a later cycle.
        /// </summary>
        public void SendChangeInvoicePending()
        {
            ChangeInvoiceStatusRepository changeInvoiceStatusRepository = new ChangeInvoiceStatusRepository(string.Empty);
            OrderApplicationService orderApplicationService = new OrderApplicationService();
            DataTable pendingTable = new DataTable();
            DataTable detailTable = new DataTable();

            try
            {
                pendingTable = changeInvoiceStatusRepository.GetExchangeInvoicePending();

                foreach (DataRow row in pendingTable.Rows)
                {
                    detailTable = changeInvoiceStatusRepository.GetExchangeInfo(Convert.ToInt32(row["ID_OECT"]));

                    if (detailTable.Rows.Count > 0)
                    {
                        DataRow rowDetail = detailTable.Rows[0];

                        orderApplicationService.PutInvoiceException(null, rowDetail["CHANELID"].ToString(), 
                                                                          rowDetail["ORDERID"].ToString(), 
                                                                          rowDetail["ID_FULFILLMENT"].ToString(), 
                                                                          rowDetail["TICKET"].ToString());

                        changeInvoiceStatusRepository.UpdateChangeInvoiceStatus(Convert.ToInt32(row["ID"]), "E");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetChangeInvoiceToNotSended()
        {
            ChangeInvoiceStatusRepository changeInvoiceStatusRepository = new ChangeInvoiceStatusRepository(string.Empty);
            DataTable pendingTable = new DataTable();

            try
            {
                pendingTable = changeInvoiceStatusRepository.GetExchangeInvoiceNotSended();

                foreach (DataRow row in pendingTable.Rows)
                {
                    // Counts whole days only: a request entered 8 days ago is marked N, while one
                    // entered 7 days and 23 hours ago is not. DATA_DIGITACAO is parsed from its
                    // string form using the current culture.
                    if ((DateTime.Now - DateTime.Parse(row["DATA_DIGITACAO"].ToString())).Days > 7)
                    {
                        changeInvoiceStatusRepository.UpdateChangeInvoiceStatus(Convert.ToInt32(row["ID"]), "N");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }        
    }
}
