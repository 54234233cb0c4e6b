/*
 * Stores a store-order delivery row only when no row with the same order number, origin branch and
 * delivery sequence exists, so saving the same delivery again adds nothing. Entity validation
 * failures are flattened into one text message and, like any other error, handed to
 * LogCustomException before the exception is rethrown.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
using WelroFen.Repository.SmartSales.Utils;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;


namespace WelroFen.Repository.SmartSales
{
    public class LojaPedidoEntregaRepository : Repository<LOJA_PEDIDO_ENTREGA>
    {
        public void SaveLojaPedidoEntrega(LOJA_PEDIDO_ENTREGA lojaPedidoEntrega)
        {
            WelroFenDBEntities ctx = null;
            LOJA_PEDIDO_ENTREGA searched = null;

            try
            {
                ctx = new WelroFenDBEntities();

                // The three fields together identify a delivery; a match means the row was stored
                // earlier, and nothing is written.
                searched = ctx.LOJA_PEDIDO_ENTREGA.FirstOrDefault(x => x.PEDIDO == lojaPedidoEntrega.PEDIDO && x.CODIGO_FILIAL_ORIGEM == lojaPedidoEntrega.CODIGO_FILIAL_ORIGEM && x.SEQ_ENTREGA == lojaPedidoEntrega.SEQ_ENTREGA);

                if (lojaPedidoEntrega != null && searched == null)
                {
                    ctx.LOJA_PEDIDO_ENTREGA.Add(lojaPedidoEntrega);
                    ctx.SaveChanges();
                }

            }
            catch (DbEntityValidationException dbEx)
            {
                var sb = new StringBuilder();
                // Each entity's errors are appended with no separators, so one failing field
                // gives: Entidade do tipo "LOJA_PEDIDO_ENTREGA" no estado "Added" tem os seguintes
                // erros de validação:- Property: "PEDIDO", Erro: "...".
                foreach (var failure in dbEx.EntityValidationErrors)
                {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", failure.Entry.Entity.GetType().Name, failure.Entry.State);
                    foreach (var error in failure.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", error.PropertyName, error.ErrorMessage);
                    }
                }

                new LogCustomException(1078, "SaveLojaPedidoEntrega", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw dbEx;
            }
            catch (Exception ex)
            {
                new LogCustomException(1190, "SaveLojaPedidoEntrega", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }
    }
}
