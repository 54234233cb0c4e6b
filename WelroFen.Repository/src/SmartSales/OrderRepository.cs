/*
 * Turns an incoming web order into a store pre-sale record (DAV) in the database and returns a DAV
 * summary for it. CreateDav and CreateDavShipFrom take the same path. They save the customer and
 * build the order, product and payment rows. Only when no order with the same origin id and
 * delivery code "F1" exists do they reserve the next order number from the branch's LOJAS_VAREJO
 * row, write the rows, refresh hash columns and get a pre-sale number. Both then fill the DAV,
 * call AtualizarPedidoMre and mark the order closed. The ship-from variant also checks and trims
 * the billing address, looks up the carrier, adds freight to the total and reconciles the
 * customer's delivery address.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Order;
using LnSecurityLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        decimal TotalPedido;
        decimal TotalPedidoRateado;
        decimal RateioDesconto;
        decimal TotalProduto;

        /// <summary>
        /// Holds either the value given to the constructor or one built from the configuration
        /// file; GetTransportadora opens its own SqlConnection with it.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Set only when the constructor builds the connection string from configuration; when a
        /// connection string is passed in, it stays null.
        /// </summary>
        string NomeFilial { get; set; }

        Util util = new Util();

        /// <summary>
        /// An omitted or empty argument makes the constructor read the server, database and
        /// credentials from configuration; any non-empty value is used as given, with no check.
        /// </summary>
        public OrderRepository(String connectionString = "")
        {
            ConnectionString = connectionString;

            if (String.IsNullOrEmpty(ConnectionString))
            {
                // The configuration is read from the file that sits beside the executing assembly
                // and belongs to WelroFen.DataAccess.dll, not from the host application's own
                // configuration file.
                string _assemblyDirectory = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + "\\" + "WelroFen.DataAccess.dll";

                // OpenExeConfiguration takes the DLL path and opens the .config file that belongs
                // to it. A missing key makes the Settings indexer return null, so the .Value reads
                // below would throw.
                AppSettingsSection connectionStrings = System.Configuration.ConfigurationManager.OpenExeConfiguration(_assemblyDirectory).AppSettings;

                if (connectionStrings == null)
                    throw new Exception("Arquivo de configuração inválido");

                // Only the exact text "1" selects Windows authentication; any other value, such as
                // "true", falls through to a SQL login.
                Int32 auth = ((connectionStrings.Settings["windowsAuthentication"].Value == "1") ? 1 : 0);

                // Each setting is first decrypted, and the raw text is used when that gives null
                // or empty. This lets the file hold each value either encrypted or in plain text.
                String server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(connectionStrings.Settings["serverDB"].Value));
                if (String.IsNullOrEmpty(server))
                    server = connectionStrings.Settings["serverDB"].Value;

                String user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(connectionStrings.Settings["userDB"].Value));
                if (String.IsNullOrEmpty(user))
                    user = connectionStrings.Settings["userDB"].Value;

                String password = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(connectionStrings.Settings["pwdDB"].Value));
                if (String.IsNullOrEmpty(password))
                    password = connectionStrings.Settings["pwdDB"].Value;

                String database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(connectionStrings.Settings["databaseDB"].Value));
                if (String.IsNullOrEmpty(database))
                    database = connectionStrings.Settings["databaseDB"].Value;

                if (auth != 0)
                {
                    // Only the integrated-security form sets a 600-second connection timeout; the
                    // SQL login form keeps the provider default.
                    ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, database);
                }
                else
                {
                    ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, database, user, password);
                }

                NomeFilial = connectionStrings.Settings["NomeFilial"].Value;
            }
        }

        /// <summary>
        /// Saves the customer and creates the store order with its products and payments. It
        /// reserves an order number, writes hash updates, gets a pre-sale number and closes the
        /// order. It returns the DAV that describes the result. Any exception is logged and
        /// rethrown.
        /// </summary>
        public DAV CreateDav(global::VelviTix.Core.ViewModels.Order.Order order)
        {
            Util util = null;
            DAV dav = null;
            WelroFenDBEntities entities = null;
            LojaPedidoRepository pedidoRepository = null;
            LojaPedidoProdutoRepository produtoRepository = null;
            LojaPedidoPgtoRepository pgtoRepository = null;
            ProcessaViaMre processaViaMre = null;

            try
            {
                util = new Util();
                dav = new DAV();
                ClienteVarejoRepository clientesVarejoRepository = new ClienteVarejoRepository();
                pedidoRepository = new LojaPedidoRepository();
                produtoRepository = new LojaPedidoProdutoRepository();
                pgtoRepository = new LojaPedidoPgtoRepository();
                processaViaMre = new ProcessaViaMre();

                // The customer is saved before the duplicate check below, so a repeated call for
                // the same order still saves the customer again.
                var cliente = clientesVarejoRepository.CreateObjectClienteVarejo(order);
                clientesVarejoRepository.SaveClient(cliente);

                var pedido = pedidoRepository.CreateObjectLojaPedido(order, cliente);

                // Product and payment rows are built before an order number exists; their PEDIDO
                // is filled in only after the number is reserved.
                var produtos = produtoRepository.CreateLojaPedidoProduto(order, pedido);
                var pgtos = pgtoRepository.CreateLojaPedidoPgto(order);

                entities = new WelroFenDBEntities();

                // An existing LOJA_PEDIDO with this origin order id and delivery code "F1" marks
                // the order as already imported, so no new number is reserved and no rows are
                // added.
                LOJA_PEDIDO lp_verificacao = entities.LOJA_PEDIDO.FirstOrDefault(x => x.ID_PEDIDO_ORIGEM == order.OrderId && x.ID_ENTREGA_ORIGEM == "F1");
                if (lp_verificacao == null)
                {
                    string codigoFilial = util.GetCodigoNomeFilial().COD_FILIAL;
                    LOJAS_VAREJO lv = entities.LOJAS_VAREJO.FirstOrDefault(x => x.CODIGO_FILIAL == codigoFilial);
                    // Convert.ToInt32 turns a null sequence into 0, so the first order of a branch
                    // gets 1; a stored 41 becomes 42. If no LOJAS_VAREJO row matches the branch
                    // code, lv is null and this line throws.
                    lv.SEQUENCIA_PEDIDO = Convert.ToInt32(lv.SEQUENCIA_PEDIDO) + 1;
                    entities.Entry(lv).State = System.Data.Entity.EntityState.Modified;
                    // Saving at once writes the incremented sequence before any order rows are
                    // added, so the number is stored even if a later step fails.
                    entities.SaveChanges();

                    // Assigns the reserved number; a null sequence would give 0 here through ??
                    // default.
                    pedido.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default; ;
                    entities.LOJA_PEDIDO.Add(pedido);
                    // Every product and payment row gets the same order number as the header,
                    // which links them to it.
                    foreach (LOJA_PEDIDO_PRODUTO item in produtos)
                    {
                        item.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default;
                    }
                    entities.LOJA_PEDIDO_PRODUTO.AddRange(produtos);
                    foreach (LOJA_PEDIDO_PGTO item in pgtos)
                    {
                        item.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default;
                    }
                    entities.LOJA_PEDIDO_PGTO.AddRange(pgtos);

                    entities.SaveChanges();

                    // These four SQL statements run immediately through ExecuteSqlCommand, after
                    // the SaveChanges call above has written the added entities.
                    ExecuteUpdateHash executeUpdate = UpdateLxHash(pedido);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLjTabelaPafLojaPedido);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLjTabelaPafLojaPedidoProduto);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLojaPedidoHash);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLojaPedidoProdutoHash);

                    // ProcessarPedidos gets the branch, order number, order total and the
                    // context's own connection, and returns the pre-sale number that is stored on
                    // the order.
                    pedido.SEQUENCIAL_PRE_VENDA = processaViaMre.ProcessarPedidos(pedido.CODIGO_FILIAL_ORIGEM, pedido.PEDIDO, pedido.VALOR_TOTAL, (SqlConnection)entities.Database.Connection);

                    // When no pre-sale number comes back, the branch's DAV counter is advanced and
                    // used instead; for example "0000000007" becomes "0000000008". A null or
                    // non-numeric counter makes SomaString return an empty string.
                    if (string.IsNullOrEmpty(pedido.SEQUENCIAL_PRE_VENDA))
                    {
                        lv.SEQUENCIA_DAV = SomaString(lv.SEQUENCIA_DAV, "1");
                        pedido.SEQUENCIAL_PRE_VENDA = lv.SEQUENCIA_DAV;
                        entities.SaveChanges();
                    }
                }
                else
                {
                    // For a repeated order, the stored order is used in place of the built one,
                    // so its order number, pre-sale number and close flag are the ones used.
                    pedido = lp_verificacao;
                }

                dav.Id = order.OrderId;
                dav.ClientId = order.Customer.CustomerId;
                dav.OrderId = order.OrderId;
                dav.ChannelId = "site";
                // Status and operator name are store parameters read for the trimmed branch code
                // of the current store.
                dav.Status = util.DbGetFxParametroLojaValue("OMS_STATUS", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "BILLING_CONFIRMATION");
                dav.ProcessedAt = util.getDateDb();
                dav.OperatorId = pedido.VENDEDOR;
                dav.OperatorName = util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "OMS-PDV");
                // BackOfficeId carries the pre-sale number, either from ProcessarPedidos, from the
                // DAV counter or from the stored order.
                dav.BackOfficeId = pedido.SEQUENCIAL_PRE_VENDA;
                dav.PEDIDO = pedido.PEDIDO;

                processaViaMre.AtualizarPedidoMre(pedido.CODIGO_FILIAL_ORIGEM, pedido.PEDIDO, pedido.VALOR_TOTAL, (SqlConnection)entities.Database.Connection);

                // In both branches pedido is tracked by this context, as a new entity or as the
                // one just queried, so this SaveChanges writes the closed flag to the database.
                pedido.DIGITACAO_ENCERRADA = true;
                entities.SaveChanges();
                
                return dav;
            }
            catch (Exception ex)
            {
                // The failure is recorded with code 1045 before the exception is passed on to the
                // caller.
                var LogException = new LogCustomException(1045, "CreateDav", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.GetCompleteExceptionMessage(), ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Same flow as CreateDav for orders shipped from the store. It first rejects a billing
        /// address with a null field and trims its second line. It sets the carrier, uses order
        /// total plus freight for the pre-sale calls, and afterwards reconciles the customer's
        /// delivery address.
        /// </summary>
        public DAV CreateDavShipFrom(global::VelviTix.Core.ViewModels.Order.Order order)
        {
            Util util = null;
            DAV dav = null;
            CLIENTES_VAREJO cliente = null;
            LOJA_PEDIDO lP = null;
            LOJA_PEDIDO pedido = null;
            List<LOJA_PEDIDO_PGTO> pgtos = null;
            ProcessaViaMre processaViaMre = null;
            LOJAS_VAREJO lv = null;
            List<LOJA_PEDIDO_PRODUTO> produtos = null;
            var codigoFilial = string.Empty;
            ClienteVarejoRepository clientesVarejoRepository = null;
            LojaPedidoProdutoRepository produtoRepository = null;
            LojaPedidoPgtoRepository pgtoRepository = null;
            WelroFenDBEntities entities = null;

            try
            {
                util = new Util();
                dav = new DAV();
                clientesVarejoRepository = new ClienteVarejoRepository();
                LojaPedidoRepository pedidoRepository = new LojaPedidoRepository();
                produtoRepository = new LojaPedidoProdutoRepository();
                pgtoRepository = new LojaPedidoPgtoRepository();
                processaViaMre = new ProcessaViaMre();

				// The order is refused before anything is saved when the billing address or any of
				// its required fields is null; the failure is logged with code 1010 and then
				// thrown.
				if (!ValidarCamposObrigatorios(order))
				{
					var LogException = new LogCustomException(1010, "CreateDavShipFrom", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.OrderId, string.Empty, string.Empty, "algum objeto de endereço esta nulo, ou não está seguindo o padrão da estruta do objeto json ::SHIPMENT::", "", "");
					throw new Exception("algum objeto de endereço esta nulo, ou não está seguindo o padrão da estruta do objeto json ::SHIPMENT::");
				}

				// Trimming runs before the customer is built, so the shortened AddressLine2 is
				// what CreateObjectClienteVarejo receives.
				TratarCamposEndereco(order);

				cliente = clientesVarejoRepository.CreateObjectClienteVarejo(order);

                clientesVarejoRepository.SaveClient(cliente);

                lP = pedidoRepository.CreateObjectLojaPedidoShipFrom(order, cliente);

                produtos = produtoRepository.CreateLojaPedidoProduto(order, lP);
                pgtos = pgtoRepository.CreateLojaPedidoPgto(order);

                entities = new WelroFenDBEntities();

                // Uses the same duplicate key as CreateDav, origin order id plus delivery code
                // "F1", so both methods treat each other's orders as already imported.
                pedido = entities.LOJA_PEDIDO.FirstOrDefault(x => x.ID_PEDIDO_ORIGEM == order.OrderId && x.ID_ENTREGA_ORIGEM == "F1");
                if (pedido == null)
                {
                    codigoFilial = util.GetCodigoNomeFilial().COD_FILIAL;
                    lv = entities.LOJAS_VAREJO.FirstOrDefault(x => x.CODIGO_FILIAL == codigoFilial);
                    lv.SEQUENCIA_PEDIDO = Convert.ToInt32(lv.SEQUENCIA_PEDIDO) + 1;
                    entities.Entry(lv).State = System.Data.Entity.EntityState.Modified;
                    entities.SaveChanges();

                    lP.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default;

                    // An empty string is stored when the order has no carrier, the carrier is not
                    // in the table or the lookup fails.
                    lP.TRANSPORTADORA = GetTransportadora(order);                    

                    entities.LOJA_PEDIDO.Add(lP);
                    foreach (LOJA_PEDIDO_PRODUTO item in produtos)
                    {
                        item.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default;
                    }
                    entities.LOJA_PEDIDO_PRODUTO.AddRange(produtos);
                    foreach (LOJA_PEDIDO_PGTO item in pgtos)
                    {
                        item.PEDIDO = lv.SEQUENCIA_PEDIDO ?? default;
                    }
                    entities.LOJA_PEDIDO_PGTO.AddRange(pgtos);

                    entities.SaveChanges();

                    ExecuteUpdateHash executeUpdate = UpdateLxHash(lP);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLjTabelaPafLojaPedido);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLjTabelaPafLojaPedidoProduto);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLojaPedidoHash);
                    entities.Database.ExecuteSqlCommand(executeUpdate.UpdateLojaPedidoProdutoHash);

                    // Freight is added to the order value here and in AtualizarPedidoMre;
                    // CreateDav passes VALOR_TOTAL alone.
                    lP.SEQUENCIAL_PRE_VENDA = processaViaMre.ProcessarPedidos(lP.CODIGO_FILIAL_ORIGEM, lP.PEDIDO, lP.VALOR_TOTAL + lP.FRETE, (SqlConnection)entities.Database.Connection);

                    if (string.IsNullOrEmpty(lP.SEQUENCIAL_PRE_VENDA))
                    {
                        lv.SEQUENCIA_DAV = SomaString(lv.SEQUENCIA_DAV, "1");
                        lP.SEQUENCIAL_PRE_VENDA = lv.SEQUENCIA_DAV;
                        entities.SaveChanges();
                    }
                }
                else
                {
                    // The stored order then replaces the built one, so every delivery type takes
                    // the stored order number and the stored order is the one closed.
                    lP = pedido;
                }

                // Runs for both new and repeated orders, after the order is saved. Its own
                // failures are logged there and do not stop the DAV from being returned.
                VerificaEnderecoEntrega(clientesVarejoRepository, lP, cliente, order);

                dav.Id = order.OrderId;
                dav.ClientId = order.Customer.CustomerId;
                dav.OrderId = order.OrderId;
                dav.ChannelId = "site";
                dav.Status = util.DbGetFxParametroLojaValue("OMS_STATUS", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "BILLING_CONFIRMATION");
                dav.ProcessedAt = util.getDateDb();
                dav.OperatorId = lP.VENDEDOR;
                dav.OperatorName = util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "OMS-PDV");
                dav.BackOfficeId = lP.SEQUENCIAL_PRE_VENDA;
                dav.PEDIDO = lP.PEDIDO;

                processaViaMre.AtualizarPedidoMre(lP.CODIGO_FILIAL_ORIGEM, lP.PEDIDO, lP.VALOR_TOTAL + lP.FRETE, (SqlConnection)entities.Database.Connection);

                lP.DIGITACAO_ENCERRADA = true;
                entities.SaveChanges();

                return dav;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException entityException)
            {
                // Validation errors from SaveChanges are caught apart from other exceptions and
                // rethrown without the 1012 log entry.
                foreach (var result in entityException.EntityValidationErrors)
                {
                    string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:", result.Entry.Entity.GetType().Name, result.Entry.State);

                    foreach (var validationError in result.ValidationErrors)
                    {
                        String.Concat("- Property: \"", validationError.PropertyName, "\", Error: \"", validationError.ErrorMessage, "\"");
                    }
                }

                throw entityException;
            }
            catch (Exception ex)
            {
                // Any other failure is recorded with code 1012 before it is passed on.
                var LogException = new LogCustomException(1012, "CreateDavShipFrom", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.GetCompleteExceptionMessage(), ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Returns the carrier name exactly as stored in the transportadoras table for the order's
        /// first fulfillment, trimmed on both sides, or an empty string when there is none or the
        /// query fails.
        /// </summary>
        public string GetTransportadora(global::VelviTix.Core.ViewModels.Order.Order order)
        {
            string retorno = string.Empty;

            DataTable dataTable = new DataTable();

            // First() runs outside the try block, so an order with no fulfillments throws to the
            // caller instead of being logged.
            var fulfillment = order.Fulfillments.First();
            try
            {
                // A null or empty carrier skips the query; otherwise the trimmed value is passed
                // as a parameter rather than joined into the SQL text.
                var carrier = string.IsNullOrEmpty(fulfillment.Shipment.Carrier) ? "" : fulfillment.Shipment.Carrier.Trim();

                if (!string.IsNullOrEmpty(carrier))
                {
                    string consulta = " SELECT LTRIM(RTRIM(transportadora)) AS Transportadora FROM transportadoras WHERE transportadora = @transportadora   ";

                    using (SqlConnection sqlConnection = new SqlConnection(this.ConnectionString))
                    {
                        sqlConnection.Open();

                        using (SqlDataAdapter da = new SqlDataAdapter(consulta, sqlConnection))
                        {
                            da.SelectCommand.Parameters.AddWithValue("@transportadora", carrier);
                            da.Fill(dataTable);
                        }
                    }

                    // With several matching rows, only the first one read is used.
                    if (dataTable.Rows.Count > 0)
                    {
                        retorno = dataTable.Rows[0]["Transportadora"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Query failures are logged with code 2075 and swallowed, so the caller gets an
                // empty string.
                var logException = new LogCustomException(2075, "OrderRepository.GetTransportadora", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Falha na consulta da transportadora: " + ex.Message, "", "");
            }

            return retorno;
        }

        /// <summary>
        /// Cleans the shipment address in the order and compares it with the customer's stored
        /// address, asking the customer repository to update the delivery address when any field
        /// differs. It changes the order object in place, and logs and swallows any exception, for
        /// example from a null address field.
        /// </summary>
        void VerificaEnderecoEntrega(ClienteVarejoRepository clientesVarejoRepository, LOJA_PEDIDO pedido, CLIENTES_VAREJO cliente, VelviTix.Core.ViewModels.Order.Order order)
        {
            Util util = new Util();

            var fulfillment = order.Fulfillments.First();

            try
            {
                if (cliente != null)
                {
                    // Only an address with a state longer than two characters, or a city or
                    // neighbourhood over 35 characters, is corrected; shorter values go straight
                    // to the comparison below.
                    if (fulfillment.Shipment.Address.State.Length > 2 ||
                       fulfillment.Shipment.Address.City.Length > 35 ||
                       fulfillment.Shipment.Address.Neighbourhood.Length > 35)
                    {
                        Cadcep cadcep = new Cadcep();

                        // The zip-code lookup from ObterDadosCadCep8 is tried first; a result with
                        // a state replaces state, accent-free upper-case city, street and
                        // neighbourhood.
                        cadcep = util.ObterDadosCadCep8(fulfillment.Shipment.Address.ZipCode);
                        if (cadcep.UF_LOG != null)
                        {
                            fulfillment.Shipment.Address.State = cadcep.UF_LOG;
                            fulfillment.Shipment.Address.City = util.RemoverAcentuacao(cadcep.LOCAL_LOG).ToUpper();
                            fulfillment.Shipment.Address.AddressLine1 = cadcep.NOME_LOG;
                            fulfillment.Shipment.Address.Neighbourhood = cadcep.BAIRRO_1_LOG;
                        }
                        else
                        {
                            // When the first lookup finds no state, ObterDadosCadCep5 is tried,
                            // and only state and city are replaced from it.
                            Cadcep cadcep5 = new Cadcep();
                            cadcep5 = util.ObterDadosCadCep5(fulfillment.Shipment.Address.ZipCode);
                            if (cadcep5.UF_LOG != null)
                            {
                                fulfillment.Shipment.Address.State = cadcep5.UF_LOG;
                                fulfillment.Shipment.Address.City = util.RemoverAcentuacao(cadcep5.LOCAL_LOG).ToUpper();
                            }
                            else
                            {
                                // With no zip-code match, the state goes through ObterSiglaUF and
                                // text fields are cut to 35, 80 and 35 characters. Values that are
                                // cut are not trimmed, while shorter ones are.
                                fulfillment.Shipment.Address.State = util.ObterSiglaUF(fulfillment.Shipment.Address.State);
                                fulfillment.Shipment.Address.City = string.IsNullOrEmpty(fulfillment.Shipment.Address.City) ? string.Empty : fulfillment.Shipment.Address.City.Length > 35 ? fulfillment.Shipment.Address.City.Substring(0, 35) : fulfillment.Shipment.Address.City.Trim();
                                fulfillment.Shipment.Address.AddressLine1 = string.IsNullOrEmpty(fulfillment.Shipment.Address.AddressLine1) ? string.Empty : fulfillment.Shipment.Address.AddressLine1.Length > 80 ? fulfillment.Shipment.Address.AddressLine1.Substring(0, 80) : fulfillment.Shipment.Address.AddressLine1.Trim();
                                fulfillment.Shipment.Address.Neighbourhood = string.IsNullOrEmpty(fulfillment.Shipment.Address.Neighbourhood) ? string.Empty : fulfillment.Shipment.Address.Neighbourhood.Length > 35 ? fulfillment.Shipment.Address.Neighbourhood.Substring(0, 35) : fulfillment.Shipment.Address.Neighbourhood.Trim();
                            }
                        }
                    }

                    // Each part is lower-cased and trimmed before comparing. Street type and
                    // street are joined with a space, so "RUA" and "Alfa" equal an AddressLine1 of
                    // "Rua Alfa ". A difference in any one of the eight fields triggers the
                    // update.
                    if (((cliente.TIPO_LOGRADOURO.ToLower().Trim() + " " + cliente.ENDERECO.ToLower().Trim()) != fulfillment.Shipment.Address.AddressLine1.ToLower().Trim()) ||
                        (cliente.COMPLEMENTO.ToLower().Trim() != fulfillment.Shipment.Address.AddressLine2.ToLower().Trim()) ||
                        (cliente.CIDADE.ToLower().Trim() != fulfillment.Shipment.Address.City.ToLower().Trim()) ||
                        (cliente.PAIS.ToLower().Trim() != fulfillment.Shipment.Address.Country.ToLower().Trim()) ||
                        (cliente.BAIRRO.ToLower().Trim() != fulfillment.Shipment.Address.Neighbourhood.ToLower().Trim()) ||
                        (cliente.NUMERO.ToLower().Trim() != fulfillment.Shipment.Address.Number.ToLower().Trim()) ||
                        (cliente.UF.ToLower().Trim() != fulfillment.Shipment.Address.State.ToLower().Trim()) ||
                        (cliente.CEP.ToLower().Trim() != fulfillment.Shipment.Address.ZipCode.ToLower().Trim()))
                    {
                        // The update receives the customer code and the order number and branch of
                        // the order just saved or found.
                        clientesVarejoRepository.AtualizaEnderecoEntrega(cliente.CODIGO_CLIENTE, pedido.PEDIDO, pedido.CODIGO_FILIAL_ORIGEM, order);
                    }
                }
            }
            catch (Exception ex)
            {
                var LogException = new LogCustomException(2031, "VerificaEnderecoEntrega", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
            }
        }

        /// <summary>
        /// Cleans the billing AddressLine2 in place: null or empty becomes an empty string,
        /// otherwise the trimmed text is kept.
        /// </summary>
        private void TratarCamposEndereco(global::VelviTix.Core.ViewModels.Order.Order order)
        {                       
            // Trims and keeps at most 35 characters.
            order.BillingAddress.AddressLine2 = string.IsNullOrEmpty(order.BillingAddress.AddressLine2) ? string.Empty : order.BillingAddress.AddressLine2.Trim().Length < 36 ? order.BillingAddress.AddressLine2.Trim() : order.BillingAddress.AddressLine2.Trim().Substring(0, 35);
            // Runs on the result of the line above and keeps at most 10 characters. A 24-character
            // "Apartamento 1203 Bloco B" ends as "Apartament", so the net limit is 10.
            order.BillingAddress.AddressLine2 = string.IsNullOrEmpty(order.BillingAddress.AddressLine2) ? string.Empty : order.BillingAddress.AddressLine2.Trim().Length < 11 ? order.BillingAddress.AddressLine2.Trim() : order.BillingAddress.AddressLine2.Trim().Substring(0, 10);
        }

		/// <summary>
		/// Returns false when the billing address is missing or any of seven of its fields is null.
		/// Empty strings pass, and AddressLine2 is not checked.
		/// </summary>
		private bool ValidarCamposObrigatorios(global::VelviTix.Core.ViewModels.Order.Order order)
		{
			if (order.BillingAddress == null ||
				order.BillingAddress.AddressLine1 == null ||
				order.BillingAddress.City == null ||
				order.BillingAddress.Country == null ||
				order.BillingAddress.Neighbourhood == null ||
				order.BillingAddress.Number == null ||
                order.BillingAddress.State == null ||
				order.BillingAddress.ZipCode == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Adds two numeric strings and returns the sum left-padded with zeros to at least 10
		/// characters, for example "0000000041" and "1" give "0000000042". Any conversion failure
		/// is logged and gives an empty string.
		/// </summary>
		public String SomaString(String number1, String number2)
        {
            String retorno = String.Empty;
            int soma = 0;

            // Null inputs become empty strings, which Convert.ToInt32 then rejects, so a null
            // counter also ends in an empty result.
            number1 = number1 ?? "";
            number2 = number2 ?? "";

            try
            {
                soma = Convert.ToInt32(number1.Trim()) + Convert.ToInt32(number2.Trim());
                retorno = soma.ToString();
                // PadLeft only lengthens, so a sum that already has more than 10 digits is
                // returned as it is.
                retorno = retorno.PadLeft(10, '0');
            }
            catch (Exception ex)
            {
                // The inputs are written into the logged method name, so the log shows which
                // values could not be added.
                var LogException = new LogCustomException(1041, $"SomaString(number1={number1}, number2={number2})", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
            }

            return retorno;
        }

        /// <summary>
        /// Returns whatever BuildBuffer gives for a newly created StringBuffer; no order data is
        /// passed in.
        /// </summary>
        public string GenereteHash()
        {
            StringBuffer sb = new StringBuffer();

            return sb.BuildBuffer();
        }
    }
}
