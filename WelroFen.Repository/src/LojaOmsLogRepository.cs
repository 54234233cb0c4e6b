/*
 * Deletes every LOJA_OMS_LOG row whose ID_PEDIDO_ORIGEM equals the given order id, logging and
 * rethrowing any failure with the same codes and origin as LogPedidoOmsRepository.Delete.
 */
using WelroFen.DataAccess;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Text;

namespace WelroFen.Repository
{
    public class LojaOmsLogRepository
    {
        public void Delete(string OrderId)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // ExecuteSqlCommand turns the {0} token into a SQL parameter rather than
                    // formatting it into the text. A null id is sent as an empty string, which
                    // matches only rows holding an empty id, not NULL ones.
                    context.Database.ExecuteSqlCommand("DELETE FROM LOJA_OMS_LOG WHERE ID_PEDIDO_ORIGEM = {0}", OrderId ?? string.Empty);
                    // No tracked changes exist here, so SaveChanges writes nothing; the DELETE has
                    // already run.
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
                new LogCustomException(1230, "Delete", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace.ToString(), ex.Message);
                throw ex;
            }

        }
    }
}
