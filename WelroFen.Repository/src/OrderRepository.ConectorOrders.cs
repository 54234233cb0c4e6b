/*
 * Loads a store's pending connector orders from SQL Server and packs each one, with its items,
 * payments, fiscal installments and deliveries, into a PedidosConector. GetPedidosConector first
 * reads the order headers with raw SQL and copies them into PedidoCabecalhoConector objects. Then,
 * for each header in turn, it runs four more queries keyed by the store code and the header's
 * GUID_PEDIDO, and copies those rows into their own connector types. Each query opens and disposes
 * its own WelroFenDBEntities context. An order is added to the result only if ValidaPedidoConector
 * accepts it for the resolved connector id.
 */
using VelviTix.Core.ViewModels.Conector;
using WelroFen.DataAccess;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Returns the store's orders that pass the header filter, in DATA order; if no header
        /// matches, no orders are added to the returned PedidosConector. With N headers the method
        /// runs 1 + 4N queries, so 3 headers lead to 13 round trips, each on a fresh context.
        /// </summary>
        public PedidosConector GetPedidosConector(string codigoLoja, int idConector)
        {
            // Declared outside the using block so the header rows outlive the context that read
            // them.
            List<LOJA_CONECTOR_PEDIDO> source;
            using (var dbContext = new WelroFenDBEntities())
            {
                // Only headers whose DIGITACAO_ENCERRADA is 1 and SITUACAO_PROCESSAMENTO is 0 are
                // read. LX_HASH1 turns the binary LX_HASH into text: CONVERT style 2 gives hex
                // digits without a prefix, so the bytes AB 01 become "0XAB01". A NULL LX_HASH
                // gives NULL under SQL Server's default null concatenation setting. The alias name
                // matches the property it fills on the mapped type.
                var queryCabecalho =
                    @"
                    SELECT 
                        A.*
                        , '0X' + CONVERT(VARCHAR(MAX), A.LX_HASH, 2) as LX_HASH1
                    FROM
                        LOJA_CONECTOR_PEDIDO A 
                    WHERE 
                        A.CODIGO_FILIAL_ORIGEM = @codigoLoja
                        AND A.DIGITACAO_ENCERRADA = 1
                        AND A.SITUACAO_PROCESSAMENTO  = 0
                    ORDER
                        BY A.DATA ";

                // A null store code is sent as an empty string, so the filter compares against an
                // empty code instead of receiving a null parameter value. ToList runs the query
                // while the context is still open. SqlQuery only executes when enumerated, so a
                // lazy result would be read after the context is disposed.
                source = dbContext.Database.SqlQuery<LOJA_CONECTOR_PEDIDO>(queryCabecalho,
                    new SqlParameter("@codigoLoja", codigoLoja ?? String.Empty)).ToList();
            }

            // Field-by-field copy from the data-access row to the view-model header. A column
            // added to both types must also be copied here, or it keeps its default value on the
            // header.
            var listCabecalho = new List<PedidoCabecalhoConector>();
            foreach (var item in source)
            {
                PedidoCabecalhoConector cabecalho = new PedidoCabecalhoConector();

                cabecalho.CODIGO_FILIAL_ORIGEM = item.CODIGO_FILIAL_ORIGEM;
                cabecalho.GUID_PEDIDO = item.GUID_PEDIDO;
                cabecalho.ID_CONECTOR = item.ID_CONECTOR;
                cabecalho.CODIGO_FILIAL_RETIRADA = item.CODIGO_FILIAL_RETIRADA;
                cabecalho.DATA = item.DATA;
                cabecalho.TIPO_PEDIDO = item.TIPO_PEDIDO;
                cabecalho.VENDEDOR = item.VENDEDOR;
                cabecalho.CODIGO_CLIENTE = item.CODIGO_CLIENTE;
                cabecalho.QTDE_TOTAL = item.QTDE_TOTAL;
                cabecalho.VALOR_TOTAL = item.VALOR_TOTAL;
                cabecalho.DESCONTO = item.DESCONTO;
                cabecalho.OPERACAO_VENDA = item.OPERACAO_VENDA;
                cabecalho.COD_FORMA_PGTO = item.COD_FORMA_PGTO;
                cabecalho.CODIGO_TAB_PRECO = item.CODIGO_TAB_PRECO;
                cabecalho.CANCELADO = item.CANCELADO;
                cabecalho.ENTREGUE = item.ENTREGUE;
                cabecalho.PREVISAO_RETORNO = item.PREVISAO_RETORNO;
                cabecalho.DIGITACAO_ENCERRADA = item.DIGITACAO_ENCERRADA;
                cabecalho.CPF_CGC_ECF = item.CPF_CGC_ECF;
                cabecalho.PF_PJ_ECF = item.PF_PJ_ECF;
                cabecalho.NAO_GRAVA_CPF_ECF = item.NAO_GRAVA_CPF_ECF;
                cabecalho.FRETE = item.FRETE;
                cabecalho.IDENTIFICACAO_CLIENTE = item.IDENTIFICACAO_CLIENTE;
                cabecalho.LX_STATUS_PEDIDO = item.LX_STATUS_PEDIDO;
                cabecalho.CNPJ_ESTABELECIMENTO = item.CNPJ_ESTABELECIMENTO;
                cabecalho.MARCA = item.MARCA;
                cabecalho.CHANNEL_ID = item.CHANNEL_ID;
                cabecalho.LX_PEDIDO_ORIGEM = item.LX_PEDIDO_ORIGEM;
                cabecalho.ID_ENTREGA_ORIGEM = item.ID_ENTREGA_ORIGEM;
                cabecalho.ID_PEDIDO_ORIGEM = item.ID_PEDIDO_ORIGEM;
                cabecalho.SITUACAO_OMS = item.SITUACAO_OMS;
                cabecalho.TIPO_ENTREGA = item.TIPO_ENTREGA;
                cabecalho.TRANSPORTADORA = item.TRANSPORTADORA;
                cabecalho.OUTRAS_DESPESAS_ITENS = item.OUTRAS_DESPESAS_ITENS;
                cabecalho.SITUACAO_PROCESSAMENTO = item.SITUACAO_PROCESSAMENTO;
                cabecalho.PEDIDO = item.PEDIDO;
                cabecalho.LX_HASH = item.LX_HASH;
                cabecalho.LX_HASH1 = item.LX_HASH1;
                cabecalho.CNPJ_INTERMEDIADOR_TRANSACAO = item.CNPJ_INTERMEDIADOR_TRANSACAO;
                cabecalho.IDCADINTTRAN_INTERMEDIADOR_TRANSACAO = item.IDCADINTTRAN_INTERMEDIADOR_TRANSACAO;

                listCabecalho.Add(cabecalho);
            }

            // Receives only the orders that pass validation, in the same DATA order as the
            // headers.
            PedidosConector pedidos = new PedidosConector();

            // Each header's children are loaded with separate queries, one context per query,
            // before the order is assembled.
            foreach (var cabecalho in listCabecalho)
            {
                List<LOJA_CONECTOR_PEDIDO_PRODUTO> listItens;
                using (var dbContext = new WelroFenDBEntities())
                {
                    // Items are matched on store code and GUID_PEDIDO and come back ordered by
                    // ITEM. LX_HASH1 is built the same way as for the header.
                    var queryItens =
                        @"
                    SELECT 
                        A.*
                        , '0X' + CONVERT(VARCHAR(MAX), A.LX_HASH, 2) as LX_HASH1
                    FROM
                        LOJA_CONECTOR_PEDIDO_PRODUTO A 
                    WHERE 
                        A.CODIGO_FILIAL_ORIGEM = @codigoLoja
                        AND A.GUID_PEDIDO  = @guidPedido
                    ORDER
                        BY A.ITEM ";

                    // The cast to object lets GUID_PEDIDO, whatever its type, be coalesced with
                    // the string fallback. A null id is therefore sent as an empty string rather
                    // than a null parameter value.
                    listItens = dbContext.Database.SqlQuery<LOJA_CONECTOR_PEDIDO_PRODUTO>(queryItens,
                        new SqlParameter("@codigoLoja", codigoLoja ?? String.Empty),
                        new SqlParameter("@guidPedido", (object)cabecalho.GUID_PEDIDO ?? String.Empty)).ToList();
                }

                // These four lists are created fresh for each header, so children of one order
                // never mix with another's. An order with no child rows still gets empty lists
                // rather than nulls.
                var listItensConvertido = new List<PedidoProdutoConector>();
                var listPagamentosConvertido = new List<PedidoPgtoConector>();
                var listEntregasConvertido = new List<PedidoEntregaConector>();
                var listParcelasConvertido = new List<PedidoParcelaFiscalConector>();
                foreach (var item in listItens)
                {
                    PedidoProdutoConector produtoConector = new PedidoProdutoConector();
                    produtoConector.CODIGO_FILIAL_ORIGEM = item.CODIGO_FILIAL_ORIGEM;
                    produtoConector.GUID_PEDIDO = item.GUID_PEDIDO;
                    produtoConector.ITEM = item.ITEM;
                    produtoConector.ID_VENDEDOR = item.ID_VENDEDOR;
                    produtoConector.CODIGO_BARRA = item.CODIGO_BARRA;
                    produtoConector.PRODUTO = item.PRODUTO;
                    produtoConector.COR_PRODUTO = item.COR_PRODUTO;
                    produtoConector.TAMANHO = item.TAMANHO;
                    produtoConector.QTDE = item.QTDE;
                    produtoConector.QTDE_VENDA = item.QTDE_VENDA;
                    produtoConector.QTDE_TERCEIRO = item.QTDE_TERCEIRO;
                    produtoConector.QTDE_DEVOLVIDA = item.QTDE_DEVOLVIDA;
                    produtoConector.PRECO_LIQUIDO = item.PRECO_LIQUIDO;
                    produtoConector.DESCONTO_ITEM = item.DESCONTO_ITEM;
                    produtoConector.CANCELADO = item.CANCELADO;
                    produtoConector.DATA_INCLUSAO = item.DATA_INCLUSAO;
                    produtoConector.DESCR_PRODUTO = item.DESCR_PRODUTO;
                    produtoConector.UNIDADE = item.UNIDADE;
                    produtoConector.SITUACAO_TRIBUTARIA = item.SITUACAO_TRIBUTARIA;
                    produtoConector.ALIQUOTA = item.ALIQUOTA;
                    produtoConector.DECIMAIS_QTDE = item.DECIMAIS_QTDE;
                    produtoConector.DECIMAIS_PREC_UNIT = item.DECIMAIS_PREC_UNIT;
                    produtoConector.EMBRULHA_PRESENTE = item.EMBRULHA_PRESENTE;
                    produtoConector.DADOS_ADICIONAIS = item.DADOS_ADICIONAIS;
                    produtoConector.OUTRAS_DESPESAS = item.OUTRAS_DESPESAS;
                    produtoConector.LX_HASH = item.LX_HASH;
                    produtoConector.LX_HASH1 = item.LX_HASH1;
                    produtoConector.TIPO_BONIFICACAO = item.TIPO_BONIFICACAO;

                    listItensConvertido.Add(produtoConector);
                }

                // Payments use the same store and GUID filter and are ordered by PARCELA.
                List<LOJA_CONECTOR_PEDIDO_PGTO> listPagamentos;
                using (var dbContext = new WelroFenDBEntities())
                {
                    var queryItens =
                        @"
                    SELECT 
                        A.*
                        , '0X' + CONVERT(VARCHAR(MAX), A.LX_HASH, 2) as LX_HASH1
                    FROM
                        LOJA_CONECTOR_PEDIDO_PGTO A 
                    WHERE 
                        A.CODIGO_FILIAL_ORIGEM = @codigoLoja
                        AND A.GUID_PEDIDO  = @guidPedido
                    ORDER
                        BY A.PARCELA ";

                    listPagamentos = dbContext.Database.SqlQuery<LOJA_CONECTOR_PEDIDO_PGTO>(queryItens,
                        new SqlParameter("@codigoLoja", codigoLoja ?? String.Empty),
                        new SqlParameter("@guidPedido", (object)cabecalho.GUID_PEDIDO ?? String.Empty)).ToList();
                }

                // Copies the payment rows, including LX_HASH and its hex text LX_HASH1.
                foreach (var item in listPagamentos)
                {
                    PedidoPgtoConector pedidoPgto = new PedidoPgtoConector();
                    pedidoPgto.CODIGO_FILIAL_ORIGEM = item.CODIGO_FILIAL_ORIGEM;
                    pedidoPgto.GUID_PEDIDO = item.GUID_PEDIDO;
                    pedidoPgto.PARCELA = item.PARCELA;
                    pedidoPgto.TIPO_PGTO = item.TIPO_PGTO;
                    pedidoPgto.VALOR = item.VALOR;
                    pedidoPgto.VENCIMENTO = item.VENCIMENTO;
                    pedidoPgto.NUMERO_TITULO = item.NUMERO_TITULO;
                    pedidoPgto.MOEDA = item.MOEDA;
                    pedidoPgto.VALOR_MOEDA = item.VALOR_MOEDA;
                    pedidoPgto.NUMERO_APROVACAO_CARTAO = item.NUMERO_APROVACAO_CARTAO;
                    pedidoPgto.PARCELAS_CARTAO = item.PARCELAS_CARTAO;
                    pedidoPgto.VALOR_CANCELADO = item.VALOR_CANCELADO;
                    pedidoPgto.COTACAO = item.COTACAO;
                    pedidoPgto.TROCO = item.TROCO;
                    pedidoPgto.CHEQUE_CARTAO = item.CHEQUE_CARTAO;
                    pedidoPgto.VALOR_TAC = item.VALOR_TAC;
                    pedidoPgto.LX_HASH = item.LX_HASH;
                    pedidoPgto.LX_HASH1 = item.LX_HASH1;

                    listPagamentosConvertido.Add(pedidoPgto);
                }

                List<LOJA_CONECTOR_PEDIDO_PARCELA_FISCAL> listParcelas;
                using (var dbContext = new WelroFenDBEntities())
                {
                    // Unlike the other child tables, fiscal installments are filtered on
                    // CODIGO_FILIAL rather than CODIGO_FILIAL_ORIGEM, are ordered by ORDEM_ENVIO,
                    // and get no computed LX_HASH1 column.
                    var queryItens =
                        @"
                    SELECT 
                        A.*                        
                    FROM
                        LOJA_CONECTOR_PEDIDO_PARCELA_FISCAL A 
                    WHERE 
                        A.CODIGO_FILIAL = @codigoLoja
                        AND A.GUID_PEDIDO  = @guidPedido
                    ORDER
                        BY A.ORDEM_ENVIO ";

                    listParcelas = dbContext.Database.SqlQuery<LOJA_CONECTOR_PEDIDO_PARCELA_FISCAL>(queryItens,
                        new SqlParameter("@codigoLoja", codigoLoja ?? String.Empty),
                        new SqlParameter("@guidPedido", (object)cabecalho.GUID_PEDIDO ?? String.Empty)).ToList();
                }

                // Copies the fiscal installments; no hash fields are carried for this type.
                foreach (var item in listParcelas)
                {
                    PedidoParcelaFiscalConector parcelaFiscal = new PedidoParcelaFiscalConector();
                    parcelaFiscal.CODIGO_FILIAL = item.CODIGO_FILIAL;
                    parcelaFiscal.GUID_PEDIDO = item.GUID_PEDIDO;
                    parcelaFiscal.ID_ENTREGA_ORIGEM = item.ID_ENTREGA_ORIGEM;
                    parcelaFiscal.ID_PEDIDO_ORIGEM = item.ID_PEDIDO_ORIGEM;
                    parcelaFiscal.TERMINAL = item.TERMINAL;
                    parcelaFiscal.ORDEM_ENVIO = item.ORDEM_ENVIO;
                    parcelaFiscal.VALOR = item.VALOR;
                    parcelaFiscal.CNPJ_CREDENCIADORA = item.CNPJ_CREDENCIADORA;
                    parcelaFiscal.AUTORIZACAO = item.AUTORIZACAO;
                    parcelaFiscal.BANDEIRA = item.BANDEIRA;
                    parcelaFiscal.TIPO_INTEGRA = item.TIPO_INTEGRA;
                    parcelaFiscal.TIPO_PAGAMENTO = item.TIPO_PAGAMENTO;
                    parcelaFiscal.CODIGO_ADMINISTRADORA = item.CODIGO_ADMINISTRADORA;
                    parcelaFiscal.DATA_PARA_TRANSFERENCIA = item.DATA_PARA_TRANSFERENCIA;
                    parcelaFiscal.DATA_HORA_PGTO = item.DATA_HORA_PGTO;
                    parcelaFiscal.CNPJ_BENEF = item.CNPJ_BENEF;
                    parcelaFiscal.UF_PAG = item.UF_PAG;
                    parcelaFiscal.CNPJ_PAG = item.CNPJ_PAG;
                    parcelaFiscal.TERMINAL_PGTO = item.TERMINAL_PGTO;

                    listParcelasConvertido.Add(parcelaFiscal);
                }

                List<LOJA_CONECTOR_PEDIDO_ENTREGA> listEntregas;
                using (var dbContext = new WelroFenDBEntities())
                {
                    // Deliveries use the same store and GUID filter, are ordered by SEQ_ENTREGA,
                    // and get LX_HASH1 like the header.
                    var queryItens =
                        @"
                    SELECT 
                        A.*
                        , '0X' + CONVERT(VARCHAR(MAX), A.LX_HASH, 2) as LX_HASH1
                    FROM
                        LOJA_CONECTOR_PEDIDO_ENTREGA A 
                    WHERE 
                        A.CODIGO_FILIAL_ORIGEM = @codigoLoja
                        AND A.GUID_PEDIDO  = @guidPedido
                    ORDER
                        BY A.SEQ_ENTREGA ";

                    listEntregas = dbContext.Database.SqlQuery<LOJA_CONECTOR_PEDIDO_ENTREGA>(queryItens,
                        new SqlParameter("@codigoLoja", codigoLoja ?? String.Empty),
                        new SqlParameter("@guidPedido", (object)cabecalho.GUID_PEDIDO ?? String.Empty)).ToList();
                }

                // Each delivery keeps only its keys, SEQ_ENTREGA, ITEM_ENDERECO and the two hash
                // fields.
                foreach (var item in listEntregas)
                {
                    PedidoEntregaConector pedidoEntrega = new PedidoEntregaConector();
                    pedidoEntrega.CODIGO_FILIAL_ORIGEM = item.CODIGO_FILIAL_ORIGEM;
                    pedidoEntrega.GUID_PEDIDO = item.GUID_PEDIDO;
                    pedidoEntrega.SEQ_ENTREGA = item.SEQ_ENTREGA;
                    pedidoEntrega.ITEM_ENDERECO = item.ITEM_ENDERECO;
                    pedidoEntrega.LX_HASH = item.LX_HASH;
                    pedidoEntrega.LX_HASH1 = item.LX_HASH1;

                    listEntregasConvertido.Add(pedidoEntrega);
                }

                // The connector id passed to validation is the header's ID_CONECTOR, unless its
                // string form is null or empty, in which case the idConector argument is used.
                int varConector = String.IsNullOrEmpty(cabecalho.ID_CONECTOR.ToString()) ? idConector : cabecalho.ID_CONECTOR;

                // The constructor takes its arguments in the order header, items, payments,
                // deliveries, fiscal installments. Deliveries come before installments here, which
                // is the reverse of the order in which they were loaded above.
                PedidoConector pedido = new PedidoConector(cabecalho, listItensConvertido, listPagamentosConvertido, listEntregasConvertido, listParcelasConvertido);

                // ValidaPedidoConector decides whether the order is included. This method writes
                // nothing back to the database, so a rejected order is simply left out of the
                // result.
                if (ValidaPedidoConector(pedido, varConector))
                {
                    pedidos.Pedidos.Add(pedido);
                }
            }

            // Holds only the validated orders; headers that failed validation leave no trace in
            // the returned object.
            return pedidos;
        }
    }
}
