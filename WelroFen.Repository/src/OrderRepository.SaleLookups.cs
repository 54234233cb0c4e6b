/*
 * Reads sales and order records for one branch: a showroomer sale by order number, the payment
 * installments of a sale from two tables, and an order's future-delivery products merged per item.
 * Each method opens its own WelroFenDBEntities context, runs its query to completion and returns
 * after the context is disposed, so the methods share no state and need no call order. Each wraps
 * its query in the same handler: validation failures are flattened into text, other exceptions are
 * reduced to an inner message, a LogCustomException is built with a numeric code for that case,
 * and the caught exception is rethrown.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Returns the LOJA_VENDA_SHOWROOMER row whose CODIGO_FILIAL equals codFilial and whose
        /// PEDIDO equals pedido, or null when none matches.
        /// </summary>
        public LOJA_VENDA_SHOWROOMER FindLojaVendaByPedidoVendaShowroomer(int pedido, string codFilial)
        {
            try
            {
                // The context lives only for this call, so the entity handed back outlives the
                // context that loaded it.
                using (var entityDB = new WelroFen.DataAccess.WelroFenDBEntities())
                {
                    IQueryable<LOJA_VENDA_SHOWROOMER> query = entityDB.LOJA_VENDA_SHOWROOMER;
                    // FirstOrDefault runs the query at once, inside the using block. No ordering
                    // is applied, so if several rows match, the one returned is whichever the
                    // database yields first.
                    LOJA_VENDA_SHOWROOMER objQ = query.Where(x => x.CODIGO_FILIAL == codFilial && x.PEDIDO == pedido).FirstOrDefault();

                    return objQ;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // This catch must come before the general Exception catch: C# rejects a specific
                // catch placed after a broader one. It collects every entity failure and every
                // property error into one string, such as the entity type and state followed by "-
                // Property: ..., Erro: ..." for each property.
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

                // Code 1170 marks the validation path for this method. The flattened text goes in
                // as the detail argument, with a fixed description string.
                LogCustomException log = new LogCustomException(1170, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, sb.ToString(),
                            string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                // The caught exception is rethrown, so callers still receive the failure after the
                // log object is built.
                throw ex;
            }
            catch (Exception ex)
            {
                // Picks the deepest message available, down to two levels. If ex wraps A and A
                // wraps B, B's message is passed with code 1171. With only A, A's message is
                // passed with code 1172. With no inner exception, ex's stack trace is passed with
                // code 1173. In every case ex.Message goes alongside.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        LogCustomException log = new LogCustomException(1171, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        LogCustomException log = new LogCustomException(1172, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    LogCustomException log = new LogCustomException(1173, "FindLojaVendaByPedidoVendaShowroomer", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                        string.Empty, ex.StackTrace, ex.Message, "", "");
                }

                throw ex;
            }
        }
        /// <summary>
        /// Returns the LOJA_VENDA_PARCELAS rows of one sale, matched on branch, on the sale's
        /// payment terminal (TERMINAL_PGTO against TERMINAL) and on its cash entry
        /// LANCAMENTO_CAIXA. Rows with TIPO_PGTO "W" or "Y" are left out.
        /// </summary>
        public List<LOJA_VENDA_PARCELAS> FindLojaVendasParcelaByLojaVenda(W_OMS_LOJA_VENDA venda, string codFilial)
        {
            try
            {
                using (var entityDB = new WelroFen.DataAccess.WelroFenDBEntities())
                {
                    IQueryable<LOJA_VENDA_PARCELAS> query = entityDB.LOJA_VENDA_PARCELAS;
                    // ToList runs the query while the context is still open. A deferred IQueryable
                    // returned from here would run only after disposal. When nothing matches, the
                    // result is an empty list, not null.
                    List<LOJA_VENDA_PARCELAS> queryResult = query.Where(x => x.CODIGO_FILIAL == codFilial && x.TERMINAL == venda.TERMINAL_PGTO && x.LANCAMENTO_CAIXA == venda.LANCAMENTO_CAIXA && x.TIPO_PGTO != "W" && x.TIPO_PGTO != "Y").ToList();

                    return queryResult;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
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

                // Codes 1174 to 1177 in this method follow the same validation, two-level,
                // one-level and no-inner scheme as 1170 to 1173 above.
                LogCustomException log = new LogCustomException(1174, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, sb.ToString(),
                            string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw ex;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        LogCustomException log = new LogCustomException(1175, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        LogCustomException log = new LogCustomException(1176, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    LogCustomException log = new LogCustomException(1177, "FindLojaVendasParcelaByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                        string.Empty, ex.StackTrace, ex.Message, "", "");
                }

                throw ex;
            }
        }
        /// <summary>
        /// Applies the same filter as FindLojaVendasParcelaByLojaVenda to the
        /// LOJA_VENDA_PARCELA_SHOWROOMING table. It matches branch, TERMINAL_PGTO to TERMINAL and
        /// LANCAMENTO_CAIXA, and excludes TIPO_PGTO "W" and "Y".
        /// </summary>
        public List<LOJA_VENDA_PARCELA_SHOWROOMING> FindLojaVendasParcelaShowroomingByLojaVenda(W_OMS_LOJA_VENDA venda, string codFilial)
        {
            try
            {
                using (var entityDB = new WelroFen.DataAccess.WelroFenDBEntities())
                {
                    IQueryable<LOJA_VENDA_PARCELA_SHOWROOMING> query = entityDB.LOJA_VENDA_PARCELA_SHOWROOMING;
                    // The query is materialized before the context is disposed. When nothing
                    // matches, an empty list is returned.
                    List<LOJA_VENDA_PARCELA_SHOWROOMING> queryResult = query.Where(x => x.CODIGO_FILIAL == codFilial && x.TERMINAL == venda.TERMINAL_PGTO && x.LANCAMENTO_CAIXA == venda.LANCAMENTO_CAIXA && x.TIPO_PGTO != "W" && x.TIPO_PGTO != "Y").ToList();

                    return queryResult;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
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

                // These log codes are the same numbers used in FindLojaVendasParcelaByLojaVenda.
                // Only the method-name argument tells the two sources apart.
                LogCustomException log = new LogCustomException(1174, "FindLojaVendasParcelaShowroomingByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, sb.ToString(),
                            string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw ex;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        LogCustomException log = new LogCustomException(1175, "FindLojaVendasParcelaShowroomingByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        LogCustomException log = new LogCustomException(1176, "FindLojaVendasParcelaShowroomingByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    LogCustomException log = new LogCustomException(1177, "FindLojaVendasParcelaShowroomingByLojaVenda", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                        string.Empty, ex.StackTrace, ex.Message, "", "");
                }

                throw ex;
            }
        }

        /// <summary>
        /// Returns the future-delivery products of one order for the branch given as
        /// CODIGO_FILIAL_ORIGEM, merged into one object per ITEM with the quantities added up.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> FindLojaPedidoProdutoByNumeroPedido(LOJA_PEDIDO lojaPedido, string codFilial)
        {
            try
            {
                using (var entityDB = new WelroFen.DataAccess.WelroFenDBEntities())
                {
                    IQueryable<LOJA_PEDIDO_PRODUTO> query = entityDB.LOJA_PEDIDO_PRODUTO;
                    List<LOJA_PEDIDO_PRODUTO> queryResult = new List<LOJA_PEDIDO_PRODUTO>();

                    // ToList runs the filtered query in the database first, so GroupBy and the
                    // projection happen in memory. LINQ to Entities refuses to construct mapped
                    // entity types such as LOJA_PEDIDO_PRODUTO inside a query. Only rows flagged
                    // INDICA_ENTREGA_FUTURA true are read. Groups keep the order in which each
                    // ITEM first appears. Every field is copied from the group's first row except
                    // QTDE, which is summed. For example, rows ITEM 1 QTDE 2, ITEM 1 QTDE 3 and
                    // ITEM 2 QTDE 1 give two objects, ITEM 1 with QTDE 5 and ITEM 2 with QTDE 1.
                    // QTDE_VENDA and the other quantities still come from the first row alone.
                    queryResult = query.Where(x => x.PEDIDO == lojaPedido.PEDIDO && x.CODIGO_FILIAL_ORIGEM == codFilial && x.INDICA_ENTREGA_FUTURA == true).ToList().GroupBy(x => x.ITEM).Select(lj => new LOJA_PEDIDO_PRODUTO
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
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
                        QTDE_DEVOLVIDA = lj.First().QTDE_DEVOLVIDA,
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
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
#pragma warning disable CS0618 // O tipo ou membro é obsoleto
                        UNIDADE = lj.First().UNIDADE,
                        SITUACAO_TRIBUTARIA = lj.First().SITUACAO_TRIBUTARIA,
                        ALIQUOTA = lj.First().ALIQUOTA,
#pragma warning restore CS0618 // O tipo ou membro é obsoleto
                        DECIMAIS_QTDE = lj.First().DECIMAIS_QTDE,
                        DECIMAIS_PREC_UNIT = lj.First().DECIMAIS_PREC_UNIT,
                        LX_HASH = lj.First().LX_HASH,
                        SEQ_ENTREGA = lj.First().SEQ_ENTREGA,
                        QTDE = lj.Sum(x => x.QTDE),
                        DADOS_ADICIONAIS = lj.First().DADOS_ADICIONAIS,
                        OUTRAS_DESPESAS = lj.First().OUTRAS_DESPESAS,
                        QTDE_EMBALAGEM_PRESENTE = lj.First().QTDE_EMBALAGEM_PRESENTE
                    }).ToList();

                    // The merged objects are built with new, not loaded through the context, so
                    // they are not the rows the database returned.
                    return queryResult;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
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

                // Codes 1178 to 1181 in this method follow the same validation, two-level,
                // one-level and no-inner order as the other methods.
                LogCustomException log = new LogCustomException(1178, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, sb.ToString(),
                            string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw ex;
            }
            catch (Exception ex)
            {
                // The same depth test as above applies here: two inner levels log with 1179, one
                // with 1180, and none with 1181, which passes the stack trace instead of a
                // message.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        LogCustomException log = new LogCustomException(1179, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        LogCustomException log = new LogCustomException(1180, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                            string.Empty, ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    LogCustomException log = new LogCustomException(1181, "FindLojaPedidoProdutoByNumeroPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                        string.Empty, ex.StackTrace, ex.Message, "", "");
                }

                throw ex;
            }
        }
    }
}
