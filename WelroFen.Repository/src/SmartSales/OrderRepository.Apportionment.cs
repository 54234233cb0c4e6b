/*
 * Works out how much of an order's value falls on one delivery and one instalment, and provides
 * lookups for matching order lines, country names and payment types. CalculoRateio reads the
 * delivery's fulfilment JSON and matches each fulfilled SKU to an order product line, using store
 * parameters that set the SKU layout. It sums price times quantity plus freight, and takes off a
 * proportional share of the discount only when a matched line is marked for future delivery. It
 * writes these totals to the class's TotalPedido, TotalPedidoRateado, RateioDesconto and
 * TotalProduto members before splitting the result across instalments. ListaItensProduto repeats
 * the SKU matching to collect rows, and GetListPaymentTypes builds the list that GetPaymentType
 * searches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Schema;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.Order;
using WelroFen.DataAccess;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        private decimal CalculoRateio(LOJA_VENDA_PARCELAS item, LOJA_PEDIDO lojaPedido, LOJA_PEDIDO_ENTREGA jsonFulfilment
                                        , List<LOJA_PEDIDO_PRODUTO> produto, decimal descontoReal, List<LOJA_VENDA_PARCELAS> listLojaVendaParcelas,
                                        ref decimal somadescontorateio, List<Payment> payments, List<PRODUTOS_BARRA> listBarra)
        {
            // Each string from GetStringPartial is one fulfilment JSON document for this delivery.
            // All of them are deserialized before any totals are computed, so a malformed string
            // throws here and none of the member totals are set.
            List<string> listFulfillments = GetStringPartial(jsonFulfilment.PEDIDO, jsonFulfilment.ID_PEDIDO_ORIGEM);
            List<Fulfillment> fulFillments = new List<Fulfillment>();

            foreach (var item2 in listFulfillments)
            {
                var data = JsonConvert.DeserializeObject<Fulfillment>(item2);
                fulFillments.Add(data);
            }

            decimal? totalRateio = 0;
            decimal? totalProduto = 0;
            decimal? frete = jsonFulfilment.FRETE ?? 0;
            // Set once any matched line has INDICA_ENTREGA_FUTURA; it decides whether the discount
            // share is subtracted from the final value.
            bool PedidoFuturo = false;

            foreach (var produtos in fulFillments)
            {
                foreach (var prod in produtos.Items)
                {
                    // Starts as an empty row rather than null so the PRODUTO checks in layouts 2
                    // and 4 can run. With a layout value outside 1 to 4 it stays empty and the
                    // item counts as zero.
                    LOJA_PEDIDO_PRODUTO itemProduto = new LOJA_PEDIDO_PRODUTO();
                    var utilNovo = new Util();

                    // The separator and SKU layout are read from store parameters for the current
                    // branch, and OMS_SKU_COMPOSICAO defaults to "1" when unset. Example with
                    // separator "-": product "ABC", colour "01" and size 3 give "ABC-01-3" in
                    // layout 1 and "ABC-013" in layout 3.
                    var separadorProduto = utilNovo.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    string OMS_CONSULTA_SKU = utilNovo.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

                    string itemSKU = utilNovo.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");


                    // A value of ".F." for OMS_CONSULTA_SKU matches SkuId directly against the
                    // barcode and takes precedence over the layout setting.
                    if(!string.IsNullOrEmpty(OMS_CONSULTA_SKU) && OMS_CONSULTA_SKU.ToUpper().Trim() == ".F.")
                    {
                        itemProduto = produto.FirstOrDefault(x => x.CODIGO_BARRA == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                    }
                    else if(itemSKU == "1")
                    {
                        itemProduto = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.TAMANHO.ToString() == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                    }
                    else if (itemSKU == "3")
                    {
                        itemProduto = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.TAMANHO.ToString() == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                    }
                    else if(itemSKU == "2")
                    {
                        // Layouts 2 and 4 take the size part from the barcode table's GRADE
                        // instead of TAMANHO. A null PRODUTO means no match yet, so once a row
                        // with a PRODUTO is found, later barcodes no longer replace it.
                        foreach (var item2 in produto)
                        {
                            foreach (var itemBarra in listBarra)
                            {
                                if (item2.CODIGO_BARRA == itemBarra.CODIGO_BARRA && itemProduto.PRODUTO == null)
                                {
                                    var itemProdutoReserva2 = produto.FirstOrDefault(x => x.CODIGO_BARRA == itemBarra.CODIGO_BARRA && x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + itemBarra.GRADE.Trim() == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                    itemProduto = itemProdutoReserva2 != null ? itemProdutoReserva2 : new LOJA_PEDIDO_PRODUTO();
                                }                               
                                                             
                            }
                        }
                    }
                    else if(itemSKU == "4")
                    {
                        foreach (var item2 in produto)
                        {
                            foreach (var itemBarra in listBarra)
                            {
                                if (item2.CODIGO_BARRA == itemBarra.CODIGO_BARRA && itemProduto.PRODUTO == null)
                                {
                                    // Same as layout 2, but with no separator between colour and
                                    // grade.
                                    var itemProdutoReserva2 = produto.FirstOrDefault(x => x.CODIGO_BARRA == itemBarra.CODIGO_BARRA && x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() +  itemBarra.GRADE.Trim() == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                                    itemProduto = itemProdutoReserva2 != null ? itemProdutoReserva2 : new LOJA_PEDIDO_PRODUTO();
                                }

                            }
                        }
                    }
                  


                    if (itemProduto == null)
                        continue;

                    if (PedidoFuturo == false && itemProduto.INDICA_ENTREGA_FUTURA)
                        PedidoFuturo = true;

                    // When no line matches, a null itemProduto from FirstOrDefault is skipped, and
                    // an empty row with null price and quantity adds nothing to the running total.
                    totalProduto = totalProduto + (itemProduto.PRECO_LIQUIDO * itemProduto.QTDE ?? 0);
                }
            }

            // The delivery's share of the order value decides its share of the discount. Example:
            // a delivery of 60 in an order total of 200 with discount 10 gives percent 0.3 and a
            // share of 3. An order total of zero throws DivideByZeroException.
            var percent = jsonFulfilment.VALOR_TOTAL / lojaPedido.VALOR_TOTAL;
            totalRateio = percent * descontoReal;

            if (totalRateio > 0)
            {
                // Truncates the share to three decimals through its text form, which assumes the
                // current culture writes a comma as the decimal separator. It then rounds to two
                // decimals with Math.Round's default banker's rounding. Example: 12.34567 becomes
                // "12,345", then 12.345, then 12.34.
                string[] firstSplitRedondo = totalRateio.ToString().Split(new[] { "," }, StringSplitOptions.None);
                string casasDecimais = (firstSplitRedondo.Length > 1 ? firstSplitRedondo[1] : string.Empty).PadRight(3, '0');
                totalRateio = Math.Round(Convert.ToDecimal(firstSplitRedondo[0] + "," + casasDecimais.Substring(0, 3)), 2);
            }

            // Freight is added to the matched line total. The discount share is only taken off
            // when the delivery has future-delivery lines; otherwise the undiscounted total is
            // used.
            var totalSemRateiro = totalProduto + frete;
            
            decimal totalValorFinal = 0;
            if (!PedidoFuturo)
            {
                totalValorFinal = Math.Round(totalSemRateiro.Value, 2);
            }
            else
            {
                var calculo = totalSemRateiro - totalRateio;
                totalValorFinal = Math.Round(calculo.Value, 2);
            }

            // TotalPedido and TotalProduto both receive the undiscounted total. TotalPedidoRateado
            // keeps the value before the instalment split, and the last-instalment adjustment
            // below compares against it.
            TotalPedido = totalSemRateiro.Value;
            TotalPedidoRateado = totalValorFinal;
            RateioDesconto = totalRateio.Value;
            TotalProduto = totalSemRateiro.Value;


            //quando pagamento maior do que 1, testar o rateio
            if (listLojaVendaParcelas.Count > 1)
            {
                decimal totalSepPay = 0;
                // Sum of all instalment values, used as the denominator for this instalment's
                // share; a sum of zero makes the division below throw.
                var value = listLojaVendaParcelas.Select(x => x.VALOR)
                .Sum(item1 => item1);

                decimal somaTotalParcelas = value.Value;

                if (payments.Count > 0)
                {
                    totalSepPay = 0;
                    // Adds up what the payments already record as paid; only the last-instalment
                    // adjustment uses this.
                    foreach (var item3 in payments)
                    {
                        totalSepPay = totalSepPay + item3.Balance.Paid.Amount;
                    }
                }

                for (int index = 0; index < listLojaVendaParcelas.Count; index++)
                {
                    // An instalment is identified by terminal, cash entry, branch and instalment
                    // number together. When the list entry is the one being computed, the final
                    // value is scaled by its share of the instalment sum. Example: final value 100
                    // and this instalment 40 of a sum of 120 give 33.33.
                    if (item.TERMINAL == listLojaVendaParcelas[index].TERMINAL && item.LANCAMENTO_CAIXA == listLojaVendaParcelas[index].LANCAMENTO_CAIXA &&
                        item.CODIGO_FILIAL == listLojaVendaParcelas[index].CODIGO_FILIAL && item.PARCELA == listLojaVendaParcelas[index].PARCELA)
                    {
                        var valorRateio = totalValorFinal;
                        var itemParcela = item.VALOR;
                        var totalParcelas = somaTotalParcelas;
                        var calcPercent = itemParcela / totalParcelas;
                        totalValorFinal = decimal.Round(valorRateio * calcPercent.Value, 2);
                    }

                    // On the last instalment, and only when exactly one instalment has no entry in
                    // payments, the value is adjusted so that the amounts already paid plus this
                    // one equal TotalPedidoRateado. This absorbs rounding differences from the
                    // proportional split. Example: TotalPedidoRateado 100, already paid 66.67, computed
                    // 33.32, so 0.01 is added.
                    if ((index + 1) == listLojaVendaParcelas.Count && (payments.Count + 1) == listLojaVendaParcelas.Count)
                    {
                        if (TotalPedidoRateado != (totalSepPay + totalValorFinal))
                        {
                            var calPag = TotalPedidoRateado - (totalSepPay + totalValorFinal);

                            totalValorFinal = totalValorFinal + calPag;
                        }
                    }

                }
            }


            // With one instalment or none, this is the rounded delivery value unchanged.
            return totalValorFinal;
        }


        /// <summary>
        /// Returns the product rows matched by each fulfilment item's SkuId, in fulfilment item
        /// order, using the same parameters as CalculoRateio but read only once. Unmatched items
        /// are skipped, and a row matched by several items is added once per item. Unlike
        /// CalculoRateio, the barcode mode and layouts 1 and 3 ignore SEQ_ENTREGA. Layout 2 and
        /// every other value read GRADE from the row itself, and any value other than 1, 2 or 3
        /// uses the form with no separator before the grade.
        /// </summary>
        private List<LojaPedidoProdutoGrade> ListaItensProduto(List<LojaPedidoProdutoGrade> produto,
            LOJA_PEDIDO_ENTREGA jsonFulfilment, List<PRODUTOS_BARRA> listBarra, List<Fulfillment> fulFillments)
        {
            List<LojaPedidoProdutoGrade> list = new List<LojaPedidoProdutoGrade>();

            var utilNovo = new Util();

            var separadorProduto = utilNovo.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
            string OMS_CONSULTA_SKU = utilNovo.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
            string itemSKU = utilNovo.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", utilNovo.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");

            foreach (var produtos in fulFillments)
            {
                foreach (var prod in produtos.Items)
                {

                    if (!string.IsNullOrEmpty(OMS_CONSULTA_SKU) && OMS_CONSULTA_SKU.ToUpper().Trim() == ".F.")
                    {
                        LojaPedidoProdutoGrade itemProdutoS = produto.FirstOrDefault(x => x.CODIGO_BARRA == prod.SkuId);

                        if (itemProdutoS != null)
                        {
                            list.Add(itemProdutoS);
                        }
                    }
                    else
                    {
                        LojaPedidoProdutoGrade itemProdutoS = new LojaPedidoProdutoGrade();

                        if (itemSKU == "1")
                        {
                            itemProdutoS = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.TAMANHO.ToString() == prod.SkuId);
                            if (itemProdutoS != null)
                                list.Add(itemProdutoS);
                        }
                        else if (itemSKU == "3")
                        {
                            itemProdutoS = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.TAMANHO.ToString() == prod.SkuId);
                            if (itemProdutoS != null)
                                list.Add(itemProdutoS);
                        }
                        else if (itemSKU == "2")
                        {
                            itemProdutoS = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + separadorProduto + x.GRADE.Trim() == prod.SkuId
                            && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                            if (itemProdutoS != null)
                                list.Add(itemProdutoS);
                        }
                        else
                        {
                            itemProdutoS = produto.FirstOrDefault(x => x.PRODUTO.Trim() + separadorProduto + x.COR_PRODUTO.Trim() + x.GRADE.Trim() == prod.SkuId && x.SEQ_ENTREGA == jsonFulfilment.SEQ_ENTREGA);
                            if (itemProdutoS != null)
                                list.Add(itemProdutoS);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Delegates to GetFulfilmentIdPartial and returns its list for the given order number.
        /// </summary>
        public List<CancelReserva> GetFulffilmentID(int pedido)
        {
            List<CancelReserva> list = new List<CancelReserva>();
            list = GetFulfilmentIdPartial(pedido);
            return list;
        }

        /// <summary>
        /// Maps a country abbreviation to a name, trying a fixed set of case-sensitive codes first
        /// and then the country table. sigla must not be null.
        /// </summary>
        public string GetNomePais(string sigla)
        {
            string strPais = string.Empty;

            if (string.IsNullOrEmpty(strPais))
            {
                if (sigla.Equals("BR"))
                {
                    strPais = "BRASIL";
                }
                else if (sigla.Equals("AR"))
                {
                    strPais = "ARGENTINA";
                }
                else if (sigla.Equals("CL"))
                {
                    strPais = "CHILE";
                }
                else if (sigla.Equals("PAR"))
                {
                    strPais = "PARAGUAI";
                }
                else if (sigla.Equals("UY"))
                {
                    strPais = "URUGUAI";
                }
            }

            if (string.IsNullOrEmpty(strPais))
            {
                DataTable dtPais = new DataTable();
                string sql = @"SELECT LTRIM(RTRIM(DESC_PAIS)) AS DESC_PAIS FROM LCF_LX_PAIS ORDER BY DESC_PAIS;";

                using (SqlConnection cn = new SqlConnection(ConnectionString))
                {
                    cn.Open();
                    using (SqlDataAdapter da = new SqlDataAdapter(sql, cn))
                    {
                        da.Fill(dtPais);
                    }
                }

                // Rows come sorted by name and each match overwrites the previous one, so the
                // alphabetically last name starting with the upper-cased code wins. A lowercase
                // "br" misses the fixed codes but matches here as "BR". With no match the result
                // stays empty.
                foreach (DataRow rowPais in dtPais.Rows)
                {
                    if (rowPais["DESC_PAIS"].ToString().StartsWith(sigla.ToUpper()))
                    {
                        strPais = rowPais["DESC_PAIS"].ToString().Trim();
                    }
                }
            }

            return strPais;
        }

        /// <summary>
        /// Links a single payment character to a payment type name. Padrao is 1 for built-in
        /// entries and 0 for entries read from the store parameter.
        /// </summary>
        internal class PaymentType
        {
            public int Id { get; set; }
            public string PgtoCaracter { get; set; }
            public string PgtoOMS { get; set; }
            public int Padrao { get; set; }
        }

        private List<PaymentType> GetListPaymentTypes(string codigoFilial)
        {
            List<PaymentType> ListPaymentTypes = new List<PaymentType>
            {
                new PaymentType{Id = 1, PgtoCaracter = "I", PgtoOMS = "CREDIT_CARD", Padrao = 1 },
                new PaymentType{Id = 2, PgtoCaracter = "A", PgtoOMS = "CREDIT_CARD", Padrao = 1 },
                new PaymentType{Id = 3, PgtoCaracter = "K", PgtoOMS = "DEBIT_CARD", Padrao = 1 },
                new PaymentType{Id = 4, PgtoCaracter = "E", PgtoOMS = "DEBIT_CARD", Padrao = 1 },
                new PaymentType{Id = 5, PgtoCaracter = "D", PgtoOMS = "CASH", Padrao = 1 },
                new PaymentType{Id = 6, PgtoCaracter = "C", PgtoOMS = "CHECK", Padrao = 1 },
                new PaymentType{Id = 7, PgtoCaracter = "P", PgtoOMS = "CHECK", Padrao = 1 },
                new PaymentType{Id = 8, PgtoCaracter = "V", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1 },
                new PaymentType{Id = 9, PgtoCaracter = ">", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1 },
                new PaymentType{Id = 10, PgtoCaracter = "@", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1 }
            };

            // Extra mappings come as pairs such as "X=NAME" separated by "|". Pairs missing either
            // side are skipped, and anything after a second "=" is ignored. New entries are
            // numbered on from 11.
            string OMS_SHW_TIPOS_PAGAMENTOS = util.DbGetFxParametroLojaValue("OMS_SHW_TIPOS_PAGAMENTOS", codigoFilial, "");

            if (!string.IsNullOrEmpty(OMS_SHW_TIPOS_PAGAMENTOS))
            {
                string[] tipos = OMS_SHW_TIPOS_PAGAMENTOS.Split('|');

                for (int i = 0; i <= tipos.Length - 1; i++)
                {
                    string[] itens = tipos[i].Split('=');

                    if (itens.Length > 1 && !string.IsNullOrEmpty(itens[0]) && !string.IsNullOrEmpty(itens[1]))
                    {
                        ListPaymentTypes.Add(
                            new PaymentType
                            {
                                Id = ListPaymentTypes.Count + 1,
                                PgtoCaracter = itens[0],
                                PgtoOMS = itens[1],
                                Padrao = 0
                            }
                        );
                    }
                }
            }

            // Sorting by Padrao puts parameter entries before built-ins. Because GetPaymentType
            // takes the first match, a configured character overrides a built-in one. Example:
            // "D=OTHER" makes GetPaymentType return "OTHER" for "D" instead of "CASH".
            var PaymentType = ListPaymentTypes.OrderBy(p => p.Padrao).ThenBy(p => p.PgtoCaracter).ToList();

            return PaymentType;
        }

        private string GetPaymentType(List<PaymentType> ListPayments, string PgtoCaracter)
        {
            // Matches the character case-sensitively and returns an empty string when no entry has
            // it.
            var tpDocumento = ListPayments.Find(x => string.Equals(x.PgtoCaracter, PgtoCaracter, StringComparison.InvariantCulture));
            if (tpDocumento == null)
            {
                return "";
            }

            return tpDocumento.PgtoOMS;
        }
    }
}
