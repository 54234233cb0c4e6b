/*
 * Imports a store order received through the connector into the store order tables and returns a
 * DAV describing the result. CreateDav converts the connector's products, payments, fiscal
 * installments and deliveries into entity lists. It then checks for an order already stored for
 * the same origin order and delivery, and uses that order's OMS status to either stop, delete it
 * and reuse its number, or insert a fresh copy. New rows are written through one long-lived
 * context. That context's SqlConnection is then passed to ProcessaViaMre for the pre-sale sequence
 * and MRE update. Finally the processing status is reported back through Util.
 */
using VelviTix.Core.ViewModels.Conector;
using VelviTix.Core.ViewModels.DAV;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.Data.Entity;
using System.Linq;
using System.Data.SqlClient;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        #region Resources

        /// <summary>
        /// Returns an empty DAV without inserting anything when the stored order's status blocks
        /// reprocessing. Any exception is logged with code 1045 and rethrown.
        /// </summary>
        public DAV CreateDav(PedidoConector pedidoConector)
        {
            Util util = null;
            DAV dav = null;
            WelroFenDBEntities contextPOS = null;
            ClienteVarejoRepository clienteVarejoRepository = null;
            LojaPedidoRepository lojaPedidoRepository = null;
            LojaPedidoProdutoRepository lojaPedidoProdutoRepository = null;
            LojaPedidoPgtoRepository lojaPedidoPgtoRepository = null;
            LojaPedidoParcelaFiscalRepository lojaPedidoParcelaFiscalRepository = null;
            LojaPedidoEntregaRepository lojaPedidoEntregaRepository = null;
            ProcessaViaMre processaViaMre = null;
            LOJA_PEDIDO lojaPedido = null;
            LOJA_PEDIDO lojaPedidoSaved = null;
            List<LOJA_PEDIDO_PGTO> lojaPedidoPagtoSaved = null;
            List<LOJA_PEDIDO_ENTREGA> lojaPedidoEntregaSaved = null;
            List<LOJA_PEDIDO_PRODUTO> lojaPedidoProdutos = null;
            List<LOJA_PEDIDO_PGTO> lojaPedidoPgtos = null;
            List<LOJA_PEDIDO_PARCELA_FISCAL> lojaPedidoParcelaFiscais = null;
            List<LOJA_PEDIDO_ENTREGA> lojaPedidoEntregas = null;
            string codigoFilial;
            LOJAS_VAREJO lojaVarejo = null;
            ExecuteUpdateHash executeUpdateHash = null;
            try
            {
                util = new Util();
                dav = new DAV();
                clienteVarejoRepository = new ClienteVarejoRepository();
                lojaPedidoRepository = new LojaPedidoRepository();
                lojaPedidoProdutoRepository = new LojaPedidoProdutoRepository();
                lojaPedidoPgtoRepository = new LojaPedidoPgtoRepository();
                lojaPedidoParcelaFiscalRepository = new LojaPedidoParcelaFiscalRepository();
                lojaPedidoEntregaRepository = new LojaPedidoEntregaRepository();
                processaViaMre = new ProcessaViaMre();

                // The child lists are built before the order number is known; their PEDIDO values
                // are stamped later on the insert path.
                lojaPedidoProdutos = lojaPedidoProdutoRepository.CreateLojaPedidoProdutoConector(pedidoConector.Produtos);

                // Each amount is a per-unit value times QTDE; for example PRECO_LIQUIDO 10 and
                // QTDE 3 add 30 to valorTotalItens. Only OUTRAS_DESPESAS is checked for null
                // before being cast.
                decimal valorTotalItens = 0;
                decimal despesaAcessorias = 0;
                decimal descontoAdicional = 0;
                foreach (PedidoProdutoConector item in pedidoConector.Produtos)
                {
                    valorTotalItens = valorTotalItens + ((decimal)item.PRECO_LIQUIDO * (decimal)item.QTDE);
                    if (item.OUTRAS_DESPESAS != null)
                    {
                        despesaAcessorias = despesaAcessorias + ((decimal)item.OUTRAS_DESPESAS * (decimal)item.QTDE);
                    }
                    descontoAdicional = descontoAdicional + ((decimal)item.DESCONTO_ITEM * (decimal)item.QTDE);
                }

                lojaPedido = lojaPedidoRepository.CreateObjectLojaPedidoConector(pedidoConector.Cabecalho);

                lojaPedidoPgtos = lojaPedidoPgtoRepository.CreateLojaPedidoPgtoConector(pedidoConector.Pgtos);

                // Fiscal installments are optional, so lojaPedidoParcelaFiscais stays null when
                // none are sent; the same null check guards their insert below.
                if (pedidoConector.ParcelasFiscais != null)
                {
                    lojaPedidoParcelaFiscais = lojaPedidoParcelaFiscalRepository.CreateLojaPedidoParcelaFiscalConector(pedidoConector.ParcelasFiscais);
                }

                lojaPedidoEntregas = lojaPedidoEntregaRepository.CreateLojaPedidoEntregaConector(pedidoConector.Entregas);

                // contextPOS carries every insert and update from here on, while the short-lived
                // context below only serves the duplicate check and its deletions.
                contextPOS = new WelroFenDBEntities();

                // Zero means there is no earlier order number to reuse, so a new one is taken from
                // the store sequence.
                int piNumeroPedidoAnterior = 0;
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // Takes the stored order with the highest PEDIDO that matches both the origin
                    // order id and the origin delivery id.
                    lojaPedidoSaved = context.LOJA_PEDIDO.OrderByDescending(x => x.PEDIDO).Where(x => x.ID_PEDIDO_ORIGEM == pedidoConector.Cabecalho.ID_PEDIDO_ORIGEM && x.ID_ENTREGA_ORIGEM == pedidoConector.Cabecalho.ID_ENTREGA_ORIGEM).FirstOrDefault();
                    if (lojaPedidoSaved != null)
                    {
                        using (var transaction = context.Database.BeginTransaction())
                        {

                            // Statuses 3 and 4 stop the import: processing status 254 is recorded
                            // against the stored order number and an unfilled DAV is returned.
                            if (lojaPedidoSaved.SITUACAO_OMS == 3 || lojaPedidoSaved.SITUACAO_OMS == 4)
                            {
                                util.AtualizarSituacaoProcessamento(pedidoConector.Cabecalho.GUID_PEDIDO, lojaPedidoSaved.PEDIDO, 254, pedidoConector.Cabecalho.CODIGO_FILIAL_ORIGEM);
                                return dav;
                            }
                            else
                            {
                                // Statuses 0, 1 and 200 or higher allow replacement: the stored
                                // order is deleted and its number is reused. For example, stored
                                // status 250 with PEDIDO 17 makes the new order PEDIDO 17.
                                if (lojaPedidoSaved.SITUACAO_OMS == 0 || lojaPedidoSaved.SITUACAO_OMS == 1 || lojaPedidoSaved.SITUACAO_OMS >= 200)
                                {
                                    piNumeroPedidoAnterior = lojaPedidoSaved.PEDIDO;
                                    context.LOJA_PEDIDO.Remove(lojaPedidoSaved);

                                    // Payment and delivery rows are matched by order number and
                                    // origin branch. Only these two child tables are removed here
                                    // along with the header.
                                    lojaPedidoPagtoSaved = context.LOJA_PEDIDO_PGTO.Where(x => x.PEDIDO.Equals(lojaPedidoSaved.PEDIDO) && x.CODIGO_FILIAL_ORIGEM.Equals(lojaPedidoSaved.CODIGO_FILIAL_ORIGEM)).ToList();
                                    if (lojaPedidoPagtoSaved.Count > 0)
                                    {
                                        context.LOJA_PEDIDO_PGTO.RemoveRange(lojaPedidoPagtoSaved);
                                    }

                                    lojaPedidoEntregaSaved = context.LOJA_PEDIDO_ENTREGA.Where(x => x.PEDIDO.Equals(lojaPedidoSaved.PEDIDO) && x.CODIGO_FILIAL_ORIGEM.Equals(lojaPedidoSaved.CODIGO_FILIAL_ORIGEM)).ToList();
                                    if (lojaPedidoEntregaSaved.Count > 0)
                                    {
                                        context.LOJA_PEDIDO_ENTREGA.RemoveRange(lojaPedidoEntregaSaved);
                                    }

                                    // The deletions must be saved before the commit, otherwise the
                                    // transaction would commit nothing.
                                    context.SaveChanges();

                                    transaction.Commit();

                                    // Clearing the reference sends control to the insert path
                                    // below.
                                    lojaPedidoSaved = null;
                                }
                                else
                                {
                                    // For statuses 2, 5 and 6, the incoming order's status decides
                                    // the outcome. Incoming 0, 2, 5 or 6 re-inserts the order; any
                                    // other value reports status 1 and returns.
                                    if (lojaPedidoSaved.SITUACAO_OMS == 2 || lojaPedidoSaved.SITUACAO_OMS == 5 || lojaPedidoSaved.SITUACAO_OMS == 6)
                                    {
                                        if (pedidoConector.Cabecalho.SITUACAO_OMS == 0 || pedidoConector.Cabecalho.SITUACAO_OMS == 2 || pedidoConector.Cabecalho.SITUACAO_OMS == 5 || pedidoConector.Cabecalho.SITUACAO_OMS == 6)
                                        {
                                            // piNumeroPedidoAnterior stays 0 here, so the
                                            // re-inserted order receives a new number from the
                                            // sequence.
                                            lojaPedidoSaved = null;
                                        }
                                        else
                                        {
                                            util.AtualizarSituacaoProcessamento(pedidoConector.Cabecalho.GUID_PEDIDO, lojaPedidoSaved.PEDIDO, 1, pedidoConector.Cabecalho.CODIGO_FILIAL_ORIGEM);
                                            return dav;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // lojaPedidoSaved is still set only when the stored status matched none of the
                // branches above, for example 7 through 199.
                if (lojaPedidoSaved == null)
                {
                    // The store sequence is incremented and saved at once, even when an old number
                    // is reused. For example, sequence 41 becomes 42, and the order gets 42 unless
                    // piNumeroPedidoAnterior is 17, in which case it gets 17.
                    codigoFilial = util.GetCodigoNomeFilial().COD_FILIAL;
                    lojaVarejo = contextPOS.LOJAS_VAREJO.FirstOrDefault(x => x.CODIGO_FILIAL == codigoFilial);
                    lojaVarejo.SEQUENCIA_PEDIDO = Convert.ToInt32(lojaVarejo.SEQUENCIA_PEDIDO) + 1;
                    contextPOS.Entry(lojaVarejo).State = System.Data.Entity.EntityState.Modified;
                    contextPOS.SaveChanges();

                    if (piNumeroPedidoAnterior == 0)
                    {
                        lojaPedido.PEDIDO = (int)lojaVarejo.SEQUENCIA_PEDIDO;
                    }
                    else
                    {
                        lojaPedido.PEDIDO = piNumeroPedidoAnterior;
                    }

                    // Every child list gets the header's final PEDIDO before being added, so all
                    // rows share one order number.
                    contextPOS.LOJA_PEDIDO.Add(lojaPedido);
                    foreach (LOJA_PEDIDO_PRODUTO lojaPedidoProduto in lojaPedidoProdutos)
                    {
                        lojaPedidoProduto.PEDIDO = lojaPedido.PEDIDO;
                    }
                    contextPOS.LOJA_PEDIDO_PRODUTO.AddRange(lojaPedidoProdutos);

                    foreach (LOJA_PEDIDO_PGTO lojaPedidoPgto in lojaPedidoPgtos)
                    {
                        lojaPedidoPgto.PEDIDO = lojaPedido.PEDIDO;
                    }
                    contextPOS.LOJA_PEDIDO_PGTO.AddRange(lojaPedidoPgtos);

                    // Uses the same null check as the build step so AddRange never receives a null
                    // list.
                    if (pedidoConector.ParcelasFiscais != null)
                    {
                        foreach (LOJA_PEDIDO_PARCELA_FISCAL lojaPedidoParcelaFiscal in lojaPedidoParcelaFiscais)
                        {
                            lojaPedidoParcelaFiscal.PEDIDO = lojaPedido.PEDIDO;
                        }
                        contextPOS.LOJA_PEDIDO_PARCELA_FISCAL.AddRange(lojaPedidoParcelaFiscais);
                    }

                    foreach (LOJA_PEDIDO_ENTREGA lojaPedidoEntrega in lojaPedidoEntregas)
                    {
                        lojaPedidoEntrega.PEDIDO = lojaPedido.PEDIDO;
                    }

                    contextPOS.LOJA_PEDIDO_ENTREGA.AddRange(lojaPedidoEntregas);

                    // The four SQL statements from UpdateLxHash run directly on the database when
                    // called. The SaveChanges that follows writes the pending entity inserts.
                    executeUpdateHash = UpdateLxHash(lojaPedido);
                    contextPOS.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLjTabelaPafLojaPedido);
                    contextPOS.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLjTabelaPafLojaPedidoProduto);

                    contextPOS.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLojaPedidoHash);
                    contextPOS.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLojaPedidoProdutoHash);
                    contextPOS.SaveChanges();

                    // The cast assumes contextPOS runs on SQL Server; another connection type
                    // would throw InvalidCastException.
                    lojaPedido.SEQUENCIAL_PRE_VENDA = processaViaMre.ProcessarPedidos(lojaPedido.CODIGO_FILIAL_ORIGEM, lojaPedido.PEDIDO, lojaPedido.VALOR_TOTAL, (SqlConnection)contextPOS.Database.Connection);

                    // When the MRE step returns no pre-sale sequence, the store's SEQUENCIA_DAV is
                    // advanced through SomaString with "1". That value is saved and used instead.
                    if (string.IsNullOrEmpty(lojaPedido.SEQUENCIAL_PRE_VENDA))
                    {
                        lojaVarejo.SEQUENCIA_DAV = SomaString(lojaVarejo.SEQUENCIA_DAV, "1");
                        lojaPedido.SEQUENCIAL_PRE_VENDA = lojaVarejo.SEQUENCIA_DAV;
                        contextPOS.SaveChanges();
                    }
                }
                else
                {
                    // For an order left in place, the existing pre-sale sequence is carried over
                    // to the DAV.
                    lojaPedido.SEQUENCIAL_PRE_VENDA = lojaPedidoSaved.SEQUENCIAL_PRE_VENDA;
                }

                // The DAV identifies the order by its origin delivery and order ids and uses a
                // fixed client id.
                dav.Id = pedidoConector.Cabecalho.ID_ENTREGA_ORIGEM;
                dav.ClientId = "linxpos";
                dav.OrderId = pedidoConector.Cabecalho.ID_PEDIDO_ORIGEM;
                dav.ChannelId = pedidoConector.Cabecalho.CHANNEL_ID;
                // Status and operator name are store parameters read for the trimmed current
                // branch code, each call also given a literal third argument.
                dav.Status = util.DbGetFxParametroLojaValue("OMS_STATUS", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "BILLING_CONFIRMATION");
                dav.ProcessedAt = util.getDateDb();
                dav.OperatorId = lojaPedido.VENDEDOR;
                dav.OperatorName = util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "OMS-PDV");

                // BackOfficeId exposes the pre-sale sequence chosen above, whether it came from
                // MRE, the DAV sequence fallback or the stored order.
                dav.BackOfficeId = lojaPedido.SEQUENCIAL_PRE_VENDA;

                dav.PEDIDO = lojaPedido.PEDIDO;

                // Runs after the DAV is filled and before the order is marked closed, on the same
                // connection as the insert.
                processaViaMre.AtualizarPedidoMre(lojaPedido.CODIGO_FILIAL_ORIGEM, lojaPedido.PEDIDO, lojaPedido.VALOR_TOTAL, (SqlConnection)contextPOS.Database.Connection);

                // Closing data entry is saved as a separate step after the MRE update.
                lojaPedido.DIGITACAO_ENCERRADA = true;
                contextPOS.SaveChanges();

                // Processing status 1 is reported with the final order number before the filled
                // DAV is returned.
                util.AtualizarSituacaoProcessamento(pedidoConector.Cabecalho.GUID_PEDIDO, lojaPedido.PEDIDO, 1, pedidoConector.Cabecalho.CODIGO_FILIAL_ORIGEM);
                return dav;
            }
            catch (Exception ex)
            {
                // The log entry records the method name and full exception text before the
                // exception is thrown again to the caller.
                new LogCustomException(1045, "CreateDav", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.GetCompleteExceptionMessage(), ex.Message, "", "");
                throw ex;
            }
        }
        #endregion
    }
}
