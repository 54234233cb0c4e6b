/*
 * Works out how much of a store order's value falls on one delivery and one installment, and
 * matches delivery SKUs back to order product rows. CalculoRateio reads the delivery's shipping
 * options and fulfillment JSON. It sums net price times quantity of the matched products plus
 * freight and prorates the order discount by this delivery's share of the order value. It stores
 * the totals in the class properties TotalPedido, TotalPedidoRateado, RateioDesconto and
 * TotalProduto, then scales the result to one installment and puts any rounding residue on the
 * last one. ListaItensProduto selects grade rows for a delivery's items under the same store
 * SKU-composition parameters, and NovaListaFulfillment rebuilds fulfillment items from such rows
 * and the order items. The remaining two methods look up a quantity by SKU and hand fulfillment id
 * lookup to the base class.
 */
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.Order;
using Item = WelroFen.Core.ViewModels.Order.Item;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository
{
    public partial class OrderRepository : OrderRepositoryPartial
    {
        /// <summary>
        /// Calcula o rateio do total do pedido
        /// </summary>
        /// <param name="produto">Lista de produtos do pedido</param>
        /// <returns></returns>
        private decimal CalculoRateio(LOJA_VENDA_PARCELA_SHOWROOMING item,
            LOJA_PEDIDO lojaPedido, LOJA_PEDIDO_ENTREGA jsonFulfilment,
            List<LOJA_PEDIDO_PRODUTO> produto,
            decimal descontoReal, List<LOJA_VENDA_PARCELAS> listLojaVendaParcelas,
            ref decimal somadescontorateio,
            List<VelviTix.Core.ViewModels.Order.Payment> payments,
            List<PRODUTOS_BARRA> listBarra)
        {

            //Processo para totalizar o frete

            //Pedido originario
            List<string> listString = base.GetStringPartial(jsonFulfilment.PEDIDO, jsonFulfilment.ID_PEDIDO_ORIGEM);


            // The fulfillment list is rebuilt from the JSON strings returned for this delivery's
            // PEDIDO and ID_PEDIDO_ORIGEM; each string becomes one Fulfillment.
            List<WelroFen.Core.ViewModels.Order.Fulfillment> listaFulfillmentAux = new List<WelroFen.Core.ViewModels.Order.Fulfillment>();

            VelviTix.Core.ViewModels.Order.NewFulFillmentList newFulfillment = new VelviTix.Core.ViewModels.Order.NewFulFillmentList();

            //pegar as opções de entegra
            JObject shippingObject = JObject.Parse(jsonFulfilment.OPCAO_ENTREGA);

            // Only these five keys are copied from OPCAO_ENTREGA; an absent key leaves its
            // property null, while text that is not a JSON object makes JObject.Parse above throw.
            newFulfillment.IdReserve = shippingObject.Value<string>("idReserve");
            newFulfillment.Type = shippingObject.Value<string>("type");
            newFulfillment.Method = shippingObject.Value<string>("method");
            newFulfillment.Price = shippingObject.Value<string>("price");
            newFulfillment.Time = shippingObject.Value<string>("time");

            foreach (string str in listString)
            {
                WelroFen.Core.ViewModels.Order.Fulfillment fulfillment = JsonConvert.DeserializeObject<WelroFen.Core.ViewModels.Order.Fulfillment>(str);

                listaFulfillmentAux.Add(fulfillment);
            }
            newFulfillment.FulfillmentList = listaFulfillmentAux;

            // transforma o campo de entega em ojeto do tipo   VelviTix.Core.ViewModels.Order.NewFulFillmentList
            VelviTix.Core.ViewModels.Order.NewFulFillmentList newFulfillmentBeforeFulfullment = JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.Order.NewFulFillmentList>(jsonFulfilment.OPCAO_ENTREGA);

            // Declared outside the block so the installment step below can read and change the
            // values the block computes.
            decimal? descontoRateado;
            decimal totalPedidoRateado;
            {
                decimal? totalPedido = 0.00M;
                decimal? frete = jsonFulfilment.FRETE ?? 0;
                // Set once any matched product has INDICA_ENTREGA_FUTURA; it decides later whether
                // the prorated discount is subtracted from the total.
                bool FLAG_ENTREGA_FUTURA = false;

                foreach (var fulfillment in newFulfillment.FulfillmentList)
                {
                    // Only fulfillments without DependsOn contribute items, so dependent
                    // fulfillments add nothing to the total.
                    if (string.IsNullOrEmpty(fulfillment.DependsOn))
                    {
                        foreach (KeyValuePair<string, ItemFulfillment> prod in fulfillment.Items)
                        {
                            LOJA_PEDIDO_PRODUTO lojaPedidoProduto = new LOJA_PEDIDO_PRODUTO();
                            Util util = new Util();
                            string separadorProduto = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim());
                            string shwConsultaSKUCompleto = util.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim());
                            string shwSKUComposicao = util.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");
                            // Store parameters pick the lookup: ".F." compares the SKU with the
                            // barcode, otherwise OMS_SKU_COMPOSICAO chooses how the SKU is built
                            // from product, color and size or grade. Every branch also requires
                            // the row's SEQ_ENTREGA to equal this delivery's. A composition value
                            // outside "1" to "4" keeps the empty product created above, which adds
                            // nothing.
                            if (!string.IsNullOrEmpty(shwConsultaSKUCompleto) && shwConsultaSKUCompleto.ToUpper().Trim() == ".F.")
                            {
                                lojaPedidoProduto = produto.FirstOrDefault(x => x.CODIGO_BARRA == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                            }
                            else if (shwSKUComposicao == "1")
                            {
                                // Example with separator "-", PRODUTO "ABC ", COR_PRODUTO "01" and
                                // TAMANHO 3: the key is "ABC-01-3", and composition "3" below
                                // drops the second separator, giving "ABC-013".
                                lojaPedidoProduto = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.TAMANHO.ToString() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                            }
                            else if (shwSKUComposicao == "3")
                            {
                                lojaPedidoProduto = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.TAMANHO.ToString() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                            }
                            else if (shwSKUComposicao == "2")
                            {
                                // Compositions "2" and "4" take the last part of the key from the
                                // GRADE of a PRODUTOS_BARRA row that shares the product's barcode.
                                // A failed try resets to an empty product, so the PRODUTO null
                                // check keeps the search open, and the first match stops any later
                                // replacement.
                                foreach (LOJA_PEDIDO_PRODUTO item2 in produto)
                                {
                                    foreach (PRODUTOS_BARRA itemBarra in listBarra)
                                    {
                                        if (item2.CODIGO_BARRA == itemBarra.CODIGO_BARRA)
                                        {
                                            if (lojaPedidoProduto.PRODUTO == null)
                                            {
                                                LOJA_PEDIDO_PRODUTO produtoAux = produto.FirstOrDefault(x => x.CODIGO_BARRA == itemBarra.CODIGO_BARRA && x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + itemBarra.GRADE.Trim() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                                lojaPedidoProduto = produtoAux != null ? produtoAux : new LOJA_PEDIDO_PRODUTO();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (shwSKUComposicao == "4")
                            {
                                foreach (LOJA_PEDIDO_PRODUTO item2 in produto)
                                {
                                    foreach (PRODUTOS_BARRA itemBarra in listBarra)
                                    {
                                        if (item2.CODIGO_BARRA == itemBarra.CODIGO_BARRA)
                                        {
                                            if (lojaPedidoProduto.PRODUTO == null)
                                            {
                                                LOJA_PEDIDO_PRODUTO produtoAux = produto.FirstOrDefault(x => x.CODIGO_BARRA == itemBarra.CODIGO_BARRA && x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + itemBarra.GRADE.Trim() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                                lojaPedidoProduto = produtoAux != null ? produtoAux : new LOJA_PEDIDO_PRODUTO();
                                            }
                                        }
                                    }
                                }
                            }

                            // Null can only come from the ".F.", "1" and "3" lookups; those SKUs
                            // are skipped instead of being added as zero.
                            if (lojaPedidoProduto == null) continue;
                            if (!FLAG_ENTREGA_FUTURA && lojaPedidoProduto.INDICA_ENTREGA_FUTURA) FLAG_ENTREGA_FUTURA = true;
                            // Adds net price times quantity. Unmatched SKUs under compositions "2"
                            // and "4" give an empty product, which adds nothing.
                            totalPedido = totalPedido + ((lojaPedidoProduto.PRECO_LIQUIDO * lojaPedidoProduto.QTDE) ?? 0);
                        }
                    }
                }
                // Fraction of the whole order carried by this delivery: for example, a 150.00
                // delivery in a 600.00 order gives 0.25, so a descontoReal of 40.00 becomes a
                // prorated discount of 10.00.
                var totalRateado = jsonFulfilment.VALOR_TOTAL / lojaPedido.VALOR_TOTAL;

                //Primeiro rateio: 
                //   desconto = desconto do VALOR_TOTAL do pedido * porcentagem do valor total parcial * Percentual de desconto diferente de 0
                //
                descontoRateado = totalRateado * descontoReal;

                // Positive discounts are cut to three decimals and then rounded to two. For
                // example, 12.34567 becomes 12.345 and then 12.34 under Math.Round's default
                // round-half-to-even. Zero or negative values keep their full precision.
                if (descontoRateado > 0)
                {
                    descontoRateado = Math.Round(Math.Truncate(descontoRateado.Value * 1000) / 1000, 2);
                }

                //Valor Apos Rateio do Desconto
                //    PVenda = PVenda - Rateio do Desconto
                // Devido ao calculo de round pode ficar com a residual a mais ou a menos na última parcela, caso isso aconteça ajustamos com o restante da moeda na ultima rateada.

                totalPedido = totalPedido + frete;
                // Without a future-delivery product the discount is not subtracted. With one,
                // products of 100.00 plus freight of 15.00 minus a discount of 10.00 give 105.00.
                if (!FLAG_ENTREGA_FUTURA)
                {
                    totalPedidoRateado = Math.Round(totalPedido.Value, 2);
                }
                else
                {
                    totalPedidoRateado = Math.Round((decimal)(totalPedido - descontoRateado), 2);
                }
                // These properties are shared with the rest of the class; the last-installment
                // check below compares against TotalPedidoRateado as stored here, before any
                // per-installment scaling. TotalPedido and TotalProduto both receive the sum
                // including freight.
                TotalPedido = totalPedido.Value;
                TotalPedidoRateado = totalPedidoRateado;
                RateioDesconto = descontoRateado.Value;
                TotalProduto = totalPedido.Value;
            }

            // With zero or one installment, the rounded delivery total is returned unscaled.
            if (listLojaVendaParcelas.Count > 1)
            {
                //Ultima RATEADO para ajustar problema de arredondamento
                decimal totalPreUltimaParcela = 0;
                decimal parcelaTotal = 0;
                // Sum of installment values, with null VALOR entries left out; it is the
                // denominator of each installment's share.
                parcelaTotal = listLojaVendaParcelas.Select(x => x.VALOR).Sum().Value;


                if (payments.Count > 0)
                {
                    // Payments already recorded stand for the earlier installments; their amounts,
                    // with null counted as zero, are what the last installment has to complete.
                    totalPreUltimaParcela = 0;
                    foreach (VelviTix.Core.ViewModels.Order.Payment paymentAux in payments)
                    {
                        totalPreUltimaParcela = totalPreUltimaParcela + (paymentAux.Amount ?? 0);
                    }
                }

                //ultima percelado
                for (int i = 0; i < listLojaVendaParcelas.Count; i++)
                {

                    // The installment that matches item on terminal, cash entry, branch and
                    // installment number gets a share proportional to its value. For example,
                    // 315.00 with installments of 189.00 and 126.00 gives 315.00 * 126.00 / 315.00
                    // = 126.00 for the second.
                    if (item.TERMINAL == listLojaVendaParcelas[i].TERMINAL &&
                        item.LANCAMENTO_CAIXA == listLojaVendaParcelas[i].LANCAMENTO_CAIXA &&
                        item.CODIGO_FILIAL == listLojaVendaParcelas[i].CODIGO_FILIAL &&
                        item.PARCELA == listLojaVendaParcelas[i].PARCELA)
                    {
                        decimal TotalPedidoRateadoAux = totalPedidoRateado;
                        totalPedidoRateado = decimal.Round(TotalPedidoRateadoAux * ((item.VALOR / parcelaTotal).Value), 2);
                    }
                    // The residue step runs only on the loop's final pass, and only when there is
                    // exactly one fewer recorded payment than installments, meaning this call
                    // computes the last installment.
                    if (i + 1 == listLojaVendaParcelas.Count && payments.Count() + 1 == listLojaVendaParcelas.Count)
                    {
                        if (TotalPedidoRateado != (totalPreUltimaParcela + totalPedidoRateado))
                        {
                            // Residue between TotalPedidoRateado and the payments already recorded plus
                            // this share. For example, 315.00 - (188.99 + 126.00) = 0.01, which is
                            // added here so the installments add up to the total.
                            decimal valorAjuste = TotalPedidoRateado - (totalPreUltimaParcela + totalPedidoRateado);
                            // After this step the result equals the stored TotalPedidoRateado
                            // minus the payments already recorded.
                            totalPedidoRateado = totalPedidoRateado + valorAjuste;
                        }
                    }
                }
            }
            // Returns this installment's share, or the rounded delivery total when there is at
            // most one installment.
            return totalPedidoRateado;
        }

        /// <summary>
        /// Pega os dados de LojaPedidoProdutoGrade de acordo com o padrao da entrega
        /// </summary>
        /// <param name="produto"></param>
        /// <returns></returns>
        private List<LojaPedidoProdutoGrade> ListaItensProduto(List<LojaPedidoProdutoGrade> produto, LOJA_PEDIDO_ENTREGA jsonFulfilment, List<PRODUTOS_BARRA> listBarra, VelviTix.Core.ViewModels.Order.NewFulFillmentList newFulfillment = null)
        {
            // Collects matching grade rows in item order for fulfillments without DependsOn. A SKU
            // that appears in two fulfillments adds the same row twice, and SKUs with no match are
            // left out.
            List<LojaPedidoProdutoGrade> listValue = new List<LojaPedidoProdutoGrade>();
            Util util = new Util();
            // transforma o campo de entega em ojeto do tipo   VelviTix.Core.ViewModels.Order.NewFulFillmentList
            VelviTix.Core.ViewModels.Order.NewFulFillmentList newFulfillmentBeforeFulfullment = JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.Order.NewFulFillmentList>(jsonFulfilment.OPCAO_ENTREGA);
            // The same store parameters as in CalculoRateio, read once per call here rather than
            // once per item.
            string separadorProduto = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim());
            string shwConsultaSKUCompleto = util.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim());
            string shwSKUComposicao = util.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");
            // newFulfillment defaults to null but must be supplied, because this loop reads its
            // FulfillmentList.
            foreach (var fulfillment in newFulfillment.FulfillmentList)
            {
                if (string.IsNullOrEmpty(fulfillment.DependsOn))
                {
                    foreach (KeyValuePair<string, ItemFulfillment> prod in fulfillment.Items)
                    {
                        // Unlike CalculoRateio, the barcode, "1" and "3" lookups here ignore
                        // SEQ_ENTREGA; only "2" and the fallback branch filter on this delivery's
                        // SEQ_ENTREGA.
                        if (!string.IsNullOrEmpty(shwConsultaSKUCompleto) && shwConsultaSKUCompleto.ToUpper().Trim() == ".F.")
                        {
                            LojaPedidoProdutoGrade item = produto.FirstOrDefault(x => x.CODIGO_BARRA == prod.Value.Sku);
                            if (item != null)
                            {
                                listValue.Add(item);
                            }
                        }
                        else
                        {
                            LojaPedidoProdutoGrade item = new LojaPedidoProdutoGrade();
                            if (shwSKUComposicao == "1")
                            {
                                item = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.TAMANHO.ToString() == prod.Value.Sku);
                                if (item != null)
                                {
                                    listValue.Add(item);
                                }
                            }
                            else if (shwSKUComposicao == "3")
                            {
                                item = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.TAMANHO.ToString() == prod.Value.Sku);
                                if (item != null)
                                {
                                    listValue.Add(item);
                                }
                            }
                            else if (shwSKUComposicao == "2")
                            {
                                item = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.GRADE.Trim() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                if (item != null)
                                {
                                    listValue.Add(item);
                                }
                            }
                            else
                            {
                                // Any composition value other than "1", "2" or "3", including "4",
                                // builds product, separator, color and GRADE with no second
                                // separator, for example "ABC-01M" for grade "M".
                                item = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.GRADE.Trim() == prod.Value.Sku && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                if (item != null)
                                {
                                    listValue.Add(item);
                                }
                            }

                        }

                    }
                }
            }
            return listValue;
        }

        /// <summary>
        /// Busca a quantidade do item pesquisando pelo Sku, caso não exista, retorna ZERO
        /// </summary>
        /// <param name="itemFulfilment"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        public int GetQuantityFromItemFulfillment(List<ItemFulfillment> itemFulfilment, string sku)
        {
            // The first item whose Sku is exactly equal wins, comparing ordinally and
            // case-sensitively; later duplicates are ignored.
            ItemFulfillment itemfullfillment = itemFulfilment.FirstOrDefault(x => x.Sku == sku);
            if (itemfullfillment != null) return itemfullfillment.Quantity;
            return 0;
        }


        /// <summary>
        /// Cria uma lista de item do fulfillment Campos adicionais
        /// </summary>
        /// <param name="listaItens"></param>
        /// <returns></returns>
        public List<ItemFulfillment> NovaListaFulfillment(List<Item> listaItens, List<ItemFulfillment> listaIntensFulfillment, List<LojaPedidoProdutoGrade> ListaItensPedidoProduto)
        {
            List<ItemFulfillment> listreturn = new List<ItemFulfillment>();

            // The output keeps the order and quantities of listaIntensFulfillment. The other data
            // come from the order item with the same Sku and from the grade row whose trimmed
            // barcode equals that item's Gtin.
            foreach (ItemFulfillment item in listaIntensFulfillment)
            {
                Item dadosItem = listaItens.FirstOrDefault(x => x.Sku == item.Sku);

                // Neither lookup is checked for null, so every fulfillment SKU needs a matching
                // order item and every such item's Gtin needs a matching grade row; otherwise a
                // NullReferenceException is thrown.
                LojaPedidoProdutoGrade lojaPedidoProdutoGrade = ListaItensPedidoProduto.FirstOrDefault(lst => lst.CODIGO_BARRA.Trim() == dadosItem.Gtin);
                ItemFulfillment itemFulfillment2 = new ItemFulfillment();

                itemFulfillment2.Quantity = item.Quantity;
                itemFulfillment2.Sku = dadosItem.Sku;
                // The gift quantity is used only when EMBRULHA_PRESENTE is true; a null
                // QTDE_EMBALAGEM_PRESENTE gives 0.00.
                itemFulfillment2.giftPackage = lojaPedidoProdutoGrade.EMBRULHA_PRESENTE != null && lojaPedidoProdutoGrade.EMBRULHA_PRESENTE == true ? (lojaPedidoProdutoGrade.QTDE_EMBALAGEM_PRESENTE != null ? ((decimal)lojaPedidoProdutoGrade.QTDE_EMBALAGEM_PRESENTE) : (0.00m)) : (0.00m);
                // This test is != false, so a null EMBRULHA_PRESENTE still takes OUTRAS_DESPESAS
                // as the price while the quantity above stays 0.00.
                itemFulfillment2.giftPackagePrice = lojaPedidoProdutoGrade.EMBRULHA_PRESENTE != false ? (lojaPedidoProdutoGrade.OUTRAS_DESPESAS ?? 0.00m) : 0.00m;

                // The attributes are copied field by field onto the new item's
                // extensionAttributes, so that object has to be non-null on a freshly constructed
                // ItemFulfillment.
                itemFulfillment2.extensionAttributes.GiftWrap = dadosItem.ExtensionAttributes.GiftWrap;
                itemFulfillment2.extensionAttributes.Salesman = dadosItem.ExtensionAttributes.Salesman;
                itemFulfillment2.extensionAttributes.PromotionalItem = dadosItem.ExtensionAttributes.PromotionalItem;
                itemFulfillment2.extensionAttributes.CustomizationText = dadosItem.ExtensionAttributes.CustomizationText;
                itemFulfillment2.extensionAttributes.fabricPrintingTemplateURL = dadosItem.ExtensionAttributes.fabricPrintingTemplateURL;
                itemFulfillment2.extensionAttributes.fabricPrintingCost = dadosItem.ExtensionAttributes.fabricPrintingCost;
                itemFulfillment2.extensionAttributes.hasCustomPrinting = dadosItem.ExtensionAttributes.hasCustomPrinting;
                itemFulfillment2.extensionAttributes.printingTypeData = dadosItem.ExtensionAttributes.printingTypeData;

                listreturn.Add(itemFulfillment2);

            }
            return listreturn;
        }

        /// <summary>
        /// Pega todos os fulffillmentsId de um determinado pedido da loja
        /// </summary>
        /// <param name="pedido"></param>
        /// <returns></returns>
        public List<CancelReserva> GetFulffilmentID(int pedido)
        {
            // Passes the order number to the base class and returns its list as is.
            return base.GetFulfilmentIdPartial(pedido);
        }
    }
}
