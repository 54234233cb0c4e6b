/*
 * Builds the product lines of a store order from an order's items. Each item with a nonzero
 * quantity is resolved from its SKU to a barcode row. That row leads to fiscal data (description,
 * unit, tax situation and ICMS rate) through the price table set for the branch. The line is then
 * priced net of its discount, checked and added. GetInfoProdutos and GetLxLjInfoProduto each open
 * their own database context per call, so every kept item costs its own queries. Failures in
 * lookups, pricing and validation are handed to LogCustomException with their own codes and
 * rethrown, so one bad item aborts the whole list.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels.Order;
using VelviTix.Core.ViewModels.Produtos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository.SmartSales
{
    public class LojaPedidoProdutoRepository
    {
        /// <summary>
        /// Lines are numbered from 1 in the order they are kept: items with quantities 2, 0 and 3
        /// give ITEM 1 and ITEM 2, since the zero item is skipped and does not advance ItemIndex.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> CreateLojaPedidoProduto(Order order, LOJA_PEDIDO pedido)
        {
            WelroFen.Repository.SmartSales.Utils.Util util = null;

            List<LOJA_PEDIDO_PRODUTO> result = null;

            int ItemIndex = 0;

            Filial filialData = null;

            try
            {
                util = new WelroFen.Repository.SmartSales.Utils.Util();

                result = new List<LOJA_PEDIDO_PRODUTO>();
                filialData = util.GetCodigoNomeFilial();

                foreach (var item in order.Items)
                {
                    // Only zero is skipped here; a negative quantity goes on and is rejected by
                    // ValidLojaPedidoProduto.
                    if (item.Quantity != 0)
                    {
                        var produtoBarraData = GetInfoProdutos(item.Sku.sku);
                        var lojaPedidoProduto = new LOJA_PEDIDO_PRODUTO();
                        // The price table code is read per item from the branch parameter
                        // CODIGO_TAB_PRECO, with an empty default.
                        var produtoNfData = GetLxLjInfoProduto(produtoBarraData.CodBarra, util.DbGetFxParametroLojaValue("CODIGO_TAB_PRECO", filialData.COD_FILIAL, ""), filialData.COD_FILIAL);

                        lojaPedidoProduto.CODIGO_FILIAL_ORIGEM = filialData.COD_FILIAL;
                        lojaPedidoProduto.PEDIDO = 1;
                        lojaPedidoProduto.ITEM = 1 + ItemIndex;
                        lojaPedidoProduto.ID_VENDEDOR = 0;
                        lojaPedidoProduto.CODIGO_BARRA = produtoBarraData.CodBarra;
                        lojaPedidoProduto.PRODUTO = produtoBarraData.Produto;
                        lojaPedidoProduto.COR_PRODUTO = produtoBarraData.Cor;
                        lojaPedidoProduto.TAMANHO = produtoBarraData.Tamanho;
                        lojaPedidoProduto.QTDE = item.Quantity;
                        lojaPedidoProduto.QTDE_VENDA = 0;
                        // The whole quantity is booked as third-party quantity, with none counted
                        // as sold.
                        lojaPedidoProduto.QTDE_TERCEIRO = item.Quantity;
                        lojaPedidoProduto.QTDE_DEVOLVIDA = 0;
                        // Price and discount are looked up by SKU across all items, so two items
                        // sharing a SKU both get the last matching item's values.
                        lojaPedidoProduto.PRECO_LIQUIDO = GetPriceProdutoWithDescont(order.Items, item.Sku.sku);
                        lojaPedidoProduto.DESCONTO_ITEM = GetDescontProduto(order.Items, item.Sku.sku);
                        lojaPedidoProduto.CANCELADO = false;
                        lojaPedidoProduto.INDICA_ENTREGA_FUTURA = false;
                        lojaPedidoProduto.DATA_ENTREGA = default;
                        lojaPedidoProduto.DATA_INCLUSAO = util.getDateDb();
                        lojaPedidoProduto.INDICA_ITEM_ECOMMERCE = false;
                        lojaPedidoProduto.DESCR_PRODUTO = produtoNfData.DESC_PROD_NF.Trim();
                        // Substring(0,3) needs a unit of at least three characters; a shorter unit
                        // throws and, through the catch, fails the whole order.
                        lojaPedidoProduto.UNIDADE = produtoNfData.UNIDADE.Substring(0,3).Trim();
                        lojaPedidoProduto.SITUACAO_TRIBUTARIA = produtoNfData.SITUACAO_TRIBUTARIA;
                        // A missing ICMS rate becomes -3, which lies inside the -5 to 100 range
                        // accepted by ValidLojaPedidoProduto, so such lines pass validation.
                        lojaPedidoProduto.ALIQUOTA = produtoNfData.ATIQUOTA_ICMS ?? -3;
                        lojaPedidoProduto.DECIMAIS_QTDE = 0;
                        lojaPedidoProduto.DECIMAIS_PREC_UNIT = 2;
                        lojaPedidoProduto.LX_HASH = null;
                        lojaPedidoProduto.EMBRULHA_PRESENTE = false;
                        lojaPedidoProduto.QTD_TICKET_PRESENTE = 0;
                        lojaPedidoProduto.OUTRAS_DESPESAS = null;
                        lojaPedidoProduto.DADOS_ADICIONAIS = null;

                        // Validation runs after every field is set and throws on the first broken
                        // rule, so an invalid line is never added.
                        ValidLojaPedidoProduto(lojaPedidoProduto, order, item.Sku.sku);

                        result.Add(lojaPedidoProduto);
                        ItemIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1030, $"CreateLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.ToString(), string.Empty, ex.StackTrace, ex.Message, "", "");
                // Rethrowing after logging means the caller receives no partial list.
                throw ex;
            }

            return result;
        }
        /// <summary>
        /// Returns an empty string for any input.
        /// </summary>
        public string GetImageSku(Fulfillment fulfillment, string sku)
        {
            string result = string.Empty;

            return result;
        }
        public decimal GetPackageValueItem(Fulfillment fulfillment, string sku)
        {
            decimal result = 0;

            return result;
        }
        /// <summary>
        /// Each match overwrites the result, so the last item with the SKU wins; a SKU not found
        /// gives 0, which later fails the price check. Example: price 100.00 and discount 15.50
        /// give 84.50.
        /// </summary>
        public decimal GetPriceProdutoWithDescont(List<Item> items, string sku)
        {
            decimal result = 0;

            try
            {

                foreach (var item in items)
                {
                    if (item.Sku.sku == sku)
                    {
                        result = Math.Round((item.Price - item.Discount),2);
                    }
                }

            }
            catch (Exception e)
            {
                new LogCustomException(1037, $"GetPriceProdutoWithDescont(sku='{sku}')", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
                throw e;
            }

            return result;
        }
        public decimal GetDescontProduto(List<Item> items, string sku)
        {
            decimal result = 0;

            try
            {
                // Takes the last item with the SKU; a SKU not in the list gives a null and
                // throws, which is logged and rethrown.
                result = items.LastOrDefault(x => x.Sku.sku == sku).Discount;
            }
            catch (Exception e)
            {
                new LogCustomException(1038, $"GetDescontProduto(sku='{sku}')", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
                throw e;
            }

            return result;
        }
        /// <summary>
        /// Reads fiscal data from the LX_LJ_INFO_PRODUTO procedure and, when that returns no row,
        /// from LX_LJ_DETALHE_PRODUTO; with neither row it throws. Both branches map the ICMS rate
        /// the same way: above 0 to T, 0 to I, -1 to F and -2 to N, while any other negative value
        /// leaves the tax situation unset.
        /// </summary>
        public Produto GetLxLjInfoProduto(string codigoProduto, string codigoTabPreco, string filial)
        {
            // Marker rates compared against ALIQUOTA in both branches below.
            int ProdutoSubstituicaoTributaria = -1;
            int ProdutoSemTributacao = -2;

            try
            {
                var resultado = new Produto();

                using (var ctx = new WelroFenDBEntities())
                {
                    var tempresult = ctx.LX_LJ_INFO_PRODUTO(codigoProduto, codigoTabPreco, filial, false).FirstOrDefault();
                    if (tempresult is null)
                    {
                        // Fallback source, queried only when the first procedure returns no row;
                        // only its first row is used.
                        var resultdetalheproduto = ctx.LX_LJ_DETALHE_PRODUTO(codigoProduto, codigoTabPreco, filial, false, false).FirstOrDefault();

                        if (resultdetalheproduto != null)
                        {

                            resultado.DESC_PROD_NF = resultdetalheproduto.DESC_PROD_NF;
                            resultado.UNIDADE = resultdetalheproduto.UNIDADE;
                            // The mapping is skipped when the rate's text is empty, as for a rate
                            // with no value; the raw rate is still copied to ATIQUOTA_ICMS below.
                            if (!string.IsNullOrEmpty(resultdetalheproduto.ALIQUOTA.ToString()))
                            {
                                if (resultdetalheproduto.ALIQUOTA > 0)
                                {
                                    resultado.SITUACAO_TRIBUTARIA = "T";
                                }
                                else if (resultdetalheproduto.ALIQUOTA == 0)
                                {
                                    resultado.SITUACAO_TRIBUTARIA = "I";
                                }
                                else if (resultdetalheproduto.ALIQUOTA == ProdutoSubstituicaoTributaria)
                                {
                                    resultado.SITUACAO_TRIBUTARIA = "F";
                                }
                                else if (resultdetalheproduto.ALIQUOTA == ProdutoSemTributacao)
                                {
                                    //Se for produto sem tributação no LX, no OMS a letra é o N
                                    resultado.SITUACAO_TRIBUTARIA = "N";
                                }
                            }
                            resultado.ATIQUOTA_ICMS = resultdetalheproduto.ALIQUOTA;
                        }
                        else
                        {
                            throw new Exception("Não foi possivel encontrar detalhes do produto");
                        }
                    }
                    else
                    {
                        resultado.DESC_PROD_NF = tempresult.DESC_PROD_NF;
                        resultado.UNIDADE = tempresult.UNIDADE;
                        if (!string.IsNullOrEmpty(tempresult.ALIQUOTA.ToString()))
                        {
                            if (tempresult.ALIQUOTA > 0)
                            {
                                resultado.SITUACAO_TRIBUTARIA = "T";
                            }
                            else if (tempresult.ALIQUOTA == 0)
                            {
                                resultado.SITUACAO_TRIBUTARIA = "I";
                            }
                            else if (tempresult.ALIQUOTA == ProdutoSubstituicaoTributaria)
                            {
                                resultado.SITUACAO_TRIBUTARIA = "F";
                            }
                            else if (tempresult.ALIQUOTA == ProdutoSemTributacao)
                            {
                                //Se for produto sem tributação no LX, no OMS a letra é o N
                                resultado.SITUACAO_TRIBUTARIA = "N";
                            }

                        }
                        resultado.ATIQUOTA_ICMS = tempresult.ALIQUOTA;
                    }
                }

                return resultado;
            }
            catch (Exception e)
            {
                new LogCustomException(1036, $"GetLxLjInfoProduto(Codigo do Produto='{codigoProduto}, Codigo Tabela de Preco='{codigoTabPreco}, filial='{filial}'')'", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
                throw e;
            }
        }
        /// <summary>
        /// The parameter is matched against PRODUTO.COR_PRODUTO.TAMANHO built from each barcode
        /// row. For example, "1234.01.3" matches product "1234 " with color "01" and size 3, since
        /// product and color are trimmed and size is not.
        /// </summary>
        public ProdutoBarra GetInfoProdutos(string codigoBarra)
        {
            var result = new ProdutoBarra();
            var codigobarradata = new PRODUTOS_BARRA();

            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    WelroFen.Repository.SmartSales.Utils.Util util = new WelroFen.Repository.SmartSales.Utils.Util();

                    util.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");

                    // Only active rows are considered, and ordering by TIPO_COD_BAR makes the row
                    // with the lowest barcode type win when several share the key.
                    codigobarradata = ctx.PRODUTOS_BARRA.OrderBy(it => it.TIPO_COD_BAR)
                    .FirstOrDefault(x => (x.PRODUTO.Trim() + "." + x.COR_PRODUTO.Trim() + "." + x.TAMANHO) == codigoBarra && x.INATIVO == false);

                    if (codigobarradata == null)
                    {
                        throw new Exception($"Código de barras do produto não encontrado. Código pesquisado: ({codigoBarra})");
                    }
                    result.Produto = codigobarradata.PRODUTO;
                    result.Cor = codigobarradata.COR_PRODUTO;
                    // A row with a null size throws here.
                    result.Tamanho = (short)codigobarradata.TAMANHO.Value;
                    result.CodBarra = codigobarradata.CODIGO_BARRA;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1035, $"GetInfoProdutos(Codigo de Barra='{codigoBarra}'", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

            return result;
        }
        /// <summary>
        /// Checks, in this order, that quantity is above zero, net price is above zero, the
        /// description is non-empty and the ICMS rate is from -5 to 100 inclusive. The first failed
        /// rule is handed to LogCustomException with a code from 1031 to 1034 and thrown, with the
        /// order ID and SKU in the details.
        /// </summary>
        public void ValidLojaPedidoProduto(LOJA_PEDIDO_PRODUTO lojaPedidoProduto, Order order, string sku)
        {
            if (lojaPedidoProduto.QTDE <= 0)
            {
                string stringResult = $"Quantidade do item menor ou igual a zero ({lojaPedidoProduto.QTDE.ToString()}).";
                string fulfillmentDetails = $"fulfillment : ID_PEDIDO_ORIGEM - {order.OrderId} - SKU - {sku}";

                new LogCustomException(1031, $"ValidLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillmentDetails, string.Empty, string.Empty, stringResult, "", "");
                throw new Exception(stringResult);
            }

            if (lojaPedidoProduto.PRECO_LIQUIDO <= 0)
            {
                string stringResult = $"Preço líquido do item menor ou igual a zero ({lojaPedidoProduto.PRECO_LIQUIDO.ToString()}).";
                string fulfillmentDetails = $"fulfillment : ID_PEDIDO_ORIGEM - {order.OrderId} - SKU - {sku}";
                new LogCustomException(1032, $"ValidLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillmentDetails, string.Empty, string.Empty, stringResult, "", "");
                throw new Exception(stringResult);
            }

            if (string.IsNullOrEmpty(lojaPedidoProduto.DESCR_PRODUTO))
            {
                string stringResult = $"Não foi possível obter a descrição do item.";
                string fulfillmentDetails = $"fulfillment : ID_PEDIDO_ORIGEM - {order.OrderId} - SKU - {sku}";
                new LogCustomException(1033, $"ValidLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillmentDetails, string.Empty, string.Empty, stringResult, "", "");
                throw new Exception(stringResult);
            }

            // The lower bound of -5 admits the marker values -1 and -2 and the -3 default set when
            // the rate is missing.
            if (lojaPedidoProduto.ALIQUOTA < -5 || lojaPedidoProduto.ALIQUOTA > 100)
            {
                string stringResult = $"Alíquota de ICMS do item inválida ({lojaPedidoProduto.ALIQUOTA}).";
                string fulfillmentDetails = $"fulfillment : ID_PEDIDO_ORIGEM - {order.OrderId} - SKU - {sku}";
                new LogCustomException(1034, $"ValidLojaPedidoProduto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillmentDetails, string.Empty, string.Empty, stringResult, "", "");
                throw new Exception(stringResult);
            }
        }
    }
}
