/*
 * Reads product colour, barcode, product, order-line and delivery rows through short-lived
 * WelroFenDBEntities contexts, and builds LojaPedidoProdutoGrade view models in memory by merging
 * order lines with barcode rows. Each lookup opens its own context and runs one query that is
 * fully loaded before the context is disposed, then returns the first match, null, or a list.
 * FindListProdutoBarra yields the barcode list that CreateLojaPedidoProdutoGrade takes. The grade
 * items it produces are the type the colour, barcode and product lookups accept, so the methods
 * can be chained in that order. Every method catches failures, constructs a LogCustomException
 * carrying a numeric code and its own method name, and rethrows so the caller still sees the
 * exception.
 */
using VelviTix.Core.ViewModels;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelroFen.Repository {
    public partial class OrderRepository {

        /// <summary>
        /// Returns the first PRODUTO_CORES row whose PRODUTO and COR_PRODUTO both equal the grade
        /// item's, or null when none matches; grade and barcode play no part in the match.
        /// </summary>
        public PRODUTO_CORES FindCoresByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto) {
            try {
                // A fresh context per call; FirstOrDefault runs the query at once, so the returned
                // entity is already loaded when the using block disposes the context.
                using (var db = new WelroFenDBEntities()) {
                    return db.PRODUTO_CORES.FirstOrDefault(x => x.PRODUTO == lojaPedidoProduto.PRODUTO && x.COR_PRODUTO == lojaPedidoProduto.COR_PRODUTO);
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                // Validation exceptions get their own clause ahead of the general one, as C#
                // requires for a derived exception type. The message joins, for each failing
                // entity, a header with its type name and state and then one piece per property
                // error, with no separators: one entity with two errors gives the header followed
                // by two '- Property: ...' pieces run together.
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // The first argument is the code that marks where the failure came from: 1182 is
                // this method's validation case and 1183 to 1185 its general cases. The
                // constructed object is not kept.
                new LogCustomException(
                    1182,
                    "FindCoresByLojaPedidoProduto",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                // An exception thrown from a catch clause is not seen by the sibling catch below,
                // so a validation failure is logged once, under 1182, before it reaches the
                // caller.
                throw e;
            } catch (Exception ex) {
                // The general handler logs the deepest message it can reach, up to two levels. An
                // exception wrapped twice logs the innermost message under 1183, one wrapped once
                // logs the inner message under 1184, and an unwrapped one logs its stack trace
                // under 1185. The outer message always goes in the last argument.
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1183,
                            "FindCoresByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1184,
                            "FindCoresByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1185,
                        "FindCoresByLojaPedidoProduto",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                // Rethrows after logging, so a failed query never reaches the caller as a null; a
                // null return only means no row matched.
                throw ex;
            }
        }

        /// <summary>
        /// Looks up a barcode row by the grade item's CODIGO_BARRA, ignoring case: both sides are
        /// upper-cased, so 'ab12' matches a stored 'AB12'. Returns the first match or null.
        /// </summary>
        public PRODUTOS_BARRA FindProdutoBarraByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto) {
            try {

                using (var db = new WelroFenDBEntities()) {
                    return db.PRODUTOS_BARRA.FirstOrDefault(x => x.CODIGO_BARRA.ToUpper() == lojaPedidoProduto.CODIGO_BARRA.ToUpper());
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Codes 1186 to 1189 are shared with FindListProdutoBarra, so the method-name
                // argument is what separates the two in the log.
                new LogCustomException(
                    1186,
                    "FindProdutoBarraByLojaPedidoProduto",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                // Same depth selection as the colour lookup: 1187 for the innermost of two wrapped
                // exceptions, 1188 for one, and 1189 with the stack trace when nothing is wrapped.
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1187,
                            "FindProdutoBarraByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1188,
                            "FindProdutoBarraByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1189,
                        "FindProdutoBarraByLojaPedidoProduto",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                throw ex;
            }
        }

        /// <summary>
        /// Resolves each order line's barcode to its PRODUTOS_BARRA row and returns the matches in
        /// input order. A line is left out if it has no match or its matched row has a null
        /// CODIGO_BARRA, so the result can be shorter than the input. Duplicate barcodes in the
        /// input give duplicate entries. Example: lines with barcodes A, B, A where only A exists
        /// yield [A, A]. Unlike the single lookup, the comparison is exact, with no upper-casing.
        /// </summary>
        public List<PRODUTOS_BARRA> FindListProdutoBarra(List<LOJA_PEDIDO_PRODUTO> lojaPedidoProduto) {
            List<PRODUTOS_BARRA> listaProdutos = new List<PRODUTOS_BARRA>();
            try {

                foreach (var itemProduto in lojaPedidoProduto) {
                    // A new context is opened and disposed for every line, so N lines cost N
                    // contexts and N queries. Rows already added stay loaded because each
                    // FirstOrDefault has materialised its row before disposal.
                    using (var db = new WelroFenDBEntities()) {
                        var itemPrdutoBarra = db.PRODUTOS_BARRA.FirstOrDefault(x => x.CODIGO_BARRA == itemProduto.CODIGO_BARRA);
                        if (itemPrdutoBarra != null && itemPrdutoBarra.CODIGO_BARRA != null) {
                            listaProdutos.Add(itemPrdutoBarra);
                        }
                    }
                }
                // An empty input list returns an empty list without touching the database.
                return listaProdutos;
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(
                    1186,
                    "FindListProdutoBarra",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                // A null input list fails at the foreach with a NullReferenceException, which has
                // no inner exception. It is therefore logged under 1189 with its stack trace
                // before being rethrown.
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1187,
                            "FindListProdutoBarra",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1188,
                            "FindListProdutoBarra",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1189,
                        "FindListProdutoBarra",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                throw ex;
            }
        }
        /// <summary>
        /// Finds an order line by PEDIDO and COR_PRODUTO only. When several lines of one order
        /// share a colour, the database's row order decides which comes back, since no ordering is
        /// applied.
        /// </summary>
        public LOJA_PEDIDO_PRODUTO FindLojaPedidoProdutoByPedido(LOJA_PEDIDO_PRODUTO lojaPedidoProduto) {
            try {
                using (var db = new WelroFenDBEntities()) {
                    return db.LOJA_PEDIDO_PRODUTO.FirstOrDefault(x => x.PEDIDO == lojaPedidoProduto.PEDIDO && x.COR_PRODUTO == lojaPedidoProduto.COR_PRODUTO);
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Uses 1190 for validation and 1191 to 1193 for the general cases, in the same
                // depth order as the other lookups.
                new LogCustomException(
                    1190,
                    "FindLojaPedidoProdutoByPedido",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1191,
                            "FindLojaPedidoProdutoByPedido",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1192,
                            "FindLojaPedidoProdutoByPedido",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1193,
                        "FindLojaPedidoProdutoByPedido",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                throw ex;
            }
        }
        /// <summary>
        /// Builds one LojaPedidoProdutoGrade per barcode row that has an order line with the same
        /// trimmed barcode in the given delivery sequence. Runs in memory over the two lists, with
        /// no database access. Output follows the order of produtosBarra. Barcode rows with no
        /// matching line are skipped, and a barcode row listed twice yields two items copied from
        /// the same line.
        /// </summary>
        public List<LojaPedidoProdutoGrade> CreateLojaPedidoProdutoGrade(List<LOJA_PEDIDO_PRODUTO> lojaPedidoProduto, List<PRODUTOS_BARRA> produtosBarra, int seqEntrega) {
            List<LojaPedidoProdutoGrade> listaPedidoGrade = new List<LojaPedidoProdutoGrade>();
            try {
                foreach (var itemBarra in produtosBarra) {
                    // The lambda returns the SEQ_ENTREGA test only when the barcodes match, and
                    // false otherwise. A line therefore needs both to qualify, and FirstOrDefault
                    // keeps searching past a barcode match in another sequence. Example: lines
                    // ('789 ', seq 1) and ('789', seq 2) with barcode '789' and seqEntrega 2: the
                    // first gives false, the second true, so the seq-2 line is used. Trim makes
                    // surrounding spaces irrelevant. A null CODIGO_BARRA on either side throws
                    // here.
                    var _pedidoProduto = lojaPedidoProduto.FirstOrDefault(x => {
                        if (x.CODIGO_BARRA.Trim() == itemBarra.CODIGO_BARRA.Trim()) return x.SEQ_ENTREGA == seqEntrega;
                        return false; });

                    
                    if (_pedidoProduto != null) {
                        var itemPedidoProdutoGrade = new LojaPedidoProdutoGrade();
                        // GRADE is the only value taken from the barcode row; every other field
                        // below is copied from the matched order line.
                        itemPedidoProdutoGrade.GRADE = itemBarra.GRADE;
                        itemPedidoProdutoGrade.ALIQUOTA = _pedidoProduto.ALIQUOTA;
                        itemPedidoProdutoGrade.B2C_CAMISA_NOME = _pedidoProduto.B2C_CAMISA_NOME;
                        itemPedidoProdutoGrade.B2C_CAMISA_NUMERO = _pedidoProduto.B2C_CAMISA_NUMERO;
                        itemPedidoProdutoGrade.B2C_NOME_PERSONALIZACAO = _pedidoProduto.B2C_NOME_PERSONALIZACAO;
                        itemPedidoProdutoGrade.B2C_NUMERO_PERSONALIZACAO = _pedidoProduto.B2C_NUMERO_PERSONALIZACAO;
                        itemPedidoProdutoGrade.CANCELADO = _pedidoProduto.CANCELADO;
                        itemPedidoProdutoGrade.CODIGO_BARRA = _pedidoProduto.CODIGO_BARRA;
                        itemPedidoProdutoGrade.CODIGO_FILIAL_ORIGEM = _pedidoProduto.CODIGO_FILIAL_ORIGEM;
                        itemPedidoProdutoGrade.COMPRIMENTO = _pedidoProduto.COMPRIMENTO;
                        itemPedidoProdutoGrade.COMPROVANTE = _pedidoProduto.COMPROVANTE;
                        itemPedidoProdutoGrade.CONFERIDO = _pedidoProduto.CONFERIDO;
                        itemPedidoProdutoGrade.COR_PRODUTO = _pedidoProduto.COR_PRODUTO;
                        itemPedidoProdutoGrade.DADOS_ADICIONAIS = _pedidoProduto.DADOS_ADICIONAIS;
                        itemPedidoProdutoGrade.DATA_ENTREGA = _pedidoProduto.DATA_ENTREGA;
                        itemPedidoProdutoGrade.DATA_INCLUSAO = _pedidoProduto.DATA_INCLUSAO;
                        itemPedidoProdutoGrade.DATA_PARA_TRANSFERENCIA = _pedidoProduto.DATA_PARA_TRANSFERENCIA;
                        itemPedidoProdutoGrade.DECIMAIS_PREC_UNIT = _pedidoProduto.DECIMAIS_PREC_UNIT;
                        itemPedidoProdutoGrade.DECIMAIS_QTDE = _pedidoProduto.DECIMAIS_QTDE;
                        itemPedidoProdutoGrade.DESCONTO_ITEM = _pedidoProduto.DESCONTO_ITEM;
                        itemPedidoProdutoGrade.DESCR_PRODUTO = _pedidoProduto.DESCR_PRODUTO;
                        itemPedidoProdutoGrade.EMBRULHA_PRESENTE = _pedidoProduto.EMBRULHA_PRESENTE;
                        itemPedidoProdutoGrade.ESPESSURA = _pedidoProduto.ESPESSURA;
                        itemPedidoProdutoGrade.ID_VENDEDOR = _pedidoProduto.ID_VENDEDOR;
                        itemPedidoProdutoGrade.INDICA_ENTREGA_FUTURA = _pedidoProduto.INDICA_ENTREGA_FUTURA;
                        itemPedidoProdutoGrade.INDICA_ITEM_ECOMMERCE = _pedidoProduto.INDICA_ITEM_ECOMMERCE;
                        itemPedidoProdutoGrade.ITEM = _pedidoProduto.ITEM;
                        itemPedidoProdutoGrade.LARGURA = _pedidoProduto.LARGURA;
                        itemPedidoProdutoGrade.LX_HASH = _pedidoProduto.LX_HASH;
                        itemPedidoProdutoGrade.OUTRAS_DESPESAS = _pedidoProduto.OUTRAS_DESPESAS;
                        itemPedidoProdutoGrade.PEDIDO = _pedidoProduto.PEDIDO;
                        itemPedidoProdutoGrade.PRECO_LIQUIDO = _pedidoProduto.PRECO_LIQUIDO;
                        itemPedidoProdutoGrade.PRODUTO = _pedidoProduto.PRODUTO;
                        itemPedidoProdutoGrade.QTDE = _pedidoProduto.QTDE;
                        itemPedidoProdutoGrade.QTDE_CONFERIDA = _pedidoProduto.QTDE_CONFERIDA;
                        itemPedidoProdutoGrade.QTDE_DEVOLVIDA = _pedidoProduto.QTDE_DEVOLVIDA;
                        itemPedidoProdutoGrade.QTDE_TERCEIRO = _pedidoProduto.QTDE_TERCEIRO;
                        itemPedidoProdutoGrade.QTDE_VENDA = _pedidoProduto.QTDE_VENDA;
                        itemPedidoProdutoGrade.QTD_TICKET_PRESENTE = _pedidoProduto.QTD_TICKET_PRESENTE;
                        itemPedidoProdutoGrade.SEQ_ENTREGA = _pedidoProduto.SEQ_ENTREGA;
                        itemPedidoProdutoGrade.SITUACAO_TRIBUTARIA = _pedidoProduto.SITUACAO_TRIBUTARIA;
                        itemPedidoProdutoGrade.TAMANHO = _pedidoProduto.TAMANHO;
                        itemPedidoProdutoGrade.TIPO_BONIFICACAO = _pedidoProduto.TIPO_BONIFICACAO;
                        itemPedidoProdutoGrade.TRACKING = _pedidoProduto.TRACKING;
                        itemPedidoProdutoGrade.UNIDADE = _pedidoProduto.UNIDADE;
                        itemPedidoProdutoGrade.QTDE_EMBALAGEM_PRESENTE = _pedidoProduto.QTDE_EMBALAGEM_PRESENTE;
                        listaPedidoGrade.Add(itemPedidoProdutoGrade);
                    }
                }
            } catch (Exception ex) {
                // Any failure, such as a null barcode above, goes into a LogCustomException with
                // code 3001, marked Envio.Upload rather than Download, with the exception message
                // in the first text slot. It is then rethrown, so the return below is reached only
                // on success.
                new LogCustomException(
                   3001,
                   "CreateLojaPedidoProdutoGrade",
                   0,
                   Envio.Upload,
                   TipoEnvio.DADOS,
                   TipoServico.BANCO,
                   ex.Message, string.Empty, string.Empty, "seguintes erros de validação na entidade"
               );
                throw ex;
            }
            return listaPedidoGrade;
        }
        /// <summary>
        /// Returns the PRODUTOS row whose PRODUTO equals the grade item's, or null; codes 1194 to
        /// 1197 identify its failures in the same validation-then-depth layout.
        /// </summary>
        public PRODUTOS FindProdutoGriffeByLojaPedidoProduto(LojaPedidoProdutoGrade lojaPedidoProduto) {
            try {
                using (var db = new WelroFenDBEntities()) {
                    return db.PRODUTOS.FirstOrDefault(x => x.PRODUTO == lojaPedidoProduto.PRODUTO);
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                new LogCustomException(
                    1194,
                    "FindProdutoGriffeByLojaPedidoProduto",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1195,
                            "FindProdutoGriffeByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1196,
                            "FindProdutoGriffeByLojaPedidoProduto",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1197,
                        "FindProdutoGriffeByLojaPedidoProduto",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                throw ex;
            }
        }
        public string GetTypePayment(string type) {
            try {
                using (var db = new WelroFenDBEntities()) {
                    return "BOLETO";
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Codes 1198 to 1201 follow the same validation-then-depth layout as the lookups
                // above.
                new LogCustomException(
                    1198,
                    "GetTypePayment",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1199,
                            "GetTypePayment",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1200,
                            "GetTypePayment",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1201,
                        "GetTypePayment",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns every LOJA_PEDIDO_ENTREGA row for the order number whose ID_PEDIDO_ORIGEM equals
        /// pedidoOrigem; the result is an empty list, not null, when none match.
        /// </summary>
        public List<LOJA_PEDIDO_ENTREGA> GetJsonFulfillment(int numeroPedido, string pedidoOrigem) {
            try {
                using (var db = new WelroFenDBEntities()) {
                    // ToList runs the query inside the using block. Returning the bare query would
                    // defer execution until after the context was disposed, and enumerating it
                    // then would fail.
                    return db.LOJA_PEDIDO_ENTREGA.Where(x => x.PEDIDO == numeroPedido && x.ID_PEDIDO_ORIGEM == pedidoOrigem).ToList();
                }
            } catch (System.Data.Entity.Validation.DbEntityValidationException e) {
                StringBuilder sb = new StringBuilder();
                foreach (var eve in e.EntityValidationErrors) {
                    sb.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors) {
                        sb.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                // Codes 1202 for validation and 1203 to 1205 for the general cases.
                new LogCustomException(
                    1202,
                    "GetJsonFulfillment",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    sb.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade"
                );
                throw e;
            } catch (Exception ex) {
                if (ex.InnerException != null) {
                    if (ex.InnerException.InnerException != null) {
                        new LogCustomException(
                            1203,
                            "GetJsonFulfillment",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.InnerException.Message, ex.Message
                        );
                    } else {
                        new LogCustomException(
                            1204,
                            "GetJsonFulfillment",
                            0,
                            Envio.Download,
                            TipoEnvio.DADOS,
                            TipoServico.BANCO,
                            string.Empty, string.Empty, ex.InnerException.Message, ex.Message
                        );
                    }
                } else {
                    new LogCustomException(
                        1205,
                        "GetJsonFulfillment",
                        0,
                        Envio.Download,
                        TipoEnvio.DADOS,
                        TipoServico.BANCO,
                        string.Empty, string.Empty, ex.StackTrace, ex.Message
                    );
                }
                // Rethrown after logging, like every method here.
                throw ex;
            }
        }

    }
}
