/*
 * Builds LOJA_PEDIDO records from e-commerce orders. It also reads OMS orders and their payments
 * back as DAV view models, and reads or writes store parameters and log tables in SQL Server. The
 * two Create methods fill the order fields from the order, the retail customer and lookups made
 * through Util, then pass the result to ValidLojaPedido, which throws on the first broken rule. A
 * failure constructs a LogCustomException with a numeric code and is rethrown. Parameter methods
 * run parameterized SQL on ConnectionString, while ConsultaLog and LimparLog use the connection
 * string passed to them. GetOmsPedido queries W_OMS_PEDIDO through the WelroFenDBEntities context
 * and, for delivery type 1, adds payment records to each order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels.DAV;

namespace WelroFen.Repository.SmartSales
{
    /// <summary>
    /// The only instance state is ConnectionString. Methods that use SqlConnection directly open a
    /// new connection per call inside a using block, so an instance can be reused across calls.
    /// </summary>
    public class LojaPedidoRepository
    {
        #region Properties

        /// <summary>
        /// Read only by BuscaParametrosLoja, BuscarParametros and ExecuteQuery, and so by
        /// InserirParametro and AlteracaoParametro. The order builders and GetOmsPedido go through
        /// Util and WelroFenDBEntities, and the log methods take their own connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves ConnectionString null, so it must be set before any parameter method runs, or
        /// SqlConnection.Open throws because no connection string was initialized.
        /// </summary>
        public LojaPedidoRepository()
        {

        }

        /// <summary>
        /// Stores the connection string that the parameter methods and ExecuteQuery open.
        /// </summary>
        public LojaPedidoRepository(string connectionString)
        {
            ConnectionString = connectionString;
        }

        #endregion

        #region Método Criar objeto LOJA_PEDIDO - 21/01/2019

        /// <summary>
        /// Maps an order and its retail customer to a new LOJA_PEDIDO with TIPO_PEDIDO 1 and
        /// TIPO_ENTREGA taken from the first fulfillment's type. Several values are dereferenced or
        /// trimmed with no null checks: SalesAgent, its DocumentNumber, Items, Fulfillments with at
        /// least one entry, and the customer's CPF_CGC.
        /// </summary>
        public LOJA_PEDIDO CreateObjectLojaPedido(
            VelviTix.Core.ViewModels.Order.Order order,
            CLIENTES_VAREJO cliente)
        {
            Util util = null;
            LOJA_PEDIDO lojaPedido = new LOJA_PEDIDO();
            try
            {
                util = new Util();
                lojaPedido = new LOJA_PEDIDO();

                // One timestamp is read once and reused for DATA and PREVISAO_RETORNO, so both
                // fields hold exactly the same value.
                DateTime dv_now = util.getDateDb();
                // The branch returned here supplies the origin and pickup branch codes and the key
                // for the salesperson and store parameter lookups. Its FILIAL feeds the CNPJ
                // lookup.
                Filial filialNomeQueryData = util.GetCodigoNomeFilial();

                // Stored untrimmed, while CODIGO_FILIAL_RETIRADA below gets the trimmed code, so
                // any padding in COD_FILIAL stays only in this field.
                lojaPedido.CODIGO_FILIAL_ORIGEM = filialNomeQueryData.COD_FILIAL;
                lojaPedido.PEDIDO = 1; //1 = Origem Beltaro POS
                lojaPedido.CODIGO_FILIAL_RETIRADA = filialNomeQueryData.COD_FILIAL.Trim();

                lojaPedido.DATA = dv_now;
                lojaPedido.TIPO_PEDIDO = 1;

                // The salesperson code is resolved from the branch plus the agent's id, CPF, RG
                // and name. An empty result is rejected later by ValidLojaPedido with log code
                // 1020.
                lojaPedido.VENDEDOR = util.DbGetVendedor(filialNomeQueryData.COD_FILIAL, order.SalesAgent.Id, order.SalesAgent.DocumentNumber.cpf, order.SalesAgent.DocumentNumber.rg, order.SalesAgent.Name).Trim();

                lojaPedido.CODIGO_CLIENTE = cliente.CODIGO_CLIENTE;
                // Sum of item quantities: quantities 2 and 3 give 5. An empty item list gives 0,
                // which ValidLojaPedido rejects with code 1021.
                lojaPedido.QTDE_TOTAL = GetTotalItem(order.Items);
                lojaPedido.VALOR_TOTAL = order.Total;
                // Copies order.Discount unchanged, so VALOR_TOTAL stays gross and the discount is
                // stored beside it.
                lojaPedido.DESCONTO = GetDiscount(order);

                // Sale operation and price table both come from per-branch store parameters. An
                // empty value for either fails validation under codes 1023 and 1024.
                lojaPedido.OPERACAO_VENDA = util.DbGetFxParametroLojaValue("OPERACAO_VENDA", filialNomeQueryData.COD_FILIAL, "").Trim();
                lojaPedido.COD_FORMA_PGTO = "##";
                lojaPedido.CODIGO_TAB_PRECO = util.DbGetFxParametroLojaValue("CODIGO_TAB_PRECO", filialNomeQueryData.COD_FILIAL, "").Trim();

                lojaPedido.CANCELADO = false;
                lojaPedido.ENTREGUE = false;
                lojaPedido.OBS = null;
                lojaPedido.PREVISAO_RETORNO = dv_now;

                lojaPedido.DIGITACAO_ENCERRADA = false;
                lojaPedido.LX_TIPO_PRE_VENDA = 2;
                lojaPedido.SEQUENCIAL_PRE_VENDA = string.Empty;
                lojaPedido.COO_DAV = null;
                lojaPedido.CPF_CGC_ECF = cliente.CPF_CGC.Trim();
                // The person/company flag comes from util.IsCPF applied to the same trimmed
                // document stored in CPF_CGC_ECF.
                lojaPedido.PF_PJ_ECF = util.IsCPF(cliente.CPF_CGC.Trim());
                lojaPedido.NAO_GRAVA_CPF_ECF = false;
                // Freight is the total shipment amount over all fulfillments, not just the first
                // one used below for ID_ENTREGA_ORIGEM and TIPO_ENTREGA.
                lojaPedido.FRETE = GetShippingTreatment(order);
                lojaPedido.CCF_VENDA = null;
                lojaPedido.ID_EQUIPAMENTO_DAV = null;
                lojaPedido.UID_ATENDIMENTO = null;
                lojaPedido.IDENTIFICACAO_CLIENTE = cliente.CLIENTE_VAREJO;
                lojaPedido.LX_HASH = null;
                lojaPedido.COO_VENDA = null;

                lojaPedido.ID_ACAO_CAMPANHA = null;
                lojaPedido.LX_STATUS_PEDIDO = 1;
                lojaPedido.DAV_IMPRESSO = false;
                lojaPedido.SERIE_NF_VENDA = null;
                lojaPedido.NF_NUMERO_VENDA = null;
                // The establishment CNPJ is looked up by the branch name FILIAL, not by
                // COD_FILIAL.
                lojaPedido.CNPJ_ESTABELECIMENTO = util.GetCnpj(filialNomeQueryData.FILIAL).CGC_CPF.Trim();
                lojaPedido.MF_ADICIONAL = null;
                lojaPedido.TIPO_ECF = "";
                lojaPedido.MARCA = null;
                lojaPedido.MODELO = null;
                lojaPedido.TITULO_DAV = "ORCAMENTO";

                lojaPedido.SEQ_ECF_CF_DAV = null;
                lojaPedido.LX_PEDIDO_ORIGEM = 6; //Conexão - Origem OMS WEBPOS (Pedido venda Site)
                lojaPedido.ID_PEDIDO_ORIGEM = order.OrderId;

                // Indexing [0] requires at least one fulfillment. Only the first one sets the
                // delivery id and delivery type.
                lojaPedido.ID_ENTREGA_ORIGEM = order.Fulfillments[0].FulfillmentId;
                lojaPedido.SITUACAO_OMS = 1;
                // Trimmed first because GetTipoEntrega matches exact strings. For example " PICKUP
                // " becomes "PICKUP" and maps to 2.
                lojaPedido.TIPO_ENTREGA = GetTipoEntrega(order.Fulfillments[0].Type.Trim());
                lojaPedido.CHANNEL_ID = "ECOMMERCE";
                lojaPedido.OUTRAS_DESPESAS_ITENS = null;

                // Throws on the first broken rule. Its boolean result is not used here, so only an
                // exception prevents lojaPedido from being returned.
                ValidLojaPedido(lojaPedido, order);
            }
            catch (Exception ex)
            {
                //log
                new LogCustomException(1048, "CreateObjectLojaPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.ToString(), string.Empty, ex.StackTrace, ex.Message);
                // Runs after a LogCustomException with code 1048 and the order's ToString text as
                // payload has been constructed. A validation failure therefore passes through
                // ValidLojaPedido's specific code, then 1029, then 1048 before reaching the
                // caller.
                throw ex;
            }

            return lojaPedido;
        }

        /// <summary>
        /// Net amount, Total minus Discount: 100.00 and 15.00 give 85.00. Neither builder in this
        /// class calls it; they store Total and Discount separately.
        /// </summary>
        public decimal GetDiscountPagamento(VelviTix.Core.ViewModels.Order.Order order)
        {
            return order.Total - order.Discount;
        }

        #endregion

        #region Método Criar objeto LOJA_PEDIDO ShipFrom - 21/01/2019

        /// <summary>
        /// Same mapping as CreateObjectLojaPedido except that TIPO_PEDIDO is 3 and TIPO_ENTREGA is
        /// fixed at 3 whatever the fulfillment type. Failures are logged under code 1019 with an
        /// empty payload instead of the order text. A change to a shared field has to be made in
        /// both methods.
        /// </summary>
        public LOJA_PEDIDO CreateObjectLojaPedidoShipFrom(
            VelviTix.Core.ViewModels.Order.Order order,
            CLIENTES_VAREJO cliente)
        {
            LOJA_PEDIDO lojaPedido = new LOJA_PEDIDO();
            Util util = new Util();
            try
            {
                util = new Util();
                lojaPedido = new LOJA_PEDIDO();

                DateTime dv_now = util.getDateDb();
                Filial filialNomeQueryData = util.GetCodigoNomeFilial();

                lojaPedido.CODIGO_FILIAL_ORIGEM = filialNomeQueryData.COD_FILIAL;
                lojaPedido.PEDIDO = 1; //1 = Origem Beltaro POS
                lojaPedido.CODIGO_FILIAL_RETIRADA = filialNomeQueryData.COD_FILIAL.Trim();

                lojaPedido.DATA = dv_now;
                // 3 here against 1 in CreateObjectLojaPedido; apart from TIPO_ENTREGA and the log
                // details this is the only field that differs.
                lojaPedido.TIPO_PEDIDO = 3;

                lojaPedido.VENDEDOR = util.DbGetVendedor(filialNomeQueryData.COD_FILIAL, order.SalesAgent.Id, order.SalesAgent.DocumentNumber.cpf, order.SalesAgent.DocumentNumber.rg, order.SalesAgent.Name).Trim();

                lojaPedido.CODIGO_CLIENTE = cliente.CODIGO_CLIENTE;
                lojaPedido.QTDE_TOTAL = GetTotalItem(order.Items);
                lojaPedido.VALOR_TOTAL = order.Total;
                lojaPedido.DESCONTO = GetDiscount(order);

                lojaPedido.OPERACAO_VENDA = util.DbGetFxParametroLojaValue("OPERACAO_VENDA", filialNomeQueryData.COD_FILIAL, "").Trim();
                lojaPedido.COD_FORMA_PGTO = "##";
                lojaPedido.CODIGO_TAB_PRECO = util.DbGetFxParametroLojaValue("CODIGO_TAB_PRECO", filialNomeQueryData.COD_FILIAL, "").Trim();

                lojaPedido.CANCELADO = false;
                lojaPedido.ENTREGUE = false;
                lojaPedido.OBS = null;
                lojaPedido.PREVISAO_RETORNO = dv_now;

                lojaPedido.DIGITACAO_ENCERRADA = false;
                lojaPedido.LX_TIPO_PRE_VENDA = 2;
                lojaPedido.SEQUENCIAL_PRE_VENDA = string.Empty;
                lojaPedido.COO_DAV = null;
                lojaPedido.CPF_CGC_ECF = cliente.CPF_CGC.Trim();
                lojaPedido.PF_PJ_ECF = util.IsCPF(cliente.CPF_CGC.Trim());
                lojaPedido.NAO_GRAVA_CPF_ECF = false;
                lojaPedido.FRETE = GetShippingTreatment(order);
                lojaPedido.CCF_VENDA = null;
                lojaPedido.ID_EQUIPAMENTO_DAV = null;
                lojaPedido.UID_ATENDIMENTO = null;
                lojaPedido.IDENTIFICACAO_CLIENTE = cliente.CLIENTE_VAREJO;
                lojaPedido.LX_HASH = null;
                lojaPedido.COO_VENDA = null;

                lojaPedido.ID_ACAO_CAMPANHA = null;
                lojaPedido.LX_STATUS_PEDIDO = 1;
                lojaPedido.DAV_IMPRESSO = false;
                lojaPedido.SERIE_NF_VENDA = null;
                lojaPedido.NF_NUMERO_VENDA = null;
                lojaPedido.CNPJ_ESTABELECIMENTO = util.GetCnpj(filialNomeQueryData.FILIAL).CGC_CPF.Trim();
                lojaPedido.MF_ADICIONAL = null;
                lojaPedido.TIPO_ECF = "";
                lojaPedido.MARCA = null;
                lojaPedido.MODELO = null;
                lojaPedido.TITULO_DAV = "ORCAMENTO";

                lojaPedido.SEQ_ECF_CF_DAV = null;
                lojaPedido.LX_PEDIDO_ORIGEM = 6; //Conexão - Origem OMS WEBPOS (Pedido venda Site)
                lojaPedido.ID_PEDIDO_ORIGEM = order.OrderId;

                // Still needs at least one fulfillment for its id, although its Type is not read
                // here.
                lojaPedido.ID_ENTREGA_ORIGEM = order.Fulfillments[0].FulfillmentId;
                lojaPedido.SITUACAO_OMS = 1;
                // Fixed at 3, the same code GetTipoEntrega gives for SHIPMENT_BY_STORE and for
                // unknown types.
                lojaPedido.TIPO_ENTREGA = 3;
                lojaPedido.CHANNEL_ID = "ECOMMERCE";
                lojaPedido.OUTRAS_DESPESAS_ITENS = null;

                ValidLojaPedido(lojaPedido, order);
            }
            catch (Exception ex)
            {
                new LogCustomException(1019,
                    "CreateObjectLojaPedidoShipFrom",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    string.Empty,
                    string.Empty,
                    ex.StackTrace.ToString(),
                    ex.Message);

                // Rethrown after logging so the caller decides what happens to the failed order.
                throw ex;
            }
            return lojaPedido;
        }

        public decimal GetPackageValue(VelviTix.Core.ViewModels.Order.Fulfillment fulfillment)
        {
            return 0;
        }


        #endregion

        #region GetTipoEntrega - 22/01/2019

        /// <summary>
        /// Maps a fulfillment type to the TIPO_ENTREGA code: SHIPMENT_BY_STORE gives 3, PICKUP
        /// gives 2, and anything else, including null or "pickup" in lower case, falls to the
        /// default of 3. The string switch is exact and case-sensitive, which is why the caller
        /// trims first.
        /// </summary>
        public byte GetTipoEntrega(string tipo)
        {
            byte ret;
            switch (tipo)
            {
                case "SHIPMENT_BY_STORE":
                    ret = 3;
                    break;
                case "PICKUP":
                    ret = 2;
                    break;
                default:
                    ret = 3;
                    break;

            }
            return ret;
        }

        #endregion

        #region ValidLojaPedido - 22/01/2019

        /// <summary>
        /// Checks the built order in a fixed sequence and throws on the first failure: salesperson,
        /// quantity, total, sale operation, price table, freight, customer identification,
        /// establishment CNPJ, delivery type. Each failure constructs a LogCustomException with its
        /// own code from 1020 to 1028 and a payload naming order.Id_maker, then throws. The outer
        /// catch logs it again as 1029 and rethrows it to the caller.
        /// </summary>
        public bool ValidLojaPedido(LOJA_PEDIDO pedido, VelviTix.Core.ViewModels.Order.Order order)
        {
            bool ret = false;
            string msgErro = string.Empty;
            // Filled only when a check fails, so the 1029 entry carries the order reference for
            // validation failures and an empty payload for any other exception.
            var jsonData = string.Empty;
            try
            {
                if(string.IsNullOrEmpty(pedido.VENDEDOR))
                {
                    msgErro = "Vendedor padrão não configurado.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1020,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                // Zero is rejected as well as negative values, so an order with no items or only
                // zero quantities stops here.
                if (pedido.QTDE_TOTAL <= 0)
                {
                    msgErro = "Quantidade total menor ou igual a zero.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1021,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                // Only a negative total is rejected; a total of exactly 0 passes this check.
                if (pedido.VALOR_TOTAL < 0)
                {
                    msgErro = "Valor total menor ou igual a zero.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1022,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                if (string.IsNullOrEmpty(pedido.OPERACAO_VENDA))
                {
                    msgErro = "Operação de venda não configurada.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1023,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                if (string.IsNullOrEmpty(pedido.CODIGO_TAB_PRECO))
                {
                    msgErro = "Operação de venda não configurada.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1024,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                // Freight is a sum of shipment amounts and fails only when that sum is negative,
                // so zero freight passes.
                if (pedido.FRETE < 0)
                {
                    msgErro = "Valor do frete menor que zero.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1025,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                // IDENTIFICACAO_CLIENTE is copied from the customer's CLIENTE_VAREJO field by the
                // builders.
                if (string.IsNullOrEmpty(pedido.IDENTIFICACAO_CLIENTE))
                {
                    msgErro = "Nome do cliente não informado.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1026,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                if (string.IsNullOrEmpty(pedido.CNPJ_ESTABELECIMENTO))
                {
                    msgErro = "Não foi possível obter o CNPJ do estabelecimento.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1027,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }

                if (pedido.TIPO_ENTREGA == 0)
                {
                    msgErro = "Não foi possível obter o Tipo da Entrega.";
                    jsonData = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", order.Id_maker);
                    new LogCustomException(1028,
                      "ValidLojaPedido",
                      0,
                      Envio.Download,
                      TipoEnvio.DADOS,
                      TipoServico.BANCO,
                      jsonData,
                      string.Empty,
                      string.Empty,
                      msgErro);
                    throw new Exception(msgErro);
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1029,
                    "ValidLojaPedido",
                    0,
                    Envio.Download,
                    TipoEnvio.DADOS,
                    TipoServico.BANCO,
                    jsonData,
                    string.Empty,
                    ex.StackTrace,
                    ex.Message);
                    // Rethrows so the builder's own catch also sees the failure and logs it under
                    // its code.
                    throw ex;
            }
            return ret;
        }

        #endregion

        #region GetDiscount - 18/01/2019

        /// <summary>
        /// Returns the order-level discount as is; no per-item or percentage calculation is done.
        /// </summary>
        public decimal GetDiscount(VelviTix.Core.ViewModels.Order.Order order)
        {
            return order.Discount;
        }
        #endregion

        #region GetTotalItem - 18/01/2019

        /// <summary>
        /// Adds each item's Quantity: quantities 1, 2 and 4 give 7. A null list throws from
        /// foreach. int addition wraps on overflow unless the project enables checked arithmetic.
        /// </summary>
        public int GetTotalItem(List<VelviTix.Core.ViewModels.Order.Item> items)
        {
            int qtem_total = 0;

            foreach (var item in items)
               qtem_total += item.Quantity;

            return qtem_total;
        }
        #endregion

        #region GetShippingTreatment - 18/01/2019

        /// <summary>
        /// Adds Shipment.Amount over every fulfillment: 10.50 and 5.00 give 15.50, and no
        /// fulfillments give 0. Each fulfillment needs a non-null Shipment.
        /// </summary>
        public decimal GetShippingTreatment(VelviTix.Core.ViewModels.Order.Order order)
        {
            decimal shipping = 0;
            GetTotalItem(order.Items);

            foreach (var invoice in order.Fulfillments)
            {
                shipping += invoice.Shipment.Amount;
            }

            return shipping;
        }
        #endregion

        #region ConsultaLog -03/02/2019

        /// <summary>
        /// Reads every row of W_OMS_LOG using the connection string passed in, not
        /// ConnectionString. A null or empty argument returns an empty DataTable without opening a
        /// connection.
        /// </summary>
        public DataTable ConsultaLog(string pathConnection)
        {
            DataTable tableRetorno = new DataTable();

            if (string.IsNullOrEmpty(pathConnection))
            {
                return tableRetorno;
            }

            // The using blocks close the connection and dispose the adapter even when Fill throws;
            // the exception still reaches the caller.
            using (SqlConnection connection = new SqlConnection(pathConnection))
            {
                connection.Open();
                using (SqlDataAdapter sqlDa = new SqlDataAdapter("SELECT * FROM W_OMS_LOG", connection))
                {
                    sqlDa.Fill(tableRetorno);
                }
            }

            return tableRetorno;
        }
        #endregion

        /// <summary>
        /// Creates a store parameter in two inserts: a PARAMETROS row with fixed metadata columns
        /// and the given current value, then a PARAMETROS_LOJA row tying it to one branch. Each
        /// insert runs on its own connection through ExecuteQuery with no shared transaction, so if
        /// the second insert fails the PARAMETROS row stays. A repeated call inserts again; any
        /// uniqueness rule is the database's.
        /// </summary>
        public void InserirParametro(string nomeParametro, string valor, string filial)
        {
            var query = @"INSERT INTO PARAMETROS(PARAMETRO, PENULT_ATUALIZACAO, VALOR_DEFAULT, ULT_ATUALIZACAO, VALOR_ATUAL, DESC_PARAMETRO, TIPO_DADO, RANGE_VALOR_ATUAL, GLOBAL, NOTA_PROGRAMADOR, ESCOPO, POR_USUARIO_OK, PERMITE_POR_EMPRESA, ENVIA_PARA_LOJA, PERMITE_POR_LOJA, PERMITE_POR_TERMINAL, PERMITE_ALTERAR_NA_LOJA, PERMITE_ALTERAR_NO_TERMINAL, ENVIA_PARA_REPRESENTANTE, PERMITE_POR_REPRESENTANTE, PERMITE_ALTERAR_NO_REPRESENTANTE)
                SELECT
                @nomeParametro AS PARAMETRO,
                CAST(0 AS DATETIME) PENULT_ATUALIZACAO,
                '' AS VALOR_DEFAULT,
                GETDATE() AS ULT_ATUALIZACAO,
                @valor AS VALOR_ATUAL,
                'parametro do operador no Beltaro OMS.' AS DESC_PARAMETRO,
                'C' AS TIPO_DADO,
                '' AS RANGE_VALOR_ATUAL,
                0 AS GLOBAL,
                'Utilizado na integração do Beltaro POS com o Beltaro OMS' AS NOTA_PROGRAMADOR,
                0 AS ESCOPO,
                0 AS POR_USUARIO_OK,
                0 AS PERMITE_POR_EMPRESA,
                1 AS ENVIA_PARA_LOJA,
                1 AS PERMITE_POR_LOJA,
                0 AS PERMITE_POR_TERMINAL,
                0 AS PERMITE_ALTERAR_NA_LOJA,
                0 AS PERMITE_ALTERAR_NO_TERMINAL,
                0 AS ENVIA_PARA_REPRESENTANTE,
                0 AS PERMITE_POR_REPRESENTANTE,
                0 AS PERMITE_ALTERAR_NO_REPRESENTANTE";

            // A null argument is sent as an empty string, because a SqlParameter whose Value is
            // null counts as not supplied and the command would fail.
            ExecuteQuery(query,
                new SqlParameter("@nomeParametro", (object)nomeParametro ?? string.Empty),
                new SqlParameter("@valor", (object)valor ?? string.Empty));

            // The second statement gets new SqlParameter objects because one parameter instance
            // cannot belong to two parameter collections at once.
            var queryLoja = new System.Text.StringBuilder();
            queryLoja.Append("INSERT INTO PARAMETROS_LOJA (PARAMETRO, CODIGO_FILIAL, VALOR_ATUAL, PERMITE_ALTERAR_NA_LOJA, DATA_PARA_TRANSFERENCIA, LX_STATUS_PARAMETRO) ");
            queryLoja.Append("SELECT ");
            queryLoja.Append("@nomeParametro AS PARAMETRO, ");
            queryLoja.Append("@filial AS CODIGO_FILIAL, ");
            queryLoja.Append("@valor AS VALOR_ATUAL, ");
            queryLoja.Append("0 AS PERMITE_ALTERAR_NA_LOJA, ");
            queryLoja.Append("GETDATE() AS DATA_PARA_TRANSFERENCIA, ");
            queryLoja.Append("1 AS LX_STATUS_PARAMETRO ");

            ExecuteQuery(queryLoja.ToString(),
                new SqlParameter("@nomeParametro", (object)nomeParametro ?? string.Empty),
                new SqlParameter("@filial", (object)filial ?? string.Empty),
                new SqlParameter("@valor", (object)valor ?? string.Empty));
        }

        /// <summary>
        /// Upserts a store parameter value. With a branch code and no PARAMETROS_LOJA row for that
        /// name and branch, it inserts one and returns; otherwise it updates VALOR_ATUAL. With a
        /// blank branch code the update has no branch filter, so AlteracaoParametro("X", "5") sets
        /// X to 5 in every branch row. PARAMETROS itself is never changed here.
        /// </summary>
        public void AlteracaoParametro(string nomeParametro, string valor, string codigoFilial = "")
        {
            var query = new System.Text.StringBuilder();

            // The existence check runs even when codigoFilial is blank, but then the insert branch
            // is skipped whatever the check returned.
            if (BuscaParametrosLoja(nomeParametro, codigoFilial) == false && !string.IsNullOrWhiteSpace(codigoFilial))
            {
                query.Append("INSERT INTO PARAMETROS_LOJA (PARAMETRO, CODIGO_FILIAL, VALOR_ATUAL, PERMITE_ALTERAR_NA_LOJA, DATA_PARA_TRANSFERENCIA, LX_STATUS_PARAMETRO) ");
                query.Append("SELECT ");
                query.Append("@nomeParametro AS PARAMETRO, ");
                query.Append("@codigoFilial AS CODIGO_FILIAL, ");
                query.Append("@valor AS VALOR_ATUAL, ");
                query.Append("0 AS PERMITE_ALTERAR_NA_LOJA, ");
                query.Append("GETDATE() AS DATA_PARA_TRANSFERENCIA, ");
                query.Append("1 AS LX_STATUS_PARAMETRO ");
                ExecuteQuery(query.ToString(),
                    new SqlParameter("@nomeParametro", (object)nomeParametro ?? string.Empty),
                    new SqlParameter("@codigoFilial", (object)codigoFilial ?? string.Empty),
                    new SqlParameter("@valor", (object)valor ?? string.Empty));

                return;
            }

            // Reached when the row already exists or when the branch code is blank.
            if (!string.IsNullOrWhiteSpace(codigoFilial))
                query.Append("UPDATE PARAMETROS_LOJA SET VALOR_ATUAL = @valor WHERE PARAMETRO = @nomeParametro AND CODIGO_FILIAL = @codigoFilial");
            else
                query.Append("UPDATE PARAMETROS_LOJA SET VALOR_ATUAL = @valor WHERE PARAMETRO = @nomeParametro");

            // @codigoFilial is passed every time; the UPDATE with no branch filter simply does not
            // reference it.
            ExecuteQuery(query.ToString(),
                new SqlParameter("@nomeParametro", (object)nomeParametro ?? string.Empty),
                new SqlParameter("@codigoFilial", (object)codigoFilial ?? string.Empty),
                new SqlParameter("@valor", (object)valor ?? string.Empty));
        }

        /// <summary>
        /// Returns true when PARAMETROS_LOJA has a row matching both name and branch. The query
        /// runs when at least one argument is non-blank, and the blank one is still compared
        /// literally, so BuscaParametrosLoja("X", "") looks for a row whose CODIGO_FILIAL is empty.
        /// With both blank it returns false without connecting.
        /// </summary>
        public bool BuscaParametrosLoja(string nomeParametro = "", string codigoFilial = "")
        {
            DataTable tableRetorno = new DataTable();

            if (!string.IsNullOrWhiteSpace(nomeParametro) || !string.IsNullOrWhiteSpace(codigoFilial))
            {
                var query = "SELECT PARAMETRO FROM PARAMETROS_LOJA WHERE PARAMETRO = @nomeParametro AND CODIGO_FILIAL = @codigoFilial";

                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlDataAdapter sqlDa = new SqlDataAdapter(query, connection))
                    {
                        // AddWithValue infers the SQL type from the string value, and the
                        // null-to-empty substitution keeps each parameter supplied.
                        sqlDa.SelectCommand.Parameters.AddWithValue("@nomeParametro", (object)nomeParametro ?? string.Empty);
                        sqlDa.SelectCommand.Parameters.AddWithValue("@codigoFilial", (object)codigoFilial ?? string.Empty);
                        sqlDa.Fill(tableRetorno);

                        if (tableRetorno.Rows.Count > 0)
                            return true;

                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the name and current value of every PARAMETROS_LOJA row whose name contains OMS,
        /// across all branches, so one name can appear once per branch.
        /// </summary>
        public DataTable BuscarParametros()
        {
            DataTable tableRetorno = new DataTable();

            var query = "SELECT PARAMETRO, VALOR_ATUAL FROM PARAMETROS_LOJA WHERE PARAMETRO LIKE '%OMS%'";

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (SqlDataAdapter sqlDa = new SqlDataAdapter(query, connection))
                {
                    sqlDa.Fill(tableRetorno);
                }
            }

            return tableRetorno;
        }

        /// <summary>
        /// Opens a new connection on ConnectionString for each statement and runs it with
        /// ExecuteNonQuery, ignoring the affected-row count. Separate calls use separate
        /// connections, so a sequence of calls is not atomic.
        /// </summary>
        private void ExecuteQuery(string query, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                SqlCommand myCommand = new SqlCommand(query, connection);
                myCommand.Parameters.AddRange(parameters);
                myCommand.ExecuteNonQuery();
            }
        }
        #region LimparLog -03/02/2019

        /// <summary>
        /// Empties LOG_PEDIDO_OMS with TRUNCATE, which removes all rows at once and needs ALTER
        /// permission on the table rather than DELETE permission. It works on a different table
        /// from the W_OMS_LOG that ConsultaLog reads. The returned DataTable is a new empty one in
        /// both branches.
        /// </summary>
        public DataTable LimparLog(string pathConnection)
        {
            DataTable tableRetorno = new DataTable();

            if (string.IsNullOrEmpty(pathConnection))
            {
                return tableRetorno;
            }

            using (SqlConnection connection = new SqlConnection(pathConnection))
            {
                connection.Open();
                using (SqlCommand myCommand = new SqlCommand("TRUNCATE TABLE LOG_PEDIDO_OMS", connection))
                {
                    myCommand.ExecuteNonQuery();
                }
            }

            return tableRetorno;
        }
        #endregion

        /// <summary>
        /// Loads OMS orders for one branch whose SYS_CHANGE_VERSION is at most changeVersion and
        /// maps each to a DAV, turning null strings into "" and null numbers into 0. Orders with
        /// TIPO_ENTREGA 1 also get one DAVPayments per payment record from util. Any exception is
        /// logged as 1052 and not rethrown, so the caller receives the DAVs built before the
        /// failure, possibly an empty list.
        /// </summary>
        public List<DAV> GetOmsPedido(string codigoFilial, long changeVersion)
        {
            #region Variáveis

            List<DAV> lstOmsPedidoESelecionado = null;
            List<W_OMS_PEDIDO> lstOmsPedido = new List<W_OMS_PEDIDO>();

            Util util = null;

            #endregion Variáveis

            try
            {
                util = new Util();

                lstOmsPedidoESelecionado = new List<DAV>();

                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    // ToList runs the query inside the using block, so the context is disposed
                    // before the mapping loop starts.
                    lstOmsPedido = db.W_OMS_PEDIDO.Where(p => p.CODIGO_FILIAL == codigoFilial && p.SYS_CHANGE_VERSION <= changeVersion).ToList();
                }

                foreach (W_OMS_PEDIDO pedido in lstOmsPedido)
                {
                    // Invoice = { ... } and NFE = { ... } have no new, so they set properties on
                    // objects the DAV constructor must already have created. Null FRETE and
                    // OUTRAS_DESPESAS_ITENS become 0 rather than null.
                    DAV davObj = new DAV
                    {
                        Id = pedido.id == null ? "" : pedido.id.Trim(),
                        OrderId = pedido.orderid == null ? "" : pedido.orderid.Trim(),
                        ChannelId = pedido.chanelId == null ? "" : pedido.chanelId.Trim(),
                        ClientId = pedido.clientId == null ? "" : pedido.clientId.Trim(),
                        Status = pedido.status == null ? "" : pedido.status.Trim(),
                        CodigoFilial = pedido.CODIGO_FILIAL,
                        ProcessedAt = pedido.processedAt,
                        OperatorId = pedido.operator_id == null ? "" : pedido.operator_id.Trim(),
                        OperatorName = pedido.operator_name == null ? "" : pedido.operator_name.Trim(),
                        SysChangeVersion = pedido.SYS_CHANGE_VERSION == null ? 0 : (long)pedido.SYS_CHANGE_VERSION,
                        BackOfficeId = pedido.BackOfficeId == null ? "" : pedido.BackOfficeId.Trim(),

                        TipoEntrega = pedido.TIPO_ENTREGA == null ? 0 : (int)pedido.TIPO_ENTREGA,
                        VALOR_CANCELADO = pedido.VALOR_CANCELADO == null ? 0 : (Decimal)pedido.VALOR_CANCELADO,
                        VALOR_TOTAL = pedido.VALOR_TOTAL == null ? 0 : (Decimal)pedido.VALOR_TOTAL,
                        LX_PEDIDO_ORIGEM = pedido.LX_PEDIDO_ORIGEM == null ? 0 : (int)pedido.LX_PEDIDO_ORIGEM,
                        SITUACAO_OMS = pedido.SITUACAO_OMS == null ? 0 : (int)pedido.SITUACAO_OMS,
                        PEDIDO = pedido.PEDIDO,

                        Invoice =
                        {
                            Id = pedido.invoice_id,
                            Number = pedido.invoice_number,
                            IssueaAt = pedido.invoice_nfe_issuedAt
                        },
                        NFE =
                        {
                            SerialNumber = pedido.invoice_nfe_serialNumber,
                            Eletronickey = pedido.invoice_nfe_eletronickey,
                            Operation = pedido.invoice_nfe_operation,
                            AutorizationProtocol = pedido.invoice_nfe_autorization_protocol,
                            Observation = pedido.invoice_nfe_observation,
                            Xml = pedido.INVOICE_XML
                        },
                        FRETE = pedido.FRETE == null ? 0 : (decimal?)pedido.FRETE,
                        Ticket = pedido.saleTicket,
                        OUTRAS_DESPESAS_ITENS = pedido.OUTRAS_DESPESAS_ITENS == null ? 0 : (decimal?)pedido.OUTRAS_DESPESAS_ITENS
                    };
                    // Only TIPO_ENTREGA 1 loads payments; other types leave Payments as the DAV
                    // constructor made it.
                    if (pedido.TIPO_ENTREGA == 1)
                    {
                        // Each record's columns are read by name as trimmed strings. A blank
                        // numeric column becomes 0; a non-blank one is parsed by Convert, which
                        // uses the current culture and throws on bad text, ending the whole call
                        // through the catch below.
                        foreach (System.Data.Common.DbDataRecord fxQueryData in util.DbGetFxOmsPedidoPgtoValue(codigoFilial, pedido.PEDIDO))
                        {
                            DAVPayments pgtoData = new DAVPayments()
                            {
                                PaymentNumber = fxQueryData["paymentNumber"].ToString().Trim() == "" ? 0 : Convert.ToInt32(fxQueryData["paymentNumber"].ToString().Trim()),
                                Type = fxQueryData["type"].ToString().Trim(),
                                Amount = fxQueryData["amount"].ToString().Trim() == "" ? 0 : Convert.ToDecimal(fxQueryData["amount"].ToString().Trim()),
                                AdministratorCode = fxQueryData["AdministratorCode"].ToString().Trim(),
                                TransactionNumber = fxQueryData["TransactionNumber"].ToString().Trim(),
                                Installments = fxQueryData["installments"].ToString().Trim() == "" ? 0 : Convert.ToInt32(fxQueryData["installments"].ToString().Trim()),
                                FraudCheckStatus = fxQueryData["fraudCheckStatus"].ToString().Trim(),
                                Brand = fxQueryData["brand"].ToString().Trim(),
                                Currency = fxQueryData["currency"].ToString().Trim(),
                                IsCaptured = fxQueryData["isCaptured"].ToString().Trim(),
                                Method = fxQueryData["method"].ToString().Trim(),
                                BankCode = fxQueryData["bankCode"].ToString().Trim(),
                                BankBranch = fxQueryData["bankBranch"].ToString().Trim(),
                                BankAccount = fxQueryData["bankAccount"].ToString().Trim(),
                                BankCheckNumber = fxQueryData["bankCheckNumber"].ToString().Trim(),
                                Code = fxQueryData["code"].ToString().Trim(),
                                methodType = fxQueryData["methodType"].ToString().Trim(),
                                authorizationCode = fxQueryData["authorizationCode"].ToString().Trim(),
                            };
                            // TransactionDate is set only when the column is non-blank; a blank
                            // date leaves the DAVPayments default.
                            if (fxQueryData["TransactionDate"].ToString().Trim() != "")
                                pgtoData.TransactionDate = Convert.ToDateTime(fxQueryData["TransactionDate"].ToString().Trim());
                            davObj.Payments.Add(pgtoData);
                        }
                    }

                    lstOmsPedidoESelecionado.Add(davObj);
                }

            }
            catch(Exception ex)
            {
                // The log name embeds the branch code and change version so the failing call can
                // be identified.
                new LogCustomException(1052, string.Format("GetOmsPedido(Cod Filial={0}, ChangeVersion={1})",  codigoFilial, changeVersion.ToString()), 0, Envio.Indefinido, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }
            return lstOmsPedidoESelecionado;
        }
        /// <summary>
        /// Same mapping restricted to one order number, but without try/catch: a non-numeric pedido
        /// or any query failure throws to the caller. FRETE, Ticket, OUTRAS_DESPESAS_ITENS and
        /// NFE.Xml are not filled and keep DAV's defaults.
        /// </summary>
        public List<DAV> GetOmsPedido(string codigoFilial, long changeVersion, string pedido)
        {
            List<W_OMS_PEDIDO> lstOmsPedido = new List<W_OMS_PEDIDO>();

            using (WelroFenDBEntities db = new WelroFenDBEntities())
            {
                // Parsed before the query so the expression compares PEDIDO with a plain int.
                // int.Parse throws FormatException on text such as "12A" and OverflowException
                // outside the int range.
                int numeroPedido = int.Parse(pedido);
                lstOmsPedido = db.W_OMS_PEDIDO.Where(p => p.PEDIDO == numeroPedido && p.CODIGO_FILIAL == codigoFilial && p.SYS_CHANGE_VERSION <= changeVersion).ToList();
            }

            List<DAV> lstOmsPedidoESelecionado = new List<DAV>();
            foreach (W_OMS_PEDIDO pedidoItem in lstOmsPedido)
            {
                DAV davObj = new DAV
                {
                    Id = pedidoItem.id == null ? "" : pedidoItem.id.Trim(),
                    OrderId = pedidoItem.orderid == null ? "" : pedidoItem.orderid.Trim(),
                    ChannelId = pedidoItem.chanelId == null ? "" : pedidoItem.chanelId.Trim(),
                    ClientId = pedidoItem.clientId == null ? "" : pedidoItem.clientId.Trim(),
                    Status = pedidoItem.status == null ? "" : pedidoItem.status.Trim(),
                    CodigoFilial = pedidoItem.CODIGO_FILIAL,
                    ProcessedAt = pedidoItem.processedAt,
                    OperatorId = pedidoItem.operator_id == null ? "" : pedidoItem.operator_id.Trim(),
                    OperatorName = pedidoItem.operator_name == null ? "" : pedidoItem.operator_name.Trim(),
                    SysChangeVersion = pedidoItem.SYS_CHANGE_VERSION == null ? 0 : (long)pedidoItem.SYS_CHANGE_VERSION,
                    BackOfficeId = pedidoItem.BackOfficeId == null ? "" : pedidoItem.BackOfficeId.Trim(),

                    TipoEntrega = pedidoItem.TIPO_ENTREGA == null ? 0 : (int)pedidoItem.TIPO_ENTREGA,
                    VALOR_CANCELADO = pedidoItem.VALOR_CANCELADO == null ? 0 : (Decimal)pedidoItem.VALOR_CANCELADO,
                    VALOR_TOTAL = pedidoItem.VALOR_TOTAL == null ? 0 : (Decimal)pedidoItem.VALOR_TOTAL,
                    LX_PEDIDO_ORIGEM = pedidoItem.LX_PEDIDO_ORIGEM == null ? 0 : (int)pedidoItem.LX_PEDIDO_ORIGEM,
                    SITUACAO_OMS = pedidoItem.SITUACAO_OMS == null ? 0 : (int)pedidoItem.SITUACAO_OMS,
                    PEDIDO = pedidoItem.PEDIDO,

                    Invoice =
                    {
                        Id = pedidoItem.invoice_id,
                        Number = pedidoItem.invoice_number,
                        IssueaAt = pedidoItem.invoice_nfe_issuedAt
                    },
                    NFE =
                    {
                        SerialNumber = pedidoItem.invoice_nfe_serialNumber,
                        Eletronickey = pedidoItem.invoice_nfe_eletronickey,
                        Operation = pedidoItem.invoice_nfe_operation,
                        AutorizationProtocol = pedidoItem.invoice_nfe_autorization_protocol,
                        Observation = pedidoItem.invoice_nfe_observation
                    }
                };
                if (pedidoItem.TIPO_ENTREGA == 1)
                {
                    // A Util is created only for orders that need their payments loaded.
                    Util util = new Util();
                    foreach (System.Data.Common.DbDataRecord fxQueryData in util.DbGetFxOmsPedidoPgtoValue(codigoFilial, pedidoItem.PEDIDO))
                    {
                        DAVPayments pgtoData = new DAVPayments()
                        {
                            PaymentNumber = fxQueryData["paymentNumber"].ToString().Trim() == "" ? 0 : Convert.ToInt32(fxQueryData["paymentNumber"].ToString().Trim()),
                            Type = fxQueryData["type"].ToString().Trim(),
                            Amount = fxQueryData["amount"].ToString().Trim() == "" ? 0 : Convert.ToDecimal(fxQueryData["amount"].ToString().Trim()),
                            AdministratorCode = fxQueryData["AdministratorCode"].ToString().Trim(),
                            TransactionNumber = fxQueryData["TransactionNumber"].ToString().Trim(),
                            Installments = fxQueryData["installments"].ToString().Trim() == "" ? 0 : Convert.ToInt32(fxQueryData["installments"].ToString().Trim()),
                            FraudCheckStatus = fxQueryData["fraudCheckStatus"].ToString().Trim(),
                            Brand = fxQueryData["brand"].ToString().Trim(),
                            Currency = fxQueryData["currency"].ToString().Trim(),
                            IsCaptured = fxQueryData["isCaptured"].ToString().Trim(),
                            Method = fxQueryData["method"].ToString().Trim(),
                            BankCode = fxQueryData["bankCode"].ToString().Trim(),
                            BankBranch = fxQueryData["bankBranch"].ToString().Trim(),
                            BankAccount = fxQueryData["bankAccount"].ToString().Trim(),
                            BankCheckNumber = fxQueryData["bankCheckNumber"].ToString().Trim(),
                            Code = fxQueryData["code"].ToString().Trim(),
                            methodType = fxQueryData["methodType"].ToString().Trim(),
                            authorizationCode = fxQueryData["authorizationCode"].ToString().Trim(),
                        };
                        if (fxQueryData["TransactionDate"].ToString().Trim() != "")
                            pgtoData.TransactionDate = Convert.ToDateTime(fxQueryData["TransactionDate"].ToString().Trim());
                        davObj.Payments.Add(pgtoData);
                    }
                }

                lstOmsPedidoESelecionado.Add(davObj);
            }
            // Empty when no row matches the order number, branch and version bound.
            return lstOmsPedidoESelecionado;
        }
    }
}
