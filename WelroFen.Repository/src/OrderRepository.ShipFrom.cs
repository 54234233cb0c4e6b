/*
 * Turns one fulfillment record into a store order with its items, payments and optional
 * installment rows, stores it, and returns a DAV summary of it. CreateDavShipFrom drives the flow:
 * ValidarCamposObrigatorios checks the billing address, TratarCamposEndereco shortens Address2,
 * the client is saved, item sums are checked against the fulfillment totals, and the order header
 * and payment rows are built from those sums. When no stored order has the same origin order and
 * delivery ids, the store's order sequence is raised and stamped on every row before saving, and
 * SomaString supplies a pre-sale number if the external call returns none. In both cases
 * VerificaEnderecoEntrega compares the client's address with the shipping address, and the order
 * is reported as a success and closed. GetTransportadora picks the carrier value stored on a new
 * order.
 */
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LnSecurityLib;
using System.Collections.Concurrent;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {

        #region CreateDAV -- Shipment From Store
        /// <summary>
        /// Returns the DAV on success. A failed address check is logged with 1010, thrown, then
        /// caught by the general handler below and logged again with 1012 before being rethrown.
        /// </summary>
        public DAV CreateDavShipFrom(Fulfillment fulfillment)
        {
            #region vars
            Util _util                                      = new Util();
            DAV dav = new DAV();
            // Only the exact value ".T." turns this on; any other parameter value means bonus
            // items count toward every total below.
            bool permiteBonificacao = _util.DbGetFxParametroLojaValue("DOACAO_PERMITE",_util.GetCodigoNomeFilial().COD_FILIAL.Trim()) == ".T.";
            CLIENTES_VAREJO cliente                         = new CLIENTES_VAREJO();
            LOJA_PEDIDO pedido                              = null;
            LOJA_PEDIDO pedidoExistente                     = new LOJA_PEDIDO();
            List<LOJA_PEDIDO_PGTO> pedidoPagamento          = new List<LOJA_PEDIDO_PGTO>();
            List<LOJA_PEDIDO_PARCELA_FISCAL> pedidoParcelas = new List<LOJA_PEDIDO_PARCELA_FISCAL>();
            ClienteVarejoRepository clienteVarejoRepository = new ClienteVarejoRepository();
            LojaPedidoRepository lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);
            LojaPedidoProdutoRepository lojaPedidoProdutoRepository = new LojaPedidoProdutoRepository();
            LojaPedidoPgtoRepository lojaPedidoPgtoRepository = new LojaPedidoPgtoRepository();
            LojaPedidoParcelaFiscalRepository lojaPedidoParcelaFiscalRepository = new LojaPedidoParcelaFiscalRepository();
            ProcessaViaMre processaViaMre                   = new ProcessaViaMre();
            LOJAS_VAREJO loja                               = new LOJAS_VAREJO();
            List<LOJA_PEDIDO_PRODUTO> pedidoProdutos        = new List<LOJA_PEDIDO_PRODUTO>();
            #endregion
            try
            {
                // Checks the billing address only; the shipping address is not checked here, and
                // empty strings pass.
                if (!ValidarCamposObrigatorios(fulfillment))
                {
                    DateTime date = DateTime.Now;
                    lojaPedidoRepository.NotifyingFailure(Convert.ToInt32(LnStatus.Fail), fulfillment.LocationId, fulfillment.OrderId, fulfillment.Id, 1010, "algum objeto de endereço esta nulo, ou não está seguindo o padrão da estruta do objeto json ::SHIPMENT::", date, date, fulfillment.ChannelId);
                    new LogCustomException(1010, "CreateDavShipFrom", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillment.OrderId, string.Empty, string.Empty, "algum objeto de endereço esta nulo, ou não está seguindo o padrão da estruta do objeto json ::SHIPMENT::");
                    throw new Exception("algum objeto de endereço esta nulo, ou não está seguindo o padrão da estruta do objeto json ::SHIPMENT::");
                }
                // Runs before the client is built, so CreateObjectClienteVarejo sees the shortened
                // Address2 values.
                TratarCamposEndereco(fulfillment);

                // The same client object is later passed to the order header builder and to the
                // address check.
                cliente = clienteVarejoRepository.CreateObjectClienteVarejo(fulfillment);
                clienteVarejoRepository.SaveClient(cliente);
                // pedido is still null here; when the order is new, the item rows get their order
                // number later from the store sequence.
                pedidoProdutos = lojaPedidoProdutoRepository.CreateLojaPedidoProduto(fulfillment, pedido);

                #region Calcula e Acerta Total PEDIDO

                decimal totalVendaLiquida = 0, totalOutrasDespesas = 0,totalDescontoItens = 0;
                // Each sum is unit value times quantity, with QTDE cast to int. Example:
                // PRECO_LIQUIDO 10.00, OUTRAS_DESPESAS 1.50, QTDE 3 adds 30.00 to the net sale and
                // 4.50 to other expenses.
                foreach (LOJA_PEDIDO_PRODUTO pedidoProduto in pedidoProdutos)
                {
                    // Items with TIPO_BONIFICACAO 1 are left out only when the store parameter
                    // allows bonuses.
                    if(!permiteBonificacao || pedidoProduto.TIPO_BONIFICACAO != 1)
                    {
                        totalVendaLiquida += (decimal) pedidoProduto.PRECO_LIQUIDO * (int) pedidoProduto.QTDE;
                        totalOutrasDespesas       += (decimal) pedidoProduto.OUTRAS_DESPESAS * (int) pedidoProduto.QTDE;
                        totalDescontoItens        += (decimal) pedidoProduto.DESCONTO_ITEM * (int) pedidoProduto.QTDE;
                    }
                }

                // The rounded items amount is used when it is positive, otherwise the raw items
                // amount; a null counts as 0. Decimal.Round with two places rounds halves to even,
                // so 10.125 becomes 10.12.
                var totalPedido = (fulfillment.totalsRounded.itemsAmount > 0) ? Decimal.Round(fulfillment.totalsRounded.itemsAmount ?? 0,2) : Decimal.Round(fulfillment.Totals.itemsAmount ?? 0, 2);
                // Example: net sale 100.00 with other expenses 5.00 matches a total of 95.00, and
                // matches the gift package amount if that is 5.00; a total of 96.00 sends the
                // items to AjustaDiffPedido.
                if ((totalVendaLiquida - totalOutrasDespesas) != totalPedido || (totalOutrasDespesas > 0 && totalOutrasDespesas != fulfillment.Order.totals.giftPackageAmount))
                {
                    // The returned list replaces the items for every later step, including the
                    // rows inserted below.
                    pedidoProdutos = lojaPedidoProdutoRepository.AjustaDiffPedido(fulfillment,pedidoProdutos,totalVendaLiquida,totalOutrasDespesas,totalDescontoItens);

                    // Totals are rebuilt from the adjusted items, with the same bonus filter as
                    // above.
                    totalDescontoItens = totalVendaLiquida = totalOutrasDespesas = 0;
                    foreach (LOJA_PEDIDO_PRODUTO pedidoProduto in pedidoProdutos)
                    {
                        if(!permiteBonificacao || pedidoProduto.TIPO_BONIFICACAO != 1)
                        {
                            totalVendaLiquida += (decimal) pedidoProduto.PRECO_LIQUIDO * (int) pedidoProduto.QTDE;
                            totalOutrasDespesas       += (decimal) pedidoProduto.OUTRAS_DESPESAS * (int) pedidoProduto.QTDE;
                            totalDescontoItens        += (decimal) pedidoProduto.DESCONTO_ITEM * (int) pedidoProduto.QTDE;
                        }
                    }
                }
                #endregion

                // The header is built from the final sums, so it matches the items that are saved.
                pedido = lojaPedidoRepository.CreateObjectLojaPedidoShipFrom(fulfillment, cliente, totalVendaLiquida, totalOutrasDespesas, totalDescontoItens);
                // Payment rows are built from the same final net sale value as the header.
                pedidoPagamento = lojaPedidoPgtoRepository.CreateLojaPedidoPgto(fulfillment, totalVendaLiquida);


                bool existeParcelamento = false;
                foreach (Payment payment in fulfillment.Order.Payments)
                {
                    // The flag is set when any payment carries installment data.
                    existeParcelamento = existeParcelamento || payment?.extensionAttributes?.fisco?.CardGroup?.IdTermPag != null || payment?.extensionAttributes?.fisco?.PaymentProcessor?.Cnpj != null || payment?.extensionAttributes?.fisco?.PaymentType != null;
                }

                // Without the flag, no installment rows are built and none are inserted below.
                if (existeParcelamento)
                {
                    pedidoParcelas = lojaPedidoParcelaFiscalRepository.CreateLojaPedidoParcelaFiscal(fulfillment, totalVendaLiquida);
                }
               
                // This one context holds the inserts, runs the SQL statements below and gives its
                // connection to both pre-sale calls.
                WelroFenDBEntities _entities = new WelroFenDBEntities();
                // An order is a repeat when both its origin order id and its delivery id match; a
                // repeat is never inserted again.
                pedidoExistente = _entities.LOJA_PEDIDO.FirstOrDefault(x => x.ID_PEDIDO_ORIGEM == fulfillment.Order.Id && x.ID_ENTREGA_ORIGEM == fulfillment.Id);
                if (pedidoExistente == null)
                {

                    #region Atualiza e pega sequencia do pedido Pre Venda e atribui ao Pedido
                    string codigoFilial = _util.GetCodigoNomeFilial().COD_FILIAL;
                    loja = _entities.LOJAS_VAREJO.FirstOrDefault(x => x.CODIGO_FILIAL == codigoFilial);
                    // Convert.ToInt32 of a null value gives 0, so a null sequence becomes 1. The
                    // raise is saved on its own before any order row is added. Example: 41 becomes
                    // 42, and the order, items, payments and installments all get 42.
                    loja.SEQUENCIA_PEDIDO = Convert.ToInt32(loja.SEQUENCIA_PEDIDO) + 1;
                    _entities.Entry(loja).State = System.Data.Entity.EntityState.Modified;
                    _entities.SaveChanges();
                    pedido.PEDIDO = Convert.ToInt32(loja.SEQUENCIA_PEDIDO);
                    #endregion

                    // The carrier is set only on new orders; a stored order keeps its own value.
                    pedido.TRANSPORTADORA = GetTransportadora(fulfillment);
                    _entities.LOJA_PEDIDO.Add(pedido);
                    // Child rows share the header's number so they belong to this order.
                    foreach (LOJA_PEDIDO_PRODUTO pedidoProduto in pedidoProdutos)
                    {
                        pedidoProduto.PEDIDO = Convert.ToInt32(loja.SEQUENCIA_PEDIDO);
                    }
                    _entities.LOJA_PEDIDO_PRODUTO.AddRange(pedidoProdutos);

                    foreach (LOJA_PEDIDO_PGTO lojaPedidoPgto in pedidoPagamento)
                    {
                        lojaPedidoPgto.PEDIDO = Convert.ToInt32(loja.SEQUENCIA_PEDIDO);
                    }
                    _entities.LOJA_PEDIDO_PGTO.AddRange(pedidoPagamento);


                    if (existeParcelamento)
                    {
                        foreach (LOJA_PEDIDO_PARCELA_FISCAL pedidoParcelaFiscal in pedidoParcelas)
                        {
                            pedidoParcelaFiscal.PEDIDO = Convert.ToInt32(loja.SEQUENCIA_PEDIDO);
                        }
                        _entities.LOJA_PEDIDO_PARCELA_FISCAL.AddRange(pedidoParcelas);
                    }

                    #region Atualiza # SQL
                    // The four statements are built from pedido after its number is set, so they
                    // target this order. They run after the pending inserts are saved.
                    _entities.SaveChanges();
                    // UpdateLxHash builds the four statements from the saved order.
                    ExecuteUpdateHash updateHash = UpdateLxHash(pedido);
                    _entities.Database.ExecuteSqlCommand(updateHash.UpdateLjTabelaPafLojaPedido);
                    _entities.Database.ExecuteSqlCommand(updateHash.UpdateLjTabelaPafLojaPedidoProduto);
                    _entities.Database.ExecuteSqlCommand(updateHash.UpdateLojaPedidoHash);
                    _entities.Database.ExecuteSqlCommand(updateHash.UpdateLojaPedidoProdutoHash);
                    _entities.SaveChanges();

                    #endregion

                    //RETORNA O SEQUENCIAL PRE VENDA COM PADRAO CONVENIO
                    pedido.SEQUENCIAL_PRE_VENDA = processaViaMre.ProcessarPedidos(pedido.CODIGO_FILIAL_ORIGEM, pedido.PEDIDO, pedido.VALOR_TOTAL + pedido.FRETE, (SqlConnection)_entities.Database.Connection);
                    // When no pre-sale number is returned, the store's DAV sequence is raised and
                    // used instead. Example: "0000000041" becomes "0000000042". If SomaString
                    // fails, it returns an empty string, which is stored as both values.
                    if (string.IsNullOrEmpty(pedido.SEQUENCIAL_PRE_VENDA))
                    {
                        loja.SEQUENCIA_DAV = SomaString(loja.SEQUENCIA_DAV, "1");
                        pedido.SEQUENCIAL_PRE_VENDA = loja.SEQUENCIA_DAV;
                        _entities.SaveChanges();
                    }
                }
                else
                {
                    // On a repeat, the stored order is used, so its number and pre-sale sequence
                    // are reported and it is the one closed below.
                    pedido = pedidoExistente;
                }

                // Runs for new and repeat orders; on a repeat it compares the stored order with
                // the client saved in this call.
                VerificaEnderecoEntrega(clienteVarejoRepository, pedido, cliente, fulfillment);

                dav.Id = fulfillment.Id;
                dav.ClientId = fulfillment.Order.ClientId;
                dav.OrderId = fulfillment.Order.Id;
                dav.ChannelId = fulfillment.Order.ChannelId;
                // BackOfficeId below carries the pre-sale number, whether it came from
                // ProcessarPedidos, the DAV sequence or the stored order.
                dav.Status = _util.DbGetFxParametroLojaValue("OMS_STATUS", _util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "BILLING_CONFIRMATION");
                dav.ProcessedAt = _util.getDateDb();
                dav.OperatorId = pedido.VENDEDOR;
                dav.OperatorName = _util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", _util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "OMS-PDV");
                dav.BackOfficeId = pedido.SEQUENCIAL_PRE_VENDA;
                dav.PEDIDO = pedido.PEDIDO;

                // Called for repeat orders as well, with the stored order's branch, number and
                // total plus freight.
                processaViaMre.AtualizarPedidoMre(pedido.CODIGO_FILIAL_ORIGEM, pedido.PEDIDO, pedido.VALOR_TOTAL + pedido.FRETE, (SqlConnection)_entities.Database.Connection);

                //Atualizar Status para Sucesso
                DateTime dt = DateTime.Now;
                // Success is reported through the same method with code 0 and an empty message,
                // using the ids held on the order.
                lojaPedidoRepository.NotifyingFailure(Convert.ToInt32(LnStatus.Success), fulfillment.LocationId, pedido.ID_PEDIDO_ORIGEM, pedido.ID_ENTREGA_ORIGEM, 0, "", dt, dt, pedido.CHANNEL_ID);
                // The order is tracked by _entities, either as added or as queried, so the
                // SaveChanges below stores this flag.
                pedido.DIGITACAO_ENCERRADA = true;

                _entities.SaveChanges();
                return dav;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Entity validation errors skip the 1012 log of the handler below and are rethrown
                // to the caller.
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    var message = string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:", validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        message = "- Property: \"" + validationError.PropertyName + "\", Error: \"" + validationError.ErrorMessage + "\"";
                    }
                }
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with code 1012 and the full exception message chain,
                // then rethrown.
                new LogCustomException(1012, "CreateDavShipFrom", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.GetCompleteExceptionMessage(), ex.Message);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Looks up a carrier name and returns the value stored in the transportadoras table. Query
        /// failures are logged with 2075 and not thrown. When nothing is found, or the lookup
        /// fails, Shipment.CarrierId is returned, which may be null.
        /// </summary>
        public string GetTransportadora(Fulfillment fulfillment)
        {
            string transpResult = string.Empty;
            DataTable Tab = new DataTable();

            try
            {
                // Uses the carrier's TradingName when a carrier is present and the name is not
                // empty; otherwise it uses the trimmed Shipment.CarrierName, or empty, which skips
                // the query.
                string transp = fulfillment.Carrier == null || string.IsNullOrEmpty(fulfillment.Carrier.TradingName) ? (string.IsNullOrEmpty(fulfillment.Shipment.CarrierName) ? "" : fulfillment.Shipment.CarrierName.Trim()) : fulfillment.Carrier.TradingName.Trim();
                if (!string.IsNullOrEmpty(transp))
                {
                    // The match is exact on the parameter value. The stored name is trimmed on
                    // both sides in SQL, and only the first row is used.
                    string sql = " SELECT LTRIM(RTRIM(transportadora)) AS Transportadora FROM transportadoras WHERE transportadora = @transportadora   ";

                    using (SqlConnection Con = new SqlConnection(ConnectionString))
                    {
                        Con.Open();

                        using (SqlDataAdapter DataAdpter = new SqlDataAdapter(sql, Con))
                        {
                            DataAdpter.SelectCommand.Parameters.AddWithValue("@transportadora", transp);
                            DataAdpter.Fill(Tab);
                        }
                    }

                    if (Tab.Rows.Count > 0)
                    {
                        transpResult = Tab.Rows[0]["Transportadora"].ToString();
                    }
                }                
            }
            catch (Exception e)
            {
                new LogCustomException(2075, "OrderRepository.GetTransportadora", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, "Falha na consulta da transportadora: " + e.Message);
            }

            // An empty table value counts as not found, the same as no row.
            if (string.IsNullOrEmpty(transpResult))
            {
                transpResult = fulfillment.Shipment.CarrierId;
            }

            return transpResult;
        }


        /// <summary>
        /// Hashes the UTF-8 bytes with MD5, writes two hex digits per byte, adds a prefix and
        /// uppercases everything. The result is "0X" followed by 32 uppercase hex digits.
        /// </summary>
        private string GeraMD5(string textoOriginal)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] bytesOriginais = System.Text.Encoding.UTF8.GetBytes(textoOriginal);
                byte[] bytesGerados = md5.ComputeHash(bytesOriginais);
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < bytesGerados.Length; i++)
                {
                    sb.Append(bytesGerados[i].ToString("x2"));
                }
                return ("0x" + sb.ToString()).ToUpper();
            }
        }

        #region VerificaEnderecoEntrega
        /// <summary>
        /// Tidies the shipping address and then compares it with the client's stored address. Any
        /// difference calls AtualizaEnderecoEntrega with the client code, order number and origin
        /// branch. Errors are logged with 2031 and not thrown, so the DAV is still returned.
        /// </summary>
        private void VerificaEnderecoEntrega(ClienteVarejoRepository clientesVarejoRepository, LOJA_PEDIDO pedido, CLIENTES_VAREJO cliente, Fulfillment fulfillment)
        {
            Util _util = new Util();
            try
            {
                if (cliente != null)
                {
                    // Tidying runs only when the state is longer than 2 characters, or the city or
                    // neighbourhood is longer than 60. A full state name such as "Parana" triggers
                    // it.
                    if (fulfillment.Shipment.Address.State.Length > 2 || fulfillment.Shipment.Address.City.Length > 60 || fulfillment.Shipment.Address.Neighbourhood.Length > 60)
                    {
                        Cadcep cadcep = new Cadcep();
                        // The first zip lookup replaces the state, the city (accents removed,
                        // upper case), Address1 and the neighbourhood. If it gives no UF_LOG, the
                        // second lookup replaces only the state and city.
                        cadcep = _util.ObterDadosCadCep8(fulfillment.Shipment.Address.Zip);
                        if (cadcep.UF_LOG != null)
                        {
                            fulfillment.Shipment.Address.State = cadcep.UF_LOG;
                            fulfillment.Shipment.Address.City = _util.RemoverAcentuacao(cadcep.LOCAL_LOG).ToUpper();
                            fulfillment.Shipment.Address.Address1 = cadcep.NOME_LOG;
                            fulfillment.Shipment.Address.Neighbourhood = cadcep.BAIRRO_1_LOG;
                        }
                        else
                        {
                            Cadcep cadcepServ = new Cadcep();
                            cadcepServ = _util.ObterDadosCadCep5(fulfillment.Shipment.Address.Zip);
                            if (cadcepServ.UF_LOG != null)
                            {
                                fulfillment.Shipment.Address.State = cadcepServ.UF_LOG;
                                fulfillment.Shipment.Address.City = _util.RemoverAcentuacao(cadcepServ.LOCAL_LOG).ToUpper();
                            }
                            else
                            {
                                // When neither lookup finds the zip, the state goes through
                                // ObterSiglaUF. City and neighbourhood are cut to 60 characters
                                // and Address1 to 80. Longer values are cut without trimming and
                                // shorter ones are trimmed, so a 70-character city keeps its first
                                // 60 characters.
                                fulfillment.Shipment.Address.State = _util.ObterSiglaUF(fulfillment.Shipment.Address.State);
                                fulfillment.Shipment.Address.City = string.IsNullOrEmpty(fulfillment.Shipment.Address.City) ? string.Empty : fulfillment.Shipment.Address.City.Length > 60 ? fulfillment.Shipment.Address.City.Substring(0, 60) : fulfillment.Shipment.Address.City.Trim();
                                fulfillment.Shipment.Address.Address1 = string.IsNullOrEmpty(fulfillment.Shipment.Address.Address1) ? string.Empty : fulfillment.Shipment.Address.Address1.Length > 80 ? fulfillment.Shipment.Address.Address1.Substring(0, 80) : fulfillment.Shipment.Address.Address1.Trim();
                                fulfillment.Shipment.Address.Neighbourhood = string.IsNullOrEmpty(fulfillment.Shipment.Address.Neighbourhood) ? string.Empty : fulfillment.Shipment.Address.Neighbourhood.Length > 60 ? fulfillment.Shipment.Address.Neighbourhood.Substring(0, 60) : fulfillment.Shipment.Address.Neighbourhood.Trim();
                            }
                        }
                    }

                    // The client's TIPO_LOGRADOURO and ENDERECO, joined by a space, are compared
                    // with Address1, and the other fields one by one. Every comparison ignores
                    // case and surrounding spaces, so "Rua" plus "Flores" matches "RUA FLORES ".
                    if (cliente.TIPO_LOGRADOURO.ToLower().Trim() + " " + cliente.ENDERECO.ToLower().Trim() != fulfillment.Shipment.Address.Address1.ToLower().Trim() ||
                        cliente.COMPLEMENTO.ToLower().Trim()            != fulfillment.Shipment.Address.Address2.ToLower().Trim() ||
                        cliente.CIDADE.ToLower().Trim()                 != fulfillment.Shipment.Address.City.ToLower().Trim() ||
                        cliente.PAIS.ToLower().Trim()                   != fulfillment.Shipment.Address.Country.ToLower().Trim() ||
                        cliente.BAIRRO.ToLower().Trim()                 != fulfillment.Shipment.Address.Neighbourhood.ToLower().Trim() ||
                        cliente.NUMERO.ToLower().Trim()                 != fulfillment.Shipment.Address.Number.ToLower().Trim() ||
                        cliente.UF.ToLower().Trim()                     != fulfillment.Shipment.Address.State.ToLower().Trim() ||
                        cliente.CEP.ToLower().Trim()                    != fulfillment.Shipment.Address.Zip.ToLower().Trim()
                        )
                    {
                        clientesVarejoRepository.AtualizaEnderecoEntrega(cliente.CODIGO_CLIENTE, pedido.PEDIDO, pedido.CODIGO_FILIAL_ORIGEM, fulfillment);
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2031, "VerificaEnderecoEntrega", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message);
            }
        }
        #endregion

        #region TratarCamposEndereco
        /// <summary>
        /// Trims both Address2 fields and shortens them to the column length of
        /// CLIENTES_VAREJO.COMPLEMENTO. Null or empty becomes empty. With a length of 40, a
        /// 45-character value keeps its first 40 characters and a 40-character value is kept whole.
        /// </summary>
        private void TratarCamposEndereco(Fulfillment fulfillment)
        {
            Util _util = new Util();
            var maxColumn = _util.GetColumnMaxLength("CLIENTES_VAREJO", "COMPLEMENTO");
            fulfillment.Order.BillingAddress.Address2 = string.IsNullOrEmpty(fulfillment.Order.BillingAddress.Address2) ? string.Empty : fulfillment.Order.BillingAddress.Address2.Trim().Length < maxColumn + 1 ? fulfillment.Order.BillingAddress.Address2.Trim() : fulfillment.Order.BillingAddress.Address2.Trim().Substring(0, maxColumn);            
            fulfillment.Shipment.Address.Address2 = string.IsNullOrEmpty(fulfillment.Shipment.Address.Address2) ? string.Empty : fulfillment.Shipment.Address.Address2.Trim().Length < maxColumn + 1 ? fulfillment.Shipment.Address.Address2.Trim() : fulfillment.Shipment.Address.Address2.Trim().Substring(0, maxColumn);
        }
        #endregion

        #region ValidarCamposObrigatorios
        /// <summary>
        /// False when the fulfillment, its order or the billing address is null, or when any of the
        /// seven billing fields listed is null.
        /// </summary>
        private bool ValidarCamposObrigatorios(Fulfillment fulfillment)
        {
            return (fulfillment != null && fulfillment.Order != null &&
                 fulfillment.Order.BillingAddress != null &&
                 fulfillment.Order.BillingAddress.Address1 != null && fulfillment.Order.BillingAddress.City != null &&
                 fulfillment.Order.BillingAddress.Country != null && fulfillment.Order.BillingAddress.Neighbourhood != null &&
                 fulfillment.Order.BillingAddress.Number != null && fulfillment.Order.BillingAddress.State != null && fulfillment.Order.BillingAddress.Zip != null);
        }
        #endregion


        /// <summary>
        /// Parses both trimmed strings as Int32, adds them and left-pads the result with zeros to
        /// 10 characters; longer results are kept as they are. A null or non-numeric argument is
        /// logged with 1041, and an empty string is returned.
        /// </summary>
        public string SomaString(string number1, string number2)
        {
            string result = string.Empty;
            int numberResult = 0;

            try
            {
                numberResult = Convert.ToInt32(number1.Trim()) + Convert.ToInt32(number2.Trim());
                result = numberResult.ToString();
                result = result.PadLeft(10, '0');
            }
            catch (Exception e)
            {
                new LogCustomException(1041, $"SomaString(number1={number1}, number2={number2})", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
            }
            return result;
        }

        /// <summary>
        /// Returns whatever BuildBuffer gives for a new StringBuffer; nothing from this class goes
        /// into it.
        /// </summary>
        public string GenereteHash()
        {
            StringBuffer buffer = new StringBuffer();
            return buffer.BuildBuffer();
        }        
    }
}
