/*
 * Turns an incoming fulfillment into a store order and returns a DAV response that describes it.
 * The constructor uses a connection string passed in by the caller. When none is given, it builds
 * one from settings in the configuration file of the data access assembly. CreateDav runs these
 * steps in order: save the client; build the product lines and reconcile their totals with the
 * fulfillment; build the header and payment lines; insert everything once per origin order and
 * delivery; write the hash rows; get a pre-sale number; report the result. The running totals are
 * instance fields, so every call on one repository instance writes to the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroFen.DataAccess;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using VelviTix.Core.ViewModels.DAV;
using System.Data;
using WelroFen.Repository.Utils;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// CreateDav declares a local of the same name, so that method does not use this instance.
        /// </summary>
        private Util util = new Util();
        public string ConnectionString { get; set; }
        private string NomeFilial { get; set; }

        /// <summary>
        /// An empty or omitted argument makes the constructor read its connection settings from
        /// configuration.
        /// </summary>
        public OrderRepository(string connectionString = "")
        {
            ConnectionString = connectionString;

            if (string.IsNullOrEmpty(ConnectionString))
            {
                // The path is the executing assembly's folder, taken up to its last backslash,
                // joined with the data access DLL name. The settings are read from the
                // configuration file that belongs to that DLL.
                var appsettings = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                    System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'))
                    + @"\WelroFen.DataAccess.dll").AppSettings;

                if (appsettings == null)
                    throw new Exception("Arquivo de configuração inválido");

                // Only the exact value "1" selects integrated Windows security; any other value
                // builds a SQL login string.
                var windowsAuthentication = appsettings.Settings["windowsAuthentication"].Value == "1" ? 1 : 0;

                // Each of the four settings is decrypted first. If the result is null or empty,
                // the raw setting is used as is, so a plain-text value still works.
                var serverDB = Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appsettings.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(serverDB))
                    serverDB = appsettings.Settings["serverDB"].Value;

                var userDB = Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appsettings.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(userDB))
                    userDB = appsettings.Settings["userDB"].Value;

                var pwdDB = Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appsettings.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(pwdDB))
                    pwdDB = appsettings.Settings["pwdDB"].Value;

                var databaseDB = Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appsettings.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(databaseDB))
                    databaseDB = appsettings.Settings["databaseDB"].Value;

                // Only the integrated-security string sets a 600-second connection timeout. The
                // SQL login string carries the user and password instead.
                if (windowsAuthentication != 0)
                    ConnectionString = string.Format(@"Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", serverDB, databaseDB);
                else
                    ConnectionString = string.Format(@"Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", serverDB, databaseDB, userDB, pwdDB);

                // NomeFilial is assigned only on this path. It stays null when the caller supplies
                // a connection string.
                var nomeFilial = appsettings.Settings["NomeFilial"].Value;
                NomeFilial = nomeFilial;

            }

        }

        /// <summary>
        /// These fields hold the per-call sums. CreateDav resets them before use.
        /// </summary>
        private decimal TotalPedido, TotalPedidoRateado, RateioDesconto, TotalProduto;
        public DAV CreateDav(Fulfillment fulfillment)
        {
            Util util = null;
            DAV response = null;
            WelroFenDBEntities dataContext = null;

            LojaPedidoRepository lojaPedidoRepository = null;
            LojaPedidoProdutoRepository lojaPedidoProdutoRepository = null;
            LojaPedidoPgtoRepository lojaPedidoPgtoRepository = null;
            LojaPedidoParcelaFiscalRepository lojaPedidoParcelaFiscalRepository = null;
            ProcessaViaMre processaViaMre = null;

            CLIENTES_VAREJO clienteVarejo = null;
            LOJA_PEDIDO lojaPedido = null;
            LOJA_PEDIDO lojaPedidoCount = null;

            List<LOJA_PEDIDO_PRODUTO> lojaPedidoProduto = null;
            List<LOJA_PEDIDO_PGTO> lojaPedidoPgto = null;
            List<LOJA_PEDIDO_PARCELA_FISCAL> lojaPedidoParcelaFiscal = null;

            string codigoFilial = null;
            LOJAS_VAREJO lojaVarejo = null;

            ExecuteUpdateHash executeUpdateHash = null;

            try
            {
                util = new Util();
                response = new DAV();
                // Bonus handling is on only when the branch parameter DOACAO_PERMITE equals ".T."
                // exactly.
                bool permiteBonificacao = util.DbGetFxParametroLojaValue("DOACAO_PERMITE", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "") == ".T.";

                ClienteVarejoRepository clienteVarejoRepository = new ClienteVarejoRepository();
                lojaPedidoRepository = new LojaPedidoRepository(ConnectionString);
                lojaPedidoProdutoRepository = new LojaPedidoProdutoRepository();
                lojaPedidoPgtoRepository = new LojaPedidoPgtoRepository();
                lojaPedidoParcelaFiscalRepository = new LojaPedidoParcelaFiscalRepository();
                processaViaMre = new Utils.ProcessaViaMre();

                // The client is created and saved before the duplicate check, so it is saved even
                // when the order already exists.
                clienteVarejo = clienteVarejoRepository.CreateObjectClienteVarejo(fulfillment);
                clienteVarejoRepository.SaveClient(clienteVarejo);

                lojaPedidoProduto = lojaPedidoProdutoRepository.CreateLojaPedidoProduto(fulfillment, lojaPedido);

                // The sums start at zero because, as fields, they would otherwise keep the
                // previous call's values.
                TotalProduto = TotalPedidoRateado = TotalPedido = RateioDesconto = 0;
                foreach (var item in lojaPedidoProduto)
                {
                        // When bonuses are allowed, bonus lines are left out, so the sums count
                        // only billed lines.
                        if (permiteBonificacao && item.TIPO_BONIFICACAO == 1)
                            continue;

                        // Each sum multiplies a per-unit value by quantity. For example,
                        // PRECO_LIQUIDO 10, OUTRAS_DESPESAS 1 and QTDE 2 add 20 to TotalProduto
                        // and 2 to TotalPedidoRateado.
                        TotalProduto = TotalProduto + (Convert.ToDecimal(item.PRECO_LIQUIDO) * Convert.ToDecimal(item.QTDE));
                        TotalPedidoRateado = TotalPedidoRateado + (Convert.ToDecimal(item.OUTRAS_DESPESAS) * Convert.ToDecimal(item.QTDE));
                        RateioDesconto = RateioDesconto + (Convert.ToDecimal(item.DESCONTO_ITEM) * Convert.ToDecimal(item.QTDE));
                }

                // The rounded items amount is used when it is above zero. Otherwise the unrounded
                // total's items amount is used. Either is rounded to 2 places, and null counts as
                // 0.
                var depois = fulfillment.totalsRounded.itemsAmount > 0 ? decimal.Round(fulfillment.totalsRounded.itemsAmount ?? 0, 2) : decimal.Round(fulfillment.Totals.itemsAmount ?? 0, 2);

                // An adjustment is needed when product minus apportioned expenses differs from the
                // expected amount, or when apportioned expenses exist but differ from the gift
                // package amount. In the example, 20 − 2 = 18: an expected 18 passes the first
                // test, and a gift package amount other than 2 still triggers an adjustment.
                if (TotalProduto - TotalPedidoRateado != depois
                    || (TotalPedidoRateado > 0 && TotalPedidoRateado != fulfillment.Order.totals.giftPackageAmount)
                )
                {
                    // After the adjustment all three sums are recomputed from the returned lines.
                    // Like the first pass, this loop skips bonus items when the store allows bonuses.
                    lojaPedidoProduto = lojaPedidoProdutoRepository.AjustaDiffPedido(fulfillment, lojaPedidoProduto, TotalProduto, TotalPedidoRateado, RateioDesconto);
                    // This zero is copied into the other two sums, so all three restart at zero.
                    RateioDesconto = 0;
                    TotalProduto = TotalPedidoRateado = RateioDesconto;
                    foreach (var item in lojaPedidoProduto)
                    {
                        if (permiteBonificacao && item.TIPO_BONIFICACAO == 1)
                            continue;

                        TotalProduto = TotalProduto + (Convert.ToDecimal(item.PRECO_LIQUIDO) * Convert.ToDecimal(item.QTDE));
                        TotalPedidoRateado = TotalPedidoRateado + (Convert.ToDecimal(item.OUTRAS_DESPESAS) * Convert.ToDecimal(item.QTDE));
                        RateioDesconto = RateioDesconto + (Convert.ToDecimal(item.DESCONTO_ITEM) * Convert.ToDecimal(item.QTDE));
                    }
                }

                // The header takes the final, possibly adjusted sums.
                lojaPedido = lojaPedidoRepository.CreateObjectLojaPedido(fulfillment, clienteVarejo, TotalProduto, TotalPedidoRateado, RateioDesconto);

                // The payment lines are built against the product total.
                lojaPedidoPgto = lojaPedidoPgtoRepository.CreateLojaPedidoPgto(fulfillment, TotalProduto);

                var pagtoFiscal = false;

                foreach (var item in fulfillment.Order.Payments)
                {
                    // Any fiscal payment in the list sets pagtoFiscal, and every test is
                    // null-guarded.
                    pagtoFiscal = pagtoFiscal || (item != null && (item.extensionAttributes?.fisco?.CardGroup?.IdTermPag != null || item.extensionAttributes?.fisco?.PaymentProcessor?.Cnpj != null || item.extensionAttributes?.fisco?.PaymentType != null));
                }

                // Fiscal installment lines are built only when some payment carries fiscal data;
                // otherwise the list stays null.
                if (pagtoFiscal)
                    lojaPedidoParcelaFiscal = lojaPedidoParcelaFiscalRepository.CreateLojaPedidoParcelaFiscal(fulfillment, TotalProduto);

                dataContext = new WelroFenDBEntities();

                // The origin order Id and the delivery Id together identify an order that was
                // already stored. A match skips every insert below.
                lojaPedidoCount = dataContext.LOJA_PEDIDO.FirstOrDefault(x => x.ID_PEDIDO_ORIGEM == fulfillment.Order.Id && x.ID_ENTREGA_ORIGEM == fulfillment.Id);

                if (lojaPedidoCount == null)
                {
                    // The branch code identifies the store row whose order sequence numbers the
                    // new order.
                    codigoFilial = util.GetCodigoNomeFilial().COD_FILIAL;
                    lojaVarejo = dataContext.LOJAS_VAREJO.FirstOrDefault(x => x.CODIGO_FILIAL == codigoFilial);
                    // A null sequence converts to 0, so the first order gets 1; a sequence of 41
                    // becomes 42.
                    lojaVarejo.SEQUENCIA_PEDIDO = Convert.ToInt32(lojaVarejo.SEQUENCIA_PEDIDO) + 1;
                    dataContext.Entry(lojaVarejo).State = EntityState.Modified;
                    // The incremented sequence is saved on its own, before the order rows are
                    // added.
                    dataContext.SaveChanges();

                    // The new sequence value keys the header and every child line below.
                    lojaPedido.PEDIDO = lojaVarejo.SEQUENCIA_PEDIDO.Value;
                    dataContext.LOJA_PEDIDO.Add(lojaPedido);

                    foreach (var item in lojaPedidoProduto)
                    {
                        item.PEDIDO = lojaVarejo.SEQUENCIA_PEDIDO.Value;
                    }
                    dataContext.LOJA_PEDIDO_PRODUTO.AddRange(lojaPedidoProduto);

                    foreach (var item in lojaPedidoPgto)
                    {
                        item.PEDIDO = lojaVarejo.SEQUENCIA_PEDIDO.Value;
                    }
                    dataContext.LOJA_PEDIDO_PGTO.AddRange(lojaPedidoPgto);

                    // This is the same condition under which the fiscal list was built, so the
                    // list is not null here.
                    if (pagtoFiscal)
                    {
                        foreach (var item in lojaPedidoParcelaFiscal)
                        {
                            item.PEDIDO = lojaVarejo.SEQUENCIA_PEDIDO.Value;
                        }
                        dataContext.LOJA_PEDIDO_PARCELA_FISCAL.AddRange(lojaPedidoParcelaFiscal);
                    }

                    // The hash statements run as raw SQL directly against the database, outside
                    // the change tracker. They run after the pending inserts are saved.
                    dataContext.SaveChanges();

                    // UpdateLxHash builds the four SQL statements from the saved order.
                    executeUpdateHash = UpdateLxHash(lojaPedido);

                    dataContext.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLjTabelaPafLojaPedido);

                    dataContext.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLjTabelaPafLojaPedidoProduto);

                    dataContext.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLojaPedidoHash);

                    dataContext.Database.ExecuteSqlCommand(executeUpdateHash.UpdateLojaPedidoProdutoHash);

                    // This saves whatever tracked changes remain after the raw statements.
                    dataContext.SaveChanges();

                    // The pre-sale number is requested over the context's own connection, which
                    // must be a SqlConnection for this cast.
                    lojaPedido.SEQUENCIAL_PRE_VENDA = processaViaMre.ProcessarPedidos(lojaPedido.CODIGO_FILIAL_ORIGEM, lojaPedido.PEDIDO, lojaPedido.VALOR_TOTAL, (System.Data.SqlClient.SqlConnection)dataContext.Database.Connection);

                    //OBTEM A SEQUENCIA DE CUPOM MRE
                    if (string.IsNullOrEmpty(lojaPedido.SEQUENCIAL_PRE_VENDA))
                    {
                        // When no pre-sale number comes back, SomaString adds "1" to the store's
                        // DAV sequence. The result becomes the pre-sale number and is saved with
                        // the store row.
                        lojaVarejo.SEQUENCIA_DAV = SomaString(lojaVarejo.SEQUENCIA_DAV, "1");
                        lojaPedido.SEQUENCIAL_PRE_VENDA = lojaVarejo.SEQUENCIA_DAV;
                        dataContext.SaveChanges();
                    }

                }
                else
                {
                    // A repeated fulfillment goes on with the stored order, so its number and
                    // pre-sale number are reported and it is the one closed below.
                    lojaPedido = lojaPedidoCount;
                }

                // The response echoes the fulfillment's identifiers and adds the stored order's
                // seller, pre-sale number and order number.
                response.Id = fulfillment.Id;
                response.ClientId = fulfillment.Order.ClientId;
                response.OrderId = fulfillment.Order.Id;
                response.ChannelId = fulfillment.Order.ChannelId;
                // The status and operator name are read from branch parameters by the same helper
                // as the bonus flag.
                response.Status = util.DbGetFxParametroLojaValue("OMS_STATUS", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "BILLING_CONFIRMATION");
                response.ProcessedAt = util.getDateDb();
                response.OperatorId = lojaPedido.VENDEDOR;
                response.OperatorName = util.DbGetFxParametroLojaValue("OMS_OPERATORNAME", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "OMS-PDV");
                response.BackOfficeId = lojaPedido.SEQUENCIAL_PRE_VENDA;
                response.PEDIDO = lojaPedido.PEDIDO;

                // This MRE update runs for new and repeated orders alike.
                processaViaMre.AtualizarPedidoMre(lojaPedido.CODIGO_FILIAL_ORIGEM, lojaPedido.PEDIDO, lojaPedido.VALOR_TOTAL, (System.Data.SqlClient.SqlConnection)dataContext.Database.Connection);

                var dataAtual = DateTime.Now;
                // The notification is sent with code 3, a zero, an empty text, and the same
                // instant for both timestamps.
                lojaPedidoRepository.NotifyingFailure(3, fulfillment.LocationId, lojaPedido.ID_PEDIDO_ORIGEM, lojaPedido.ID_ENTREGA_ORIGEM, 0, "", dataAtual, dataAtual, lojaPedido.CHANNEL_ID);

                // Closing data entry is the last change saved.
                lojaPedido.DIGITACAO_ENCERRADA = true;
                dataContext.SaveChanges();

                return response;
            }
            catch (Exception ex)
            {
                // The complete exception message is logged under code 1045 before the exception is
                // passed on.
                new LogCustomException(1045, "CreateDav", 0,
                Utils.Envio.Download, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO,
                string.Empty, string.Empty, Utils.ExceptionExtension.GetCompleteExceptionMessage(ex),
                ex.Message, string.Empty, string.Empty);

                // The exception is thrown again, so the caller still sees the failure and gets no
                // response.
                throw ex;
            }
        }

    }
}
