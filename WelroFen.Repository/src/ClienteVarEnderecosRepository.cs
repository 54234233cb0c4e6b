/*
 * Reads and inserts CLIENTE_VAR_ENDERECOS rows through Entity Framework, opening a fresh
 * WelroFenDBEntities context for each call so that no context or tracked entity is shared between
 * calls. Lookup filters by client code. Saving adds one entity and commits it at once, turning
 * validation failures into a readable log entry before rethrowing them.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Base;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;

namespace WelroFen.Repository
{
    public class ClienteVarEnderecosRepository : Repository<CLIENTE_VAR_ENDERECOS>
    {
        private Utils.Util util = new Utils.Util();

        /// <summary>
        /// Recupera os endereços do cliente informado
        /// </summary>
        /// <param name="codCliente">Código do cliente</param>
        public List<CLIENTE_VAR_ENDERECOS> GetClienteVarEnderecos(string codCliente)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // ToList runs the query while the context is still open, and an unknown client
                    // code yields an empty list rather than null.
                    return context.CLIENTE_VAR_ENDERECOS.Where(x => x.CODIGO_CLIENTE == codCliente).ToList<CLIENTE_VAR_ENDERECOS>();
                }
            }
            catch
            {
                // Lançar exceção para o nivel de cima tratar.
                throw;
            }
        }

        /// <summary>
        /// Salva o ClienteVarEndereco enviado como parametro
        /// </summary>
        /// <param name="clienteVarEnderecos"></param>
        public void SaveClienteVarEnderecos(CLIENTE_VAR_ENDERECOS clienteVarEnderecos)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // A null argument is ignored: nothing is written and no error is raised.
                    if (clienteVarEnderecos != null)
                    {
                        context.CLIENTE_VAR_ENDERECOS.Add(clienteVarEnderecos);
                        context.SaveChanges();
                    }
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Flattens every failing entity and property into one string so the whole
                // validation report lands in the log's JSON field. Exceptions of other types are
                // not caught here and reach the caller without being logged.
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
                new LogCustomException(1232, "SaveClienteVarEnderecos", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
        }
    }
}
