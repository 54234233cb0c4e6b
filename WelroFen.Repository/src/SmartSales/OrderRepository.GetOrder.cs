/*
 * Builds the OMS order view model for one store order and one OMS order id. It reads the store's
 * order, retail client, sale, installments, products and delivery rows through lookup helpers,
 * then fills in the customer, billing address, totals, payments, items and fulfillments, in that
 * order. The local ondeEstou names the current stage, so the outer catch can log where a failure
 * happened before it rethrows. An order with no delivery rows for the given order id is logged and
 * yields null instead of an exception. Store parameters read through Utils.Util decide the
 * billing-address source and how SKUs are composed.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels.Order;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Takes pedido as the store order number and orderId as the OMS id that selects this
        /// order's delivery rows. codFilial scopes the sale, product and vendor lookups.
        /// omsChannelId becomes the channel type. contador and sequencial are not read in this
        /// body.
        /// </summary>
        public VelviTix.Core.ViewModels.Order.Order GetOrder(int pedido, string codFilial, string omsClientId, string omsChannelId, string orderId, int contador, int? sequencial)
        {
            // Created before the try so that each stage fills the same instance. It is returned
            // only when every stage completes.
            VelviTix.Core.ViewModels.Order.Order pedidoOms = new VelviTix.Core.ViewModels.Order.Order();
            //loja -> oms
            string ondeEstou = string.Empty;
            try
            {
                ondeEstou = "CONSULTAS";

                // Every later lookup uses this row: its client code, PEDIDO, SITUACAO_OMS, DATA,
                // FRETE and origin fields.
                var lojaPedido = FindLojaPedidoByOrderId(pedido);

                var clienteVarejo = FindClienteByCodCliente(lojaPedido.CODIGO_CLIENTE);

                // A missing client stops the build here, because every customer and address field
                // below is read from this record.
                if (clienteVarejo == null)
                {
                    throw new Exception("Pedido sem cliente.");
                }
                // Raw delivery-option strings for this order and OMS id. Each one is later
                // deserialized into one Fulfillment and passed to ListaItensProduto.
                var pedidoPartialResult = GetStringPartial(lojaPedido.PEDIDO, orderId);

                // Delivery rows for this order filtered by orderId. The first row drives totals,
                // rateio and item selection later on.
                var fulfillmentResult = GetJsonFulfillment(lojaPedido.PEDIDO, orderId);

                // No delivery row for this OMS id means the order is logged and skipped, not
                // treated as an error. Callers must be ready for a null result.
                if (fulfillmentResult.Count().Equals(0))
                {
                    // The SQL text here is only the log message that describes the empty query. It
                    // is never executed.
                    new LogCustomException(1120, "GetOrder", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty,
                        string.Empty, $"SELECT * FROM LOJA_PEDIDO_ENTREGA " +
                        $" WHERE PEDIDO = {lojaPedido.PEDIDO} AND ID_PEDIDO_ORIGEM = '{orderId}'",
                        "Objeto fulfillment vazio");

                    return null;
                }

                // Collects only the sale date and ticket, which together are the key passed to
                // FindLojaVendaByPedidoVenda below.
                LojaVenda lojaVenda = new LojaVenda();
                var lojaPedidoVenda = FindLojaPedidoVendaByPedido(lojaPedido.PEDIDO, codFilial);
                // When the order has no order-to-sale link, the sale key comes from the showroomer
                // sale instead. That lookup must return a row, or the property reads below throw.
                if (lojaPedidoVenda == null)
                {
                    var vendaShowroomer = FindLojaVendaByPedidoVendaShowroomer(lojaPedido.PEDIDO, codFilial);

                    lojaVenda.DataVenda = vendaShowroomer.DATA_VENDA;
                    lojaVenda.Ticket = vendaShowroomer.TICKET;
                }
                else
                {
                    lojaVenda.DataVenda = lojaPedidoVenda.DATA_VENDA;
                    lojaVenda.Ticket = lojaPedidoVenda.TICKET;
                }


                // The sale found by date and ticket. Its installments feed the payments stage and
                // its VALOR_TROCA adds a change entry.
                var lojaVendaPedidoVenda = FindLojaVendaByPedidoVenda(lojaVenda, codFilial);

                var lojaVendaParcelas = FindLojaVendasParcelaByLojaVenda(lojaVendaPedidoVenda, codFilial);

                // Product lines of the order. The grade list, the barcode lookup and CalculoRateio
                // all depend on them.
                var lojaPedidosProduto = FindLojaPedidoProdutoByNumeroPedido(lojaPedido, codFilial);

                LOJA_PEDIDO_VENDEDOR lojaPedidoVendedor = FindLojaPedidoVendedorByPedido(pedido, codFilial);

                var lojaPedidoEntregaList = ListLojaPedidoEntrega(pedido);

                // Sequence number of the delivery row that matches orderId. If no row matches,
                // FirstOrDefault gives the byte default 0, and later grade filtering then looks
                // for lines with SEQ_ENTREGA 0.
                byte seqEntrega = lojaPedidoEntregaList.Where(it => it.ID_PEDIDO_ORIGEM == orderId).Select(it => it.SEQ_ENTREGA).FirstOrDefault();

                LOJA_VENDA_SHOWROOMER lojaVendaShowroomer = FindLojaVendaShowroomerByPedido(pedido, codFilial);

                var produtoBarraList = FindListProdutoBarra(lojaPedidosProduto);

                // Product grade lines limited to seqEntrega. They give the goods total below and
                // are the candidates for the outgoing items.
                var lojaPedidoProdutoGrade = CreateLojaPedidoProdutoGrade(lojaPedidosProduto, produtoBarraList, seqEntrega);

                Utils.Util util = new Utils.Util();
                ondeEstou = "ORDER";

                // Identity fields from the OMS side. Customer.CustomerId is replaced further down
                // by the store client code.
                pedidoOms.OrderId = orderId;
                pedidoOms.ChannelType = omsChannelId;
                pedidoOms.Customer.CustomerId = omsClientId;

                // SITUACAO_OMS 3 or 4 maps to PROCESSING and 2 maps to CANCELED. Any other value
                // leaves the Status that the new Order already had.
                if (lojaPedido.SITUACAO_OMS == 3 || lojaPedido.SITUACAO_OMS == 4)
                {
                    pedidoOms.Status = "PROCESSING";
                }

                if (lojaPedido.SITUACAO_OMS == 2)
                {
                    pedidoOms.Status = "CANCELED";
                }

                // A missing order date falls back to the current time, so PlacedAt is always set.
                var dataPedido = lojaPedido.DATA == null ? DateTime.Now : Convert.ToDateTime(lojaPedido.DATA);
                pedidoOms.PlacedAt = dataPedido;
                pedidoOms.PointOfSaleId = codFilial;

                // Despite its name, this accumulates the gross goods value of the grade lines, the
                // sum of PRECO_LIQUIDO times QTDE. Lines with a null price or quantity add 0.
                var discount = decimal.Zero;
                // The amount actually paid comes from the showroomer sale. It is 0 when there is
                // no such sale or its VALOR_PAGO is null.
                var paid = lojaVendaShowroomer != null ? (lojaVendaShowroomer.VALOR_PAGO == null ? decimal.Zero : Convert.ToDecimal(lojaVendaShowroomer.VALOR_PAGO)) : decimal.Zero;
                var freight = lojaPedido != null ? (lojaPedido.FRETE == null ? decimal.Zero : Convert.ToDecimal(lojaPedido.FRETE)) : decimal.Zero;

                foreach (VelviTix.Core.ViewModels.LojaPedidoProdutoGrade item in lojaPedidoProdutoGrade)
                {
                    discount += item.PRECO_LIQUIDO == null ? 0 : item.QTDE == null ? 0 : Convert.ToDecimal((item.PRECO_LIQUIDO * item.QTDE));
                }
                // The order-level discount is goods plus freight minus what was paid. Example:
                // goods 100, freight 10, paid 95 gives 15.
                var discounts = discount + freight - paid;

                // Clamped at 0, so paying more than goods plus freight never produces a negative
                // discount. Example: paid 120 against 110 gives -10, which becomes 0.
                discounts = discounts < 0 ? 0 : discounts;

                string primeiroNomeSobrenome = "";
                string primeiroNome = "";
                string Sobrenome = "";

                // A name without a space becomes the first name with an empty last name. Otherwise
                // the first and last words are kept and any middle words are dropped. Example:
                // "Maria da Silva Souza" gives "Maria" and "Souza".
                if (clienteVarejo.CLIENTE_VAREJO.Trim().IndexOf(" ") < 0)
                {
                    primeiroNome = clienteVarejo.CLIENTE_VAREJO.Trim();
                    Sobrenome = "";
                }else
                {
                    primeiroNomeSobrenome = clienteVarejo.CLIENTE_VAREJO.Trim();
                    primeiroNome = primeiroNomeSobrenome.Split(' ').First();
                    Sobrenome = primeiroNomeSobrenome.Split(' ').Last();
                }

                pedidoOms.Customer.FirstName = primeiroNome.Trim();
                pedidoOms.Customer.LastName = Sobrenome.Trim();
                pedidoOms.Discount = discounts;
                // Replaces the omsClientId assigned above, so the outgoing customer id is the
                // store's client code.
                pedidoOms.Customer.CustomerId = lojaPedido.CODIGO_CLIENTE;

                // With exactly one delivery row the total is goods plus freight. With several rows
                // the total is set in the payments stage instead.
                if (lojaPedidoEntregaList.Count == 1)
                {
                    pedidoOms.Total = discount + freight;
                }

                // E-mail is mandatory. Its absence aborts the build, and the client code goes into
                // the message.
                if (string.IsNullOrEmpty(clienteVarejo.EMAIL))
                {
                    throw new Exception("Cliente sem E-mail. Codigo_Cliente:"+ clienteVarejo.CODIGO_CLIENTE);
                }
                pedidoOms.Customer.Email = clienteVarejo.EMAIL.Trim();
                pedidoOms.Customer.DateOfBirth = Convert.ToDateTime(clienteVarejo.ANIVERSARIO);
                pedidoOms.Customer.Gender = clienteVarejo.SEXO;

                // PF_PJ true maps to INDIVIDUAL. Both false and null map to LEGAL.
                pedidoOms.Customer.Type = clienteVarejo.PF_PJ == true ? "INDIVIDUAL" : "LEGAL";
                pedidoOms.Customer.CreatedAt = clienteVarejo.CADASTRAMENTO;

                ondeEstou = "CUSTOMER";

                // A missing street type defaults to "Rua" and is put in front of the street name.
                pedidoOms.BillingAddress.AddressLine1 = ((clienteVarejo.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + clienteVarejo.ENDERECO.Trim());

                // The complement is trimmed and cut to at most 20 characters (length under 21
                // keeps it whole). Null or empty gives an empty string.
                pedidoOms.BillingAddress.AddressLine2 = string.IsNullOrEmpty(clienteVarejo.COMPLEMENTO) ? string.Empty : clienteVarejo.COMPLEMENTO.Trim().Length < 21 ? clienteVarejo.COMPLEMENTO.Trim() : clienteVarejo.COMPLEMENTO.Trim().Substring(0, 20);

                pedidoOms.BillingAddress.City = clienteVarejo.CIDADE.Trim();
                // Only PAIS is trimmed here, and an empty value falls back to "BRASIL".
                pedidoOms.BillingAddress.Country = string.IsNullOrEmpty(clienteVarejo.PAIS.Trim()) ? "BRASIL" : clienteVarejo.PAIS.Trim();

                pedidoOms.BillingAddress.AddressName = clienteVarejo.CLIENTE_VAREJO != null ? clienteVarejo.CLIENTE_VAREJO.Trim() : "";
                pedidoOms.BillingAddress.ContactName = primeiroNome.Trim() + " " + Sobrenome.Trim();

                // The neighbourhood is cut to 35 characters. This branch does not trim it first.
                pedidoOms.BillingAddress.Neighbourhood = string.IsNullOrEmpty(clienteVarejo.BAIRRO) ? "" : clienteVarejo.BAIRRO.Length > 35 ? clienteVarejo.BAIRRO.Substring(0, 35) : clienteVarejo.BAIRRO;
                pedidoOms.BillingAddress.Number = clienteVarejo.NUMERO != null ? clienteVarejo.NUMERO.Trim() : "";
                pedidoOms.BillingAddress.State = clienteVarejo.UF.Trim();
                pedidoOms.BillingAddress.ZipCode = clienteVarejo.CEP.Trim();

                //valida se existe telefone e ddd
                if (!string.IsNullOrEmpty(clienteVarejo.DDD) && !string.IsNullOrEmpty(clienteVarejo.TELEFONE))
                {
                    // If the phone text already contains the area code anywhere, it is used as it
                    // is; otherwise the area code is put in front. Example: DDD "11" and TELEFONE
                    // "912345678" give "11912345678".
                    pedidoOms.BillingAddress.ContactPhone = clienteVarejo.TELEFONE.Trim().Contains(clienteVarejo.DDD.Trim()) ? clienteVarejo.TELEFONE.Trim() : clienteVarejo.DDD.Trim() + clienteVarejo.TELEFONE.Trim();
                }
                else
                {
                    pedidoOms.BillingAddress.ContactPhone = "";
                }

                //valida se existe celular e ddd
                if (!string.IsNullOrEmpty(clienteVarejo.DDD_CELULAR) && !string.IsNullOrEmpty(clienteVarejo.CELULAR))
                {
                    // Same rule as the billing phone, applied to the mobile number and its own
                    // area code.
                    pedidoOms.Customer.MobilePhone = clienteVarejo.CELULAR.Trim().Contains(clienteVarejo.DDD_CELULAR.Trim()) ? clienteVarejo.CELULAR.Trim() : clienteVarejo.DDD_CELULAR.Trim() + clienteVarejo.CELULAR.Trim();

                }
                else
                {
                    pedidoOms.Customer.MobilePhone = "";
                }

                // CPF_CGC is trimmed without a null check, while RG_IE falls back to an empty
                // string.
                pedidoOms.Customer.DocumentNumber.cpf = clienteVarejo.CPF_CGC.Trim();
                pedidoOms.Customer.DocumentNumber.rg = clienteVarejo.RG_IE != null ? clienteVarejo.RG_IE.Trim() : "";

                ondeEstou = "BILLING ADDRESS";
                // The flag is read for the filial returned by util.GetCodigoNomeFilial, not for
                // the codFilial argument. It defaults to ".F." when the parameter is absent.
                string EnderecoCobrancaSHOWROOMER = util.DbGetFxParametroLojaValue("OMS_SHW_END_COBRANCA", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), ".F.");
                var ItemEnderecoAlternativo = "";

                // The alternative address id comes from the first delivery row that has
                // ITEM_ENDERECO set.
                if (fulfillmentResult.Where(x => x.ITEM_ENDERECO != null).Count() > 0)
                {
                    ItemEnderecoAlternativo = fulfillmentResult.Where(x => x.ITEM_ENDERECO != null).FirstOrDefault().ITEM_ENDERECO.Trim();
                }


                // The client's alternative address is used only when the flag is ".T." (case and
                // spaces ignored) and some delivery row names an address. Otherwise the main
                // client record is used.
                if (EnderecoCobrancaSHOWROOMER.ToUpper().Trim() == ".T." && !string.IsNullOrEmpty(ItemEnderecoAlternativo))
                {
                    // The returned record is read without a null check. An empty street aborts
                    // with an error that names the order and client.
                    CLIENTE_VAR_ENDERECOS clienteVarEnderecos = FindAddressClientAlternative(clienteVarejo.CODIGO_CLIENTE, ItemEnderecoAlternativo);
                    if (string.IsNullOrEmpty(clienteVarEnderecos.ENDERECO))
                    {
                        throw new Exception($"Cadastro do cliente Cliente_Var_Enderecos está sem endereço. Pedido: [{pedido}], Código Cliente: [{clienteVarEnderecos.CODIGO_CLIENTE}]");
                    }


                    var numero = "";
                    // Commas are removed first, so they do not stay behind once the digits are
                    // pulled out of the street text.
                    var enderecoN = clienteVarEnderecos.ENDERECO.Replace(",", "");

                    Regex number = new Regex("[0-9]");

                    // Every digit in the street text is joined in order to form the house number,
                    // and a street with no digits gets "0". Example: "Rua Alfa, 123" gives number
                    // "123" and street "Rua Alfa".
                    if (number.IsMatch(enderecoN))
                    {
                        foreach (var m in number.Matches(enderecoN))
                        {
                            numero += m.ToString();
                        }
                    }
                    else
                    {
                        numero = "0";
                    }
                    // Removes the joined digit string from the street, then trims the result, to
                    // get the street name alone.
                    enderecoN = enderecoN.Replace(numero, "").Trim();


                    pedidoOms.BillingAddress.AddressLine1 = enderecoN;
                    pedidoOms.BillingAddress.Number = numero;

                    pedidoOms.BillingAddress.AddressLine2 = string.IsNullOrEmpty(clienteVarEnderecos.COMPLEMENTO) ? string.Empty : clienteVarEnderecos.COMPLEMENTO.Trim().Length < 21 ? clienteVarEnderecos.COMPLEMENTO.Trim() : clienteVarEnderecos.COMPLEMENTO.Trim().Substring(0, 20);

                    pedidoOms.BillingAddress.City = clienteVarEnderecos.CIDADE.Trim();
                    pedidoOms.BillingAddress.Country = clienteVarEnderecos.PAIS.Trim();

                    pedidoOms.BillingAddress.AddressName = clienteVarejo.CLIENTE_VAREJO != null ? clienteVarejo.CLIENTE_VAREJO.Trim() : "";
                    pedidoOms.BillingAddress.ContactName = primeiroNome.Trim() + " " + Sobrenome.Trim();

                    // The neighbourhood is trimmed before being cut to 35 characters.
                    pedidoOms.BillingAddress.Neighbourhood = (clienteVarEnderecos.BAIRRO.Trim().Length > 35 ? clienteVarEnderecos.BAIRRO.Trim().Substring(0, 35) : clienteVarEnderecos.BAIRRO.Trim());
                    pedidoOms.BillingAddress.State = clienteVarEnderecos.UF.Trim();
                    pedidoOms.BillingAddress.ZipCode = clienteVarEnderecos.CEP.Trim();

                    //valida se existe telefone e ddd
                    if (!string.IsNullOrEmpty(clienteVarejo.DDD) && !string.IsNullOrEmpty(clienteVarejo.TELEFONE))
                    {
                        // In this branch the area code is always put in front, without the
                        // contains check used above.
                        pedidoOms.BillingAddress.ContactPhone = clienteVarejo.DDD.Trim() + clienteVarejo.TELEFONE.Trim();
                    }
                    else
                    {
                        pedidoOms.BillingAddress.ContactPhone = "";
                    }

                }
                else
                {
                    pedidoOms.BillingAddress.AddressLine1 = ((clienteVarejo.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + clienteVarejo.ENDERECO.Trim());

                    pedidoOms.BillingAddress.AddressLine2 = string.IsNullOrEmpty(clienteVarejo.COMPLEMENTO) ? string.Empty : clienteVarejo.COMPLEMENTO.Trim().Length < 21 ? clienteVarejo.COMPLEMENTO.Trim() : clienteVarejo.COMPLEMENTO.Trim().Substring(0, 20);

                    pedidoOms.BillingAddress.City = clienteVarejo.CIDADE.Trim();
                    // Unlike the first assignment, PAIS is used here without the "BRASIL"
                    // fallback.
                    pedidoOms.BillingAddress.Country = clienteVarejo.PAIS.Trim();

                    pedidoOms.BillingAddress.AddressName = clienteVarejo.CLIENTE_VAREJO != null ? clienteVarejo.CLIENTE_VAREJO.Trim() : "";
                    pedidoOms.BillingAddress.ContactName = primeiroNome.Trim() + " " + Sobrenome.Trim();

                    pedidoOms.BillingAddress.Neighbourhood = (clienteVarejo.BAIRRO.Trim().Length > 35 ? clienteVarejo.BAIRRO.Trim().Substring(0, 35) : clienteVarejo.BAIRRO.Trim());
                    pedidoOms.BillingAddress.Number = clienteVarejo.NUMERO != null ? clienteVarejo.NUMERO.Trim() : "";
                    pedidoOms.BillingAddress.State = clienteVarejo.UF.Trim();
                    pedidoOms.BillingAddress.ZipCode = clienteVarejo.CEP.Trim();

                    //valida se existe telefone e ddd
                    if (!string.IsNullOrEmpty(clienteVarejo.DDD) && !string.IsNullOrEmpty(clienteVarejo.TELEFONE))
                    {
                        pedidoOms.BillingAddress.ContactPhone = clienteVarejo.DDD.Trim() + clienteVarejo.TELEFONE.Trim();
                    }
                    else
                    {
                        pedidoOms.BillingAddress.ContactPhone = "";
                    }
                }


                ondeEstou = "PAYMENTS";
                // True when the order has more than one delivery row across all OMS ids, not only
                // this one. This choice switches totals, payment rateio and the final discount.
                bool teveEnvio = GetJsonFulfillment(lojaPedido.PEDIDO).Count > 1;
                // Safe because the empty-result case already returned null. Only the first row for
                // this OMS id drives totals and items.
                var lojaPedidoEntrega = fulfillmentResult.First();
                if (lojaPedidoEntregaList.Count > 1)
                {
                    // With several delivery rows, a split order sums the net item prices of this
                    // delivery's sequence plus its freight. Otherwise the delivery row's own
                    // VALOR_TOTAL plus FRETE is used.
                    pedidoOms.Total = teveEnvio == true ? Convert.ToDecimal(SomaPrecoLiquidoTotalItem(pedido, lojaPedidoEntrega.SEQ_ENTREGA) + lojaPedidoEntrega.FRETE) : Convert.ToDecimal(lojaPedidoEntrega.VALOR_TOTAL + lojaPedidoEntrega.FRETE);
                }

                var payments = new List<VelviTix.Core.ViewModels.Order.Payment>();
                decimal vlTotalpagamento = 0;
                decimal? valorTotalPagoPedido = 0;

                // Change given on the sale (VALOR_TROCA above 0) becomes an extra installment. It
                // has type code ">" and "0000" placeholders, so it goes through the same payment
                // loop as real installments.
                decimal? trocoGeradoPorParcela = lojaVendaPedidoVenda.VALOR_TROCA > 0 ? lojaVendaPedidoVenda.VALOR_TROCA : new Nullable<decimal>(0);

                if (trocoGeradoPorParcela > 0)
                {
                    LOJA_VENDA_PARCELAS loja_venda_parcelas = new LOJA_VENDA_PARCELAS();
                    loja_venda_parcelas.TIPO_PGTO = ">";
                    loja_venda_parcelas.NUMERO_APROVACAO_CARTAO = "0000";
                    loja_venda_parcelas.NUMERO_TITULO = "0000";
                    loja_venda_parcelas.VALOR = trocoGeradoPorParcela;
                    lojaVendaParcelas.Add(loja_venda_parcelas);

                }

                var paymentType = "";

               // Payment-type mapping for this branch. GetPaymentType uses it to turn each
               // installment's TIPO_PGTO into an OMS type such as CREDIT_CARD or PIX.
               var blockPayments = GetListPaymentTypes(codFilial);

                foreach (LOJA_VENDA_PARCELAS loja_venda_parcelas in lojaVendaParcelas)
                {
                    decimal calcParcela = 0;
                    decimal totalParcelas = 0;
                    decimal percentualParcela = 1;
                    decimal totalPedido = 0;

                    // For a split order CalculoRateio computes this installment's share. It
                    // receives the payments list and the running total vlTotalpagamento by ref, so
                    // each call builds on the earlier ones.
                    if (teveEnvio == true)
                    {
                        totalPedido = CalculoRateio(loja_venda_parcelas, lojaPedido, lojaPedidoEntrega, lojaPedidosProduto, discounts, lojaVendaParcelas, ref vlTotalpagamento, payments, produtoBarraList);
                    }
                    else
                    {
                        // Without a split, a single installment takes the whole paid amount.
                        // Several installments start from their own value and are scaled below.
                        totalPedido = lojaVendaParcelas.Count == 1 ? paid : loja_venda_parcelas.VALOR.Value;
                    }

                    if (!teveEnvio)
                    {
                        // Each installment is scaled by paid over the sum of all installments.
                        // Nulls are skipped by Sum, and a zero sum throws DivideByZeroException.
                        // Example: installments 60 and 40 with paid 90 give 0.9, so 54.00 and
                        // 36.00.
                        if (lojaVendaParcelas.Count > 1)
                        {
                            totalParcelas = lojaVendaParcelas.Select(x => x.VALOR).Sum().Value;
                            percentualParcela = paid / totalParcelas;
                        }
                    }

                    // Rounded to 2 decimals with the default banker's rounding of Math.Round.
                    calcParcela = Math.Round((totalPedido * percentualParcela), 2);

                    var blockPayment = loja_venda_parcelas.TIPO_PGTO;
                    paymentType = GetPaymentType(blockPayments, blockPayment);

                    VelviTix.Core.ViewModels.Order.Payment payment = new VelviTix.Core.ViewModels.Order.Payment();
                    GetBrand(loja_venda_parcelas);
                    // Only CREDIT_CARD and PIX fill currency and payment id, both from the card
                    // approval number. Other types leave the new Payment empty.
                    switch (paymentType)
                    {
                        case "CREDIT_CARD":
                            payment.Currency = "BRL";
                            payment.PaymentId = loja_venda_parcelas.NUMERO_APROVACAO_CARTAO;
                            break;
                        case "PIX":
                            payment.Currency = "BRL";
                            payment.PaymentId = loja_venda_parcelas.NUMERO_APROVACAO_CARTAO;
                            break;
                    }

                foreach (VelviTix.Core.ViewModels.Order.Payment item in payments)
                {
                    valorTotalPagoPedido = valorTotalPagoPedido + item.Balance.Paid.Amount;
                }
            }

                 pedidoOms.Payments = payments;

                   ondeEstou = "ITENS";
                   List<VelviTix.Core.ViewModels.Order.Item> items = new List<VelviTix.Core.ViewModels.Order.Item>();
                
                var fulfillments = new List<VelviTix.Core.ViewModels.Order.Fulfillment>();
                
                // Parsing throws if the first delivery row's OPCAO_ENTREGA is not valid JSON, and
                // that aborts the build at the ITENS stage.
                JObject itensEntrega = JObject.Parse(lojaPedidoEntrega.OPCAO_ENTREGA);

                var lojaPedidoProdutoGradeConsolidado = new List<VelviTix.Core.ViewModels.LojaPedidoProdutoGrade>();

                // Each partial string must deserialize to a single Fulfillment object.
                // ListaItensProduto uses the resulting list to choose which product lines become
                // items.
                foreach (var opcaoEntrega in pedidoPartialResult)
                {
                    VelviTix.Core.ViewModels.Order.Fulfillment fulfillment = JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.Order.Fulfillment>(opcaoEntrega);
                    fulfillments.Add(fulfillment);
                }

                var itensProduto = ListaItensProduto(lojaPedidoProdutoGrade, lojaPedidoEntrega, produtoBarraList, fulfillments);

                // An order that yields no items is treated as an error, not as an empty order.
                if (itensProduto.Count() == 0)
                {
                    throw new Exception("Não foi possível carregar a lista de Itens.");
                }

                foreach (VelviTix.Core.ViewModels.LojaPedidoProdutoGrade produto in itensProduto)
                {
                    PRODUTOS_BARRA produtoBarra = FindProdutoBarraByLojaPedidoProduto(produto);

                    var produtoGrid = FindProdutoGriffeByLojaPedidoProduto(produto);

                    // Matches the full grade line by order, barcode and this order's delivery
                    // sequence. It can be null, and then the extra data is skipped.
                    VelviTix.Core.ViewModels.LojaPedidoProdutoGrade filteredLine = lojaPedidoProdutoGrade.FirstOrDefault(at => at.PEDIDO == produto.PEDIDO && at.CODIGO_BARRA == produto.CODIGO_BARRA && at.SEQ_ENTREGA == seqEntrega);

                    var image = string.Empty;
                    var url = string.Empty;
                    var printableURL = string.Empty;
                    var cost = string.Empty;
                    var type = string.Empty;

                    lojaPedidoProdutoGradeConsolidado.Add(filteredLine);

                    #region DADOS ADICIONAIS

                    // Optional keys image, url, printableURL, cost and type are read from the JSON
                    // in DADOS_ADICIONAIS. Keys that are missing stay as empty strings.
                    if (filteredLine != null && !string.IsNullOrEmpty(filteredLine.DADOS_ADICIONAIS))
                    {
                        try
                        {
                            JObject jObject = JObject.Parse(filteredLine.DADOS_ADICIONAIS);

                            if (jObject["image"] != null)
                            {
                                image = jObject["image"].ToString();
                            }

                            if (jObject["url"] != null)
                            {
                                url = jObject["url"].ToString();
                            }

                            if (jObject["printableURL"] != null)
                            {
                                printableURL = jObject["printableURL"].ToString();
                            }

                            if (jObject["cost"] != null)
                            {
                                cost = jObject["cost"].ToString();
                            }

                            if (jObject["type"] != null)
                            {
                                type = jObject["type"].ToString();
                            }

                        }
                        catch (Exception ex)
                        {
                            // A malformed JSON blob is logged with code 1293 and the item is still
                            // built, using the default empty values.
                            new LogCustomException(1293, "GetOrder", pedido, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO,
                            ex.InnerException != null ? ex.InnerException.ToString() : "", "Falha na Region:[" + ondeEstou + "]", ex.GetCompleteExceptionMessage(), ex.Message);
                        }
                    }

                    var item = new VelviTix.Core.ViewModels.Order.Item();
                    #endregion


                    #region Sku

                    //Novo parametro para listar o SKU ou o CODIGO DE BARRAS
                    var parametroSeparador = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    // The four SKU parameters are read per product for the filial returned by
                    // util, not for codFilial. Empty defaults apply except composition, which
                    // defaults to "1".
                    var parametroSKU = util.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");

                    var parametroSeparadorCor = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU_COR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
                    var parametroSkuComposicao = util.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");

                    if (!string.IsNullOrEmpty(parametroSeparadorCor))
                    {
                        // Changes produto.COR_PRODUTO in place: spaces become the configured
                        // separator. Example: "AZUL MARINHO" with "_" gives "AZUL_MARINHO".
                        produto.COR_PRODUTO = produto.COR_PRODUTO.Trim().Replace(" ", parametroSeparadorCor);
                    }

                    // A ".F." value for OMS_CONSULTA_SKU sends the barcode as the SKU. In that
                    // branch SkuId is not assigned.
                    if (!string.IsNullOrEmpty(parametroSKU) && parametroSKU.ToUpper().Trim() == ".F.")
                    {
                        item.Sku.sku = produtoBarra.CODIGO_BARRA.Trim();
                    }
                    else
                    {
                        // The SKU is built from product, colour and size joined by the separator.
                        // Example for "1" with "-": "123", "01", "M" give "123-01-M". Option 4
                        // puts no separator before the grade, and any other value leaves the SKU
                        // unset.
                        switch (parametroSkuComposicao)
                        {
                            case "1":
                                item.Sku.sku = produto.PRODUTO.Trim() + parametroSeparador + produto.COR_PRODUTO.Trim() + parametroSeparador + produto.TAMANHO;
                                break;
                            case "2":
                                item.Sku.sku = produtoBarra.PRODUTO.Trim() + parametroSeparador + produtoBarra.COR_PRODUTO.Trim() + parametroSeparador + produtoBarra.GRADE.Trim();
                                break;
                            case "3":
                                item.Sku.sku = produtoBarra.PRODUTO.Trim() + parametroSeparador + produtoBarra.COR_PRODUTO.Trim() + parametroSeparador + produtoBarra.TAMANHO.ToString(); ;
                                break;
                            case "4":
                                item.Sku.sku = produtoBarra.PRODUTO.Trim() + parametroSeparador + produtoBarra.COR_PRODUTO.Trim() + produtoBarra.GRADE.Trim();
                                break;
                        }

                        // SkuId copies the composed SKU. The fulfillment stage later matches items
                        // on Sku.sku.
                        item.Sku.SkuId = item.Sku.sku;
                    }

                    if (item.Sku == null)
                    {
                        throw new Exception("Não foi possível obter o SKU, verifique os parametros do Serviço!");
                    }

                    decimal costDecimal = 0;
                    if (!string.IsNullOrEmpty(cost))
                    {
                        // Dots become commas before Convert.ToDecimal, which parses with the
                        // current culture, so "12.50" is read as 12.50 under a comma-decimal
                        // culture.
                        cost = cost.Replace('.', ',');
                        costDecimal = Math.Abs(Convert.ToDecimal(cost));
                        // The item discount becomes the distance between cost and the absolute
                        // stored discount. Example: cost 10 and DESCONTO_ITEM -3 give 7. A null
                        // DESCONTO_ITEM throws here.
                        produto.DESCONTO_ITEM = Math.Abs(costDecimal - Math.Abs(produto.DESCONTO_ITEM.Value));
                    }

                    item.Quantity = produto.QTDE_VENDA.HasValue ? produto.QTDE_VENDA.Value : 0;
                    item.Discount = produto.DESCONTO_ITEM.HasValue ? produto.DESCONTO_ITEM.Value : 0;

                    item.Price = produto.PRECO_LIQUIDO.HasValue ? produto.PRECO_LIQUIDO.Value : 0;

                    item.Name = FindProdutoGriffeByLojaPedidoProduto(produto).DESC_PRODUTO != null ? FindProdutoGriffeByLojaPedidoProduto(produto).DESC_PRODUTO.Trim() : "";

                    // Weight is converted to thousandths and cut to an int. Example: PESO 0.4567
                    // gives 456. A null PESO throws.
                    item.Sku.weight.value = (int)(findProdutoByPedido(produto.PRODUTO.Trim()).PESO.Value * 1000);

                    // Every item gets fixed dimensions of 20 on each side.
                    item.Sku.length.value = 20;
                    item.Sku.width.value = 20;
                    item.Sku.height.value = 20;



                    items.Add(item);
                        #endregion
                    }

                    // Items are assigned before the fulfillment stage, which then overwrites their
                    // quantities.
                    pedidoOms.Items = items;

                    ondeEstou = "FULFILLMENTS";

                    foreach (var lojaPedidoEnt in fulfillmentResult)
                    {
                        List<VelviTix.Core.ViewModels.Order.Fulfillment> fulfillment = JsonConvert.DeserializeObject<List<VelviTix.Core.ViewModels.Order.Fulfillment>>(lojaPedidoEntrega.OPCAO_ENTREGA);

                        foreach (var f in fulfillment)
                        {
                            foreach (var item in f.Items)
                            {
                                VelviTix.Core.ViewModels.Order.ItemFulFillment newItem = new VelviTix.Core.ViewModels.Order.ItemFulFillment();
                                newItem = item;

                                f.Items.Add(newItem);
                            }
                        }

                        // Each fulfillment item's quantity replaces the quantity of the order item
                        // whose Sku.sku equals its SkuId. If no item matches, FirstOrDefault
                        // returns null and the assignment throws.
                        foreach (var fulfill in fulfillment)
                        {
                            foreach (var item3 in fulfill.Items)
                            {
                                pedidoOms.Items.FirstOrDefault(y => y.Sku.sku == item3.SkuId).Quantity = item3.Quantity;
                            }
                        }

                        foreach (var fulfill in fulfillment)
                        {
                            // A delivery row with ITEM_ENDERECO ships to that alternative client
                            // address. Otherwise it ships to the main client record.
                            if (lojaPedidoEnt.ITEM_ENDERECO != null)
                            {
                                CLIENTE_VAR_ENDERECOS clienteVarEnderecos = FindAddressClientAlternative(clienteVarejo.CODIGO_CLIENTE, lojaPedidoEnt.ITEM_ENDERECO);

                                // Novo campo com o complemento número
                                var numero = "";

                                if (string.IsNullOrEmpty(clienteVarEnderecos.ENDERECO))
                                {
                                    throw new Exception($"Cadastro do cliente Cliente_Var_Enderecos está sem endereço. Pedido: [{pedido}], Código Cliente: [{clienteVarEnderecos.CODIGO_CLIENTE}]");
                                }

                                // Uses the same digit-extraction rule as the alternative billing
                                // address, but the street here is not trimmed after the number is
                                // removed.
                                var enderecoN = clienteVarEnderecos.ENDERECO.Replace(",", "");

                                Regex number = new Regex("[0-9]");

                                if (number.IsMatch(enderecoN))
                                {
                                    foreach (var m in number.Matches(enderecoN))
                                    {
                                        numero += m.ToString();
                                    }
                                }
                                else
                                {
                                    numero = "0";
                                }
                                enderecoN = enderecoN.Replace(numero, "");

                                fulfill.Shipment.Address.AddressLine1 = enderecoN;

                                fulfill.Shipment.Address.AddressLine2 = string.IsNullOrEmpty(clienteVarEnderecos.COMPLEMENTO) ? string.Empty : clienteVarEnderecos.COMPLEMENTO.Trim().Length < 21 ? clienteVarEnderecos.COMPLEMENTO.Trim() : clienteVarEnderecos.COMPLEMENTO.Trim().Substring(0, 20);

                                fulfill.Shipment.Address.City = clienteVarEnderecos.CIDADE.Trim();
                                fulfill.Shipment.Address.Country = clienteVarEnderecos.PAIS.Trim();

                                fulfill.Shipment.Address.AddressName = clienteVarejo.CLIENTE_VAREJO != null ? clienteVarejo.CLIENTE_VAREJO.Trim() : "";
                                fulfill.Shipment.Address.ContactName = primeiroNome.Trim() + " " + Sobrenome.Trim();

                                fulfill.Shipment.Address.Neighbourhood = clienteVarEnderecos.BAIRRO.Length > 35 ? clienteVarEnderecos.BAIRRO.Substring(0, 35) : clienteVarEnderecos.BAIRRO;
                                fulfill.Shipment.Address.Number = numero;
                                fulfill.Shipment.Address.State = clienteVarEnderecos.UF.Trim();
                                fulfill.Shipment.Address.ZipCode = clienteVarEnderecos.CEP.Trim();

                                // The phone is chosen in this order: the address's own phone as
                                // stored, then the client's DDD plus phone, then the mobile number
                                // with its area code, else empty.
                                if (!string.IsNullOrEmpty(clienteVarEnderecos.TELEFONE))
                                {
                                    fulfill.Shipment.Address.ContactPhone = clienteVarEnderecos.TELEFONE;
                                }
                                else if (!string.IsNullOrEmpty(clienteVarejo.DDD) && !string.IsNullOrEmpty(clienteVarejo.TELEFONE))
                                {
                                    fulfill.Shipment.Address.ContactPhone = clienteVarejo.DDD.Trim() + clienteVarejo.TELEFONE.Trim();
                                }
                                else if (!string.IsNullOrEmpty(clienteVarejo.DDD_CELULAR) && !string.IsNullOrEmpty(clienteVarejo.CELULAR))
                                {
                                    fulfill.Shipment.Address.ContactPhone = clienteVarejo.DDD_CELULAR.Trim() + clienteVarejo.CELULAR.Trim();
                                }
                                else
                                {
                                    fulfill.Shipment.Address.ContactPhone = "";
                                }
                            }
                            else
                            {
                                // Street and neighbourhood are required for shipping to the main
                                // record. Either one missing aborts with the order and client
                                // codes in the message.
                                if (string.IsNullOrEmpty(clienteVarejo.ENDERECO))
                                {
                                    throw new Exception($"Cadastro do cliente em clientes_varejo sem Endereço. Pedido: [{pedido}], Código do Cliente: [{clienteVarejo.CODIGO_CLIENTE}]");
                                }

                                if (string.IsNullOrEmpty(clienteVarejo.BAIRRO))
                                {
                                    throw new Exception($"Cadastro do cliente em clientes_varejo sem Bairro. Pedido: [{pedido}], Código do Cliente: [{clienteVarejo.CODIGO_CLIENTE}]");
                                }

                                fulfill.Shipment.Address.AddressLine1 = ((clienteVarejo.TIPO_LOGRADOURO ?? "Rua").Trim() + " " + clienteVarejo.ENDERECO.Trim());

                                fulfill.Shipment.Address.AddressLine2 = string.IsNullOrEmpty(clienteVarejo.COMPLEMENTO) ? string.Empty : clienteVarejo.COMPLEMENTO.Trim().Length < 21 ? clienteVarejo.COMPLEMENTO.Trim() : clienteVarejo.COMPLEMENTO.Trim().Substring(0, 20);

                                fulfill.Shipment.Address.City = clienteVarejo.CIDADE.Trim();
                                fulfill.Shipment.Address.Country = string.IsNullOrEmpty(clienteVarejo.PAIS) ? "BRASIL" : clienteVarejo.PAIS.Trim();

                                fulfill.Shipment.Address.AddressName = clienteVarejo.CLIENTE_VAREJO != null ? clienteVarejo.CLIENTE_VAREJO.Trim() : "";
                                fulfill.Shipment.Address.ContactName = primeiroNome.Trim() + " " + Sobrenome.Trim();

                                fulfill.Shipment.Address.Neighbourhood = (clienteVarejo.BAIRRO.Trim().Length > 35 ? clienteVarejo.BAIRRO.Trim().Substring(0, 35) : clienteVarejo.BAIRRO.Trim());
                                // Unlike the billing address, a missing number defaults to "0"
                                // here rather than an empty string.
                                fulfill.Shipment.Address.Number = clienteVarejo.NUMERO != null ? clienteVarejo.NUMERO.Trim() : "0";
                                fulfill.Shipment.Address.State = clienteVarejo.UF.Trim();
                                fulfill.Shipment.Address.ZipCode = clienteVarejo.CEP.Trim();

                                if (!string.IsNullOrEmpty(clienteVarejo.DDD) && !string.IsNullOrEmpty(clienteVarejo.TELEFONE))
                                {
                                    fulfill.Shipment.Address.ContactPhone = clienteVarejo.DDD.Trim() + clienteVarejo.TELEFONE.Trim();
                                }
                                else
                                {
                                    fulfill.Shipment.Address.ContactPhone = "";
                                }
                            }

                        // Each fulfillment carries the freight for this order and OMS id.
                        fulfill.Shipment.Amount = GetFreteEntrega(pedido, orderId);

                            pedidoOms.Fulfillments.Add(fulfill);
                        }
                    }

                    foreach (var item1 in pedidoOms.Payments)
                    {
                        valorTotalPagoPedido = valorTotalPagoPedido + item1.Balance.Paid.Amount;
                    }

                    // Origin 5, or origin 4 with delivery type 1, adjusts only the discount. For
                    // other orders a split order also takes its total from TotalPedido. A split
                    // order takes its discount from RateioDesconto, and the others keep the
                    // order-level discounts value.
                    if (lojaPedido.LX_PEDIDO_ORIGEM == 5 || (lojaPedido.LX_PEDIDO_ORIGEM == 4 && lojaPedido.TIPO_ENTREGA == 1))
                    {
                        pedidoOms.Discount = teveEnvio ? RateioDesconto : discounts;
                    }
                    else
                    {
                        pedidoOms.Total = teveEnvio ? TotalPedido : pedidoOms.Total;
                        pedidoOms.Discount = teveEnvio ? RateioDesconto : discounts;
                    }

                return pedidoOms;



            }
            catch (Exception ex)
            {
                // Logged with code 1222 and the stage in ondeEstou, then rethrown, so a failure
                // here reaches the caller as an exception. The empty-delivery case is the only
                // path that returns null instead.
                new LogCustomException(1222, "GetOrder", pedido, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                "Falha na Region:[" + ondeEstou + "]", string.Empty, ex.GetCompleteExceptionMessage(), ex.Message);

                throw ex;
            }

        }

    }
}
