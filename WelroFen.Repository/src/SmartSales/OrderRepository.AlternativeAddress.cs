/*
 * Looks up one alternative address for a client, matching both the client code and the address
 * item, and returns the first match or null. The query runs inside a context created per call and
 * disposed before the result reaches the caller. Any failure is logged through LogCustomException,
 * with the details chosen by the exception's kind, and then thrown again.
 */
using WelroFen.DataAccess;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Recuperar o endereco do cliente
        /// </summary>
        public CLIENTE_VAR_ENDERECOS FindAddressClientAlternative(string codCliente, string itemEndereco)
        {
            try
            {
                using (WelroFenDBEntities entities = new WelroFenDBEntities())
                {
                    // Both keys must match. No ordering is applied, so if several rows match, the
                    // database decides which one is returned.
                    return entities.CLIENTE_VAR_ENDERECOS.FirstOrDefault(x => x.CODIGO_CLIENTE == codCliente && x.ITEM_ENDERECO == itemEndereco);
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Collects every validation error of every failing entity into one string, so a
                // single log entry carries them all. Entries are appended with no separator
                // between them.
                var errorMessages = new StringBuilder();
                foreach (var eve in ex.EntityValidationErrors)
                {
                    errorMessages.AppendFormat(@"Entidade do tipo ""{0}"" no estado ""{1}"" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);

                    foreach (var ve in eve.ValidationErrors)
                    {
                        errorMessages.AppendFormat(@"- Property: ""{0}"", Erro: ""{1}""",
                            ve.PropertyName,
                            ve.ErrorMessage);
                    }
                }

                //Chamada método de registro de log de replicação
                new LogCustomException(1216, "FindAddressClientAlternative", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, errorMessages.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw ex;
            }
            catch (Exception ex)
            {
                // Logs the deepest available detail next to the outer message. With two nested
                // inner exceptions it logs the innermost message, with one it logs the inner
                // message, and otherwise it logs the stack trace.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        new LogCustomException(1217, "FindAddressClientAlternative", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    else
                        new LogCustomException(1218, "FindAddressClientAlternative", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message, "", "");
                }
                else
                {
                    //Chamada método de registro de log de replicação
                    new LogCustomException(1219, "FindAddressClientAlternative", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                }

                // Rethrows after logging, so the caller still sees the failure rather than a null
                // result.
                throw ex;
            }
        }
    }
}
