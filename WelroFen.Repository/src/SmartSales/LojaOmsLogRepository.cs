/*
 * Deletes LOJA_OMS_LOG rows whose ID_PEDIDO_ORIGEM equals an order id, using a parameterised raw
 * SQL command, and logs then rethrows failures the same way as LogPedidoOmsRepository.
 */
using System;
using System.Text;
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
using WelroFen.Repository.SmartSales.Utils;
using System.Data.Entity.Validation;
using System.Data.SqlClient;

namespace WelroFen.Repository.SmartSales
{
    public class LojaOmsLogRepository
    {
        public void Delete(string OrderId)
        {
            try
            {
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    // A null OrderId is sent as an empty string, so it removes rows whose
                    // ID_PEDIDO_ORIGEM is '' and never rows where it is NULL.
                    db.Database.ExecuteSqlCommand("DELETE FROM LOJA_OMS_LOG WHERE ID_PEDIDO_ORIGEM = @orderId", new SqlParameter("@orderId", OrderId ?? string.Empty));
                    // Nothing is tracked by the context, so this SaveChanges writes nothing; the
                    // DELETE has already run.
                    db.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Headers and property errors are appended with no separator, so the text comes
                // out as one continuous line.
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
                // Code 1231 with origin "Delete" is the same pair LogPedidoOmsRepository uses.
                // When the other fields agree, entries from both repositories match the same
                // LOG_PEDIDO_OMS row.
                var erro = new LogCustomException(1231, "Delete", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, erros.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw dbEx;
            }
            catch (Exception ex)
            {
                // Logged under 1230 with the stack trace and message, sharing the "Delete" origin
                // in the same way, then rethrown.
                var erro = new LogCustomException(1230, "Delete", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace.ToString(), ex.Message);
                throw ex;
            }
        }
    }
}
