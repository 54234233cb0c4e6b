using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
using WelroFen.Repository.SmartSales.Utils;
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;

namespace WelroFen.Repository.SmartSales
{
    /// <summary>
    /// Reads the database change-tracking version and records processed store orders in
    /// OMS_CHANGE_TRACKING.
    /// </summary>
    public class ChangeTrackingRepository : Repository<OMS_CHANGE_TRACKING>
    {
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the last version read by CurrentVersion; SaveChangeTracking returns it, and it is
        /// 0 until CurrentVersion succeeds on this instance.
        /// </summary>
        private long version = 0;

        public long CurrentVersion()
        {
            try
            {
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    // CHANGE_TRACKING_CURRENT_VERSION() is NULL when change tracking is not
                    // enabled on the database, so the CASE maps that to 0. FirstOrDefault also
                    // gives 0 if no row comes back.
                    version = Convert.ToInt64(db.Database.SqlQuery<long>("SELECT[version] = CASE WHEN CHANGE_TRACKING_CURRENT_VERSION() IS NULL THEN 0 ELSE CHANGE_TRACKING_CURRENT_VERSION() END").FirstOrDefault());
                }

                return version;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                var temp = new StringBuilder();
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    temp.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name,
                        validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        temp.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName,
                            validationError.ErrorMessage);
                    }
                }

                // Each catch branch logs with its own code (1130 to 1133 here), so the code tells
                // which branch produced the log entry.
                new LogCustomException(1130, "CurrentVersion", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, temp.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");

                throw dbEx;
            }
            catch (Exception ex)
            {
                // Logs the innermost message up to two levels down, since database errors often
                // arrive wrapped.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null) new LogCustomException(1131, "CurrentVersion", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    else new LogCustomException(1132, "CurrentVersion", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                }
                else new LogCustomException(1133, "CurrentVersion", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);

                throw ex;
            }
        }

        /// <summary>
        /// Inserts one tracking row per processed order, stamped with local server time.
        /// </summary>
        public long SaveChangeTracking(VelviTix.Core.ViewModels.DAV.DAV dav)
        {
            OMS_CHANGE_TRACKING change = new OMS_CHANGE_TRACKING();

            try
            {
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    change.SYS_CHANGE_VERSION = dav.SysChangeVersion;
                    change.ORDERID = dav.OrderId;
                    change.CHANELID = dav.ChannelId;
                    change.OPERATOR_ID = dav.OperatorId;
                    change.STATUS = dav.Status;
                    change.CLIENTID = dav.ClientId;
                    change.PROCESSEDAT = DateTime.Now;
                    // The order's Id goes into ID_FULFILLMENT, not ORDERID; ORDERID comes from
                    // dav.OrderId.
                    change.ID_FULFILLMENT = dav.Id;

                    // OMS Store
                    change.PEDIDO = dav.PEDIDO;
                    change.SITUACAO_OMS = dav.SITUACAO_OMS;

                    db.OMS_CHANGE_TRACKING.Add(change);
                    db.SaveChanges();
                }

                // Returns the version last read by CurrentVersion, not a value from the saved row.
                return version;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                var temp = new StringBuilder();
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    temp.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name,
                        validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        temp.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName,
                            validationError.ErrorMessage);
                    }
                }

                // Codes 1134 to 1137 identify this method's failures, separate from
                // CurrentVersion's.
                new LogCustomException(1134, "SaveChangeTracking", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, temp.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");

                throw dbEx;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null) new LogCustomException(1135, "SaveChangeTracking", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    else new LogCustomException(1136, "SaveChangeTracking", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                }
                else new LogCustomException(1137, "SaveChangeTracking", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);

                throw ex;
            }
        }
    }
}
