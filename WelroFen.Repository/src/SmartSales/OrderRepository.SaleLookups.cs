/*
 * Runs read-only lookups against sale, installment and order-item tables, each filtered by a
 * branch code, and hands back the entity, null or a list. Each method opens its own
 * WelroFenDBEntities context and materializes its results before the using block disposes it, so
 * no state is shared between calls and nothing is written. Every method has the same error path: a
 * LogCustomException is created with a method-specific numeric code and the failure details, and
 * then the caught exception is thrown again. Each method has four codes, one per branch of its
 * catch blocks, so the code alone shows which method failed and how.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity.Validation;
using VelviTix.Core.ViewModels.Order;
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using System.Diagnostics;
using System.Data.Entity;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Looks up one sale row by DataVenda and Ticket from the view model plus the given branch
        /// code, all three compared by equality. Returns null when nothing matches. If several rows
        /// match, the one returned depends on the database, since there is no ordering.
        /// </summary>
        public W_OMS_LOJA_VENDA FindLojaVendaByPedidoVenda(LojaVenda venda, string codFilial)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    // FirstOrDefault runs the query at once, so the row is fetched before ctx is
                    // disposed at the end of the using.
                    return ctx.W_OMS_LOJA_VENDA.FirstOrDefault(x =>
                        x.DATA_VENDA == venda.DataVenda &&
                        x.TICKET == venda.Ticket &&
                        x.CODIGO_FILIAL == codFilial);
                }
            }
            catch (DbEntityValidationException e)
            {
                // Flattens every validation error into one string. AppendFormat adds no line
                // breaks, so an entity with two bad properties gives one run of text: the entity
                // header followed directly by two "- Property" parts.
                var outputLines = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors)
                {
                    outputLines.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        outputLines.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Code 1166 marks the validation branch of this method. The flattened errors go in
                // the detail argument and a fixed summary goes in the last one.
                new LogCustomException(1166, "FindLojaVendaByPedidoVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, outputLines.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade");
                throw e;
            }
            catch (Exception e)
            {
                // Picks the most specific text available. With two nested inner exceptions the
                // innermost message is logged (1167). With one, its message is logged (1168). With
                // none, the stack trace is logged instead (1169). In every case the outer message
                // is passed as the last argument.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1167, "FindLojaVendaByPedidoVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1168, "FindLojaVendaByPedidoVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1169, "FindLojaVendaByPedidoVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.StackTrace, e.Message);
                }
                // Rethrows after logging, so callers still see the failure and the method never
                // returns a partial result.
                throw e;
            }
        }
        /// <summary>
        /// Finds one showroomer sale row by branch code and order number, or null when none exists.
        /// Its error codes are 1170 to 1173, laid out in the same branch order as the method above.
        /// </summary>
        public LOJA_VENDA_SHOWROOMER FindLojaVendaByPedidoVendaShowroomer(int pedido, string codFilial)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    // FirstOrDefault executes inside the using, so the entity is already loaded
                    // when ctx is disposed.
                    return ctx.LOJA_VENDA_SHOWROOMER
                        .FirstOrDefault(x =>
                            x.CODIGO_FILIAL == codFilial &&
                            x.PEDIDO == pedido);
                }
            }
            catch (DbEntityValidationException e)
            {
                var outputLines = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors)
                {
                    outputLines.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        outputLines.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Code 1170 is the validation branch for this method, with the same flattened
                // error text as the first method.
                new LogCustomException(1170, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, outputLines.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade");
                throw e;
            }
            catch (Exception e)
            {
                // Inner-inner message gives 1171, inner message gives 1172, and no inner exception
                // logs the stack trace as 1173.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1171, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1172, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1173, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.StackTrace, e.Message);
                }
                throw e;
            }
        }
        /// <summary>
        /// Returns the installment rows tied to a sale through its TERMINAL_PGTO and
        /// LANCAMENTO_CAIXA values and the branch code. Rows whose TIPO_PGTO is "W" or "Y" are left
        /// out. When nothing matches, the result is an empty list, not null.
        /// </summary>
        public List<LOJA_VENDA_PARCELAS> FindLojaVendasParcelaByLojaVenda(W_OMS_LOJA_VENDA venda, string codFilial)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    // ToList forces execution while the context is open, so callers get plain
                    // loaded objects rather than a deferred query.
                    return ctx.LOJA_VENDA_PARCELAS
                        .Where(x =>
                            x.CODIGO_FILIAL == codFilial &&
                            x.TERMINAL == venda.TERMINAL_PGTO &&
                            x.LANCAMENTO_CAIXA == venda.LANCAMENTO_CAIXA &&
                            x.TIPO_PGTO != "W" &&
                            x.TIPO_PGTO != "Y").ToList();
                }
            }
            catch (DbEntityValidationException e)
            {
                var outputLines = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors)
                {
                    outputLines.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        outputLines.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Code 1174 is the validation branch here. Codes 1175 to 1177 follow below in the
                // same order as the other methods.
                new LogCustomException(1174, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, outputLines.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade");
                throw e;
            }
            catch (Exception e)
            {
                // Inner-inner message gives 1175, inner message gives 1176, and no inner exception
                // gives 1177 with the stack trace.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1175, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1176, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1177, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.StackTrace, e.Message);
                }
                throw e;
            }
        }
        /// <summary>
        /// Loads the items of the given order that originate from the branch and have
        /// INDICA_ENTREGA_FUTURA set, then merges rows that share an ITEM number. Each merged
        /// object copies every listed field from the first row of its group and sums QTDE across
        /// the group. For example, rows ITEM 3 with QTDE 2 and ITEM 3 with QTDE 1 become one ITEM 3
        /// with QTDE 3, carrying the first row's price and other fields. Other quantity fields,
        /// such as QTDE_VENDA, are copied, not summed.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> FindLojaPedidoProdutoByNumeroPedido(LOJA_PEDIDO lojaPedido, string codFilial)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    // The ToList before GroupBy moves grouping and projection into memory. LINQ to
                    // Entities cannot build new instances of a mapped entity type like
                    // LOJA_PEDIDO_PRODUTO inside a query, so doing this on the database side would
                    // fail. Which row counts as "first" in a group follows the query's result
                    // order, which has no OrderBy. The new objects are not tracked by ctx. Any
                    // property not listed in the initializer keeps its default value.
                    return ctx.LOJA_PEDIDO_PRODUTO
                        .Where(x =>
                            x.PEDIDO == lojaPedido.PEDIDO &&
                            x.CODIGO_FILIAL_ORIGEM == codFilial &&
                            x.INDICA_ENTREGA_FUTURA == true)
                        .ToList().GroupBy(x => x.ITEM)
                        .Select(lj => new LOJA_PEDIDO_PRODUTO
                        {
                            CODIGO_FILIAL_ORIGEM = lj.First().CODIGO_FILIAL_ORIGEM,
                            PEDIDO = lj.First().PEDIDO,
                            ITEM = lj.First().ITEM,
                            ID_VENDEDOR = lj.First().ID_VENDEDOR,
                            CODIGO_BARRA = lj.First().CODIGO_BARRA,
                            PRODUTO = lj.First().PRODUTO,
                            COR_PRODUTO = lj.First().COR_PRODUTO,
                            TAMANHO = lj.First().TAMANHO,
                            QTDE_VENDA = lj.First().QTDE_VENDA,
                            QTDE_TERCEIRO = lj.First().QTDE_TERCEIRO,
                            QTDE_DEVOLVIDA = lj.First().QTDE_DEVOLVIDA,
                            PRECO_LIQUIDO = lj.First().PRECO_LIQUIDO,
                            DESCONTO_ITEM = lj.First().DESCONTO_ITEM,
                            CANCELADO = lj.First().CANCELADO,
                            DATA_PARA_TRANSFERENCIA = lj.First().DATA_PARA_TRANSFERENCIA,
                            INDICA_ENTREGA_FUTURA = lj.First().INDICA_ENTREGA_FUTURA,
                            DATA_ENTREGA = lj.First().DATA_ENTREGA,
                            DATA_INCLUSAO = lj.First().DATA_INCLUSAO,
                            INDICA_ITEM_ECOMMERCE = lj.First().INDICA_ITEM_ECOMMERCE,
                            EMBRULHA_PRESENTE = lj.First().EMBRULHA_PRESENTE,
                            B2C_CAMISA_NOME = lj.First().B2C_CAMISA_NOME,
                            B2C_CAMISA_NUMERO = lj.First().B2C_CAMISA_NUMERO,
                            B2C_NOME_PERSONALIZACAO = lj.First().B2C_NOME_PERSONALIZACAO,
                            B2C_NUMERO_PERSONALIZACAO = lj.First().B2C_NUMERO_PERSONALIZACAO,
                            COMPRIMENTO = lj.First().COMPRIMENTO,
                            LARGURA = lj.First().LARGURA,
                            ESPESSURA = lj.First().ESPESSURA,
                            TRACKING = lj.First().TRACKING,
                            CONFERIDO = lj.First().CONFERIDO,
                            QTDE_CONFERIDA = lj.First().QTDE_CONFERIDA,
                            DESCR_PRODUTO = lj.First().DESCR_PRODUTO,
                            UNIDADE = lj.First().UNIDADE,
                            SITUACAO_TRIBUTARIA = lj.First().SITUACAO_TRIBUTARIA,
                            ALIQUOTA = lj.First().ALIQUOTA,
                            DECIMAIS_QTDE = lj.First().DECIMAIS_QTDE,
                            DECIMAIS_PREC_UNIT = lj.First().DECIMAIS_PREC_UNIT,
                            LX_HASH = lj.First().LX_HASH,
                            SEQ_ENTREGA = lj.First().SEQ_ENTREGA,
                            QTDE = lj.Sum(x => x.QTDE),
                            DADOS_ADICIONAIS = lj.First().DADOS_ADICIONAIS,
                            OUTRAS_DESPESAS = lj.First().OUTRAS_DESPESAS,
                            QTDE_EMBALAGEM_PRESENTE = lj.First().QTDE_EMBALAGEM_PRESENTE
                        }).ToList();
                }
            }
            catch (DbEntityValidationException e)
            {
                // Same flattening of validation errors as above, with entries run together without
                // separators.
                var outputLines = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors)
                {
                    outputLines.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        outputLines.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Code 1178 is the validation branch for this method.
                new LogCustomException(1178, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, outputLines.ToString(), String.Empty, String.Empty, "seguintes erros de validação na entidade");
                throw e;
            }
            catch (Exception e)
            {
                // Inner-inner message gives 1179, inner message gives 1180, and no inner exception
                // gives 1181 with the stack trace. The exception is then rethrown unchanged.
                if (e.InnerException != null)
                {
                    if (e.InnerException.InnerException != null)
                    {
                        new LogCustomException(1179, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.InnerException.Message, e.Message);
                    }
                    else
                    {
                        new LogCustomException(1180, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.InnerException.Message, e.Message);
                    }
                }
                else
                {
                    new LogCustomException(1181, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, String.Empty, e.StackTrace, e.Message);
                }
                throw e;
            }
        }
    }
}
