/*
 * Deletes every LOG_PEDIDO_OMS row for one order number with a raw SQL DELETE through Entity
 * Framework, logging any failure through LogCustomException and rethrowing it.
 */
using System;
using System.Text;
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
using WelroFen.Repository.SmartSales.Utils;
using System.Data.Entity.Validation;

namespace WelroFen.Repository.SmartSales
{
    public class LogPedidoOmsRepository
    {
        /// <summary>
        /// The integer is written into the statement as a quoted literal; for example, 42 gives
        /// WHERE PEDIDO ='42'. Deleting zero rows is not an error.
        /// </summary>
        public void Delete(int pedido)
        {
            try
            {
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    db.Database.ExecuteSqlCommand($"DELETE FROM LOG_PEDIDO_OMS WHERE PEDIDO ='{pedido}'");
                    // ExecuteSqlCommand has already run the DELETE, so SaveChanges has no tracked
                    // changes to write.
                    db.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // The collected validation text goes into the log entry's JSON field under code
                // 1231, and the exception is then rethrown.
                var erros = new StringBuilder();
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    erros.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        erros.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }
                var erro = new LogCustomException(1231, "Delete", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, erros.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw dbEx;
            }
            catch (Exception ex)
            {
                // Other failures are logged under 1230 with their stack trace and message, then
                // rethrown. The exception rethrown by the catch above is not caught again here.
                var erro = new LogCustomException(1230, "Delete", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace.ToString(), ex.Message);
                throw ex;
            }
        }

    }
}
