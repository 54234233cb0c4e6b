/*
 * Builds the outbound order model for one stored order and one of its origin ids. It reads the
 * order, customer, sale, payment-parcel and delivery records, then fills the order, customer,
 * billing address, payments, items and fulfillments in that sequence. The order discount is spread
 * over the grade lines first, and those adjusted lines feed the product total, the amount left to
 * pay and the item prices. The first delivery row of the origin supplies totals, freight and the
 * delivery options, while store parameters choose the billing address source and the SKU layout.
 * An origin with no delivery rows returns null; a missing customer, e-mail, address, SKU or item
 * list throws after being logged.
 */
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.Order;
using Order = WelroFen.Core.ViewModels.Order.Order;
using Item = WelroFen.Core.ViewModels.Order.Item;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// pedido identifies the stored order and orderId picks one of its origin ids, which
        /// selects the delivery rows, the fulfillment JSON and the delivery sequence used to match
        /// grade lines. codFilial filters every store-scoped lookup and becomes PointOfSaleId. The
        /// method returns null only when the origin has no delivery rows; every other failure is
        /// logged with the current region and rethrown.
        /// </summary>
        public Order GetOrder(int pedido, string codFilial, string omsClientId, string omsChannelId, string orderId, int contador, int? sequencial)
        {
            // Multiplier for the product dimensions (width, height, length).
            int fatorDimensao = 10;
            int valorMaximoDimensao = int.MaxValue;
            Order order = new Order();
            // regiao names the stage being run; each region sets it first so the final catch, and
            // the item-level JSON log, can report where a failure happened.
            string regiao = String.Empty;
            try
            {

                #region Variaveis
                regiao = "CONSULTAS";
                // If this lookup yields null, the property access on the next line throws
                // NullReferenceException, which the outer catch logs under region CONSULTAS.
                var objPedido = FindLojaPedidoByOrderId(pedido);

                var objCliente = FindClienteByCodCliente(objPedido.CODIGO_CLIENTE);

                // A customer is mandatory: without one neither Customer nor any address can be
                // filled, so the method stops here instead of building a partial order.
                if (objCliente == null)
                    throw new Exception("Pedido sem cliente.");

                // jsonFulfillments holds raw fulfillment JSON strings for this order and origin
                // id, deserialized in the ITENS region. lstEntregaONSHOP holds the matching
                // delivery rows, and its first element later supplies totals, freight and the
                // delivery options.
                var jsonFulfillments = GetStringPartial(objPedido.PEDIDO, orderId);
                var lstEntregaONSHOP = GetJsonFulfillment(objPedido.PEDIDO, orderId);
                // No delivery rows for the origin id is the one case that returns null instead of
                // throwing. A LogCustomException is built with code 1120 and the equivalent SELECT
                // text for reference. Because of this early return, later indexing of
                // lstEntregaONSHOP with [0] always finds an element.
                if (lstEntregaONSHOP.Count().Equals(0))
                {
                    new LogCustomException(1120, "GetOrder", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, String.Empty, string.Empty,
                        string.Format("SELECT * FROM LOJA_PEDIDO_ENTREGA  WHERE PEDIDO = {0} AND ID_PEDIDO_ORIGEM = '{1}'", objPedido.PEDIDO, orderId), "Objeto fulfillment vazio", "", "");
                    return null;
                }
                // lojaVendaTotal only carries DataVenda and Ticket of the sale tied to the order,
                // so FindLojaVendaByPedidoVenda can load the full sale. The direct sale link is
                // tried first and the showroomer sale link second; if that one is also null,
                // reading DATA_VENDA throws and the outer catch logs region CONSULTAS.
                var lojaVendaTotal = new LojaVenda();
                var objLojaVenda = FindLojaPedidoVendaByPedido(objPedido.PEDIDO, codFilial);
                if (objLojaVenda == null)
                {
                    var objLojaVendaShowroomer = FindLojaVendaByPedidoVendaShowroomer(objPedido.PEDIDO, codFilial);
                    lojaVendaTotal.DataVenda = objLojaVendaShowroomer.DATA_VENDA;
                    lojaVendaTotal.Ticket = objLojaVendaShowroomer.TICKET;
                }
                else
                {
                    lojaVendaTotal.DataVenda = objLojaVenda.DATA_VENDA;
                    lojaVendaTotal.Ticket = objLojaVenda.TICKET;
                }

                // The full sale feeds both parcel lists. lstLojaVendaParcela holds the sale's
                // parcels, used for installments, dates and bank data.
                // lstLojaVendaParcelaShowRooming drives the payment loop itself, with one Payment
                // per kept entry.
                var objLojaVendaTotal = FindLojaVendaByPedidoVenda(lojaVendaTotal, codFilial);
                var lstLojaVendaParcela = FindLojaVendasParcelaByLojaVenda(objLojaVendaTotal, codFilial);
                var lstLojaVendaParcelaShowRooming = FindLojaVendasParcelaShowroomingByLojaVenda(objLojaVendaTotal, codFilial);
                var lstLojaPedidoProduto = FindLojaPedidoProdutoByNumeroPedido(objPedido, codFilial);
                var objLojaPedidoVendedor = FindLojaPedidoVendedorByPedido(pedido, codFilial);
                var lstLojaPedidoEntrega = ListLojaPedidoEntrega(pedido);
                // seqEntrega is the SEQ_ENTREGA of the first delivery row whose ID_PEDIDO_ORIGEM
                // equals orderId, or the type's default when none matches. It filters the grade
                // lines built below and the lookup of each item's grade line in the ITENS region,
                // so both use the same sequence.
                var seqEntrega = lstLojaPedidoEntrega.Where(it => it.ID_PEDIDO_ORIGEM == orderId).Select(it => it.SEQ_ENTREGA).FirstOrDefault();
                var objShowroomer = FindLojaVendaShowroomerByPedido(pedido, codFilial);
                var lstItemBarra = FindListProdutoBarra(lstLojaPedidoProduto);
                var lstloPedidoProdutoGrade = CreateLojaPedidoProdutoGrade(lstLojaPedidoProduto, lstItemBarra, seqEntrega);
                var uti = new Util();
                #endregion Variaveis

                #region ORDER
                regiao = "ORDER";
                order.Id = orderId;
                order.ChannelId = omsChannelId;
                order.ClientId = omsClientId;
                // Only three SITUACAO_OMS values set Status: CONFIRMADO and ENTREGUE map to
                // PROCESSING, and EXCLUIDO maps to CANCELED. Any other value leaves Status as the
                // new Order left it. PlacedAt falls back to the current time when the order has no
                // DATA.
                if (objPedido.SITUACAO_OMS == (int)LX_PEDIDO_SITUACAO_OMS.CONFIRMADO || objPedido.SITUACAO_OMS == (int)LX_PEDIDO_SITUACAO_OMS.ENTREGUE)
                    order.Status = "PROCESSING";
                if (objPedido.SITUACAO_OMS == (int)LX_PEDIDO_SITUACAO_OMS.EXCLUIDO)
                    order.Status = "CANCELED";
                order.PlacedAt = Convert.ToDateTime(objPedido.DATA != null ? objPedido.DATA : DateTime.Now);
                order.PointOfSaleId = codFilial;

                // VlrPago is the amount already paid in the showroomer sale (VALOR_PAGO), or 0
                // when there is no showroomer record or its value is null. It is subtracted from
                // the amount to pay and is the base amount spread over payments further on.
                var valorTotalTroca = 0M;

                if (objShowroomer != null)
                    valorTotalTroca = objShowroomer.VALOR_PAGO != null ? Convert.ToDecimal(objShowroomer.VALOR_PAGO) : 0;
                else
                    valorTotalTroca = 0;

                decimal VlrPago = valorTotalTroca;
                // Freight and discount default to 0 when null; VlrTotalProdutos is filled only
                // after the discount spread below.
                var VlrFrete = objPedido != null ? objPedido.FRETE != null ? Convert.ToDecimal(objPedido.FRETE) : 0 : 0;
                var VlrDesconto = objPedido.DESCONTO ?? 0;
                var VlrTotalProdutos = 0m;

                // The order discount is spread over the grade lines in proportion to each line's
                // PRECO_LIQUIDO × QTDE. Example: line A 30 × 1 and line B 10 × 3 total 60, and
                // with DESCONTO 10 each line's share is 0.5. A then gets 5.00 per unit (price
                // 25.00), and B gets 5.00 / 3 rounded to 1.67 per unit (price 8.33). The rounded
                // amounts times quantity add to 10.01, which the correction below brings back. A
                // line total of 0 makes the division throw DivideByZeroException, and a null QTDE
                // throws on .Value.
                if (VlrDesconto > 0)
                {
                    decimal valor = default;
                    decimal totalSemDesconto = default;

                    // The first pass only sums the gross line totals; it must finish before the
                    // second pass because every share divides by this sum.
                    foreach (var item in lstloPedidoProdutoGrade)
                    {
                        var valorAdd = item.PRECO_LIQUIDO * item.QTDE;
                        valor += Convert.ToDecimal(valorAdd);
                    }

                    foreach (var item in lstloPedidoProdutoGrade)
                    {
                        var pc = (item.PRECO_LIQUIDO * item.QTDE);
                        var pc1 = Convert.ToDecimal(pc);
                        var valorComDesconto = pc1 / valor;
                        // Rounding happens twice: first the line's share of the discount to cents,
                        // then the per-unit amount to cents. Math.Round with no mode rounds
                        // midpoints to even, so 0.125 becomes 0.12. The per-unit value is taken
                        // off PRECO_LIQUIDO and added to DESCONTO_ITEM. totalSemDesconto collects
                        // the per-unit discount × quantity for comparison with the order discount.
                        var descontoItem = Math.Round((valorComDesconto * objPedido.DESCONTO.Value), 2);
                        descontoItem = Math.Round(descontoItem / (item.QTDE.Value), 2);
                        item.DESCONTO_ITEM += descontoItem;
                        item.PRECO_LIQUIDO += (descontoItem * -1);
                        totalSemDesconto += (descontoItem * (item.QTDE.Value));
                    }
                    //verificar se o rateio dá certo
                    if (totalSemDesconto > objPedido.DESCONTO)
                    {
                        // When rounding pushed the spread amount above the order discount, the
                        // excess is removed from the last grade line one cent per unit at a time.
                        // Each step lowers that line's DESCONTO_ITEM by 0.01, raises its
                        // PRECO_LIQUIDO by 0.01 and lowers the running sum by 0.01 × QTDE. In the
                        // example, line B ends with 1.66 discount and 8.34 price, and the sum
                        // drops from 10.01 to 9.98, which ends the loop. A shortfall below the
                        // order discount is left as it is.
                        var qtde = -0.01M;
                        decimal soma = totalSemDesconto;
                        while (soma > objPedido.DESCONTO)
                        {
                            var descont = (qtde);
                            var it = lstloPedidoProdutoGrade.Last();
                            it.DESCONTO_ITEM += (qtde);
                            it.PRECO_LIQUIDO += (descont * -1);
                            soma += (descont * (it.QTDE.Value));
                        }
                    }

                }

                // VlrTotalProdutos is summed after the spread, so it is already net of the order
                // discount. A line whose PRECO_LIQUIDO or QTDE is null adds 0.
                foreach (var item in lstloPedidoProdutoGrade)
                {
                    VlrTotalProdutos += (item.PRECO_LIQUIDO * item.QTDE) ?? 0;
                }

                // The amount still to pay is net products plus freight minus what the showroomer
                // sale already paid, never below zero. Example: 80 + 15 − 100 = −5, stored as 0.
                // It is used again for the PDV total of exchange orders.
                var VlrTotalPagar = VlrTotalProdutos + VlrFrete - VlrPago;
                VlrTotalPagar = VlrTotalPagar < 0 ? 0 : VlrTotalPagar;

                var sobrenome = "";
                var primeiroNome = "";
                var nomeCompleto = "";

                // A name with no space goes entirely to FirstName and LastName is left empty.
                // Otherwise the first word goes to FirstName (held in primeiroNome) and all remaining
                // words, joined by spaces, go to LastName (held in sobrenome). Example: "Ana Maria
                // Souza" gives FirstName "Ana" and LastName "Maria Souza".
                if (objCliente.CLIENTE_VAREJO.Trim().IndexOf(" ") < 0)
                {
                    primeiroNome = objCliente.CLIENTE_VAREJO.Trim();
                    sobrenome = "";
                }
                else
                {
                    nomeCompleto = objCliente.CLIENTE_VAREJO.Trim();
                    primeiroNome = nomeCompleto.Split(' ').First();
                    sobrenome = nomeCompleto.Split(' ').Last();
                    string[] arrNome = nomeCompleto.Split(' ');
                    string pnome = arrNome.First();
                    sobrenome = string.Join(" ", arrNome.Skip(1));
                }
                order.Customer.FirstName = primeiroNome.Trim();
                order.Customer.LastName = sobrenome.Trim();
                // order.Discount starts as the order-level DESCONTO or 0. The end of the method
                // may replace it with RateioDesconto when existePagamnetoValeFrete is set.
                order.Discount = VlrDesconto;
                order.Customer.Id = objPedido.CODIGO_CLIENTE; //CUSTOMER_ID
                // With exactly one delivery row, Total is net products plus freight. With more
                // than one, the PAYMENTS region sets it from the first delivery row instead; with
                // none, neither branch sets it. The end of the method can still replace Total.
                if (lstLojaPedidoEntrega.Count == 1)
                    order.Total = VlrTotalProdutos + VlrFrete;
                // E-mail is required; a customer without one stops the whole order, and the outer
                // catch logs it under region ORDER.
                if (string.IsNullOrEmpty(objCliente.EMAIL))
                    throw new Exception("Cliente sem E-mail. Codigo_Cliente:" + objCliente.CODIGO_CLIENTE);
                order.Customer.Email = objCliente.EMAIL.Trim();
                // Convert.ToDateTime turns a null ANIVERSARIO into DateTime.MinValue instead of
                // throwing.
                order.Customer.Birthdate = Convert.ToDateTime(objCliente.ANIVERSARIO);
                order.Customer.Gender = objCliente.SEXO;
                // PF_PJ true is treated as an individual and false as a legal entity. The same
                // flag picks rg/cpf versus ie/cnpj documents in the CUSTOMER region.
                if (objCliente.PF_PJ)
                    order.Customer.Type = "INDIVIDUAL";
                else
                    order.Customer.Type = "LEGAL";
                order.Customer.RegisteredAt = objCliente.CADASTRAMENTO;
                var extensionAttributesOrder = new ExtensionAttributesOrder();
                // The extension attributes carry the sale's discount code and campaign id, plus
                // the seller data when a seller record exists. A missing seller gives empty
                // strings here, while the item loop reads ID_VENDEDOR with no such check.
                extensionAttributesOrder.BillingAddressId = objCliente.CODIGO_CLIENTE != null ? objCliente.CODIGO_CLIENTE.Trim() : "";
                extensionAttributesOrder.DiscountCode = objLojaVendaTotal.CODIGO_DESCONTO;//CODIGO_DESCONTO
                extensionAttributesOrder.IdCampaign = objLojaVendaTotal.ID_ACAO_CAMPANHA != null ? objLojaVendaTotal.ID_ACAO_CAMPANHA.ToString() : "";//ID_ACAO_CAMPANHA
                extensionAttributesOrder.Salesman = objLojaPedidoVendedor != null ? objLojaPedidoVendedor.ID_VENDEDOR.ToString() : string.Empty;
                extensionAttributesOrder.SalesmanType = objLojaPedidoVendedor != null ? objLojaPedidoVendedor.TIPO_VENDEDOR.ToString() : string.Empty;
                extensionAttributesOrder.SalesmanCode = objLojaPedidoVendedor == null ? string.Empty : objLojaPedidoVendedor.VENDEDOR;
                order.ExtensionAttributes = extensionAttributesOrder;
                #endregion ORDER

                #region CUSTOMER
                regiao = "CUSTOMER";

                // TIPO_LOGRADOURO defaults to Rua when null and is joined to ENDERECO with one
                // space, so Av and Paulista give Av Paulista. ENDERECO, CIDADE, UF and CEP are
                // trimmed without null checks, so the customer record must carry them.
                order.Customer.Addresses.Billing.Address1 = (objCliente.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + objCliente.ENDERECO.Trim();

                if (string.IsNullOrEmpty(objCliente.COMPLEMENTO))
                {
                    order.Customer.Addresses.Billing.Address2 = string.Empty;
                }
                else
                {
                    // The complement is cut to the COMPLEMENTO column length reported for
                    // CLIENTES_VAREJO, or to 60 when the lookup returns 0 or less. The test Length
                    // < max + 1 keeps a complement of exactly max characters whole. Example: with
                    // max 40, a 55-character complement keeps its first 40 characters. The same
                    // rule repeats for the billing and shipping addresses.
                    var maxLengthComplemento = uti.GetColumnMaxLength(("CLIENTES_VAREJO"), ("COMPLEMENTO"));
                    maxLengthComplemento = maxLengthComplemento > 0 ? maxLengthComplemento : 60;
                    order.Customer.Addresses.Billing.Address2 = objCliente.COMPLEMENTO.Trim().Length < maxLengthComplemento + 1 ?
                        objCliente.COMPLEMENTO.Trim() : objCliente.COMPLEMENTO.Trim().Substring(0, maxLengthComplemento);
                }

                order.Customer.Addresses.Billing.City = objCliente.CIDADE.Trim();
                order.Customer.Addresses.Billing.Country = (String.IsNullOrEmpty(objCliente.PAIS.Trim()) ? "BRASIL" : objCliente.PAIS.Trim());
                order.Customer.Addresses.Billing.Description = objCliente.CLIENTE_VAREJO != null ? objCliente.CLIENTE_VAREJO.Trim() : "";
                order.Customer.Addresses.Billing.FirstName = primeiroNome.Trim();
                order.Customer.Addresses.Billing.LastName = sobrenome.Trim();
                // Neighbourhood is cut to 60 characters. Here the untrimmed BAIRRO is measured,
                // and a null or empty one gives an empty string.
                order.Customer.Addresses.Billing.Neighbourhood = String.IsNullOrEmpty(objCliente.BAIRRO) ? "" :
                    objCliente.BAIRRO.Length > 60 ? objCliente.BAIRRO.Substring(0, 60) : objCliente.BAIRRO;
                order.Customer.Addresses.Billing.Number = objCliente.NUMERO != null ? objCliente.NUMERO.Trim() : "";
                order.Customer.Addresses.Billing.State = objCliente.UF.Trim();
                order.Customer.Addresses.Billing.Status = "ACTIVE";
                order.Customer.Addresses.Billing.Zip = objCliente.CEP.Trim();

                var extensionAttributesAddress = new ExtensionAttributesAddress();
                extensionAttributesAddress.AddressId = objCliente.CODIGO_CLIENTE.Trim();
                extensionAttributesAddress.AddressType = "1";
                // CityCode comes from GetCodMunicipio on the trimmed city name. This
                // customer-level address takes the result as returned, while the later addresses
                // turn a null result into an empty string.
                extensionAttributesAddress.CityCode = GetCodMunicipio(objCliente.CIDADE.Trim());
                extensionAttributesAddress.IsDefaultAddress = "1";

                order.Customer.Addresses.Billing.ExtensionAttributes = extensionAttributesAddress;

                var telephone = new Telephone();

                if (!String.IsNullOrEmpty(objCliente.DDD) && !String.IsNullOrEmpty(objCliente.TELEFONE))
                {
                    // If TELEFONE already contains the DDD text it is sent as is; otherwise DDD is
                    // prefixed, so DDD 11 and TELEFONE 987654321 give 11987654321. Contains
                    // matches anywhere, so TELEFONE 3211-4567 with DDD 21 is also kept unchanged.
                    // A missing DDD or number gives an empty number.
                    telephone.Number = objCliente.TELEFONE.Trim().Contains(objCliente.DDD.Trim()) ?
                        objCliente.TELEFONE.Trim() : (objCliente.DDD.Trim() + objCliente.TELEFONE.Trim());
                }
                else
                {
                    telephone.Number = "";
                }
                telephone.Type = "billing";
                telephone.CountryCode = "+55";

                var telephonedois = new Telephone();

                if (!String.IsNullOrEmpty(objCliente.DDD_CELULAR) && !String.IsNullOrEmpty(objCliente.CELULAR))
                {
                    telephonedois.Number = objCliente.CELULAR.Trim().Contains(objCliente.DDD_CELULAR.Trim()) ?
                        objCliente.CELULAR.Trim() : (objCliente.DDD_CELULAR.Trim() + objCliente.CELULAR.Trim());
                }
                else
                {
                    telephonedois.Number = "";
                }
                telephonedois.Type = "Celular";
                telephonedois.CountryCode = "+55";

                // The billing phone is added to the billing address and to the customer even when
                // its number is empty. The mobile phone is added to the customer only when it has
                // a number.
                order.Customer.Addresses.Billing.telephones.Add(telephone);
                order.Customer.Telephones.Add(telephone);
                if (!string.IsNullOrEmpty(telephonedois.Number))
                {
                    order.Customer.Telephones.Add(telephonedois);
                }

                // Both documents are always added. A null RG_IE becomes an empty number, while
                // CPF_CGC is trimmed without a check and must be present.
                if (objCliente.PF_PJ)
                {
                    Document doc = new Document();
                    doc.Type = "rg";
                    doc.Number = objCliente.RG_IE != null ? objCliente.RG_IE.Trim() : "";
                    order.Customer.Documents.Add(doc);
                    Document doc2 = new Document();
                    doc2.Type = "cpf";
                    doc2.Number = objCliente.CPF_CGC.Trim();
                    order.Customer.Documents.Add(doc2);
                }
                else
                {
                    Document doc = new Document();
                    doc.Type = "ie";
                    doc.Number = objCliente.RG_IE != null ? objCliente.RG_IE.Trim() : "";
                    order.Customer.Documents.Add(doc);
                    Document doc2 = new Document();
                    doc2.Type = "cnpj";
                    doc2.Number = objCliente.CPF_CGC.Trim();
                    order.Customer.Documents.Add(doc2);
                }
                var extensionAttributesCustumer = new ExtensionAttributesCustumer();
                extensionAttributesCustumer.Newsletter = " ";
                extensionAttributesCustumer.RegisterDate = objCliente.CADASTRAMENTO;
                order.Customer.ExtensionAttributes = extensionAttributesCustumer;
                #endregion CUSTOMER

                #region ADDRESS
                regiao = "BILLING ADDRESS";
                // The OMS_SHW_END_COBRANCA store parameter, read for the current store with .F. as
                // default, chooses the billing address source. It works together with the first
                // ITEM_ENDERECO found among the origin's delivery rows, held in cpfcnpj.
                string enderecoAlternativo = uti.DbGetFxParametroLojaValue("OMS_SHW_END_COBRANCA",
                    uti.GetCodigoNomeFilial().COD_FILIAL.Trim(), ".F.");
                var cpfcnpj = "";
                if (lstEntregaONSHOP.Where(x => x.ITEM_ENDERECO != null).Count() > 0)
                {
                    cpfcnpj = (lstEntregaONSHOP.Where(x => x.ITEM_ENDERECO != null)).FirstOrDefault().ITEM_ENDERECO.Trim();
                }

                // The alternative address record is used only when the parameter reads .T. after
                // trimming and upper-casing and a delivery row carries an ITEM_ENDERECO. Otherwise
                // the customer's own record fills the billing address in the else branch. An
                // alternative record without ENDERECO stops the order.
                if (enderecoAlternativo.ToUpper().Trim() == ".T." && !string.IsNullOrEmpty(cpfcnpj))
                {
                    var addressClient = FindAddressClientAlternative(objCliente.CODIGO_CLIENTE, cpfcnpj);
                    if (string.IsNullOrEmpty(addressClient.ENDERECO))
                    {
                        throw new Exception(string.Format("Cadastro do cliente Cliente_Var_Enderecos está sem endereço. Pedido: [{0}], Código Cliente: [{1}]"
                            , pedido, addressClient.CODIGO_CLIENTE));
                    }
                    // The house number is pulled out of the free-text address. Commas are removed,
                    // every digit in the text is concatenated, and that digit string is then
                    // removed from the text. Example: Rua das Flores, 123 gives Address1 Rua das
                    // Flores and Number 123. Digits in two places, as in Rua 7 de Setembro, 45,
                    // give Number 745; that string does not occur as a run, so Address1 keeps Rua
                    // 7 de Setembro 45. No digits gives Number 0 and leaves the text as is.
                    string numero = "";
                    var endString = addressClient.ENDERECO.Replace(",", "");
                    Regex regex = new Regex(@"[0-9]");
                    if (regex.IsMatch(endString))
                    {
                        foreach (var item in regex.Matches(endString))
                        {
                            numero += item.ToString();
                        }
                    }
                    else
                    {
                        numero = "0";
                    }
                    endString = endString.Replace(numero, "").Trim();
                    order.BillingAddress.Address1 = endString;
                    order.BillingAddress.Number = numero;
                    if (string.IsNullOrEmpty(addressClient.COMPLEMENTO))
                    {
                        order.BillingAddress.Address2 = string.Empty;
                    }
                    else
                    {
                        var maxLengthComplemento = uti.GetColumnMaxLength(("CLIENTES_VAREJO"), ("COMPLEMENTO"));
                        maxLengthComplemento = maxLengthComplemento > 0 ? maxLengthComplemento : 60;
                        order.BillingAddress.Address2 = addressClient.COMPLEMENTO.Trim().Length < maxLengthComplemento + 1 ?
                            addressClient.COMPLEMENTO.Trim() : addressClient.COMPLEMENTO.Trim().Substring(0, maxLengthComplemento);
                    }
                    order.BillingAddress.City = addressClient.CIDADE.Trim();
                    // Country is taken from the alternative record as stored, without the BRASIL
                    // fallback used for the customer address. The neighbourhood is trimmed and cut
                    // to 60 characters.
                    order.BillingAddress.Country = addressClient.PAIS.Trim();
                    order.BillingAddress.Description = objCliente.CLIENTE_VAREJO != null ? objCliente.CLIENTE_VAREJO.Trim() : "";
                    order.BillingAddress.FirstName = primeiroNome.Trim();
                    order.BillingAddress.LastName = sobrenome.Trim();
                    order.BillingAddress.Neighbourhood = addressClient.BAIRRO.Trim().Length > 60 ? addressClient.BAIRRO.Trim().Substring(0, 60) : addressClient.BAIRRO.Trim();
                    order.BillingAddress.State = addressClient.UF.Trim();
                    order.BillingAddress.Status = "ACTIVE";
                    order.BillingAddress.Zip = addressClient.CEP.Trim();

                    var telephoneAlternativo = new Telephone();

                    // This billing phone always prefixes DDD to TELEFONE, without the containment
                    // check used for the customer phone. With either part missing, the number is
                    // empty.
                    if (!String.IsNullOrEmpty(objCliente.DDD) && !String.IsNullOrEmpty(objCliente.TELEFONE))
                    {
                        telephoneAlternativo.Number = (objCliente.DDD.Trim() + objCliente.TELEFONE.Trim());
                    }
                    else
                    {
                        telephoneAlternativo.Number = "";
                    }
                    telephoneAlternativo.Type = "billing";
                    telephoneAlternativo.CountryCode = "+55";

                    order.BillingAddress.telephones.Add(telephoneAlternativo);

                    var extensionAttributesAddressAlter = new ExtensionAttributesAddress();
                    extensionAttributesAddressAlter.AddressId = addressClient.CODIGO_CLIENTE.Trim();
                    extensionAttributesAddressAlter.AddressType = "1";
                    // GetCodMunicipio is called twice with the same city, and a null result
                    // becomes an empty CityCode.
                    extensionAttributesAddressAlter.CityCode = GetCodMunicipio(addressClient.CIDADE.Trim()) != null ?
                        GetCodMunicipio(addressClient.CIDADE.Trim()).Trim() : "";
                    extensionAttributesAddressAlter.IsDefaultAddress = "1";

                    order.BillingAddress.ExtensionAttributes = extensionAttributesAddressAlter;
                }
                else
                {
                    // The fallback billing address uses the customer record's own fields. It
                    // applies the same street prefix, complement limit and 60-character
                    // neighbourhood cut as the customer address.
                    order.BillingAddress.Address1 = (objCliente.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + objCliente.ENDERECO.Trim();

                    if (string.IsNullOrEmpty(objCliente.COMPLEMENTO))
                    {
                        order.BillingAddress.Address2 = string.Empty;
                    }
                    else
                    {
                        var maxLengthComplemento = uti.GetColumnMaxLength(("CLIENTES_VAREJO"), ("COMPLEMENTO"));
                        maxLengthComplemento = maxLengthComplemento > 0 ? maxLengthComplemento : 60;
                        order.BillingAddress.Address2 = objCliente.COMPLEMENTO.Trim().Length < maxLengthComplemento + 1 ?
                            objCliente.COMPLEMENTO.Trim() : objCliente.COMPLEMENTO.Trim().Substring(0, maxLengthComplemento);
                    }

                    order.BillingAddress.City = objCliente.CIDADE.Trim();
                    order.BillingAddress.Country = objCliente.PAIS.Trim();
                    order.BillingAddress.Description = objCliente.CLIENTE_VAREJO != null ? objCliente.CLIENTE_VAREJO.Trim() : "";
                    order.BillingAddress.FirstName = primeiroNome.Trim();
                    order.BillingAddress.LastName = sobrenome.Trim();
                    order.BillingAddress.Neighbourhood = objCliente.BAIRRO.Trim().Length > 60 ? objCliente.BAIRRO.Trim().Substring(0, 60) : objCliente.BAIRRO.Trim();
                    order.BillingAddress.Number = objCliente.NUMERO != null ? objCliente.NUMERO.Trim() : "";
                    order.BillingAddress.State = objCliente.UF.Trim();
                    order.BillingAddress.Status = "ACTIVE";
                    order.BillingAddress.Zip = objCliente.CEP.Trim();

                    var telephoneCobranca = new Telephone();

                    if (!String.IsNullOrEmpty(objCliente.DDD) && !String.IsNullOrEmpty(objCliente.TELEFONE))
                    {
                        telephoneCobranca.Number = (objCliente.DDD.Trim() + objCliente.TELEFONE.Trim());
                    }
                    else
                    {
                        telephoneCobranca.Number = "";
                    }
                    telephoneCobranca.Type = "billing";
                    telephoneCobranca.CountryCode = "+55";

                    order.BillingAddress.telephones.Add(telephoneCobranca);

                    var extensionAttributesBilling = new ExtensionAttributesAddress();
                    extensionAttributesBilling.AddressId = objCliente.CODIGO_CLIENTE.Trim();
                    extensionAttributesBilling.AddressType = "1";
                    extensionAttributesBilling.CityCode = GetCodMunicipio(objCliente.CIDADE.Trim()) != null ? GetCodMunicipio(objCliente.CIDADE.Trim()).Trim() : "";
                    extensionAttributesBilling.IsDefaultAddress = "1";

                    order.BillingAddress.ExtensionAttributes = extensionAttributesBilling;
                }
                #endregion ADDRESS
                #region payment
                regiao = "PAYMENTS";
                // existePagamnetoValeFrete is true when the single-argument GetJsonFulfillment for
                // the order returns more than one entry. It switches payment amounts to
                // CalculoRateio and the multi-delivery Total to SomaPrecoLiquidoTotalItem plus
                // freight. At the end it lets TotalPedido and RateioDesconto replace Total and
                // Discount.
                var existePagamnetoValeFrete = GetJsonFulfillment(objPedido.PEDIDO).Count > 1 ? true : false;
                var objLojaPedidoEntrega = lstEntregaONSHOP[0];
                // With several delivery rows, Total comes from the first row of this origin. It is
                // either SomaPrecoLiquidoTotalItem for that row's SEQ_ENTREGA plus its FRETE, or
                // its VALOR_TOTAL plus FRETE. When the sum is null, Convert.ToDecimal gives 0.
                if (lstLojaPedidoEntrega.Count > 1)
                {
                    if (existePagamnetoValeFrete)
                        order.Total = Convert.ToDecimal(SomaPrecoLiquidoTotalItem(pedido, objLojaPedidoEntrega.SEQ_ENTREGA) + objLojaPedidoEntrega.FRETE);
                    else
                        order.Total = Convert.ToDecimal(objLojaPedidoEntrega.VALOR_TOTAL + objLojaPedidoEntrega.FRETE);
                }
                var lstPaymentTypes = new List<Payment>();
                var paymentNumber = 1;
                decimal? totalPagamentoPDV = 0.00m;
                var valorPagValeFrete = 0.00M;
                // A positive VALOR_TROCA on the sale adds a parcel with TIPO_PGTO > and 0000
                // placeholders to lstLojaVendaParcela. This raises the list's Count, which can
                // switch the amount rule below from VlrPago to the parcel value, and the list is
                // also passed to CalculoRateio.
                if ((objLojaVendaTotal.VALOR_TROCA ?? 0) > 0)
                {
                    lstLojaVendaParcela.Add(new LOJA_VENDA_PARCELAS
                    {
                        TIPO_PGTO = ">",
                        NUMERO_APROVACAO_CARTAO = "0000",
                        NUMERO_TITULO = "0000",
                        VALOR = objLojaVendaTotal.VALOR_TROCA,
                    });
                }
                var tipoPagto = "";
                var lstPaymentType = GetListPaymentTypes(codFilial);
                var lojaPedidoEntregaAtiva = lstEntregaONSHOP[0];//O elemento ativo é o zero. Por isso pego sempre o zero
                // One Payment is built per showrooming parcel. paymentNumber counts only payments
                // that are kept, so skipped parcels leave no gaps in the numbering.
                foreach (var item in lstLojaVendaParcelaShowRooming)
                {
                    decimal valor = 0;
                    decimal valores = 0;
                    var rat = 1.00M;
                    // The base amount per parcel is CalculoRateio when existePagamnetoValeFrete is
                    // set, and that call may also update valorPagValeFrete through ref. Otherwise
                    // it is the parcel's own VALOR when the sale has more than one parcel, and
                    // VlrPago when it has one. item.VALOR.Value throws when VALOR is null in that
                    // branch.
                    valor = existePagamnetoValeFrete ? CalculoRateio(item, objPedido, lojaPedidoEntregaAtiva, lstLojaPedidoProduto,
                        VlrDesconto, lstLojaVendaParcela, ref valorPagValeFrete, lstPaymentTypes, lstItemBarra) : (lstLojaVendaParcela.Count > 1 ? item.VALOR.Value : VlrPago);
                    //se for diferente de vale alimentação e tiver mais de uma parcela na venda calcula os valor de cada pagamentos para verificar a proporção de cada pagamento em relação ao valor do total da venda (soma dos pagamentos)
                    if (!existePagamnetoValeFrete && lstLojaVendaParcelaShowRooming.Count > 1)
                    {
                        // With several showrooming parcels and no CalculoRateio, rat scales the
                        // amounts to VlrPago. Example: parcels 60 and 40 sum to 100 and VlrPago is
                        // 50, so rat is 0.5. The payments become 30.00 and 20.00 when each base is
                        // the parcel value, or 25.00 each when the base is VlrPago. A parcel sum
                        // of 0 throws DivideByZeroException.
                        valores = lstLojaVendaParcelaShowRooming.Select(x => x.VALOR).Sum().Value;
                        rat = VlrPago / valores;
                    }

                    var valorPago = Math.Round(valor * rat, 2);//o calculo rateio acima é feito para dividir o valor pago proporcionalmente cada parcela em relação ao total do pagamento
                    tipoPagto = item.TIPO_PGTO;
                    var paymentType = "";
                    // TIPO_PGTO is translated through the store's payment type list. Only
                    // CREDIT_CARD, DEBIT_CARD, CASH, CHECK, CUSTOMER_CREDIT, PIX and BOLETO fill
                    // the Payment; any other result falls to default and leaves Type unset.
                    paymentType = GetPaymentType(lstPaymentType, tipoPagto);
                    var payment = new Payment();
                    // Dates, card installments, authorization and bank data come from the sale
                    // parcel with the same PARCELA number. When none matches, all of these are
                    // null through the ?. chain.
                    var lojaVendaParcelas = lstLojaVendaParcela.FirstOrDefault(p => p.PARCELA == item.PARCELA);
                    var parcelasCartao = lojaVendaParcelas?.PARCELAS_CARTAO;
                    var transactionDate = lojaVendaParcelas?.VENCIMENTO;
                    var brand = GetBrand(item);
                    var autorizacao = lojaVendaParcelas?.NUMERO_TITULO;
                    var banco = lojaVendaParcelas?.BANCO;
                    var agencia = lojaVendaParcelas?.AGENCIA;
                    var contaCorrente = lojaVendaParcelas?.CONTA_CORRENTE;
                    switch (paymentType)
                    {
                        // Card payments take TransactionNumber from the showrooming parcel's
                        // AUTORIZACAO, and Brand and Method from the record GetBrand finds; each
                        // is empty when missing. The fisco block copies the parcel's fiscal
                        // fields, and TIPO_INTEGRA defaults to 2 when null.
                        case "CREDIT_CARD":
                            payment.BoletoExpiresAt = null;
                            payment.TransactionNumber = item.AUTORIZACAO != null ? item.AUTORIZACAO.Trim() : "";
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Brand = brand == null ? "" : brand.ADMINISTRADORA == null ? "" : brand.ADMINISTRADORA.Trim();
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = parcelasCartao.ToString();
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "CREDIT_CARD";
                            payment.Method = brand == null ? "" : brand.REDE_CONTROLADORA == null ? "" : brand.REDE_CONTROLADORA.Trim();
                            payment.paymentOperatorNumber = item.COD_CREDENCIADORA == null ? "" : GetCnpjCredenciadora((item.COD_CREDENCIADORA).ToString().Trim());//mod:08/01/20

                            // extensionAttributesPayment is declared in this case, but C# scopes
                            // it to the whole switch block. The later cases therefore assign a
                            // fresh object to the same variable, and each must assign it before
                            // use.
                            var extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = item.CODIGO_ADMINISTRADORA ?? "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            extensionAttributesPayment.fisco.PaymentProcessor.Cnpj = item.CNPJ_PAG;
                            extensionAttributesPayment.fisco.PaymentProcessor.Uf = item.UF_PAG;
                            extensionAttributesPayment.fisco.CardGroup.IntegrationType = item.TIPO_INTEGRA != null ? (int)item.TIPO_INTEGRA : 2;
                            extensionAttributesPayment.fisco.CardGroup.IntermediaryCnpj = item.CNPJ_CREDENCIADORA;
                            extensionAttributesPayment.fisco.CardGroup.Brand = item.BANDEIRA;
                            // AUTORIZACAO is trimmed here with no null check, as it is again for
                            // PIX. A card or PIX parcel with a null AUTORIZACAO throws, and the
                            // outer catch logs region PAYMENTS.
                            extensionAttributesPayment.fisco.CardGroup.Authorization = (item.AUTORIZACAO).Trim();
                            extensionAttributesPayment.fisco.CardGroup.BeneficiaryCnpj = item.CNPJ_BENEF;
                            extensionAttributesPayment.fisco.CardGroup.IdTermPag = item.TERMINAL;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        // Debit cards fill the same fields as credit cards, except that
                        // BoletoExpiresAt is not set and AdministratorCode is trimmed when
                        // present.
                        case "DEBIT_CARD":
                            payment.TransactionNumber = item.AUTORIZACAO != null ? item.AUTORIZACAO.Trim() : "";
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Brand = brand == null ? "" : brand.ADMINISTRADORA == null ? "" : brand.ADMINISTRADORA.Trim();
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = parcelasCartao.ToString();
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "DEBIT_CARD";
                            payment.Method = brand == null ? "" : brand.REDE_CONTROLADORA == null ? "" : brand.REDE_CONTROLADORA.Trim();
                            payment.paymentOperatorNumber = item.COD_CREDENCIADORA == null ? "" : GetCnpjCredenciadora((item.COD_CREDENCIADORA).ToString().Trim());//mod:08/01/20
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = item.CODIGO_ADMINISTRADORA != null ? item.CODIGO_ADMINISTRADORA.Trim() : "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            extensionAttributesPayment.fisco.PaymentProcessor.Cnpj = item.CNPJ_PAG;
                            extensionAttributesPayment.fisco.PaymentProcessor.Uf = item.UF_PAG;
                            extensionAttributesPayment.fisco.CardGroup.IntegrationType = item.TIPO_INTEGRA != null ? (int)item.TIPO_INTEGRA : 2;
                            extensionAttributesPayment.fisco.CardGroup.IntermediaryCnpj = item.CNPJ_CREDENCIADORA;
                            extensionAttributesPayment.fisco.CardGroup.Brand = item.BANDEIRA;
                            extensionAttributesPayment.fisco.CardGroup.Authorization = (item.AUTORIZACAO).Trim();
                            extensionAttributesPayment.fisco.CardGroup.BeneficiaryCnpj = item.CNPJ_BENEF;
                            extensionAttributesPayment.fisco.CardGroup.IdTermPag = item.TERMINAL;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        // Cash, check, customer credit, PIX and boleto payments always send one
                        // installment; cash carries no bank data.
                        case "CASH":
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = "1";
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "CASH";
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        case "CHECK":
                            // Checks are marked WAITING instead of APPROVED and carry bank, branch
                            // and account from the sale parcel. AuthorizationCode is assigned
                            // twice and ends as the parcel's NUMERO_TITULO.
                            payment.FraudCheckStatus = "WAITING";
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = "1";
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "CHECK";
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = "";
                            extensionAttributesPayment.BankCode = banco;
                            extensionAttributesPayment.BankBranch = agencia;
                            extensionAttributesPayment.BankAccount = contaCorrente;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        case "CUSTOMER_CREDIT":
                            // Customer credit sends the parcel's NUMERO_TITULO as Code. Its
                            // TransactionDate comes from uti.getDateDb() instead of the parcel's
                            // due date.
                            payment.TransactionNumber = item.AUTORIZACAO != null ? item.AUTORIZACAO.Trim() : "";
                            payment.Code = autorizacao;
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = "1";
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "CUSTOMER_CREDIT";
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = "";
                            extensionAttributesPayment.TransactionDate = uti.getDateDb();
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = "";
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        // PIX and BOLETO use the parcel's VENCIMENTO as both billing and capture
                        // date, and send empty ids, acquirer and bank with a tariff of 0.
                        case "PIX":
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = "1";
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "PIX";
                            payment.BillingDate = transactionDate;
                            payment.CaptureDate = transactionDate;
                            payment.PaymentId = "";
                            payment.TransactionId = "";
                            payment.Tariff = 0;
                            payment.Acquirer = "";
                            payment.Bank = "";
                            payment.paymentOperatorNumber = item.COD_CREDENCIADORA == null ? "" : GetCnpjCredenciadora((item.COD_CREDENCIADORA).ToString().Trim());//mod:08/01/20
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            extensionAttributesPayment.fisco.PaymentProcessor.Cnpj = item.CNPJ_PAG;
                            extensionAttributesPayment.fisco.PaymentProcessor.Uf = item.UF_PAG;
                            extensionAttributesPayment.fisco.CardGroup.IntegrationType = item.TIPO_INTEGRA != null ? (int)item.TIPO_INTEGRA : 2;
                            extensionAttributesPayment.fisco.CardGroup.IntermediaryCnpj = item.CNPJ_CREDENCIADORA;
                            extensionAttributesPayment.fisco.CardGroup.Brand = item.BANDEIRA;
                            extensionAttributesPayment.fisco.CardGroup.Authorization = item.AUTORIZACAO.Trim();
                            extensionAttributesPayment.fisco.CardGroup.BeneficiaryCnpj = item.CNPJ_BENEF;
                            extensionAttributesPayment.fisco.CardGroup.IdTermPag = item.TERMINAL;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        case "BOLETO":
                            payment.FraudCheckStatus = "APPROVED";
                            payment.Currency = "BRL";
                            payment.Amount = valorPago;
                            payment.IsCaptured = true;
                            payment.Installments = "1";
                            payment.PaymentNumber = paymentNumber;
                            payment.Type = "BOLETO";
                            payment.BillingDate = transactionDate;
                            payment.CaptureDate = transactionDate;
                            payment.PaymentId = "";
                            payment.TransactionId = "";
                            payment.Tariff = 0;
                            payment.Acquirer = "";
                            payment.Bank = "";
                            payment.paymentOperatorNumber = item.COD_CREDENCIADORA == null ? "" : GetCnpjCredenciadora((item.COD_CREDENCIADORA).ToString().Trim());//mod:08/01/20
                            extensionAttributesPayment = new ExtensionAttributesPayment();
                            extensionAttributesPayment.CreditCardNumber = "";
                            extensionAttributesPayment.AdministratorCode = "";
                            extensionAttributesPayment.TransactionDate = transactionDate;
                            extensionAttributesPayment.MethodType = tipoPagto;
                            extensionAttributesPayment.AuthorizationCode = autorizacao;
                            extensionAttributesPayment.BankCode = "";
                            extensionAttributesPayment.BankBranch = "";
                            extensionAttributesPayment.BankAccount = "";
                            extensionAttributesPayment.BankCheckNumber = "";
                            extensionAttributesPayment.fisco.PaymentType = item.TIPO_PAGAMENTO;
                            payment.extensionAttributes = extensionAttributesPayment;
                            break;
                        default:
                            break;
                    }
                    // A Payment whose Type is still null after the switch is skipped before it is
                    // added. It counts neither in paymentNumber nor in totalPagamentoPDV.
                    if (payment.Type == null) { continue; }
                    lstPaymentTypes.Add(payment);
                    paymentNumber++;
                    // For EXCHANGE orders, totalPagamentoPDV is recomputed on each kept payment as
                    // twice its Amount plus VlrTotalPagar, so only the last payment counts: Amount
                    // 30 and VlrTotalPagar 20 give 80. Other origins add each parcel's VALOR.
                    // Because the total is decimal?, one null VALOR turns it null for the rest of
                    // the loop.
                    if (objPedido.LX_PEDIDO_ORIGEM == (int)eTipoPedidoOrigem.EXCHANGE) //troca
                    {
                        totalPagamentoPDV = payment.Amount;
                        totalPagamentoPDV += payment.Amount + VlrTotalPagar;
                        payment.ValorPagoPDV = VlrPago;
                    }
                    else
                    {
                        payment.ValorPagoPDV = item.VALOR;
                        totalPagamentoPDV += item.VALOR;
                    }
                }
                order.Payments = lstPaymentTypes;
                #endregion payment

                #region Itens
                regiao = "ITENS";
                var lstItem = new List<Item>();
                var lstFulfillments = new List<Fulfillment>();
                var fulfillmentList = new NewFulFillmentList();
                // The first delivery row's OPCAO_ENTREGA must be a JSON object. Its idReserve,
                // type, method, price and time keys are read into fulfillmentList, and a missing
                // key gives null. Invalid JSON throws and is logged under region ITENS.
                var jsonFull = JObject.Parse(objLojaPedidoEntrega.OPCAO_ENTREGA);
                fulfillmentList.IdReserve = (string)jsonFull["idReserve"];
                fulfillmentList.Type = (string)jsonFull["type"];
                fulfillmentList.Method = (string)jsonFull["method"];
                fulfillmentList.Price = (string)jsonFull["price"];
                fulfillmentList.Time = (string)jsonFull["time"];
                var lstLojaPedidoProdutoGradeAux = new List<LojaPedidoProdutoGrade>(); // lista para evitar itens repetidos
                                                                                       //Coloca no array os nosso fulfillments do show que esta dentro da coluna Partial
                foreach (var item in jsonFulfillments)
                {
                    // Each raw fulfillment string is deserialized into a Fulfillment in list
                    // order. These objects are later completed with items, addresses and freight,
                    // then added to order.fulfillmentList.
                    var fullAux = JsonConvert.DeserializeObject<Fulfillment>(item);
                    lstFulfillments.Add(fullAux);
                }
                fulfillmentList.FulfillmentList = lstFulfillments;
                // ListaItensProduto turns the spread grade lines into the product rows for this
                // delivery, and an empty result stops the order.
                var lstItens = ListaItensProduto(lstloPedidoProdutoGrade, objLojaPedidoEntrega, lstItemBarra, fulfillmentList);
                if (lstItens.Count == 0)
                {
                    throw new Exception("Não foi possível carregar a lista de Itens.");
                }
                foreach (var produto in lstItens)
                {
                    var objProdutoBarra = FindProdutoBarraByLojaPedidoProduto(produto);
                    var objPrdutoGriffe = FindProdutoGriffeByLojaPedidoProduto(produto);
                    // The grade line matching the product's order, barcode and seqEntrega supplies
                    // DADOS_ADICIONAIS. It can be null, and it is still added to
                    // lstLojaPedidoProdutoGradeAux, which NovaListaFulfillment receives later.
                    var item = lstloPedidoProdutoGrade.FirstOrDefault(at => at.PEDIDO == produto.PEDIDO && at.CODIGO_BARRA == produto.CODIGO_BARRA &&
                    at.SEQ_ENTREGA == seqEntrega);
                    string dadosImagem = string.Empty;
                    string dadosUrl = string.Empty;
                    string dadosPrintableUrl = string.Empty;
                    string dadosCost = string.Empty;
                    string dadosType = string.Empty;
                    if (item != null && !string.IsNullOrEmpty(item.DADOS_ADICIONAIS))
                    {
                        // DADOS_ADICIONAIS is optional JSON with image, url, printableURL, cost
                        // and type keys, and absent keys leave empty strings. A parse failure is
                        // logged with code 1293, and the item is still built with those empty
                        // values, so bad extra data does not stop the order.
                        try
                        {
                            var obj = JObject.Parse(item.DADOS_ADICIONAIS);

                            if (obj["image"] != null)
                            {
                                dadosImagem = obj["image"].ToString();
                            }
                            if (obj["url"] != null)
                            {
                                dadosUrl = obj["url"].ToString();
                            }
                            if (obj["printableURL"] != null)
                            {
                                dadosPrintableUrl = obj["printableURL"].ToString();
                            }
                            if (obj["cost"] != null)
                            {
                                dadosCost = obj["cost"].ToString();
                            }
                            if (obj["type"] != null)
                            {
                                dadosType = obj["type"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            new LogCustomException(1293, "GetOrder", pedido, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, ex.InnerException != null ? ex.InnerException.ToString() : "",
                                "Falha na Region:[" + regiao + "]", ex.GetCompleteExceptionMessage(), ex.Message, "", "");
                        }
                    }
                    lstLojaPedidoProdutoGradeAux.Add(item);
                    Item itemOrder = new Item();
                    // Four store parameters are read on every product: the SKU separator (default
                    // empty), OMS_CONSULTA_SKU (default empty), a replacement for spaces inside
                    // the color code (default empty) and the SKU layout OMS_SKU_COMPOSICAO
                    // (default 1).
                    var separador = uti.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", uti.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    var usaSkuConsultaBeltaroApi = uti.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", uti.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    var separSkuEspaco = uti.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU_COR", uti.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    var compSku = uti.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", uti.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");
                    // Replacing spaces changes produto.COR_PRODUTO itself, so the SKU and
                    // ProductColorId both carry the replaced color.
                    if (!string.IsNullOrEmpty(separSkuEspaco))
                    {
                        produto.COR_PRODUTO = produto.COR_PRODUTO.Trim().Replace(" ", separSkuEspaco);
                    }
                    // OMS_CONSULTA_SKU equal to .F. makes the barcode the SKU; otherwise the
                    // layout picks the parts. Example with separator -, product 1001, color 02 and
                    // size M: layouts 1 and 2 give 1001-02-M, with layout 2 taking color and GRADE
                    // from the barcode record. Layouts 3 and 4 omit the last separator, giving
                    // 1001-02M. Any other layout leaves Sku null, and the order stops.
                    if (!string.IsNullOrEmpty(usaSkuConsultaBeltaroApi) && usaSkuConsultaBeltaroApi.ToUpper().Trim() == ".F.")
                    {
                        itemOrder.Sku = objProdutoBarra.CODIGO_BARRA.Trim();
                    }
                    else
                    {
                        switch (compSku)
                        {
                            case "1":
                                itemOrder.Sku = produto.PRODUTO.Trim() + separador + produto.COR_PRODUTO.Trim() + separador + produto.TAMANHO;
                                break;
                            case "2":
                                itemOrder.Sku = objProdutoBarra.PRODUTO.Trim() + separador + objProdutoBarra.COR_PRODUTO.Trim() + separador + objProdutoBarra.GRADE.Trim();
                                break;
                            case "3":
                                itemOrder.Sku = objProdutoBarra.PRODUTO.Trim() + separador + objProdutoBarra.COR_PRODUTO.Trim() + objProdutoBarra.TAMANHO;
                                break;
                            case "4":
                                itemOrder.Sku = objProdutoBarra.PRODUTO.Trim() + separador + objProdutoBarra.COR_PRODUTO.Trim() + objProdutoBarra.GRADE.Trim();
                                break;
                            default:
                                break;
                        }
                    }
                    if (itemOrder.Sku == null)
                    {
                        throw new Exception("Não foi possível obter o SKU, verifique os parametros do Serviço!");
                    }
                    var descar = 0m;
                    // Dots in the cost text become commas before Convert.ToDecimal, which parses
                    // with the current culture, so 12.50 reads as 12.50 under a culture whose
                    // decimal separator is a comma. DESCONTO_ITEM then becomes the absolute
                    // difference between cost and the current discount: cost 5 and discount 3 give
                    // 2, and cost 2 and discount 3 give 1. A null DESCONTO_ITEM throws on .Value.
                    if (!string.IsNullOrEmpty(dadosCost))
                    {
                        dadosCost = dadosCost.Replace('.', ',');
                        descar = Math.Abs(Convert.ToDecimal(dadosCost));
                        produto.DESCONTO_ITEM = Math.Abs(descar - Math.Abs(produto.DESCONTO_ITEM.Value));
                    }
                    var prod = findProdutoByPedido(produto.PRODUTO.Trim());
                    // Quantity starts from QTDE_VENDA, or 0 when null, and is later overwritten
                    // from the fulfillment items in the FULFILLMENTS region.
                    itemOrder.Quantity = (int)(produto.QTDE_VENDA != null ? produto.QTDE_VENDA : 0);
                    // Name and Color each call their lookup twice, and a null description gives an
                    // empty string. Size, Brand and the three categories are empty when their
                    // record is missing, but Gtin reads the barcode record without a check.
                    itemOrder.Name = FindProdutoGriffeByLojaPedidoProduto(produto).DESC_PRODUTO != null ? FindProdutoGriffeByLojaPedidoProduto(produto).DESC_PRODUTO.Trim() : "";
                    itemOrder.Color = FindCoresByLojaPedidoProduto(produto).DESC_COR_PRODUTO != null ? FindCoresByLojaPedidoProduto(produto).DESC_COR_PRODUTO.Trim() : "";
                    itemOrder.Brand = objPrdutoGriffe != null ? objPrdutoGriffe.GRIFFE.Trim() : "";
                    itemOrder.Size = objProdutoBarra != null ? objProdutoBarra.GRADE.Trim() : "";
                    itemOrder.Categories.Add(objPrdutoGriffe != null ? objPrdutoGriffe.GRUPO_PRODUTO.Trim() : "");
                    itemOrder.Categories.Add(objPrdutoGriffe != null ? objPrdutoGriffe.SUBGRUPO_PRODUTO.Trim() : "");
                    itemOrder.Categories.Add(objPrdutoGriffe != null ? objPrdutoGriffe.TIPO_PRODUTO.Trim() : "");
                    itemOrder.Gtin = objProdutoBarra.CODIGO_BARRA.Trim();
                    itemOrder.Image = dadosImagem;
                    itemOrder.Url = dadosUrl;
                    // Weight is the product's PESO multiplied by 1000, so 0.35 becomes 350; a null
                    // PESO throws on .Value.
                    itemOrder.Weight = (findProdutoByPedido(produto.PRODUTO.Trim()).PESO.Value * 1000);
                    // A non-negative DESCONTO_ITEM is sent as Discount, with BasePrice =
                    // PRECO_LIQUIDO + discount and Price = PRECO_LIQUIDO, so 80 and 20 give
                    // BasePrice 100 and Price 80. A negative or null discount sends no discount
                    // and PRECO_LIQUIDO as both prices, because null >= 0 is false.
                    if (produto.DESCONTO_ITEM >= 0)
                    {
                        itemOrder.Discount = produto.DESCONTO_ITEM != null ? (decimal)produto.DESCONTO_ITEM : 0;
                        itemOrder.BasePrice = (produto.PRECO_LIQUIDO != null ? (decimal)produto.PRECO_LIQUIDO : 0) + (produto.DESCONTO_ITEM != null ? (decimal)produto.DESCONTO_ITEM : 0);
                        itemOrder.Price = produto.PRECO_LIQUIDO != null ? (decimal)produto.PRECO_LIQUIDO : 0;
                    }
                    else
                    {
                        itemOrder.Discount = 0;
                        itemOrder.BasePrice = (produto.PRECO_LIQUIDO != null ? (decimal)produto.PRECO_LIQUIDO : 0);
                        itemOrder.Price = itemOrder.BasePrice;
                    }
                    // Each dimension is multiplied by fatorDimensao (10), so a stored
                    // width of 2.5 becomes 25. A null or zero value, or a product above
                    // valorMaximoDimensao, falls back to 20. With the limit at
                    // int.MaxValue the fallback only happens for null or zero.
                    itemOrder.Width = (prod.LARGURA != null ? prod.LARGURA != 0 ? prod.LARGURA * fatorDimensao <= valorMaximoDimensao ? Convert.ToInt32(prod.LARGURA * fatorDimensao) : 20 : 20 : 20);//tamanho mínimo aceito Frete Pago
                    itemOrder.Height = (prod.ALTURA != null ? prod.ALTURA != 0 ? prod.ALTURA * fatorDimensao <= valorMaximoDimensao ? Convert.ToInt32(prod.ALTURA * fatorDimensao) : 20 : 20 : 20);//tamanho mínimo aceito Frete Pago
                    itemOrder.Length = (prod.COMPRIMENTO != null ? prod.COMPRIMENTO != 0 ? prod.COMPRIMENTO * fatorDimensao <= valorMaximoDimensao ? Convert.ToInt32(prod.COMPRIMENTO * fatorDimensao) : 20 : 20 : 20);//tamanho mínimo aceito Frete Pago
                    itemOrder.ExtensionAttributes.ProductId = produto.PRODUTO != null ? produto.PRODUTO.Trim() : "";
                    itemOrder.ExtensionAttributes.ProductColorId = produto.COR_PRODUTO != null ? produto.COR_PRODUTO.Trim() : "";
                    // The item seller reads ID_VENDEDOR directly, so a null seller record throws
                    // here and is logged under region ITENS.
                    itemOrder.ExtensionAttributes.Salesman = objLojaPedidoVendedor.ID_VENDEDOR.ToString();
                    // GiftWrap is 1 only when EMBRULHA_PRESENTE is true. The printing fields come
                    // from DADOS_ADICIONAIS: the cost is sent back with dots, so 12,50 becomes
                    // 12.50, and hasCustomPrinting is set whenever a printable URL exists.
                    itemOrder.ExtensionAttributes.GiftWrap = produto.EMBRULHA_PRESENTE != null && (bool)produto.EMBRULHA_PRESENTE == true ? 1 : 0;
                    itemOrder.ExtensionAttributes.PromotionalItem = 0;
                    itemOrder.ExtensionAttributes.CustomizationText = " "; //campo exigido pelo MKT-Place
                    itemOrder.ExtensionAttributes.fabricPrintingTemplateURL = dadosPrintableUrl;
                    itemOrder.ExtensionAttributes.fabricPrintingCost = dadosCost.Replace(",", ".");
                    itemOrder.ExtensionAttributes.hasCustomPrinting = string.IsNullOrEmpty(dadosPrintableUrl) ? false : true;
                    itemOrder.ExtensionAttributes.printingTypeData = dadosType;
                    lstItem.Add(itemOrder);
                }
                order.Items = lstItem;
                #endregion ITENS

                #region Fulfillments
                regiao = "FULFILLMENTS";
                // Each pass over the delivery rows rereads the first row's OPCAO_ENTREGA into the
                // order's IdReserve, Method, Time, Type and Price, and walks the same
                // fulfillmentList. With two rows, every fulfillment is therefore processed again
                // and added to order.fulfillmentList a second time. Only the address branch
                // depends on the current row's ITEM_ENDERECO.
                foreach (var itemEntrega in lstEntregaONSHOP)
                {
                    var itemSelecao = JsonConvert.DeserializeObject<NewFulFillmentList>(objLojaPedidoEntrega.OPCAO_ENTREGA);
                    var itensAux = itemSelecao.FulfillmentList;
                    order.IdReserve = itemSelecao.IdReserve;
                    order.Method = itemSelecao.Method;
                    order.Time = itemSelecao.Time;
                    order.Type = itemSelecao.Type;
                    order.Price = itemSelecao.Price;
                    foreach (var item in fulfillmentList.FulfillmentList)
                    {
                        // The items of each fulfillment are copied into ItemsT, adding to whatever
                        // ItemsT already holds. NovaListaFulfillment then rebuilds ItemsT from the
                        // order items and the grade lines collected in the item loop.
                        foreach (var itemItem in item.Items)
                        {
                            var itemIt = new ItemFulfillment();
                            itemIt = itemItem.Value;
                            item.ItemsT.Add(itemIt);
                        }
                        var itensFult = NovaListaFulfillment(lstItem, item.ItemsT, lstLojaPedidoProdutoGradeAux);
                        item.ItemsT = itensFult;
                    }
                    foreach (var item in fulfillmentList.FulfillmentList)
                    {
                        foreach (ItemFulfillment item2 in item.ItemsT)
                        {
                            // Each fulfillment item sets the quantity of the order item with the
                            // same SKU, so a SKU present in two fulfillments ends with the later
                            // quantity. A SKU with no order item throws NullReferenceException.
                            order.Items.FirstOrDefault(x => x.Sku == item2.Sku).Quantity = (int)item2.Quantity;
                        }
                    }
                    foreach (var item in fulfillmentList.FulfillmentList)
                    {
                        item.ExtensionAttributes.CardMessage = "";
                        item.ExtensionAttributes.BackOfficeId = "";

                        // A delivery row with ITEM_ENDERECO ships to that alternative address
                        // record. DeliveryAddressId is the order id followed by the trimmed
                        // ITEM_ENDERECO, so order A100 and ITEM_ENDERECO 02 give A10002.
                        if (itemEntrega.ITEM_ENDERECO != null)
                        {
                            var addressClient = FindAddressClientAlternative(objCliente.CODIGO_CLIENTE, itemEntrega.ITEM_ENDERECO);
                            item.ExtensionAttributes.DeliveryAddressId = order.Id + addressClient.ITEM_ENDERECO.Trim();
                            var numero = "";
                            if (string.IsNullOrEmpty(addressClient.ENDERECO))
                            {
                                throw new Exception(string.Format("Cadastro do cliente Cliente_Var_Enderecos está sem endereço. Pedido: [{0}], Código Cliente: [{1}]"
                                    , pedido, addressClient.CODIGO_CLIENTE));
                            }
                            // This uses the same number extraction as the alternative billing
                            // address, but Address1 is not trimmed. Removing 123 from Rua das
                            // Flores 123 therefore leaves a trailing space.
                            var endereco = addressClient.ENDERECO.Replace(",", "");
                            Regex regex = new Regex(@"[0-9]");

                            if (regex.IsMatch(endereco))
                            {
                                foreach (var v in regex.Matches(endereco))
                                {
                                    numero += v.ToString();
                                }
                            }
                            else
                            {
                                numero = "0";
                            }
                            endereco = endereco.Replace(numero, "");
                            item.Shipment.Address.Address1 = endereco;
                            if (string.IsNullOrEmpty(addressClient.COMPLEMENTO))
                            {
                                item.Shipment.Address.Address2 = string.Empty;
                            }
                            else
                            {
                                // Here the complement limit comes from the CLIENTE_VAR_ENDERECOS
                                // column, with 60 as fallback.
                                var maxLengthComplemento = uti.GetColumnMaxLength(("CLIENTE_VAR_ENDERECOS"), ("COMPLEMENTO"));
                                maxLengthComplemento = maxLengthComplemento > 0 ? maxLengthComplemento : 60;
                                item.Shipment.Address.Address2 = addressClient.COMPLEMENTO.Trim().Length < maxLengthComplemento + 1 ?
                                    addressClient.COMPLEMENTO.Trim() : addressClient.COMPLEMENTO.Trim().Substring(0, maxLengthComplemento);
                            }

                            item.Shipment.Address.City = addressClient.CIDADE.Trim();
                            item.Shipment.Address.Country = addressClient.PAIS.Trim();
                            item.Shipment.Address.Description = objCliente.CLIENTE_VAREJO != null ? objCliente.CLIENTE_VAREJO.Trim() : "";
                            item.Shipment.Address.FirstName = primeiroNome.Trim();
                            item.Shipment.Address.LastName = sobrenome.Trim();
                            // Neighbourhood is measured untrimmed and cut to 60 characters.
                            item.Shipment.Address.Neighbourhood = addressClient.BAIRRO.Length > 60 ? addressClient.BAIRRO.Substring(0, 60) : addressClient.BAIRRO;
                            item.Shipment.Address.Number = numero;
                            item.Shipment.Address.State = addressClient.UF.Trim();
                            item.Shipment.Address.Status = "ACTIVE";
                            item.Shipment.Address.Zip = addressClient.CEP.Trim();
                            // AddressId is first built from the customer code and ITEM_ENDERECO.
                            // It is replaced below by the order id followed by ITEM_ENDERECO,
                            // which is the value sent.
                            item.Shipment.Address.ExtensionAttributes.AddressId = objCliente.CODIGO_CLIENTE + addressClient.ITEM_ENDERECO.Trim();
                            item.Shipment.Address.ExtensionAttributes.AddressType = "1";
                            item.Shipment.Address.ExtensionAttributes.CityCode = GetCodMunicipio(addressClient.CIDADE.Trim()) != null ? GetCodMunicipio(addressClient.CIDADE.Trim()).Trim() : "";
                            item.Shipment.Address.ExtensionAttributes.IsDefaultAddress = "0";

                            var telephoneAlt = new Telephone();

                            // The shipping phone uses the first that is available: the alternative
                            // address's own TELEFONE as stored, then the customer's DDD +
                            // TELEFONE, then DDD_CELULAR + CELULAR, else empty.
                            if (!String.IsNullOrEmpty(addressClient.TELEFONE))
                            {
                                telephoneAlt.Number = addressClient.TELEFONE;
                            }
                            else if (!String.IsNullOrEmpty(objCliente.DDD) && !String.IsNullOrEmpty(objCliente.TELEFONE))
                            {
                                telephoneAlt.Number = objCliente.DDD.Trim() + objCliente.TELEFONE.Trim();
                            }
                            else if (!String.IsNullOrEmpty(objCliente.DDD_CELULAR) && !String.IsNullOrEmpty(objCliente.CELULAR))
                            {
                                telephoneAlt.Number = objCliente.DDD_CELULAR.Trim() + objCliente.CELULAR.Trim();
                            }
                            else
                            {
                                telephoneAlt.Number = "";
                            }
                            telephoneAlt.Type = "billing";
                            item.Shipment.Address.telephones.Add(telephoneAlt);
                            item.Shipment.Address.ExtensionAttributes.IsDefaultAddress = "0";
                            item.Shipment.Address.ExtensionAttributes.AddressId = order.Id + addressClient.ITEM_ENDERECO.Trim();
                        }
                        else
                        {
                            // Without ITEM_ENDERECO the customer's own address is used. It must
                            // have ENDERECO and BAIRRO; a missing one stops the order with the
                            // order and customer codes in the message.
                            item.ExtensionAttributes.DeliveryAddressId = objCliente.CODIGO_CLIENTE.Trim();
                            if (string.IsNullOrEmpty(objCliente.ENDERECO))
                            {
                                throw new Exception(string.Format("Cadastro do cliente em clientes_varejo sem Endereço. Pedido: [{0}], Código do Cliente: [{1}]", pedido, objCliente.CODIGO_CLIENTE));
                            }
                            if (string.IsNullOrEmpty(objCliente.BAIRRO))
                            {
                                throw new Exception(string.Format("Cadastro do cliente em clientes_varejo sem Bairro. Pedido: [{0}], Código do Cliente: [{1}]", pedido, objCliente.CODIGO_CLIENTE));
                            }
                            item.Shipment.Address.Address1 = (objCliente.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + objCliente.ENDERECO.Trim();

                            if (string.IsNullOrEmpty(objCliente.COMPLEMENTO))
                            {
                                item.Shipment.Address.Address2 = string.Empty;
                            }
                            else
                            {
                                var maxLengthComplemento = uti.GetColumnMaxLength(("CLIENTES_VAREJO"), ("COMPLEMENTO"));
                                maxLengthComplemento = maxLengthComplemento > 0 ? maxLengthComplemento : 60;
                                item.Shipment.Address.Address2 = objCliente.COMPLEMENTO.Trim().Length < maxLengthComplemento + 1 ?
                                    objCliente.COMPLEMENTO.Trim() : objCliente.COMPLEMENTO.Trim().Substring(0, maxLengthComplemento);
                            }

                            item.Shipment.Address.City = objCliente.CIDADE.Trim();
                            // Here a null or empty PAIS falls back to BRASIL, and a null NUMERO
                            // becomes 0 rather than empty.
                            item.Shipment.Address.Country = String.IsNullOrEmpty(objCliente.PAIS) ? "BRASIL" : objCliente.PAIS.Trim();
                            item.Shipment.Address.Description = objCliente.CLIENTE_VAREJO != null ? objCliente.CLIENTE_VAREJO.Trim() : "";
                            item.Shipment.Address.FirstName = primeiroNome.Trim();
                            item.Shipment.Address.LastName = sobrenome.Trim();
                            item.Shipment.Address.Neighbourhood = objCliente.BAIRRO.Trim().Length > 60 ? objCliente.BAIRRO.Trim().Substring(0, 60) : objCliente.BAIRRO.Trim();
                            item.Shipment.Address.Number = objCliente.NUMERO != null ? objCliente.NUMERO.Trim() : "0";
                            item.Shipment.Address.State = objCliente.UF.Trim();
                            item.Shipment.Address.Status = "ACTIVE";
                            item.Shipment.Address.Zip = objCliente.CEP.Trim();
                            item.Shipment.Address.ExtensionAttributes.AddressId = objCliente.CODIGO_CLIENTE.Trim();
                            item.Shipment.Address.ExtensionAttributes.AddressType = "1";
                            item.Shipment.Address.ExtensionAttributes.CityCode = GetCodMunicipio(objCliente.CIDADE.Trim()) != null ? GetCodMunicipio(objCliente.CIDADE.Trim()).Trim() : "";
                            item.Shipment.Address.ExtensionAttributes.IsDefaultAddress = "1";

                            var telephoneOne = new Telephone();

                            if (!String.IsNullOrEmpty(objCliente.DDD) && !String.IsNullOrEmpty(objCliente.TELEFONE))
                            {
                                telephoneOne.Number = objCliente.DDD.Trim() + objCliente.TELEFONE.Trim();
                            }
                            else
                            {
                                telephoneOne.Number = "";
                            }
                            telephoneOne.Type = "billing";
                            item.Shipment.Address.telephones.Add(telephoneOne);
                            item.Shipment.Address.ExtensionAttributes.IsDefaultAddress = "1";
                            item.Shipment.Address.ExtensionAttributes.AddressId = objCliente.CODIGO_CLIENTE.Trim();
                        }
                        // Fulfillments are owned by OMS. Those without DependsOn start as WAITING
                        // and dependent ones as PENDING, and ReservationId repeats the fulfillment
                        // Id.
                        item.Ownership = "OMS";
                        item.Status = item.DependsOn == null ? "WAITING" : "PENDING";
                        item.ReservationId = item.Id;
                        // GetFreteEntrega computes the freight for each fulfillment.
                        // GetIntermediaryUpload returns a tuple whose first item says whether the
                        // intermediary's cnpj and salesperson id, the second and third items, are
                        // filled.
                        item.ShippingAmount = GetFreteEntrega(pedido, orderId, item);
                        var itemUp = GetIntermediaryUpload(codFilial, pedido);
                        if (itemUp.Item1)
                        {
                            item.TransactionIntermediary.cnpj = itemUp.Item2;
                            item.TransactionIntermediary.salesPersonId = itemUp.Item3;
                        }
                        order.fulfillmentList.Add(item);
                    }
                }

                // Every payment gets the same final totalPagamentoPDV, so this must run after the
                // payment loop has finished.
                foreach (var item in order.Payments)
                {
                    item.ValorTotalPagoPDV = totalPagamentoPDV;
                }
                // && binds tighter than ||, so the test reads as LX_PEDIDO_ORIGEM 5, or origin 4
                // with TIPO_ENTREGA 1. Those orders keep Total as computed, and only Discount may
                // switch to RateioDesconto. Other orders also take TotalPedido as Total when
                // existePagamnetoValeFrete is set.
                if (objPedido.LX_PEDIDO_ORIGEM == 5 || objPedido.LX_PEDIDO_ORIGEM == 4 && objPedido.TIPO_ENTREGA == 1)
                {
                    order.Discount = existePagamnetoValeFrete ? RateioDesconto : VlrDesconto;
                }
                else
                {
                    order.Total = existePagamnetoValeFrete ? TotalPedido : order.Total;
                    order.Discount = existePagamnetoValeFrete ? RateioDesconto : VlrDesconto;
                }

                #endregion Fulfillments
                return order;
            }
            catch (Exception ex)
            {
                // Any failure is logged with code 1222 and the last region name reached, then the
                // same exception object is rethrown, so callers still receive the error after it
                // is logged.
                new LogCustomException(1222, "GetOrder", pedido, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, "Falha na Region:[" + regiao + "]", String.Empty, ex.GetCompleteExceptionMessage(), ex.Message, "", "");
                throw ex;
            }
        }
    }
}
