/*
 * Deletes every LOG_PEDIDO_OMS row for one order number with a raw SQL DELETE, removing all
 * entries that LogCustomException folded together for that order. Failures are logged through
 * LogCustomException and then rethrown, so the caller still sees them.
 */
using WelroFen.DataAccess;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Text;

namespace WelroFen.Repository
{
    public class LogPedidoOmsRepository
    {
        public void Delete(int pedido)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // ExecuteSqlCommand runs immediately and bypasses the change tracker, so the
                    // following SaveChanges has nothing pending. An order with no rows is not an
                    // error.
                    context.Database.ExecuteSqlCommand(string.Format("DELETE FROM LOG_PEDIDO_OMS WHERE PEDIDO ='{0}'", pedido));
                    context.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                var sb = new StringBuilder();

                foreach (var failure in ex.EntityValidationErrors)
                {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                    failure.Entry.Entity.GetType().Name, failure.Entry.State);
                    foreach (var error in failure.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                        error.PropertyName, error.ErrorMessage);
                    }
                }
                new LogCustomException(1231, "Delete", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Code 1231 is used for validation failures and 1230 for everything else. Both use
                // "Delete" as origin, the same as in LojaOmsLogRepository.
                new LogCustomException(1230, "Delete", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace.ToString(), ex.Message);
                throw ex;
            }

        }
    }
}
