/*
 * Turns an e-commerce fulfillment, or a list of connector rows, into LOJA_PEDIDO_PRODUTO item
 * rows, and checks each fulfillment row before returning it. For fulfillments,
 * CreateLojaPedidoProduto first resolves every SKU to a PRODUTOS_BARRA row. It then fetches fiscal
 * data through the LX_LJ_INFO_PRODUTO or LX_LJ_DETALHE_PRODUTO database functions. It also derives
 * the per-unit gift-package value, discount and net price from the fulfillment totals, using
 * rounded totals when the fulfillment reports a rounding difference. AjustaDiffPedido takes such a
 * list plus caller-supplied totals and splits one row so that a single unit carries the cent
 * difference against the fulfillment totals. Failures are logged through LogCustomException with a
 * numeric code and rethrown.
 */
using VelviTix.Core.ViewModels.Conector;
using VelviTix.Core.ViewModels.Order;
using Item = WelroFen.Core.ViewModels.Order.Item;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using VelviTix.Core.ViewModels.Produtos;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository
{
    /// <summary>
    /// Holds no fields: every method creates its own Util or database context, so an instance keeps
    /// nothing between calls.
    /// </summary>
    public class LojaPedidoProdutoRepository
    {
        /// <summary>
        /// Builds one row per fulfillment item with a non-zero quantity, in the order of
        /// fulfillment.ItemsT. The branch from GetCodigoNomeFilial supplies CODIGO_FILIAL_ORIGEM
        /// and the price table parameter for the fiscal lookup. Any exception from a lookup or from
        /// ValidLojaPedidoProduto is logged with code 1030 and rethrown, so the caller gets either
        /// every row or none.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> CreateLojaPedidoProduto(Fulfillment fulfillment, LOJA_PEDIDO pedido)
        {
            Util resources = null;
            List<LOJA_PEDIDO_PRODUTO> listaProdutos = null;
            // Counts only rows actually added, so ITEM numbers run without gaps when zero-quantity
            // items are skipped; for example, quantities 2, 0, 1 give ITEM 1 and 2.
            int item = 0;
            Filial filial = null;

            try
            {
                resources = new Util();
                listaProdutos = new List<LOJA_PEDIDO_PRODUTO>();
                // The branch is read once and reused for every item in the loop.
                filial = resources.GetCodigoNomeFilial();

                foreach (var itemFulfillment in fulfillment.ItemsT)
                {
                    // Only zero is skipped here; a negative quantity still builds a row, which
                    // ValidLojaPedidoProduto then rejects, aborting the whole call.
                    if (itemFulfillment.Quantity != 0)
                    {
                        // Turns the SKU into barcode, product, color and size; an unknown SKU
                        // throws from GetInfoProdutos.
                        var produtoBarra = GetInfoProdutos(itemFulfillment.Sku);

                        LOJA_PEDIDO_PRODUTO lojaPedidoProduto = new LOJA_PEDIDO_PRODUTO();
                        // Fiscal data is looked up by the resolved barcode, with the price table
                        // read from the store parameter CODIGO_TAB_PRECO for this branch.
                        var infoProduto = GetLxLjInfoProduto(produtoBarra.CodBarra, resources.DbGetFxParametroLojaValue("CODIGO_TAB_PRECO", filial.COD_FILIAL, ""), filial.COD_FILIAL);
                        // Per-unit gift-package value: it is added into the net price computed
                        // below and also stored alone in OUTRAS_DESPESAS, so PRECO_LIQUIDO already
                        // includes the package cost.
                        var packageValueItem = GetPackageValueItem(fulfillment, itemFulfillment.Sku);
                        var descontProduto = GetDescontProduto(fulfillment, itemFulfillment.Sku);
                        var priceProdutoWithDescont = GetPriceProdutoWithDescont(fulfillment, itemFulfillment.Sku, packageValueItem);

                        lojaPedidoProduto.CODIGO_FILIAL_ORIGEM = filial.COD_FILIAL;
                        // PEDIDO is fixed at 1 for every row; only ITEM tells rows apart in the
                        // returned list.
                        lojaPedidoProduto.PEDIDO = 1;
                        lojaPedidoProduto.ITEM = 1 + item;
                        lojaPedidoProduto.ID_VENDEDOR = 0;
                        lojaPedidoProduto.CODIGO_BARRA = produtoBarra.CodBarra;
                        lojaPedidoProduto.PRODUTO = produtoBarra.Produto;
                        lojaPedidoProduto.COR_PRODUTO = produtoBarra.Cor;
                        lojaPedidoProduto.TAMANHO = produtoBarra.Tamanho;
                        lojaPedidoProduto.QTDE = itemFulfillment.Quantity;
                        lojaPedidoProduto.QTDE_VENDA = 0;
                        // The full quantity goes into QTDE_TERCEIRO while QTDE_VENDA stays 0;
                        // AjustaDiffPedido keeps QTDE_TERCEIRO equal to QTDE when it splits rows.
                        lojaPedidoProduto.QTDE_TERCEIRO = itemFulfillment.Quantity;
                        lojaPedidoProduto.QTDE_DEVOLVIDA = 0;
                        lojaPedidoProduto.PRECO_LIQUIDO = priceProdutoWithDescont;
                        lojaPedidoProduto.DESCONTO_ITEM = descontProduto;
                        lojaPedidoProduto.CANCELADO = false;
                        lojaPedidoProduto.INDICA_ENTREGA_FUTURA = false;
                        lojaPedidoProduto.DATA_ENTREGA = null;
                        lojaPedidoProduto.DATA_INCLUSAO = resources.getDateDb();
                        lojaPedidoProduto.INDICA_ITEM_ECOMMERCE = false;
                        lojaPedidoProduto.DESCR_PRODUTO = infoProduto.DESC_PROD_NF.Trim();
                        // UNIDADE must be at least three characters long, or Substring throws and
                        // the whole call fails; longer values are cut to their first three
                        // characters and then trimmed.
                        lojaPedidoProduto.UNIDADE = infoProduto.UNIDADE.Substring(0, 3).Trim();
                        lojaPedidoProduto.SITUACAO_TRIBUTARIA = infoProduto.SITUACAO_TRIBUTARIA;
                        // A missing ICMS aliquot is stored as -3, which lies inside the -5 to 100
                        // range that ValidLojaPedidoProduto accepts.
                        lojaPedidoProduto.ALIQUOTA = !infoProduto.ATIQUOTA_ICMS.HasValue ? -3 : infoProduto.ATIQUOTA_ICMS.Value;
                        lojaPedidoProduto.DECIMAIS_QTDE = 0;
                        lojaPedidoProduto.DECIMAIS_PREC_UNIT = 2;
                        lojaPedidoProduto.LX_HASH = null;
                        // Gift wrapping and one gift ticket are flagged whenever the item has a
                        // positive per-unit package value, the same value already held in
                        // packageValueItem.
                        lojaPedidoProduto.EMBRULHA_PRESENTE = GetPackageValueItem(fulfillment, itemFulfillment.Sku) > 0 ?
                                                                    true : false;
                        lojaPedidoProduto.QTD_TICKET_PRESENTE =
                            GetPackageValueItem(fulfillment, itemFulfillment.Sku) > 0 ? 1 : 0;
                        lojaPedidoProduto.OUTRAS_DESPESAS = packageValueItem;
                        // DADOS_ADICIONAIS holds a small JSON object with the item's image, or an
                        // empty string when no order item has this SKU.
                        lojaPedidoProduto.DADOS_ADICIONAIS = GetImageSku(fulfillment, itemFulfillment.Sku);

                        // PRIZE items are marked with TIPO_BONIFICACAO 1; their net price may fall
                        // back to the order item price in GetPriceProdutoWithDescont.
                        if (itemFulfillment.acquisitionType == "PRIZE")
                        {
                            lojaPedidoProduto.TIPO_BONIFICACAO = 1;
                        }

                        // Validation runs before the row is added; the first failing rule throws
                        // into the catch below, and the rows built so far are discarded.
                        ValidLojaPedidoProduto(lojaPedidoProduto, fulfillment, itemFulfillment.Sku);
                        listaProdutos.Add(lojaPedidoProduto);
                        item = item + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // The fulfillment's ToString text is logged with code 1030 before the exception is
                // rethrown.
                new LogCustomException(
                    1030,
                    "CreateLojaPedidoProduto",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    fulfillment.ToString(),
                    string.Empty,
                    ex.StackTrace,
                    ex.Message);

                throw ex;
            }

            return listaProdutos;
        }

        /// <summary>
        /// Copies connector rows into LOJA_PEDIDO_PRODUTO without any product or fiscal lookup and
        /// without ValidLojaPedidoProduto, so values are taken as given. Every input row becomes
        /// one row, including zero quantities, numbered ITEM 1..n in input order. Errors are logged
        /// with code 1030 and rethrown.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> CreateLojaPedidoProdutoConector(List<PedidoProdutoConector> listLojaConectorPedidoProduto)
        {
            Util resources = null;
            List<LOJA_PEDIDO_PRODUTO> listaProdutos = null;
            int item = 0;
            Filial filial = null;

            try
            {
                resources = new Util();
                listaProdutos = new List<LOJA_PEDIDO_PRODUTO>();
                filial = resources.GetCodigoNomeFilial();

                foreach (var itemFulfillment in listLojaConectorPedidoProduto)
                {
                    LOJA_PEDIDO_PRODUTO lojaPedidoProduto = new LOJA_PEDIDO_PRODUTO();

                    // Nullable amounts from the connector default to 0 when absent; for example, a
                    // row with no DESCONTO_ITEM gets a discount of 0.
                    decimal outrasdespesa = 0;
                    decimal itemdesconto = 0;
                    decimal precoliquido = 0;

                    if (itemFulfillment.OUTRAS_DESPESAS.HasValue)
                    {
                        outrasdespesa = itemFulfillment.OUTRAS_DESPESAS.Value;
                    }

                    if (itemFulfillment.DESCONTO_ITEM.HasValue)
                    {
                        itemdesconto = itemFulfillment.DESCONTO_ITEM.Value;
                    }

                    if (itemFulfillment.PRECO_LIQUIDO.HasValue)
                    {
                        precoliquido = itemFulfillment.PRECO_LIQUIDO.Value;
                    }

                    lojaPedidoProduto.CODIGO_FILIAL_ORIGEM = filial.COD_FILIAL;
                    lojaPedidoProduto.PEDIDO = 1;
                    lojaPedidoProduto.ITEM = 1 + item;
                    lojaPedidoProduto.ID_VENDEDOR = 0;
                    lojaPedidoProduto.CODIGO_BARRA = itemFulfillment.CODIGO_BARRA;
                    lojaPedidoProduto.PRODUTO = itemFulfillment.PRODUTO;
                    lojaPedidoProduto.COR_PRODUTO = itemFulfillment.COR_PRODUTO;
                    lojaPedidoProduto.TAMANHO = itemFulfillment.TAMANHO;
                    lojaPedidoProduto.QTDE = itemFulfillment.QTDE;
                    lojaPedidoProduto.QTDE_VENDA = 0;
                    lojaPedidoProduto.QTDE_TERCEIRO = itemFulfillment.QTDE;
                    lojaPedidoProduto.QTDE_DEVOLVIDA = 0;
                    lojaPedidoProduto.PRECO_LIQUIDO = precoliquido;
                    lojaPedidoProduto.DESCONTO_ITEM = itemdesconto;
                    lojaPedidoProduto.CANCELADO = false;
                    lojaPedidoProduto.INDICA_ENTREGA_FUTURA = false;
                    lojaPedidoProduto.DATA_ENTREGA = null;
                    lojaPedidoProduto.DATA_INCLUSAO = resources.getDateDb();
                    lojaPedidoProduto.INDICA_ITEM_ECOMMERCE = false;
                    lojaPedidoProduto.DESCR_PRODUTO = itemFulfillment.DESCR_PRODUTO;
                    lojaPedidoProduto.UNIDADE = itemFulfillment.UNIDADE;
                    lojaPedidoProduto.SITUACAO_TRIBUTARIA = itemFulfillment.SITUACAO_TRIBUTARIA;
                    lojaPedidoProduto.ALIQUOTA = itemFulfillment.ALIQUOTA;
                    lojaPedidoProduto.DECIMAIS_QTDE = 0;
                    lojaPedidoProduto.DECIMAIS_PREC_UNIT = 2;
                    lojaPedidoProduto.LX_HASH = null;
                    lojaPedidoProduto.EMBRULHA_PRESENTE = itemFulfillment.EMBRULHA_PRESENTE;
                    // Unlike the fulfillment path, the gift ticket count is always 0 here, even
                    // when EMBRULHA_PRESENTE is copied as true.
                    lojaPedidoProduto.QTD_TICKET_PRESENTE = 0;
                    lojaPedidoProduto.OUTRAS_DESPESAS = outrasdespesa;
                    lojaPedidoProduto.DADOS_ADICIONAIS = itemFulfillment.DADOS_ADICIONAIS;

                    listaProdutos.Add(lojaPedidoProduto);
                    item = item + 1;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(
                    1030,
                    "CreateLojaPedidoProdutoConector",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    listLojaConectorPedidoProduto.ToString(),
                    string.Empty,
                    ex.StackTrace,
                    ex.Message);

                throw ex;
            }

            return listaProdutos;
        }
        /// <summary>
        /// Scans every order item instead of stopping at the first match, so if the SKU appears
        /// more than once, the last item's image wins. The result is the JSON text {"image":"..."}
        /// built by concatenation; with no match it stays empty.
        /// </summary>
        public string GetImageSku(Fulfillment fulfillment, string sku)
        {
            string img = string.Empty;

            foreach (var item in fulfillment.Order.Items)
            {
                if (item.Sku == sku)
                {
                    img = "{\"image\":\"" + item.Image + "\"}";
                }
            }
            return img;
        }
        /// <summary>
        /// Returns the gift-package cost per unit for the first fulfillment item with this SKU and
        /// a positive quantity. It returns 0 when no item matches or no package price is set.
        /// </summary>
        public decimal GetPackageValueItem(Fulfillment fulfillment, string sku)
        {
            decimal packageValue = 0;
            decimal giftPackagePrice = 0;

            foreach (var value in fulfillment.Items.Values)
            {
                if (sku == value.Sku && value.Quantity > 0)
                {
                    if (value.totals.giftPackagePrice > 0)
                    {
                        // The rounded package price is chosen when the rounded difference for the
                        // package price is non-zero; a null difference counts as 0, so the plain
                        // totals value is used.
                        giftPackagePrice = (value.totalsRoundedDiff.giftPackagePrice ?? 0) != 0
                            ? value.totalsRounded.giftPackagePrice ?? 0
                            : value.totals.giftPackagePrice ?? 0;
                    }

                    if (giftPackagePrice > 0)
                    {
                        // Spreads the package price over the units. For example, giftPackagePrice
                        // 5.00, giftPackage 2 and Quantity 3 give 10.00 / 3 = 3.333, rounded to
                        // 3.33; decimal.Round uses banker's rounding at exact midpoints. The
                        // Quantity > 0 test above keeps this from dividing by zero.
                        packageValue = decimal.Round((giftPackagePrice * value.giftPackage) / value.Quantity, 2);
                    }

                    // Stops at the first matching item, so later items with the same SKU are
                    // ignored.
                    break;
                }
            }

            return packageValue;
        }
        /// <summary>
        /// Computes the unit net price for the SKU as its discounted price plus the per-unit
        /// package value. A zero giftPackagePriceUnit argument makes the method compute that value
        /// itself through GetPackageValueItem. Returns 0 when no fulfillment item has the SKU,
        /// which ValidLojaPedidoProduto later rejects.
        /// </summary>
        public decimal GetPriceProdutoWithDescont(Fulfillment fulfillment, string sku, decimal giftPackagePriceUnit = 0)
        {
            giftPackagePriceUnit = giftPackagePriceUnit == decimal.Zero ?
                                        GetPackageValueItem(fulfillment, sku) :
                                        giftPackagePriceUnit;
            decimal priceProdutoWithDescont = 0;

            try
            {
                foreach (var itemFulfillment in fulfillment.Items)
                {
                    if (itemFulfillment.Value.Sku == sku)
                    {
                        // The rounded discounted price is used only when a rounding difference
                        // object exists and the rounded price is positive. For example,
                        // totalsRounded.priceDiscounted 49.90 with a package unit value of 3.33
                        // gives 53.23.
                        if (itemFulfillment.Value.totalsRoundedDiff != null &&
                            itemFulfillment.Value.totalsRounded.priceDiscounted > decimal.Zero)
                        {
                            priceProdutoWithDescont = (itemFulfillment.Value.totalsRounded.priceDiscounted ?? 0) + giftPackagePriceUnit;
                        }
                        else
                        {
                            priceProdutoWithDescont = (itemFulfillment.Value.totals.priceDiscounted ?? 0) + giftPackagePriceUnit;
                        }

                        // A free PRIZE item would come out at 0, so it takes the order item's
                        // Price instead, without the package value. If no order item has the SKU,
                        // FirstOrDefault yields null, and the access throws and is logged with
                        // code 1037.
                        if (priceProdutoWithDescont == 0 && itemFulfillment.Value.acquisitionType == "PRIZE")
                        {
                            priceProdutoWithDescont = fulfillment.Order.Items.FirstOrDefault(x => x.Sku == sku).Price;
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(
                    1037,
                    $"GetPriceProdutoWithDescont(sku='{sku}')",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    "",
                    "",
                    ex.StackTrace,
                    ex.Message);

                throw ex;
            }

            return priceProdutoWithDescont;
        }
        /// <summary>
        /// Derives the unit discount for the SKU from the order item's BasePrice and the first
        /// fulfillment item with that SKU. It returns 0 when no fulfillment item matches or neither
        /// rule applies. The order item's BasePrice is read directly once a fulfillment item
        /// matches, so a missing order item throws and is logged with code 1038.
        /// </summary>
        public decimal GetDescontProduto(Fulfillment fulfillment, string sku)
        {
            Item item = null;
            decimal descPrice = 0;

            try
            {
                item = fulfillment.Order.Items.FirstOrDefault(x => x.Sku == sku);

                foreach (var itemFulfillment in fulfillment.Items)
                {
                    if (itemFulfillment.Value.Sku == sku)
                    {
                        // First rule: when the base price and the fulfillment price differ after
                        // rounding to cents, the discount is their difference; for example,
                        // BasePrice 100.00 and price 90.00 give 10.00. The rounded price is used
                        // when totalsRoundedDiff.price is non-zero and the rounded price is
                        // positive, so totalsRoundedDiff must be set whenever this test is
                        // reached.
                        if (decimal.Round(item.BasePrice, 2) != decimal.Round(itemFulfillment.Value.totals.price ?? 0, 2))
                        {
                            if ((itemFulfillment.Value.totalsRoundedDiff.price ?? 0) != 0 &&
                                itemFulfillment.Value.totalsRounded.price > decimal.Zero)
                            {
                                descPrice = item.BasePrice - (itemFulfillment.Value.totalsRounded.price ?? 0);
                            }
                            else
                            {
                                descPrice = item.BasePrice - (itemFulfillment.Value.totals.price ?? 0);
                            }
                        }

                        // Second rule, tried only when the first left 0: if the discounted price
                        // differs from the price, the item's totalDiscount is taken. For example,
                        // price 100.00, priceDiscounted 85.00 and totalDiscount 15.00 give 15.00.
                        // When both rules could apply, the first one wins.
                        if (descPrice == 0 && decimal.Round(itemFulfillment.Value.totals.priceDiscounted ?? 0, 2) != decimal.Round(itemFulfillment.Value.totals.price ?? 0, 2))
                        {
                            if ((itemFulfillment.Value.totalsRoundedDiff.totalDiscount ?? 0) != 0 &&
                                itemFulfillment.Value.totalsRounded.totalDiscount > decimal.Zero)
                            {
                                descPrice = itemFulfillment.Value.totalsRounded.totalDiscount ?? 0;
                            }
                            else
                            {
                                descPrice = itemFulfillment.Value.totals.totalDiscount ?? 0;
                            }
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(
                1038,
                $"GetDescontProduto(sku='{sku}')",
                0,
                Envio.Download,
                TipoEnvio.DADOS,
                TipoServico.BANCO,
                "",
                "",
                ex.StackTrace,
                ex.Message);

                throw ex;
            }

            return descPrice;
        }
        /// <summary>
        /// Fetches description, unit and ICMS aliquot for the given code from the
        /// LX_LJ_INFO_PRODUTO function. It falls back to LX_LJ_DETALHE_PRODUTO only when the first
        /// returns no row, and throws if both return nothing. Only the first row of each result is
        /// used. The context is disposed when the using block ends, and errors are logged with code
        /// 1036 and rethrown.
        /// </summary>
        public Produto GetLxLjInfoProduto(string codigoProduto, string codigoTabPreco, string filial)
        {
            // The aliquot values -1 and -2 are the codes mapped to the tax situations F and N
            // below.
            Int16 emiteNfa = -1;
            Int16 isento = -2;

            try
            {
                Produto produto = new Produto();

                using (WelroFenDBEntities ctx = new WelroFenDBEntities())
                {
                    var lxLjInfoProduto = ctx.LX_LJ_INFO_PRODUTO(codigoProduto, codigoTabPreco, filial, false).FirstOrDefault();

                    if (lxLjInfoProduto == null)
                    {
                        var lxLjDetalheProduto = ctx.LX_LJ_DETALHE_PRODUTO(codigoProduto, codigoTabPreco, filial, false, false).FirstOrDefault();

                        if (lxLjDetalheProduto != null)
                        {
                            produto.DESC_PROD_NF = lxLjDetalheProduto.DESC_PROD_NF;
                            produto.UNIDADE = lxLjDetalheProduto.UNIDADE;

                            // Maps the aliquot to the tax situation: positive gives T, zero gives
                            // I, -1 gives F and -2 gives N. Any other negative value, or an
                            // aliquot whose text is empty, leaves SITUACAO_TRIBUTARIA unset while
                            // ATIQUOTA_ICMS is still copied.
                            if (!String.IsNullOrEmpty(lxLjDetalheProduto.ALIQUOTA.ToString()))
                            {
                                if (lxLjDetalheProduto.ALIQUOTA > 0)
                                    produto.SITUACAO_TRIBUTARIA = "T";
                                else if (lxLjDetalheProduto.ALIQUOTA == 0)
                                    produto.SITUACAO_TRIBUTARIA = "I";
                                else if (lxLjDetalheProduto.ALIQUOTA == emiteNfa)
                                    produto.SITUACAO_TRIBUTARIA = "F";
                                else if (lxLjDetalheProduto.ALIQUOTA == isento)
                                    produto.SITUACAO_TRIBUTARIA = "N";
                            }

                            produto.ATIQUOTA_ICMS = lxLjDetalheProduto.ALIQUOTA;
                        }
                        else
                        {
                            throw new Exception("Não foi possivel encontrar detalhes do produto");
                        }
                    }
                    else
                    {
                        produto.DESC_PROD_NF = lxLjInfoProduto.DESC_PROD_NF;
                        produto.UNIDADE = lxLjInfoProduto.UNIDADE;

                        // Same aliquot mapping as in the fallback branch, applied to the primary
                        // function's row.
                        if (!String.IsNullOrEmpty(lxLjInfoProduto.ALIQUOTA.ToString()))
                        {
                            if (lxLjInfoProduto.ALIQUOTA > 0)
                                produto.SITUACAO_TRIBUTARIA = "T";
                            else if (lxLjInfoProduto.ALIQUOTA == 0)
                                produto.SITUACAO_TRIBUTARIA = "I";
                            else if (lxLjInfoProduto.ALIQUOTA == emiteNfa)
                                produto.SITUACAO_TRIBUTARIA = "F";
                            else if (lxLjInfoProduto.ALIQUOTA == isento)
                                produto.SITUACAO_TRIBUTARIA = "N";
                        }

                        produto.ATIQUOTA_ICMS = lxLjInfoProduto.ALIQUOTA;
                    }
                }

                return produto;
            }
            catch (Exception ex)
            {
                new LogCustomException(
                1036,
                $"GetLxLjInfoProduto(Codigo do Produto='{codigoProduto}, Codigo Tabela de Preco='{codigoTabPreco}, filial='{filial}'')'",
                0,
                Envio.Download,
                TipoEnvio.DADOS,
                TipoServico.BANCO,
                "",
                "",
                ex.StackTrace,
                ex.Message);

                throw ex;
            }
        }
        /// <summary>
        /// Resolves a SKU to a PRODUTOS_BARRA row in two steps. It first normalises the SKU with
        /// store parameters for the current branch, then queries active barcodes ordered by
        /// TIPO_COD_BAR, so the lowest type wins among several matches. It throws when no row is
        /// found, and both the message and the log (code 1035) carry the normalised text, not the
        /// original SKU.
        /// </summary>
        public ProdutoBarra GetInfoProdutos(string codigoBarra)
        {
            ProdutoBarra produto = new ProdutoBarra();
            PRODUTOS_BARRA produtoBarra = new PRODUTOS_BARRA();

            try
            {
                using (WelroFenDBEntities ctx = new WelroFenDBEntities())
                {
                    Util resources = new Util();

                    //Este parametro é para pegar o conteúdo do separador de sku
                    string parmetro = resources.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", resources.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    // OMS_CONSULTA_SKU decides whether the normalised text is matched against
                    // CODIGO_BARRA directly or against a composed product key.
                    string parametroConsultaSKU = resources.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", resources.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

                    //Esse parametro corresponde ao caractere de separação entre sku cor e skucor tamanho.
                    string cor = resources.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU_COR", resources.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    // OMS_SKU_COMPOSICAO picks how the key is composed: "1" or "3" use product,
                    // color and size, while "2" or "4" use product, color and grid.
                    string skuComposicao = resources.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", resources.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");

                    // The SKU separator is removed wherever it occurs; for example, with separator
                    // "-", the text "1234-5" becomes "12345".
                    if (!string.IsNullOrEmpty(parmetro))
                    {
                        codigoBarra = codigoBarra.Replace(parmetro, string.Empty);
                    }

                    // The color separator is replaced by one space rather than removed; for
                    // example, with separator "_", the text "P1_AZ" becomes "P1 AZ".
                    if (!string.IsNullOrEmpty(cor))
                    {
                        codigoBarra = codigoBarra.Replace(cor, " ");
                    }

                    //Se tiver algum valor no parametro consultaSKU, em vez de utilizar o
                    //processo tradicional de consulta de SKU, utilizar o processo informado no parametro
                    if (!string.IsNullOrEmpty(parametroConsultaSKU) && parametroConsultaSKU.ToUpper().Trim() == ".F.")
                    {
                        // With ".F." (any case, surrounding spaces ignored), the text must equal
                        // CODIGO_BARRA exactly; any other value, or an empty one, goes to the
                        // composed lookup.
                        produtoBarra =
                        ctx.PRODUTOS_BARRA.OrderBy(it => it.TIPO_COD_BAR).FirstOrDefault(x => x.CODIGO_BARRA == codigoBarra && x.INATIVO == false);
                    }
                    else
                    {
                        // Composed keys trim product and color, and in the grid form also the
                        // grid, but not the size; any other composition value runs no query here.
                        if (skuComposicao == "1" || skuComposicao == "3")
                        {
                            produtoBarra =
                                ctx.PRODUTOS_BARRA.OrderBy(it => it.TIPO_COD_BAR).FirstOrDefault(x => x.PRODUTO.Trim() + x.COR_PRODUTO.Trim() + x.TAMANHO == codigoBarra && x.INATIVO == false);
                        }

                        if (skuComposicao == "2" || skuComposicao == "4")
                        {
                            produtoBarra =
                                ctx.PRODUTOS_BARRA.OrderBy(it => it.TIPO_COD_BAR).FirstOrDefault(x => x.PRODUTO.Trim() + x.COR_PRODUTO.Trim() + x.GRADE.Trim() == codigoBarra && x.INATIVO == false);
                        }
                    }

                    // The row object created at the start is replaced by each query's result, so
                    // null here means the query that ran found nothing.
                    if (produtoBarra == null)
                    {
                        throw new Exception("Código de barras do produto não encontrado. Código pesquisado: (" + codigoBarra + ")");
                    }

                    produto.Produto = produtoBarra.PRODUTO;
                    produto.Cor = produtoBarra.COR_PRODUTO;
                    // TAMANHO is read through .Value and narrowed to short, so a row with no size
                    // value throws InvalidOperationException.
                    produto.Tamanho = (short)produtoBarra.TAMANHO.Value;
                    produto.CodBarra = produtoBarra.CODIGO_BARRA;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(
                                        1035,
                                        $"GetInfoProdutos(Codigo de Barra='{codigoBarra}'",
                                        0,
                                        Envio.Download,
                                        TipoEnvio.DADOS,
                                        TipoServico.BANCO,
                                        "",
                                        "",
                                        ex.StackTrace,
                                        ex.Message);

                throw ex;
            }

            return produto;
        }
        /// <summary>
        /// Checks a built row against four rules in order: positive quantity (1031), positive net
        /// price (1032), non-empty description (1033) and an ICMS aliquot from -5 to 100 inclusive
        /// (1034). The first failure is logged with the fulfillment id and SKU, then thrown as an
        /// Exception with the same message, so later rules are not checked. The method returns
        /// normally only when all four pass.
        /// </summary>
        public void ValidLojaPedidoProduto(LOJA_PEDIDO_PRODUTO lojaPedidoProduto, Fulfillment fulfillment, string sku)
        {
            if (lojaPedidoProduto.QTDE <= 0)
            {
                string mensagemErro = "Quantidade do item menor ou igual a zero (" + lojaPedidoProduto.QTDE.ToString() + ").";
                string idPedido = $"fulfillment : ID_PEDIDO_ORIGEM - {fulfillment.Id} - SKU - {sku}";
                new LogCustomException(
                  1031,
                  $"ValidLojaPedidoProduto",
                  0,
                  Envio.Download,
                  TipoEnvio.DADOS,
                  TipoServico.BANCO,
                  idPedido,
                  "",
                  "",
                  mensagemErro);

                throw new Exception(mensagemErro);
            }

            // Zero is rejected too, so a free item passes only if it gets a positive price, for
            // example through the PRIZE fallback in GetPriceProdutoWithDescont.
            if (lojaPedidoProduto.PRECO_LIQUIDO <= decimal.Zero)
            {
                string mensagemErro = "Preço líquido do item menor ou igual a zero (" + lojaPedidoProduto.PRECO_LIQUIDO.ToString() + ").";
                string idPedido = $"fulfillment : ID_PEDIDO_ORIGEM - {fulfillment.Id} - SKU - {sku}";
                new LogCustomException(
                  1032,
                  $"ValidLojaPedidoProduto",
                  0,
                  Envio.Download,
                  TipoEnvio.DADOS,
                  TipoServico.BANCO,
                  idPedido,
                  "",
                  "",
                  mensagemErro);

                throw new Exception(mensagemErro);
            }

            if (String.IsNullOrEmpty(lojaPedidoProduto.DESCR_PRODUTO))
            {
                string mensagemErro = "Não foi possível obter a descrição do item.";
                string idPedido = $"fulfillment : ID_PEDIDO_ORIGEM - {fulfillment.Id} - SKU - {sku}";
                new LogCustomException(
                  1033,
                  $"ValidLojaPedidoProduto",
                  0,
                  Envio.Download,
                  TipoEnvio.DADOS,
                  TipoServico.BANCO,
                  idPedido,
                  "",
                  "",
                  mensagemErro);

                throw new Exception(mensagemErro);
            }

            // The range admits the negative marker values used upstream: -3 for a missing aliquot,
            // and -1 or -2 from the database functions; values such as -6 or 101 fail.
            if (lojaPedidoProduto.ALIQUOTA < -5 || lojaPedidoProduto.ALIQUOTA > 100)
            {
                string mensagemErro = "Alíquota de ICMS do item inválida (" + lojaPedidoProduto.ALIQUOTA + ").";
                string idPedido = $"fulfillment : ID_PEDIDO_ORIGEM - {fulfillment.Id} - SKU - {sku}";
                new LogCustomException(
                  1034,
                  $"ValidLojaPedidoProduto",
                  0,
                  Envio.Download,
                  TipoEnvio.DADOS,
                  TipoServico.BANCO,
                  idPedido,
                  "",
                  "",
                  mensagemErro);

                throw new Exception(mensagemErro);
            }
        }

        /// <summary>
        /// Reconciles item rows with the fulfillment totals by splitting off one unit of a single
        /// row and putting the whole cent difference on that unit. totalValorProd and
        /// totalEmbalagem are caller-supplied totals. The items target is the fulfillment's rounded
        /// itemsAmount when positive, otherwise its plain itemsAmount. The list passed in is
        /// changed in place and also returned.
        /// </summary>
        public List<LOJA_PEDIDO_PRODUTO> AjustaDiffPedido(Fulfillment fulfillment, List<LOJA_PEDIDO_PRODUTO> listaProdutos, decimal totalValorProd = 0, decimal totalEmbalagem = 0, decimal totalDesconto = 0)
        {
            List<LOJA_PEDIDO_PRODUTO> resultListProduto = listaProdutos;
            decimal somaDesconto = 0;
            decimal somaOutrasDespesas = 0;
            decimal somaPrecoLiquido = 0;
            decimal somaPrecoLiquidoOutrasDespesas = 0;
            decimal TotalFullfiment = fulfillment.totalsRounded.itemsAmount > 0 ?
                                      fulfillment.totalsRounded.itemsAmount ?? 0 :
                                      fulfillment.Totals.itemsAmount ?? 0;

            try
            {
                resultListProduto = listaProdutos;
                bool lojPedidoAjustado = false;
                bool lojPedidoDescontoAjustado = false;

                // Items total without packaging, compared with the fulfillment target below; for
                // example, totalValorProd 200.00 and totalEmbalagem 10.00 give 190.00.
                somaPrecoLiquido = totalValorProd - totalEmbalagem;

                // Both targets start as new empty rows and are replaced only by a qualifying row
                // from the list; when several rows qualify, the last one is kept.
                LOJA_PEDIDO_PRODUTO lojaPedidoProdutoCustomGift = new LOJA_PEDIDO_PRODUTO();
                LOJA_PEDIDO_PRODUTO lojaPedidoProdutoDesconto = new LOJA_PEDIDO_PRODUTO();

                // The packaging difference is the total passed in minus the order's
                // giftPackageAmount, for example 10.02 - 10.00 = 0.02. Only rows with more than
                // one unit and a positive OUTRAS_DESPESAS can absorb it.
                if (totalEmbalagem > 0 && totalEmbalagem != fulfillment.Order.totals.giftPackageAmount)
                {
                    somaPrecoLiquidoOutrasDespesas = totalEmbalagem - (fulfillment.Order.totals.giftPackageAmount ?? 0);

                    foreach (var valorLojPedidoProduto in listaProdutos)
                    {
                        if (valorLojPedidoProduto.QTDE > 1 && valorLojPedidoProduto.OUTRAS_DESPESAS > 0)
                        {
                            lojaPedidoProdutoCustomGift = valorLojPedidoProduto;
                        }
                    }
                }

                // Discount difference: for example, 190.00 against a target of 189.99 gives 0.01,
                // which is taken off one unit, while a negative value raises that unit's price
                // instead. Only rows with more than one unit and a positive DESCONTO_ITEM qualify.
                if (somaPrecoLiquido != TotalFullfiment)
                {
                    somaDesconto = somaPrecoLiquido - TotalFullfiment;

                    foreach (var valorLojPedidoProduto in listaProdutos)
                    {
                        if (valorLojPedidoProduto.QTDE > 1 && valorLojPedidoProduto.DESCONTO_ITEM > 0)
                        {
                            lojaPedidoProdutoDesconto = valorLojPedidoProduto;
                        }
                    }
                }

                if (somaDesconto != 0 && lojaPedidoProdutoDesconto != null)
                {
                    foreach (var valorLojPedidoProduto in listaProdutos)
                    {
                        if (valorLojPedidoProduto.Equals(lojaPedidoProdutoDesconto))
                        {
                            lojPedidoDescontoAjustado = true;
                            LOJA_PEDIDO_PRODUTO valorLojPedidoProdutoAjustado = valorLojPedidoProduto;

                            // The split: the original row keeps QTDE - 1 units, and a shallow copy
                            // gets exactly one unit that takes the correction, so a row with QTDE
                            // 3 becomes rows of 2 and 1.
                            LOJA_PEDIDO_PRODUTO lojaPedidoProdutoSemDesconto = valorLojPedidoProdutoAjustado.ShallowCopy();
                            valorLojPedidoProdutoAjustado.QTDE = valorLojPedidoProdutoAjustado.QTDE - 1;
                            valorLojPedidoProdutoAjustado.QTDE_TERCEIRO = valorLojPedidoProdutoAjustado.QTDE;
                            // Adding the original again and then removing its first occurrence
                            // moves it to the end, so the list ends with the reduced row followed
                            // by the one-unit copy. The loop breaks right after, so the changed
                            // list is not enumerated again.
                            resultListProduto.Add(valorLojPedidoProdutoAjustado);

                            lojaPedidoProdutoSemDesconto.QTDE = 1;
                            lojaPedidoProdutoSemDesconto.QTDE_TERCEIRO = 1;

                            // For example, somaDesconto 0.01 lowers the unit's PRECO_LIQUIDO by
                            // 0.01 and raises DESCONTO_ITEM by 0.01, while -0.02 raises the price
                            // and lowers the discount by 0.02.
                            if (somaDesconto > decimal.Zero)
                            {
                                lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO = lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO - somaDesconto;
                                lojaPedidoProdutoSemDesconto.DESCONTO_ITEM = lojaPedidoProdutoSemDesconto.DESCONTO_ITEM + somaDesconto;
                            }
                            else
                            {
                                lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO = lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO + Math.Abs(somaDesconto);
                                lojaPedidoProdutoSemDesconto.DESCONTO_ITEM = lojaPedidoProdutoSemDesconto.DESCONTO_ITEM - Math.Abs(somaDesconto);
                            }

                            // If the discount row is also the packaging target, the same one-unit
                            // copy absorbs the packaging difference too, and the separate
                            // packaging split below is skipped.
                            if (lojaPedidoProdutoSemDesconto.OUTRAS_DESPESAS > decimal.Zero &&
                                somaPrecoLiquidoOutrasDespesas != decimal.Zero &&
                                lojaPedidoProdutoCustomGift != null && valorLojPedidoProduto.Equals(lojaPedidoProdutoCustomGift))
                            {
                                lojPedidoAjustado = true;

                                // For example, a difference of 0.02 lowers both PRECO_LIQUIDO and
                                // OUTRAS_DESPESAS of the unit by 0.02, so the package share inside
                                // the net price moves with the package amount.
                                if (somaPrecoLiquidoOutrasDespesas > decimal.Zero)
                                {
                                    lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO = 
                                        lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO - 
                                        somaPrecoLiquidoOutrasDespesas;
                                    lojaPedidoProdutoSemDesconto.OUTRAS_DESPESAS = 
                                        lojaPedidoProdutoSemDesconto.OUTRAS_DESPESAS - 
                                        somaPrecoLiquidoOutrasDespesas;
                                }
                                else
                                {
                                    lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO = 
                                        lojaPedidoProdutoSemDesconto.PRECO_LIQUIDO + 
                                        Math.Abs(somaPrecoLiquidoOutrasDespesas);
                                    lojaPedidoProdutoSemDesconto.OUTRAS_DESPESAS = 
                                        lojaPedidoProdutoSemDesconto.OUTRAS_DESPESAS + 
                                        Math.Abs(somaPrecoLiquidoOutrasDespesas);
                                }
                            }

                            resultListProduto.Add(lojaPedidoProdutoSemDesconto);

                            resultListProduto.Remove(valorLojPedidoProduto);
                            break;
                        }
                    }
                }

                // Packaging split on its own, used when the discount split did not already absorb
                // the difference; it follows the same one-unit copy and move-to-end steps.
                if (somaPrecoLiquidoOutrasDespesas != decimal.Zero && lojaPedidoProdutoCustomGift != null && !lojPedidoAjustado)
                {
                    foreach (var valorLojPedidoProduto in listaProdutos)
                    {
                        if (valorLojPedidoProduto.Equals(lojaPedidoProdutoCustomGift))
                        {
                            lojPedidoAjustado = true;
                            LOJA_PEDIDO_PRODUTO valorLojPedidoProdutoAjustado = valorLojPedidoProduto;

                            LOJA_PEDIDO_PRODUTO lojaPedidoProdutoSemCustom = valorLojPedidoProdutoAjustado.ShallowCopy();
                            valorLojPedidoProdutoAjustado.QTDE = valorLojPedidoProdutoAjustado.QTDE - 1;
                            valorLojPedidoProdutoAjustado.QTDE_TERCEIRO = valorLojPedidoProdutoAjustado.QTDE;
                            resultListProduto.Add(valorLojPedidoProdutoAjustado);

                            lojaPedidoProdutoSemCustom.QTDE = 1;
                            lojaPedidoProdutoSemCustom.QTDE_TERCEIRO = 1;

                            if (somaPrecoLiquidoOutrasDespesas > decimal.Zero)
                            {
                                lojaPedidoProdutoSemCustom.PRECO_LIQUIDO =
                                    lojaPedidoProdutoSemCustom.PRECO_LIQUIDO - 
                                    somaPrecoLiquidoOutrasDespesas;
                                lojaPedidoProdutoSemCustom.OUTRAS_DESPESAS = 
                                    lojaPedidoProdutoSemCustom.OUTRAS_DESPESAS - 
                                    somaPrecoLiquidoOutrasDespesas;
                            }
                            else
                            {
                                lojaPedidoProdutoSemCustom.PRECO_LIQUIDO = 
                                    lojaPedidoProdutoSemCustom.PRECO_LIQUIDO + 
                                    Math.Abs(somaPrecoLiquidoOutrasDespesas);
                                lojaPedidoProdutoSemCustom.OUTRAS_DESPESAS = 
                                    lojaPedidoProdutoSemCustom.OUTRAS_DESPESAS + 
                                    Math.Abs(somaPrecoLiquidoOutrasDespesas);
                            }

                            resultListProduto.Add(lojaPedidoProdutoSemCustom);

                            resultListProduto.Remove(valorLojPedidoProduto);
                            break;
                        }
                    }
                }

                // After any split, the rows are renumbered 1..n in list order, so the moved rows
                // take the last ITEM numbers.
                if (lojPedidoAjustado || lojPedidoDescontoAjustado)
                {
                    int itemSequencia = 0;

                    foreach (var valorLojPedidoProduto in resultListProduto)
                    {
                        valorLojPedidoProduto.ITEM = ++itemSequencia;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged under code 1030 with the name CreateLojaPedidoProduto
                // and then rethrown.
                new LogCustomException(
                    1030,
                    "CreateLojaPedidoProduto",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    fulfillment.ToString(),
                    string.Empty,
                    ex.StackTrace,
                    ex.Message);

                throw ex;
            }

            return resultListProduto;
        }
    }
}
