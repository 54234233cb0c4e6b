/*
 * Read-only lookups against the WelroFen database for an order's delivery list, its fulfillment
 * rows, card administrators, municipality codes, seller and showroomer records. Each public query
 * method opens its own WelroFenDBEntities context in a using block, runs one query and returns
 * results materialized with ToList or FirstOrDefault before the context is disposed, so methods
 * share no state and can be called in any order. Failures are written through LogCustomException
 * and then rethrown to the caller. GetCodMunicipio is the only method that depends on another one
 * here: it strips accents with RemoveAccents before querying.
 */
using WelroFen.DataAccess;
using VelviTix.Core.ViewModels.Order;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Text;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Returns the freight of the delivery-list row whose fulfillment id equals the origin
        /// order id, or 0 when no row matches.
        /// </summary>
        public decimal GetFreteEntrega(int numeroPedido, string pedidoOrigem)
        {
            decimal frete = 0;
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // This check sits inside the try, so a missing origin order is also logged by
                    // the catch below before the exception reaches the caller.
                    if (string.IsNullOrEmpty(pedidoOrigem))
                    {
                        throw new Exception("Pedido origem não definido");
                    }

                    // The query already filters on the origin order, so in the loop only the
                    // FulFillmentId comparison can still exclude rows.
                    var entregasConcat = context.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido && x.ID_PEDIDO_ORIGEM == pedidoOrigem)
                    .Select(it => new { OpcaoEntrega = it.OPCAO_ENTREGA, Frete = it.FRETE, FulFillmentId = it.FULFILLMENTID, OrderId = it.ID_PEDIDO_ORIGEM })
                    .ToList();

                    // If several rows match, the last one in the list wins. Example: rows (frete
                    // 10, fulfillment "A") and (frete 15, fulfillment "P1") with pedidoOrigem "P1"
                    // give 15.
                    foreach (var opcao in entregasConcat)
                    {

                        if (opcao.OrderId == pedidoOrigem && opcao.FulFillmentId == pedidoOrigem)
                        {
                            // Frete is nullable; calling Value on a matching row with no freight
                            // throws InvalidOperationException, which is logged and rethrown.
                            frete = opcao.Frete.Value;
                        }
                    }
                }
                return frete;
            }
            catch (Exception ex)
            {
                new LogCustomException(1252, nameof(GetStringPartial), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the delivery option of every delivery-list row for the order and origin order; the
        /// list is empty when nothing matches.
        /// </summary>
        public List<string> GetStringPartial(int numeroPedido, string pedidoOrigem = null)
        {
            var entregasConcat = new List<string>();

            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // Although pedidoOrigem defaults to null, a null or empty value throws here,
                    // so every caller has to pass it.
                    if (string.IsNullOrEmpty(pedidoOrigem))
                    {
                        throw new Exception("Pedido origem não definido");
                    }

                    // The context is disposed at the end of this using block, so ToList must run
                    // here to load the rows first.
                    entregasConcat = context.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido && x.ID_PEDIDO_ORIGEM == pedidoOrigem)
                    .Select(it => it.OPCAO_ENTREGA)
                    .ToList();


                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1252, nameof(GetStringPartial), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                throw ex;
            }

            return entregasConcat;
        }

        /// <summary>
        /// Unlike the two methods above, this takes every delivery-list row of the order regardless
        /// of origin order and pairs each origin order id with its fulfillment id. Duplicate pairs
        /// are kept.
        /// </summary>
        public List<CancelReserva> GetFulfilmentIdPartial(int numeroPedido)
        {
            var itensFulfilment = new List<CancelReserva>();

            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var queryReservas = context.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido);

                    // Only the two needed columns are projected, so the database returns those
                    // columns rather than whole entities.
                    var fulfilments = queryReservas.Select(it => new { FulfillmentId = it.FULFILLMENTID, IdPedidoOrigem = it.ID_PEDIDO_ORIGEM }).ToList();

                    if (fulfilments != null) {
                        foreach (var fulfil in fulfilments) {
                            // One CancelReserva per row, in the order the query returned them.
                            itensFulfilment.Add(new CancelReserva()
                            {
                                OrderId = fulfil.IdPedidoOrigem,
                                FulfilmentId = fulfil.FulfillmentId
                            });
                        }
                            
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1253, nameof(GetStringPartial), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                throw ex;
            }

            return itensFulfilment;
        }


        /// <summary>
        /// Returns all LOJA_PEDIDO_ENTREGA rows for the order number, or an empty list when there
        /// are none.
        /// </summary>
        public List<LOJA_PEDIDO_ENTREGA> GetJsonFulfillment(int numeroPedido)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {

                    // ToList runs the query while the context is still open; returning the bare
                    // IQueryable would fail once the using block disposes the context.
                    var lstLojaPedidoEntrega = context.LOJA_PEDIDO_ENTREGA.Where(x => x.PEDIDO == numeroPedido).ToList();

                    return lstLojaPedidoEntrega;
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Collects every validation error into one message: for each failing entity, its
                // type name and state, followed by each property and its error text.
                var builder = new StringBuilder();

                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    // Fragments are appended with no separator, so the logged text reads like
                    // "...tem os seguintes erros de validação:- Property: \"NOME\", Erro: \"...\""
                    // with successive entries run together.
                    builder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                         result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (DbValidationError error in result.ValidationErrors)
                    {
                        builder.AppendFormat(
                            "- Property: \"{0}\", Erro: \"{1}\"",
                            error.PropertyName, error.ErrorMessage);
                    }
                }

                // The built text goes in the slot where the other branches pass an empty string,
                // and the stack trace is not logged in this branch.
                new LogCustomException(1206, nameof(GetJsonFulfillment), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, builder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Logs the deepest message available up to two levels down, each depth under its
                // own numeric code, with the outer message alongside. For a database error wrapped
                // twice, the innermost message is the one recorded.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1207, nameof(GetJsonFulfillment), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    }
                    else
                    {
                        new LogCustomException(1208, nameof(GetJsonFulfillment), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                    }
                }
                else
                {
                    new LogCustomException(1209, nameof(GetJsonFulfillment), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }
                // After logging, the exception is rethrown, so callers still see the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the card administrator whose code matches the installment's
        /// CODIGO_ADMINISTRADORA; returns null when there is no match.
        /// </summary>
        public ADMINISTRADORAS_CARTAO GetBrand(LOJA_VENDA_PARCELAS lojaVendaParcela)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // FirstOrDefault takes the first matching row; no ordering is specified, so if
                    // several rows share a code, which one is returned is up to the database.
                    var ADMINISTRADORAS_CARTAO = context.ADMINISTRADORAS_CARTAO.FirstOrDefault(x => x.CODIGO_ADMINISTRADORA == lojaVendaParcela.CODIGO_ADMINISTRADORA);
                    return ADMINISTRADORAS_CARTAO;
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Same validation-error text as in GetJsonFulfillment, logged under this method's
                // name.
                var builder = new StringBuilder();

                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    builder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                         result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (DbValidationError error in result.ValidationErrors)
                    {
                        builder.AppendFormat(
                            "- Property: \"{0}\", Erro: \"{1}\"",
                            error.PropertyName, error.ErrorMessage);
                    }
                }

                new LogCustomException(1209, nameof(GetBrand), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, builder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Same innermost-message selection as in GetJsonFulfillment, with this method's
                // codes.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1210, nameof(GetBrand), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    }
                    else
                    {
                        new LogCustomException(1211, nameof(GetBrand), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                    }
                }
                else
                {
                    new LogCustomException(1212, nameof(GetBrand), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Maps a city name to its IBGE municipality code by exact match on DESC_MUNICIPIO after
        /// accents are removed. For example, "São Paulo" is searched as "Sao Paulo".
        /// </summary>
        public string GetCodMunicipio(string city)
        {
            // This call is outside the try, so a null city throws from Normalize without being
            // logged here.
            city = RemoveAccents(city);
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    LCF_LX_MUNICIPIO municipio = context.LCF_LX_MUNICIPIO.FirstOrDefault(x => x.DESC_MUNICIPIO == city);
                    if (municipio != null)
                    {
                        return municipio.COD_MUNICIPIO_IBGE;
                    }

                    // An unknown city yields an empty string rather than null, so callers test for
                    // "" rather than null.
                    return "";
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Same validation-error text as in the other lookups, logged with this method's
                // name.
                var builder = new StringBuilder();

                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    builder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                         result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (DbValidationError error in result.ValidationErrors)
            {
                        builder.AppendFormat(
                            "- Property: \"{0}\", Erro: \"{1}\"",
                            error.PropertyName, error.ErrorMessage);
                    }
                }

                new LogCustomException(1213, nameof(GetCodMunicipio), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, builder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Same innermost-message selection, with codes for this method.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1214, nameof(GetCodMunicipio), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    }
                    else
                    {
                        new LogCustomException(1215, nameof(GetCodMunicipio), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                    }
                }
                else
                {
                    new LogCustomException(1216, nameof(GetCodMunicipio), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Finds the seller record for an order, matched on order number and origin branch code;
        /// returns null when none exists.
        /// </summary>
        public LOJA_PEDIDO_VENDEDOR FindLojaPedidoVendedorByPedido(int pedido, string codFilial)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // The filter uses CODIGO_FILIAL_ORIGEM, whereas the showroomer lookup below
                    // uses CODIGO_FILIAL.
                    LOJA_PEDIDO_VENDEDOR poVendedor = context.LOJA_PEDIDO_VENDEDOR.FirstOrDefault(x => x.PEDIDO == pedido && x.CODIGO_FILIAL_ORIGEM == codFilial);
                    return poVendedor;
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Validation errors are gathered the same way as in the other methods.
                var builder = new StringBuilder();

                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    builder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                         result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (DbValidationError error in result.ValidationErrors)
                    {
                        builder.AppendFormat(
                            "- Property: \"{0}\", Erro: \"{1}\"",
                            error.PropertyName, error.ErrorMessage);
                    }
                }

                new LogCustomException(1213, nameof(FindLojaPedidoVendedorByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, builder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Innermost-message selection as in the methods above; several of the numeric
                // codes here also appear in GetCodMunicipio, so the method name passed alongside
                // tells the log entries apart.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1213, nameof(FindLojaPedidoVendedorByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    }
                    else
                    {
                        new LogCustomException(1214, nameof(FindLojaPedidoVendedorByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                    }
                }
                else
                {
                    new LogCustomException(1215, nameof(FindLojaPedidoVendedorByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Finds the showroomer sale record for an order and branch, matched on CODIGO_FILIAL;
        /// returns null when none exists.
        /// </summary>
        public LOJA_VENDA_SHOWROOMER FindLojaVendaShowroomerByPedido(int pedido, string codFilial)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // As elsewhere, FirstOrDefault returns only one row even if the order and
                    // branch pair occurs more than once.
                    LOJA_VENDA_SHOWROOMER payment = context.LOJA_VENDA_SHOWROOMER.FirstOrDefault(x => x.PEDIDO == pedido && x.CODIGO_FILIAL == codFilial);
                    return payment;
                }
            }
            catch (DbEntityValidationException ex)
            {
                // The validation message is built as in the other lookups.
                var builder = new StringBuilder();

                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    builder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                                         result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (DbValidationError error in result.ValidationErrors)
                    {
                        builder.AppendFormat(
                            "- Property: \"{0}\", Erro: \"{1}\"",
                            error.PropertyName, error.ErrorMessage);
                    }
                }

                new LogCustomException(1214, nameof(FindLojaVendaShowroomerByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, builder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade");
                throw ex;
            }
            catch (Exception ex)
            {
                // Logs the deepest available message with codes specific to this method, then
                // rethrows.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1215, nameof(FindLojaVendaShowroomerByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message);
                    }
                    else
                    {
                        new LogCustomException(1216, nameof(FindLojaVendaShowroomerByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.InnerException.Message, ex.Message);
                    }
                }
                else
                {
                    new LogCustomException(1217, nameof(FindLojaVendaShowroomerByPedido), 0, Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Strips diacritics by decomposing the text and dropping combining marks; a null text
        /// throws NullReferenceException from Normalize.
        /// </summary>
        public string RemoveAccents(string text)
        {
            StringBuilder sbReturn = new StringBuilder();
            // FormD splits a precomposed letter into its base letter and combining marks. For
            // example, "ã" becomes "a" followed by a combining tilde, and "ç" becomes "c" followed
            // by a combining cedilla.
            var arrayText = text.Normalize(NormalizationForm.FormD).ToCharArray();
            foreach (char letter in arrayText)
            {
                // Combining marks have the NonSpacingMark category, so skipping them leaves only
                // the base letters. For example, "Goiânia" becomes "Goiania".
                if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                    sbReturn.Append(letter);
            }
            // The result is not recomposed. This does not matter for the Latin accented letters
            // above, which reduce to single base letters.
            return sbReturn.ToString();
        }
    }
}
