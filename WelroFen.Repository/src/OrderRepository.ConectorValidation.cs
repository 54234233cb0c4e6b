/*
 * Checks that an order sent by a connector matches the hashes it carries. For the header and for
 * each product, payment and delivery row, it builds a string that starts with the connector's key,
 * appends the row's fields in a fixed order with absent values written as NULL, and compares the
 * GeraMD5 result with the row's LX_HASH1. Sections run in the order header, products, payments,
 * deliveries, and each runs only while every earlier check has passed. The first mismatch sets
 * status 255 on the in-memory header, and at the end Util.AtualizarSituacaoProcessamento records
 * that status for the order's GUID and origin branch.
 */
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.Conector;
using VelviTix.Core.ViewModels.Order;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Valida os hashes do pedido enviado pelo conector
        /// </summary>
        /// <param name="pedidoConector">Estrutura do pedido vinda do integrador</param>
        /// <param name="idConector">Conector que está mandando o pedido</param>
        /// <returns>Verdadeiro se todos os hashes do pedido conferem</returns>
        public bool ValidaPedidoConector(PedidoConector pedidoConector, int idConector)
        {
            // Despite its name, sql only accumulates the text that is hashed. It is reset to the
            // connector key at the start of each row, so one row's fields never leak into the next
            // row's hash.
            var sql = "";
            var pedido = pedidoConector;

            var util = new Util();
            // The connector's key comes first in every hashed string, so a matching hash can only
            // be produced by someone who has that key.
            var chaveConectorParaMontarHash = util.GetChaveConector(idConector);
            // A null or empty key rejects the order at once. No status is written, because the
            // update at the end is never reached.
            if (string.IsNullOrEmpty(chaveConectorParaMontarHash))
            {
                return false;
            }

            bool validado = true;

            #region Cabecalho

            var cabecalho = pedido.Cabecalho;
            // GetValueOrDefault avoids a throw on a null date, and its default value is never used
            // because the null checks below emit NULL instead.
            var dt1 = cabecalho.DATA.GetValueOrDefault();
            var dt2 = cabecalho.PREVISAO_RETORNO.GetValueOrDefault();

            // Dates use a fixed "yyyy-MM-dd HH:mm:ss" pattern with a 24-hour clock, so both sides
            // must format the same instant to the second.
            var DATA = cabecalho.DATA != null ? dt1.ToString("yyyy-MM-dd HH:mm:ss") : "NULL";
            var PREVISAO_RETORNO = cabecalho.PREVISAO_RETORNO == null ? "NULL" : dt2.ToString("yyyy-MM-dd HH:mm:ss");

            // Fields are concatenated with no separator, so the order of these appends must match
            // the order the sender used exactly. Reordering, adding or removing any field makes
            // every hash differ.
            sql = chaveConectorParaMontarHash;
            sql += cabecalho.CODIGO_FILIAL_ORIGEM.Trim();
            sql += cabecalho.GUID_PEDIDO.ToString().ToUpper();
            // The connector id is part of the header string, so a header hashed for one connector
            // fails validation under another id.
            sql += idConector.ToString().Trim();
            sql += cabecalho.CODIGO_FILIAL_RETIRADA == null ? "NULL" : cabecalho.CODIGO_FILIAL_RETIRADA.Trim();
            sql += DATA;
            sql += cabecalho.TIPO_PEDIDO.ToString().Trim();
            sql += cabecalho.VENDEDOR == null ? "NULL" : cabecalho.VENDEDOR.Trim();
            sql += cabecalho.CODIGO_CLIENTE == null ? "NULL" : cabecalho.CODIGO_CLIENTE.Trim();
            sql += cabecalho.QTDE_TOTAL == null ? "NULL" : cabecalho.QTDE_TOTAL.ToString().Trim();
            // The comma is replaced by a dot so a culture that writes decimals with a comma gives
            // the same text as one that uses a dot. For example, "10,5" becomes "10.5".
            sql += cabecalho.VALOR_TOTAL == null ? "NULL" : cabecalho.VALOR_TOTAL.ToString().Trim().Replace(',', '.');
            sql += cabecalho.DESCONTO == null ? "NULL" : cabecalho.DESCONTO.ToString().Trim().Replace(',', '.');
            sql += cabecalho.OPERACAO_VENDA == null ? "NULL" : cabecalho.OPERACAO_VENDA.Trim();
            sql += cabecalho.COD_FORMA_PGTO == null ? "NULL" : cabecalho.COD_FORMA_PGTO.Trim();
            sql += cabecalho.CODIGO_TAB_PRECO == null ? "NULL" : cabecalho.CODIGO_TAB_PRECO.Trim();
            // Any value other than false yields "1", so only an explicit false is hashed as "0".
            sql += cabecalho.CANCELADO == false ? "0" : "1";
            sql += cabecalho.ENTREGUE == false ? "0" : "1";
            sql += PREVISAO_RETORNO;
            sql += cabecalho.DIGITACAO_ENCERRADA == false ? "0" : "1";
            sql += cabecalho.CPF_CGC_ECF == null ? "NULL" : cabecalho.CPF_CGC_ECF.Trim();
            sql += cabecalho.PF_PJ_ECF == false ? "0" : "1";
            sql += cabecalho.NAO_GRAVA_CPF_ECF == false ? "0" : "1";
            sql += cabecalho.FRETE == null ? "NULL" : cabecalho.FRETE.ToString().Trim().Replace(',', '.');
            sql += cabecalho.IDENTIFICACAO_CLIENTE == null ? "NULL" : cabecalho.IDENTIFICACAO_CLIENTE.Trim();
            sql += cabecalho.LX_STATUS_PEDIDO == null ? "NULL" : cabecalho.LX_STATUS_PEDIDO.ToString().Trim();
            sql += cabecalho.CNPJ_ESTABELECIMENTO == null ? "NULL" : cabecalho.CNPJ_ESTABELECIMENTO.Trim();
            sql += cabecalho.MARCA == null ? "NULL" : cabecalho.MARCA.Trim();
            sql += cabecalho.CHANNEL_ID == null ? "NULL" : cabecalho.CHANNEL_ID.Trim();

            sql += cabecalho.LX_PEDIDO_ORIGEM == null ? "NULL" : cabecalho.LX_PEDIDO_ORIGEM.ToString().Trim();
            sql += cabecalho.ID_ENTREGA_ORIGEM == null ? "NULL" : cabecalho.ID_ENTREGA_ORIGEM.Trim();
            sql += cabecalho.ID_PEDIDO_ORIGEM == null ? "NULL" : cabecalho.ID_PEDIDO_ORIGEM.Trim();
            sql += cabecalho.SITUACAO_OMS == null ? "NULL" : cabecalho.SITUACAO_OMS.ToString().Trim();
            sql += cabecalho.TIPO_ENTREGA == null ? "NULL" : cabecalho.TIPO_ENTREGA.ToString().Trim();
            sql += cabecalho.TRANSPORTADORA == null ? "NULL" : cabecalho.TRANSPORTADORA.Trim();

            sql += cabecalho.OUTRAS_DESPESAS_ITENS == null ? "NULL" : cabecalho.OUTRAS_DESPESAS_ITENS.ToString().Trim().Replace(',', '.');

            // Only the header compares an uppercased digest against LX_HASH1, so the header hash
            // must be sent in uppercase to match.
            if (GeraMD5(sql).ToUpper() != cabecalho.LX_HASH1)
            {
                // The status is set on the header object itself, so callers holding the same
                // PedidoConector see 255 even before it is persisted.
                cabecalho.SITUACAO_PROCESSAMENTO = (byte)255;
                validado = false;
            }

            #endregion

            #region Produtos

            // An empty product list passes this section, because the loop simply does not run.
            if (validado == true)
            {
                foreach (PedidoProdutoConector item in pedido.Produtos)
                {
                    var DATA_INCLUSAO_ITEM = item.DATA_INCLUSAO;
                    var DATA__INCLUSAO_ITEM = item.DATA_INCLUSAO == null ? "NULL" : DATA_INCLUSAO_ITEM.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");

                    sql = chaveConectorParaMontarHash;
                    // The branch code, barcode and GUID have no null branch, so a row missing any
                    // of them throws instead of being rejected.
                    sql += item.CODIGO_FILIAL_ORIGEM.Trim();
                    sql += item.GUID_PEDIDO.ToString().Trim().ToUpper();
                    sql += item.ITEM.ToString().Trim();
                    sql += item.ID_VENDEDOR.ToString();
                    sql += item.CODIGO_BARRA.Trim();
                    sql += item.PRODUTO == null ? "NULL" : item.PRODUTO.Trim();
                    sql += item.COR_PRODUTO == null ? "NULL" : item.COR_PRODUTO.Trim();
                    sql += item.TAMANHO == null ? "NULL" : item.TAMANHO.ToString().Trim();
                    sql += item.QTDE == null ? "NULL" : item.QTDE.ToString().Trim();
                    sql += item.QTDE_VENDA == null ? "NULL" : item.QTDE_VENDA.ToString().Trim();
                    sql += item.QTDE_TERCEIRO == null ? "NULL" : item.QTDE_TERCEIRO.ToString().Trim();
                    sql += item.QTDE_DEVOLVIDA == null ? "NULL" : item.QTDE_DEVOLVIDA.ToString().Trim();
                    sql += item.PRECO_LIQUIDO == null ? "NULL" : item.PRECO_LIQUIDO.ToString().Trim().Replace(',', '.');
                    sql += item.DESCONTO_ITEM == null ? "NULL" : item.DESCONTO_ITEM.ToString().Trim().Replace(',', '.');
                    sql += item.CANCELADO == false ? "0" : "1";
                    sql += DATA__INCLUSAO_ITEM;
                    sql += item.DESCR_PRODUTO == null ? "NULL" : item.DESCR_PRODUTO.Trim();
                    sql += item.UNIDADE == null ? "NULL" : item.UNIDADE.Trim();
                    sql += item.SITUACAO_TRIBUTARIA == null ? "NULL" : item.SITUACAO_TRIBUTARIA.Trim();
                    sql += item.ALIQUOTA.ToString().Trim().Replace(',', '.');
                    sql += item.DECIMAIS_QTDE == null ? "NULL" : item.DECIMAIS_QTDE.ToString().Trim();
                    sql += item.DECIMAIS_PREC_UNIT == null ? "NULL" : item.DECIMAIS_PREC_UNIT.ToString().Trim();
                    // This field has three states: null gives "NULL", false gives "0" and true
                    // gives "1".
                    sql += item.EMBRULHA_PRESENTE == null ? "NULL" : item.EMBRULHA_PRESENTE == false ? "0" : "1";
                    sql += item.DADOS_ADICIONAIS == null ? "NULL" : item.DADOS_ADICIONAIS.Trim();
                    sql += item.OUTRAS_DESPESAS == null ? "NULL" : item.OUTRAS_DESPESAS.ToString().Trim().Replace(',', '.');

                    // The digest is compared exactly as GeraMD5 returns it. The loop stops at the
                    // first mismatching product, and later rows are not checked.
                    if (GeraMD5(sql) != item.LX_HASH1)
                    {
                        cabecalho.SITUACAO_PROCESSAMENTO = (byte)255;
                        validado = false;
                        break;
                    }
                }
            }
            #endregion

            #region Pgto

            if (validado == true)
            {
                foreach (PedidoPgtoConector pgto in pedido.Pgtos)
                {
                    var VENCIMENT = pgto.VENCIMENTO;
                    // VENCIMENTO is cast directly with no NULL branch, so every payment must carry
                    // a due date.
                    var VENCIMENTO = ((DateTime)VENCIMENT).ToString("yyyy-MM-dd HH:mm:ss");

                    sql = chaveConectorParaMontarHash;
                    sql += pgto.CODIGO_FILIAL_ORIGEM.Trim();
                    sql += pgto.GUID_PEDIDO.ToString().Trim().ToUpper();
                    // PARCELA and TIPO_PGTO are appended back to back with no separator, in the
                    // same way as every other field.
                    sql += pgto.PARCELA.Trim() + pgto.TIPO_PGTO.Trim();
                    sql += pgto.VALOR.ToString().Trim().Replace(',', '.');
                    sql += VENCIMENTO;
                    sql += pgto.NUMERO_TITULO == null ? "NULL" : pgto.NUMERO_TITULO.Trim();
                    sql += pgto.MOEDA == null ? "NULL" : pgto.MOEDA.Trim();
                    sql += pgto.VALOR_MOEDA == null ? "NULL" : pgto.VALOR_MOEDA.ToString().Trim().Replace(',', '.');
                    sql += pgto.NUMERO_APROVACAO_CARTAO == null ? "NULL" : pgto.NUMERO_APROVACAO_CARTAO.Trim();
                    sql += pgto.PARCELAS_CARTAO == null ? "NULL" : pgto.PARCELAS_CARTAO.ToString().Trim();
                    sql += pgto.VALOR_CANCELADO == null ? "NULL" : pgto.VALOR_CANCELADO.ToString().Trim().Replace(',', '.');
                    sql += pgto.COTACAO == null ? "NULL" : pgto.COTACAO.ToString().Trim().Replace(',', '.');
                    sql += pgto.TROCO == null ? "NULL" : pgto.TROCO.ToString().Trim().Replace(',', '.');
                    sql += pgto.CHEQUE_CARTAO == null ? "NULL" : pgto.CHEQUE_CARTAO.Trim();
                    sql += pgto.VALOR_TAC == null ? "NULL" : pgto.VALOR_TAC.ToString().Trim().Replace(',', '.');

                    if (GeraMD5(sql) != pgto.LX_HASH1)
                    {
                        cabecalho.SITUACAO_PROCESSAMENTO = (byte)255;
                        validado = false;
                        break;
                    }
                }
            }
            #endregion

            #region Entrega
            if (validado == true)
            {
                // A delivery hash covers only the key fields, the sequence number and the optional
                // address item.
                foreach (PedidoEntregaConector entrega in pedido.Entregas)
                {
                    sql = chaveConectorParaMontarHash;
                    sql += entrega.CODIGO_FILIAL_ORIGEM.Trim();
                    sql += entrega.GUID_PEDIDO.ToString().Trim().ToUpper();
                    sql += entrega.SEQ_ENTREGA.ToString().Trim();
                    sql += entrega.ITEM_ENDERECO == null ? "NULL" : entrega.ITEM_ENDERECO.ToString().Trim();

                    if (GeraMD5(sql) != entrega.LX_HASH1)
                    {
                        cabecalho.SITUACAO_PROCESSAMENTO = (byte)255;
                        validado = false;
                        break;
                    }
                }
            }
            #endregion

            // This single update covers a failure in any section, and it runs once no matter how
            // many rows were checked before the failure.
            if (!validado)
            {
                util.AtualizarSituacaoProcessamento(pedidoConector.Cabecalho.GUID_PEDIDO, 0, 255,
                    pedidoConector.Cabecalho.CODIGO_FILIAL_ORIGEM);
            }



            // The result is true only when the connector key exists and every checked hash
            // matched, including the case where all the row lists are empty.
            return validado;
        }


    }
}
