/*
 * Reads and inserts CLIENTE_VAR_ENDERECOS rows, opening a new WelroFenDBEntities context for each
 * call. The read filters by client code. The save adds one entity and commits. On an Entity
 * Framework validation failure, it joins every entity and property error into one text, records
 * that through LogCustomException, and rethrows.
 */
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
namespace WelroFen.Repository.SmartSales
{
    public class ClienteVarEnderecosRepository : Repository<CLIENTE_VAR_ENDERECOS>
    {
        private Utils.Util util = new Utils.Util();

        /// <summary>
        /// Returns every row whose CODIGO_CLIENTE equals codCliente. ToList runs the query before
        /// the context is disposed, and no match gives an empty list.
        /// </summary>
        public List<CLIENTE_VAR_ENDERECOS> GetClienteVarEnderecos(string codCliente)
        {
            using (WelroFenDBEntities db = new WelroFenDBEntities())
            {
                return db.CLIENTE_VAR_ENDERECOS.Where(x => x.CODIGO_CLIENTE == codCliente).ToList();
            }
        }
        public void SaveClienteVarEnderecos(CLIENTE_VAR_ENDERECOS clienteVarEnderecos)
        {
            try
            {
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    // A null argument is ignored: nothing is inserted and nothing is thrown.
                    if (clienteVarEnderecos != null)
                    {
                        db.CLIENTE_VAR_ENDERECOS.Add(clienteVarEnderecos);
                        db.SaveChanges();
                    }                    
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Builds one message: a header per failing entity with its type name and state,
                // then each of its property errors.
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
                // Constructing LogCustomException writes the log row itself; the object is never
                // thrown, and the original exception is rethrown on the next line.
                var erro = new LogCustomException(1232, "SaveClienteVarEnderecos", 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, erros.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw dbEx;
            }
        }
    }
}
