/*
 * Reads the database's change-tracking version and stores DAV orders as OMS_CHANGE_TRACKING rows
 * through the Entity Framework context WelroFenDBEntities, creating one context per call.
 * CurrentVersion saves the version it reads in a private field. SaveChangeTracking returns that
 * field rather than anything it writes, so its result is the version from the latest
 * CurrentVersion call on the same instance, or 0 before any. Both methods share one error path:
 * validation failures are flattened into one message, other failures pass their deepest available
 * message, each case gets its own numeric code, and the exception is then rethrown.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;
using VelviTix.Core.ViewModels.DAV;

namespace WelroFen.Repository
{
	public class ChangeTrackingRepository : Base.Repository<OMS_CHANGE_TRACKING>
	{
        /// <summary>
        /// Written only by CurrentVersion and 0 until that method succeeds on this instance.
        /// </summary>
        private Int64 version;

        #region [ PROPERTIES ]

        public String ConnectionString { get; set; }

        #endregion
        public Int64 CurrentVersion()
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // CHANGE_TRACKING_CURRENT_VERSION() is NULL when change tracking is not
                    // enabled on the database, and the CASE turns that into 0; FirstOrDefault also
                    // gives 0 if no row comes back.
                    this.version = Convert.ToInt64(context.Database.SqlQuery<Int64>("SELECT [version] = CASE WHEN CHANGE_TRACKING_CURRENT_VERSION() IS NULL THEN 0 ELSE CHANGE_TRACKING_CURRENT_VERSION() END").FirstOrDefault());
                }

                return version;
            }
            catch (DbEntityValidationException ex)
            {
                var sb = new StringBuilder();

                // Builds one string for each failing entity, giving its type name and state
                // followed by each property and message; entries are appended with no separator
                // between them.
                foreach (var eve in ex.EntityValidationErrors)
                {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Code 1130 marks a validation failure; the new LogCustomException is neither
                // stored nor thrown, and the original exception is rethrown below.
                new LogCustomException(1130, "CurrentVersion", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, sb.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade", "", "");

                throw ex;
            }
            catch (Exception ex)
            {
                // Picks the most specific text available: 1131 uses the inner exception's inner
                // message, 1132 the inner message, and 1133 the stack trace when there is no inner
                // exception, with ex.Message passed alongside in each case.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        new LogCustomException(1131, "CurrentVersion", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    else
                        new LogCustomException(1132, "CurrentVersion", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.InnerException.Message, ex.Message, "", "");
                }
                else
                    new LogCustomException(1133, "CurrentVersion", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Salvar dados do DAV na tabela OMS_CHANGE_TRACKING
        /// </summary>
        public Int64 SaveChangeTracking(DAV dav)
        {
            // The DAV's Id becomes ID_FULFILLMENT, and PROCESSEDAT takes the local time of the
            // machine running this code rather than a value from the DAV.
            OMS_CHANGE_TRACKING changeTracking = new OMS_CHANGE_TRACKING();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    changeTracking.SYS_CHANGE_VERSION = dav.SysChangeVersion;
                    changeTracking.ORDERID = dav.OrderId;
                    changeTracking.CHANELID = dav.ChannelId;
                    changeTracking.OPERATOR_ID = dav.OperatorId; 
                    changeTracking.STATUS = dav.Status; 
                    changeTracking.CLIENTID = dav.ClientId; 
                    changeTracking.PROCESSEDAT = DateTime.Now;
                    changeTracking.ID_FULFILLMENT = dav.Id;
                    changeTracking.PEDIDO = dav.PEDIDO;
                    changeTracking.SITUACAO_OMS = dav.SITUACAO_OMS;

                    context.OMS_CHANGE_TRACKING.Add(changeTracking);
                    // SaveChanges runs entity validation, which is where the
                    // DbEntityValidationException below can come from; the insert is committed
                    // before the context is disposed.
                    context.SaveChanges();
                }

                // Returns the field set by CurrentVersion, not a value from the inserted row;
                // without an earlier CurrentVersion call on this instance it is 0.
                return version;
            }
            catch (DbEntityValidationException ex)
            {
                var sb = new StringBuilder();

                foreach (var eve in ex.EntityValidationErrors)
                {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Codes 1134 to 1137 cover the same four failure cases as 1130 to 1133 in
                // CurrentVersion.
                new LogCustomException(1134, "SaveChangeTracking", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, sb.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade", "", "");

                throw ex;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        new LogCustomException(1135, "SaveChangeTracking", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    else
                        new LogCustomException(1136, "SaveChangeTracking", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.InnerException.Message, ex.Message, "", "");
                }
                else
                    new LogCustomException(1137, "SaveChangeTracking", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, String.Empty, String.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }
    }
}
