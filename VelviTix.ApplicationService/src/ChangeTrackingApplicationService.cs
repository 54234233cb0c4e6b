/*
 * Records which DAVs and return exceptions were processed and supplies the version used to query
 * for new ones. GetVersion absorbs errors and returns 0. The save methods rethrow any exception,
 * so the failure reaches their caller.
 */
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.SmartSales;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels.DAV;
using System;
using System.Collections.Generic;

namespace VelviTix.ApplicationService
{
    public class ChangeTrackingApplicationService
    {
        /// <summary>
        /// Set by AppPosSmartSalesFull, but the repositories created here are built without it: one
        /// with no arguments and the others with an empty string.
        /// </summary>
        public string ConnectionString { get; set; }
        public long GetVersion()
        {
            long versao = 0;

            try
            {
                versao = new WelroFen.Repository.SmartSales.ChangeTrackingRepository().CurrentVersion();

            }
            catch (Exception ex)
            {

                LogCustomException log = new LogCustomException( 1051, "GetVersion", 0,
                                                                      Envio.Exception_, TipoEnvio.Erro, TipoServico.IncomingRequest, string.Empty, string.Empty, ex.StackTrace, 
                                                                      ex.Message, string.Empty, string.Empty
                                                                    );
            }
            // Stays 0 when CurrentVersion throws, because the exception is only passed to
            // LogCustomException.
            return versao;
        }

        public bool SaveSmartSalesChangeTracking(DAV dav)
        {
            bool success = false;
            ChangeTrackingRepository changeTracking = new ChangeTrackingRepository();

            try
            {
                if (dav != null)
                {
                    // A cancelled origin-5 order is saved once per partial fulfilment. Each pass
                    // overwrites the DAV's OrderId and Id, so afterwards it holds the last
                    // fulfilment's ids. If there are none, nothing is saved and the result is
                    // false.
                    if (dav.LX_PEDIDO_ORIGEM == 5 && dav.SITUACAO_OMS == 2)
                    {
                        foreach (var item in new OrderRepository("").GetFulfilmentIdPartial(dav.PEDIDO))
                        {
                            dav.OrderId = item.OrderId;
                            dav.Id = item.FulfilmentId;
                            // Salva Change Tracking no  Banco do Beltaro POS
                            changeTracking.SaveChangeTracking(dav);
                            success = true;
                        }
                    }
                    else { 
                        // Salva Change Tracking no  Banco do Beltaro POS
                        changeTracking.SaveChangeTracking(dav);
                        success = true;
                    }
                }

                // Returns true once at least one save has been made.
                return success;
            }
            catch (Exception exception)
            {
                // The log carries the order number and ids before the exception is rethrown to the
                // caller.
                LogCustomException log = new LogCustomException(1077, "SaveSmartSalesChangeTracking", dav.PEDIDO,
                                                                      Envio.OutgoingRequest, TipoEnvio.OutboundCall, TipoServico.Aviso, string.Empty, string.Empty, exception.StackTrace,
                                                                      exception.Message, dav.OrderId, dav.Id
                                                                    );
                throw exception;
            }

        }

        /// <summary>
        /// Returns false for a null exception and otherwise returns the repository's result. The
        /// success flag is passed through unchanged.
        /// </summary>
        public bool SaveSmartSalesExceptionChangeTracking(ReturnException returnException, bool success = true)
        {
            bool saveSuccess = false;
            ExceptionChangeTrackingRepository exceptionChangeTracking = new ExceptionChangeTrackingRepository("");
            try
            {
                if (returnException != null)
                {
                    saveSuccess = exceptionChangeTracking.SaveChangeTracking(returnException, success);
                }

                return saveSuccess;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Each item is saved in list order, and the result reflects only the last save. A null or
        /// empty list returns false.
        /// </summary>
        public bool SaveSmartSalesExceptionChangeTracking(List<ReturnException> returnException, bool success = true)
        {
            bool saveSuccess = false;
            ExceptionChangeTrackingRepository exceptionChangeTracking = new ExceptionChangeTrackingRepository("");
            try
            {
                if (returnException != null)
                {
                    foreach (var item in returnException)
                    {
                        saveSuccess = exceptionChangeTracking.SaveChangeTracking(item, success);
                    }

                }
                return saveSuccess;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
    }
}
