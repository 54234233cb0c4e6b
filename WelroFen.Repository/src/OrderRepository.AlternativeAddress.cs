/*
 * Looks up one alternative address row for a client by client code and address item, using a new
 * database context that is disposed before the method returns. A failure is passed to
 * LogCustomException with a numeric code that depends on the failure's shape, then rethrown to the
 * caller.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        public CLIENTE_VAR_ENDERECOS FindAddressClientAlternative(string codCliente, string itemEndereco)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    // Both keys must match exactly; FirstOrDefault gives null when no row matches
                    // and the first row when several share the pair.
                    var cliente_endereco = ctx.CLIENTE_VAR_ENDERECOS.FirstOrDefault(x => x.CODIGO_CLIENTE == codCliente && x.ITEM_ENDERECO == itemEndereco);

                    return cliente_endereco;

                }
            }
            catch (DbEntityValidationException e)
            {
                // Joins every validation error, grouped by entity and then by property, into one
                // string for the log call below.
                var erros = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors)
                {
                    erros.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                    eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        erros.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                        ve.PropertyName, ve.ErrorMessage);
                    }
                }
                new LogCustomException(1216, "FindAddressClientAlternative", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, erros.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw e;
            }
            catch (Exception ex)
            {
                // Uses the deepest message up to two levels down: 1217 for the inner-inner
                // message, 1218 for the inner message, and 1219 for the stack trace when there is
                // no inner exception, each logged with ex.Message.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        new LogCustomException(1217, "FindAddressClientAlternative", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    else
                        new LogCustomException(1218, "FindAddressClientAlternative", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message, "", "");
                }
                else
                    new LogCustomException(1219, "FindAddressClientAlternative", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;

            }
        }
    }
}
