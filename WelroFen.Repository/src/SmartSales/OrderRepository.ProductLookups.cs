/*
 * Runs read-only lookups for order lines and builds grade items from them. Each lookup opens its
 * own WelroFenDBEntities context and runs one query against product colors, barcodes, products,
 * order lines or delivery rows. It disposes that context before returning.
 * CreateLojaPedidoProdutoGrade runs no query: it joins barcode rows, such as those
 * FindListProdutoBarra returns, with order lines in memory, and builds the LojaPedidoProdutoGrade
 * objects that three of the Find methods take as input. Every method that catches an exception
 * builds a LogCustomException with a numeric code and its own name, then rethrows, so callers
 * still see the failure.
 */
using WelroFen.DataAccess;
using VelviTix.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;
using WelroFen.Repository.SmartSales.Utils;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        #region FindCoresByLojaPedidoProduto
        /// <summary>
        /// Looks up the color row for a grade item by its product code and color code together. It
        /// returns null when no row matches.
        /// </summary>
        public PRODUTO_CORES FindCoresByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // No ordering is applied, so if several rows share the product and color pair,
                    // which one comes back is left to the database.
                    return context.PRODUTO_CORES.FirstOrDefault(x => x.PRODUTO == lojaPedidoProduto.PRODUTO && x.COR_PRODUTO == lojaPedidoProduto.COR_PRODUTO);
                }
            }
            catch (DbEntityValidationException e)
            {
                // This handler must stay ahead of the general catch, because
                // DbEntityValidationException derives from Exception and C# rejects a specific
                // catch that follows a more general one.
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                // Builds one flat string: for each failing entity, a header naming its CLR type
                // and EntityState, then one "- Property" segment per error. No separators are
                // added, so an entity with two errors reads header, segment, segment run together.
                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // The flattened text goes in the first text argument and a fixed label in the
                // fourth. The object is constructed and never stored, so anything it records must
                // happen in its constructor.
                new LogCustomException(1182, "FindCoresByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                // Rethrows the same exception object, so a validation failure is reported but
                // never swallowed.
                throw e;
            }
            catch (Exception ex)
            {
                // Picks the deepest message within two levels. With ex, inner A and A's inner B,
                // B.Message is passed. With only A, A.Message is passed. With no inner exception,
                // the stack trace takes that slot instead. ex.Message goes in the following
                // argument in all three branches, and anything below B is not reported.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1183, "FindCoresByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1184, "FindCoresByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1185, "FindCoresByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                // The caller receives the exception after the log object is built, whichever
                // branch ran.
                throw ex;
            }
        }
        #endregion

        #region FindProdutoBarraByLojaPedidoProduto
        /// <summary>
        /// Finds the barcode row by comparing both sides upper-cased, so a grade item carrying
        /// "abc123" matches a stored "ABC123". It returns null when nothing matches.
        /// </summary>
        public PRODUTOS_BARRA FindProdutoBarraByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    return context.PRODUTOS_BARRA.FirstOrDefault(x => x.CODIGO_BARRA.ToUpper() == lojaPedidoProduto.CODIGO_BARRA.ToUpper());
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Codes 1186 to 1189 mark this method's four failure branches.
                new LogCustomException(1186, "FindProdutoBarraByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1187, "FindProdutoBarraByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1188, "FindProdutoBarraByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1189, "FindProdutoBarraByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                throw ex;
            }
        }
        #endregion

        #region FindListProdutoBarra
        /// <summary>
        /// Resolves each order line's barcode to its PRODUTOS_BARRA row. Lines with no match, or
        /// whose match has a null barcode, are skipped, so the result can be shorter than the input
        /// while keeping input order. A barcode that appears on two lines yields two copies of its
        /// row.
        /// </summary>
        public List<PRODUTOS_BARRA> FindListProdutoBarra(List<LOJA_PEDIDO_PRODUTO> lojaPedidoProduto)
        {
            // Declared before the try so the loop can append to it. On an exception the partial
            // list is lost, because every catch rethrows.
            List<PRODUTOS_BARRA> listProdutosBarra = new List<PRODUTOS_BARRA>();
            try
            {
                // A null list throws NullReferenceException here. The general catch reports it
                // through its no-inner-exception branch, passing the stack trace, and then
                // rethrows.
                foreach (var itemProduto in lojaPedidoProduto)
                {   
                    // Each order line gets its own context, disposed before the next line is read,
                    // so n lines cost n separate queries.
                    using (var context = new WelroFenDBEntities())
                    {
                        // Plain equality here, unlike the upper-cased comparison in
                        // FindProdutoBarraByLojaPedidoProduto, so whether case matters depends on
                        // the database's comparison rules.
                        var item = context.PRODUTOS_BARRA.FirstOrDefault(x => x.CODIGO_BARRA == itemProduto.CODIGO_BARRA);
                        if(item != null && item.CODIGO_BARRA != null)
                            listProdutosBarra.Add(item);
                    }
                }
                return listProdutosBarra;
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Reuses the codes of FindProdutoBarraByLojaPedidoProduto, so only the method-name
                // argument tells the two apart.
                new LogCustomException(1186, "FindListProdutoBarra", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1187, "FindListProdutoBarra", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1188, "FindListProdutoBarra", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1189, "FindListProdutoBarra", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                throw ex;
            }
        }
        #endregion

        #region FindLojaPedidoProdutoByPedido
        /// <summary>
        /// Returns the first order line with the same PEDIDO and COR_PRODUTO as the argument.
        /// PRODUTO, CODIGO_BARRA and SEQ_ENTREGA are not in the filter, so when several lines of
        /// one order share a color code, any one of them may come back. It returns null when none
        /// match.
        /// </summary>
        public LOJA_PEDIDO_PRODUTO FindLojaPedidoProdutoByPedido(LOJA_PEDIDO_PRODUTO lojaPedidoProduto)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    return context.LOJA_PEDIDO_PRODUTO.FirstOrDefault(x => x.PEDIDO == lojaPedidoProduto.PEDIDO && x.COR_PRODUTO == lojaPedidoProduto.COR_PRODUTO);
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Codes 1190 to 1193 mark this method's four failure branches.
                new LogCustomException(1190, "FindLojaPedidoProdutoByPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1191, "FindLojaPedidoProdutoByPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1192, "FindLojaPedidoProdutoByPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1193, "FindLojaPedidoProdutoByPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                throw ex;
            }
        }
        #endregion
        #region CreateLojaPedidoProdutoGrade
        /// <summary>
        /// Pairs barcode rows with order lines in memory, with no database access. For each
        /// barcode, it takes the first order line whose trimmed CODIGO_BARRA equals the barcode's
        /// trimmed value and whose SEQ_ENTREGA equals seqEntrega. It then copies that line's
        /// fields, plus the barcode row's GRADE, into a new LojaPedidoProdutoGrade. Output follows
        /// produtosBarra order, and barcodes with no matching line are dropped.
        /// </summary>
        public List<LojaPedidoProdutoGrade> CreateLojaPedidoProdutoGrade(List<LOJA_PEDIDO_PRODUTO> lojaPedidoProduto, List<PRODUTOS_BARRA> produtosBarra, int seqEntrega)
        {
            List<LojaPedidoProdutoGrade> listReturn = new List<LojaPedidoProdutoGrade>();
            try
            {
                foreach (var itemBarra in produtosBarra)
                {
                    // Trim lets " 7891 " match "7891". With seqEntrega 2, a line with the same
                    // barcode but SEQ_ENTREGA 1 is passed over. The barcode test runs first, so an
                    // order line with a null CODIGO_BARRA, reached before a match, throws
                    // NullReferenceException into the catch below.
                    LOJA_PEDIDO_PRODUTO ItemLoja = lojaPedidoProduto.FirstOrDefault(x => x.CODIGO_BARRA.Trim() == itemBarra.CODIGO_BARRA.Trim()
                                                                                         && x.SEQ_ENTREGA == seqEntrega);
                    // When two lines share a barcode and delivery sequence, only the first is
                    // copied. When a barcode appears twice in produtosBarra, its line is copied
                    // twice.
                    if (ItemLoja != null)
                    {
                        LojaPedidoProdutoGrade item = new LojaPedidoProdutoGrade();
                        // GRADE is the only value taken from the barcode row. Everything below
                        // comes from the order line, so CODIGO_BARRA keeps the order line's
                        // untrimmed text.
                        item.GRADE = itemBarra.GRADE;
                        item.ALIQUOTA = ItemLoja.ALIQUOTA;
                        item.B2C_CAMISA_NOME = ItemLoja.B2C_CAMISA_NOME;
                        item.B2C_CAMISA_NUMERO = ItemLoja.B2C_CAMISA_NUMERO;
                        item.B2C_NOME_PERSONALIZACAO = ItemLoja.B2C_NOME_PERSONALIZACAO;
                        item.B2C_NUMERO_PERSONALIZACAO = ItemLoja.B2C_NUMERO_PERSONALIZACAO;
                        item.CANCELADO = ItemLoja.CANCELADO;
                        item.CODIGO_BARRA = ItemLoja.CODIGO_BARRA;
                        item.CODIGO_FILIAL_ORIGEM = ItemLoja.CODIGO_FILIAL_ORIGEM;
                        item.COMPRIMENTO = ItemLoja.COMPRIMENTO;
                        item.COMPROVANTE = ItemLoja.COMPROVANTE;
                        item.CONFERIDO = ItemLoja.CONFERIDO;
                        item.COR_PRODUTO = ItemLoja.COR_PRODUTO;
                        item.DADOS_ADICIONAIS = ItemLoja.DADOS_ADICIONAIS;
                        item.DATA_ENTREGA = ItemLoja.DATA_ENTREGA;
                        item.DATA_INCLUSAO = ItemLoja.DATA_INCLUSAO;
                        item.DATA_PARA_TRANSFERENCIA = ItemLoja.DATA_PARA_TRANSFERENCIA;
                        item.DECIMAIS_PREC_UNIT = ItemLoja.DECIMAIS_PREC_UNIT;
                        item.DECIMAIS_QTDE = ItemLoja.DECIMAIS_QTDE;
                        item.DESCONTO_ITEM = ItemLoja.DESCONTO_ITEM;
                        item.DESCR_PRODUTO = ItemLoja.DESCR_PRODUTO;
                        item.EMBRULHA_PRESENTE = ItemLoja.EMBRULHA_PRESENTE;
                        item.ESPESSURA = ItemLoja.ESPESSURA;
                        item.ID_VENDEDOR = ItemLoja.ID_VENDEDOR;
                        item.INDICA_ENTREGA_FUTURA = ItemLoja.INDICA_ENTREGA_FUTURA;
                        item.INDICA_ITEM_ECOMMERCE = ItemLoja.INDICA_ITEM_ECOMMERCE;
                        item.ITEM = ItemLoja.ITEM;
                        item.LARGURA = ItemLoja.LARGURA;
                        item.LX_HASH = ItemLoja.LX_HASH;
                        item.OUTRAS_DESPESAS = ItemLoja.OUTRAS_DESPESAS;
                        item.PEDIDO = ItemLoja.PEDIDO;
                        item.PRECO_LIQUIDO = ItemLoja.PRECO_LIQUIDO;
                        item.PRODUTO = ItemLoja.PRODUTO;
                        item.QTDE = ItemLoja.QTDE;
                        item.QTDE_CONFERIDA = ItemLoja.QTDE_CONFERIDA;
                        item.QTDE_DEVOLVIDA = ItemLoja.QTDE_DEVOLVIDA;
                        item.QTDE_TERCEIRO = ItemLoja.QTDE_TERCEIRO;
                        item.QTDE_VENDA = ItemLoja.QTDE_VENDA;
                        item.QTD_TICKET_PRESENTE = ItemLoja.QTD_TICKET_PRESENTE;
                        item.SEQ_ENTREGA = ItemLoja.SEQ_ENTREGA;
                        item.SITUACAO_TRIBUTARIA = ItemLoja.SITUACAO_TRIBUTARIA;
                        item.TAMANHO = ItemLoja.TAMANHO;
                        item.TIPO_BONIFICACAO = ItemLoja.TIPO_BONIFICACAO;
                        item.TRACKING = ItemLoja.TRACKING;
                        item.UNIDADE = ItemLoja.UNIDADE;
                        item.QTDE_EMBALAGEM_PRESENTE = ItemLoja.QTDE_EMBALAGEM_PRESENTE;

                        listReturn.Add(item);
                    }

                }
            }
            catch (Exception ex)
            {
                // One handler covers every failure here, with no inner-exception inspection:
                // ex.Message fills the first text slot under code 3001, whatever the exception
                // type.
                new LogCustomException(3001, "CreateLojaPedidoProdutoGrade", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, ex.Message, "", "", "seguintes erros de validação na entidade", "", "");
                // Rethrows, so a partially built list is never returned.
                throw ex;
            }
            // Reached only when no exception occurred; an empty produtosBarra gives an empty list.
            return listReturn;
        }
        #endregion
        #region FindProdutoGriffeByLojaPedidoProduto
        /// <summary>
        /// Fetches the PRODUTOS row by the grade item's PRODUTO code alone, ignoring color and
        /// barcode. It returns null when the product is absent.
        /// </summary>
        public PRODUTOS FindProdutoGriffeByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    return context.PRODUTOS.FirstOrDefault(x => x.PRODUTO == lojaPedidoProduto.PRODUTO);
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Codes 1194 to 1197 mark this method's four failure branches.
                new LogCustomException(1194, "FindProdutoGriffeByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1195, "FindProdutoGriffeByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1196, "FindProdutoGriffeByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1197, "FindProdutoGriffeByLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                throw ex;
            }
        }

        #endregion
        #region GetTypePayment
        /// <summary>
        /// Returns the literal "BOLETO" for every input, including null, because type is never
        /// read.
        /// </summary>
        public string GetTypePayment(string type)
        {
            try
            {
                // The context runs no query, so only constructing or disposing it can throw and
                // reach the catch blocks.
                using (var context = new WelroFenDBEntities())
                {
                    return "BOLETO";
                }
            }
            catch (DbEntityValidationException e)
            {
                var dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Codes 1198 to 1201 mark this method's four failure branches.
                new LogCustomException(1198, "GetTypePayment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1199, "GetTypePayment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1200, "GetTypePayment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1201, "GetTypePayment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                throw ex;
            }
        }
        #endregion
        #region GetJsonFulfillment
        /// <summary>
        /// Returns every delivery row matching both the order number and the origin order id, with
        /// no ordering applied. The list is empty when nothing matches.
        /// </summary>
        public List<LOJA_PEDIDO_ENTREGA> GetJsonFulfillment(int numeroPedido, string pedidoOrigem)
        {
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    // ToList runs the query before the using block disposes the context. Returning
                    // the deferred query instead would postpone execution until after disposal,
                    // and enumerating it would then fail.
                    return context.LOJA_PEDIDO_ENTREGA.Where(x => x.PEDIDO == numeroPedido 
                                                            && x.ID_PEDIDO_ORIGEM == pedidoOrigem).ToList();
                }
            }
            catch (DbEntityValidationException e)
            {
                StringBuilder dbEntityValidationErroString = new StringBuilder();

                foreach (var eve in e.EntityValidationErrors)
                {
                    dbEntityValidationErroString.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        dbEntityValidationErroString.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                                                                    ve.PropertyName, ve.ErrorMessage);
                    }
                }
                // Codes 1202 to 1205 mark this method's four failure branches.
                new LogCustomException(1202, "GetJsonFulfillment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, dbEntityValidationErroString.ToString(), "", "", "seguintes erros de validação na entidade", "", "");
                throw e;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                    {
                        new LogCustomException(1203, "GetJsonFulfillment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.InnerException.Message, ex.Message, "", "");
                    }
                    else
                    {
                        new LogCustomException(1204, "GetJsonFulfillment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.InnerException.Message, ex.Message, "", "");
                    }
                }
                else
                {
                    new LogCustomException(1205, "GetJsonFulfillment", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "", "", ex.StackTrace, ex.Message, "", "");
                }
                // The caller gets the exception after the log object is built, the same as in the
                // other lookups.
                throw ex;
            }
        }
        #endregion
    }
}
