/*
 * Reads order-fulfillment, card-administrator, municipality, seller and showroomer rows, opening a
 * new WelroFenDBEntities context in each call, so the methods share no state beyond the database.
 * Every query method runs its query inside a using block and calls ToList or FirstOrDefault before
 * the context is disposed. On any exception it constructs a LogCustomException with a numeric code
 * and the error details, then rethrows. The three methods that read LOJA_PEDIDO_ENTREGA_LISTA are
 * keyed by order number, and two of them also need a non-empty origin order id. GetCodMunicipio
 * runs the city name through RemoveAccents before looking it up by exact match.
 */
using VelviTix.Core.ViewModels.Order;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace WelroFen.Repository
{
    public partial class OrderRepositoryPartial
    {
        /// <summary>
        /// Returns the freight value stored for one fulfillment of an order, or 0 when no row of
        /// that order and origin carries the given fulfillment id.
        /// </summary>
        public decimal GetFreteEntrega(int numeroPedido, string pedidoOrigem, WelroFen.Core.ViewModels.Order.Fulfillment fulFillment)
        {
            // Starts at 0 so that a fulfillment with no matching row yields zero freight instead
            // of an error.
            decimal frete = 0;
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // This check sits inside the try, so a missing origin id also passes through
                    // the catch below, gets logged and is rethrown to the caller.
                    if (string.IsNullOrEmpty(pedidoOrigem))
                        throw new Exception("Pedido origem não definido");


                    // The anonymous projection limits the columns read to delivery option,
                    // freight, fulfillment id and origin id.
                    var fulfillmentPedidos = db.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido && x.ID_PEDIDO_ORIGEM == pedidoOrigem)
                                              .Select(it => new
                                              {
                                                  OpcaoEntrega = it.OPCAO_ENTREGA,
                                                  Frete = it.FRETE,
                                                  FulFillmentId = it.FULFILLMENTID,
                                                  OrderId = it.ID_PEDIDO_ORIGEM
                                              }
                                              ).ToList();

                    // There is no OrderBy, so if several rows share the fulfillment id, whichever
                    // the database returns last sets the freight. Example: rows (A, 10) and (B,
                    // 15) with fulFillment.Id = B give 15.
                    foreach (var fulfillment in fulfillmentPedidos)
                    {
                        // The OrderId test repeats the query's origin filter in memory.
                        // fulFillment is only dereferenced once at least one row was loaded, so an
                        // empty result returns 0 even when fulFillment is null.
                        if (fulfillment.OrderId == pedidoOrigem && fulfillment.FulFillmentId == fulFillment.Id)
                        {
                            frete = (decimal)fulfillment.Frete;
                        }
                    }
                }
                return frete;
            }
            catch (Exception e)
            {

                // The exception is recorded under code 1252 with its stack trace and message
                // before being rethrown.
                new LogCustomException(1252, "GetStringPartial", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);

                throw e;
            }
        }

        /// <summary>
        /// Lists the OPCAO_ENTREGA values of every LOJA_PEDIDO_ENTREGA_LISTA row for the order and
        /// origin, keeping duplicates and returning an empty list when nothing matches.
        /// </summary>
        public List<string> GetStringPartial(int numeroPedido, string pedidoOrigem = null)
        {
            List<string> listaFulFillmentId = new List<string>();

            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // pedidoOrigem defaults to null, but calling without it always ends here in an
                    // exception, so callers must pass an origin id.
                    if (string.IsNullOrEmpty(pedidoOrigem))
                        throw new Exception("Pedido origem não definido");

                    // The query result replaces the empty list created above. That list is only
                    // returned as-is if nothing matched, since any exception is rethrown.
                    listaFulFillmentId = db.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido && x.ID_PEDIDO_ORIGEM == pedidoOrigem)
                                                                    .Select(it => it.OPCAO_ENTREGA).ToList();
                }
            }
            catch (Exception e)
            {
                new LogCustomException(1252, "GetStringPartial", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);

                throw e;
            }

            return listaFulFillmentId;
        }

        /// <summary>
        /// Builds one CancelReserva per LOJA_PEDIDO_ENTREGA_LISTA row of the order, across all
        /// origins, pairing the origin order id with the fulfillment id.
        /// </summary>
        public List<CancelReserva> GetFulfilmentIdPartial(int numeroPedido)
        {
            List<CancelReserva> listaReserva = new List<CancelReserva>();
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // Unlike the methods above, no origin filter is applied here, so an order
                    // split across several origins yields entries for all of them.
                    List<LOJA_PEDIDO_ENTREGA_LISTA> orders = db.LOJA_PEDIDO_ENTREGA_LISTA.Where(x => x.PEDIDO == numeroPedido).ToList();
                    // Only FULFILLMENTID and ID_PEDIDO_ORIGEM are copied out of the loaded rows.
                    // No deduplication is done, so repeated pairs appear repeatedly.
                    var ListordersJSon = orders?.Select(it => new
                    {
                        it.FULFILLMENTID,
                        it.ID_PEDIDO_ORIGEM
                    }
                    ).ToList();

                    if (ListordersJSon != null)
                    {
                        foreach (var order in ListordersJSon)
                        {
                            listaReserva.Add(new CancelReserva() { OrderId = order.ID_PEDIDO_ORIGEM, FulfilmentId = order.FULFILLMENTID });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Code 1253 marks failures of this method in the log.
                new LogCustomException(1253, "GetStringPartial", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);

                throw e;
            }

            return listaReserva;
        }

        /// <summary>
        /// Returns every LOJA_PEDIDO_ENTREGA row of the order as full entities, or an empty list.
        /// </summary>
        public List<LOJA_PEDIDO_ENTREGA> GetJsonFulfillment(int numeroPedido)
        {
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // ToList runs the query while the context is still open, because the using
                    // block disposes it as soon as the method returns.
                    return db.LOJA_PEDIDO_ENTREGA.Where(x => x.PEDIDO == numeroPedido).ToList();
                }
            }
            catch (DbEntityValidationException e)
            {
                // Flattens all entity validation errors into one string, one header per failing
                // entity followed by its property errors, so the whole set fits in a single log
                // entry.
                StringBuilder sb = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    // For each failing entity the header records its type name and change-tracker
                    // state, for example Added or Modified.
                    sb.AppendFormat(
                        "Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(1206, "GetJsonFulfillment", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, sb.ToString(), "", "", "seguintes erros de validação na entidade");

                throw e;
            }
            catch (Exception e)
            {
                // Logs the deepest message found, looking up to two levels of inner exceptions
                // down. A separate code per branch (1207, 1208, 1209) shows which level supplied
                // the message.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1207, "GetJsonFulfillment", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1208, "GetJsonFulfillment", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1209, "GetJsonFulfillment", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);
                }

                throw e;
            }
        }


        /// <summary>
        /// Looks up the ADMINISTRADORAS_CARTAO row whose code equals the CODIGO_ADMINISTRADORA of
        /// the given installment row. Returns null when none exists.
        /// </summary>
        public ADMINISTRADORAS_CARTAO GetBrand(LOJA_VENDA_PARCELA_SHOWROOMING lojaVendaParcelaShowrooming)
        {
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // FirstOrDefault without ordering returns any one row if the code is not
                    // unique.
                    return db.ADMINISTRADORAS_CARTAO.FirstOrDefault(x => x.CODIGO_ADMINISTRADORA == lojaVendaParcelaShowrooming.CODIGO_ADMINISTRADORA);
                }
            }
            catch (DbEntityValidationException e)
            {
                // The validation messages are flattened the same way as in GetJsonFulfillment,
                // with entity type and state first, then property errors.
                StringBuilder sb = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    sb.AppendFormat(
                        "Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(1209, "GetBrand", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, sb.ToString(), "", "", "seguintes erros de validação na entidade");

                throw e;
            }
            catch (Exception e)
            {
                // The codes 1210, 1211 and 1212 distinguish a message taken from two levels down,
                // from one level down, or from the exception itself.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1210, "GetBrand", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1211, "GetBrand", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1212, "GetBrand", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);
                }

                throw e;
            }
        }

        /// <summary>
        /// Maps a city name to its COD_MUNICIPIO_IBGE code through an exact match on
        /// DESC_MUNICIPIO, returning an empty string rather than null when no municipality matches.
        /// </summary>
        public string GetCodMunicipio(string city)
        {
            // This runs outside the try, so a null city raises NullReferenceException from
            // Normalize without any log entry. Example: "São Paulo" becomes "Sao Paulo" before the
            // lookup.
            city = RemoveAccents(city);
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // The match is on the whole accent-stripped name, so it succeeds only when
                    // DESC_MUNICIPIO is stored without accents and spelled the same way.
                    LCF_LX_MUNICIPIO municipio = db.LCF_LX_MUNICIPIO.FirstOrDefault(x => x.DESC_MUNICIPIO == city);

                    if (municipio != null)
                    {
                        return municipio.COD_MUNICIPIO_IBGE;
                    }

                    return "";
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder sb = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    sb.AppendFormat(
                        "Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(1213, "GetCodMunicipio", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, sb.ToString(), "", "", "seguintes erros de validação na entidade");

                throw e;
            }
            catch (Exception e)
            {
                // The codes 1214, 1215 and 1216 tell which level of the inner-exception chain
                // supplied the logged message.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1214, "GetCodMunicipio", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1215, "GetCodMunicipio", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1216, "GetCodMunicipio", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);
                }

                throw e;
            }
        }

        /// <summary>
        /// Returns the first LOJA_PEDIDO_VENDEDOR row for the order whose CODIGO_FILIAL_ORIGEM
        /// equals codFilial, or null.
        /// </summary>
        public LOJA_PEDIDO_VENDEDOR FindLojaPedidoVendedorByPedido(int pedido, string codFilial)
        {
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // Both the order number and the originating branch must match, because the
                    // same order number can occur under different branches.
                    return db.LOJA_PEDIDO_VENDEDOR.FirstOrDefault(x => x.PEDIDO == pedido && x.CODIGO_FILIAL_ORIGEM == codFilial);
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder sb = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    sb.AppendFormat(
                        "Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(1213, "FindLojaPedidoVendedorByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, sb.ToString(), "", "", "seguintes erros de validação na entidade");

                throw e;
            }
            catch (Exception e)
            {
                // The inner-exception branch picks the deepest message available, up to two
                // levels, so that wrapped database errors show their underlying cause.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1213, "FindLojaPedidoVendedorByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1214, "FindLojaPedidoVendedorByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1215, "FindLojaPedidoVendedorByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);
                }

                throw e;
            }
        }

        /// <summary>
        /// Returns the first LOJA_VENDA_SHOWROOMER row for the order and branch, or null. Here the
        /// branch is matched against CODIGO_FILIAL rather than an origin column.
        /// </summary>
        public LOJA_VENDA_SHOWROOMER FindLojaVendaShowroomerByPedido(int pedido, string codFilial)
        {
            try
            {
                using (var db = new WelroFenDBEntities())
                {
                    // Without an OrderBy, any one of several matching rows may be returned.
                    return db.LOJA_VENDA_SHOWROOMER.FirstOrDefault(x => x.PEDIDO == pedido && x.CODIGO_FILIAL == codFilial);
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder sb = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    sb.AppendFormat(
                        "Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(1214, "FindLojaVendaShowroomerByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, sb.ToString(), "", "", "seguintes erros de validação na entidade");

                throw e;
            }
            catch (Exception e)
            {
                // The codes 1215, 1216 and 1217 show whether the logged message came from two
                // levels down, from one level down, or from the exception itself.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1215, "FindLojaVendaShowroomerByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1216, "FindLojaVendaShowroomerByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                            TipoServico.BANCO, "", "", e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1217, "FindLojaVendaShowroomerByPedido", 0, Utils.Envio.Download, TipoEnvio.DADOS,
                      TipoServico.BANCO, "", "", e.StackTrace, e.Message);
                }

                throw e;
            }
        }

        /// <summary>
        /// Strips diacritics by decomposing each character and dropping the combining marks. The
        /// result is still in FormD, and characters with no decomposition, such as "ø", pass
        /// through unchanged.
        /// </summary>
        public string RemoveAccents(string text)
        {
            StringBuilder sbReturn = new StringBuilder();
            // FormD splits a precomposed letter into its base letter plus combining marks, for
            // example "ã" into "a" followed by a combining tilde.
            var arrayText = text.Normalize(NormalizationForm.FormD).ToCharArray();
            foreach (char letter in arrayText)
            {
                // Combining accents have the NonSpacingMark category, so skipping them keeps the
                // base letters, digits, spaces and punctuation. "Ceará" yields "Ceara".
                if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                    sbReturn.Append(letter);
            }
            return sbReturn.ToString();
        }
    }
}
