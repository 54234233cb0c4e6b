/*
 * Talks to SQL Server with plain ADO.NET for the OMS return and exception flow, running SQL
 * scripts kept in the project resources. The constructor settles the connection string once,
 * either from the argument or from the DataAccess assembly's config file, and each method opens
 * its own short-lived SqlConnection with it. Reads fill a DataTable and map it into view-model
 * objects. No query method throws to its caller: each logs the failure through LogCustomException
 * and returns a default (false, a partial list or a DadosPagamento with default fields), so
 * callers cannot tell an error from an empty result.
 */
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace WelroFen.Repository
{
    public class ExceptionRepository
    {
        /// <summary>
        /// Every query method reads this value as it stands, so setting it after construction
        /// redirects later calls.
        /// </summary>
        public string ConnectionString { get; set; }
        public ExceptionRepository(string connectionString = "")
        {
            ConnectionString = connectionString;

            // An empty argument makes the connection string come from the appSettings of
            // WelroFen.DataAccess.dll.config next to this assembly.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                AppSettingsSection appSettingsSection = null;
                // Takes the directory of the running assembly by cutting at the last backslash, so
                // this path logic relies on Windows-style separators.
                var path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
                var configuration = ConfigurationManager.OpenExeConfiguration(string.Format("{0}\\WelroFen.DataAccess.dll", path));
                appSettingsSection = configuration.AppSettings;

                if (appSettingsSection == null)
                {
                    throw new Exception("Arquivo de configuração inválido");
                }

                // Only the exact text "1" selects Windows authentication; any other value,
                // including "true", falls back to SQL login.
                var windowsAuthentication = (appSettingsSection.Settings["windowsAuthentication"].Value == "1" ? 1 : 0);
                // Each setting may be stored encrypted or as plain text: the decrypted value is
                // used when it is non-empty, otherwise the raw setting. All four keys must exist,
                // because a missing key makes Settings[...] null and .Value throw.
                var server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettingsSection.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(server))
                {
                    server = appSettingsSection.Settings["serverDB"].Value;
                }

                var user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettingsSection.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(user))
                {
                    user = appSettingsSection.Settings["userDB"].Value;
                }

                var pwd = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettingsSection.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(pwd))
                {
                    pwd = appSettingsSection.Settings["pwdDB"].Value;
                }

                var database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettingsSection.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(database))
                {
                    database = appSettingsSection.Settings["databaseDB"].Value;
                }


                if (windowsAuthentication == 1)
                {
                    // Integrated Security ignores the user and password settings, and only this
                    // branch sets a 600-second connect timeout.
                    ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;Connection Timeout=600";
                }
                else
                {
                    // In the SQL login branch the provider's default connect timeout applies.
                    ConnectionString = $"Data Source={server};Initial Catalog={database};Integrated Security=false;Persist Security Info=True;User ID={user};Password={pwd}";
                }
            }
        }

        public bool LoadOMSReturns()
        {
            var result = false;
            try
            {
                var query = Properties.Resources.LoadOMSReturns;

                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    var sqlCommand = new SqlCommand(query, sqlConnection);
                    // ExecuteNonQuery gives the affected row count, or -1 for statements other
                    // than INSERT/UPDATE/DELETE or when counts are suppressed. A script that runs
                    // fine but reports -1 therefore still yields false, and any exception also
                    // yields false after logging.
                    result = (sqlCommand.ExecuteNonQuery() >= 0);
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2056, "ExceptionRepository.LoadOMSReturns", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Maps every row of the result into a ReturnException. A row that fails to map is logged
        /// and skipped; any other failure is logged and the list built so far is returned.
        /// </summary>
        public List<ReturnException> GetOMSReturns()
        {
            var result = new List<ReturnException>();
            DataTable dataTable = new DataTable();

            try
            {
                var query = Properties.Resources.GetOMSReturns;

                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (var sqlDataAdapter = new SqlDataAdapter(query, sqlConnection))
                    {
                        sqlDataAdapter.Fill(dataTable);
                    }
                }

                // Each field is converted from its text form. A DBNull renders as "" and makes
                // int/double/DateTime parsing throw, and the (string) cast on ID_EXCEPTION throws
                // on DBNull, so one null numeric or ID column drops the whole row. ToString and
                // Parse both use the current culture.
                foreach (DataRow row in dataTable.Rows)
                {
                    try
                    {
                        // bool.Parse accepts only "True" or "False" (any case), which is how a bit
                        // column renders; a column returning 1 or 0 would make every row fail.
                        // ChannelID is lower-cased, and the location, terminal and cash-entry
                        // values are trimmed of padding.
                        result.Add(new ReturnException()
                        {
                            ChannelID = row["channelId"].ToString().ToLower(),
                            OrderID = row["orderId"].ToString(),
                            ClientID = row["clientId"].ToString(),
                            OperatorID = row["operatorId"].ToString(),
                            FulfillmentID = row["fulfillmentId"].ToString(),
                            LocationID = row["locationId"].ToString().Trim(),
                            SKU = row["sku"].ToString(),
                            Qty = int.Parse(row["quantity"].ToString()),
                            RefundValue = double.Parse(row["refundValue"].ToString()),
                            PlacedAt = DateTime.Parse(row["placedAt"].ToString()),
                            SendToOMS = bool.Parse(row["PodeEnviarOms"].ToString()),
                            QTDE_DEVOLVIDA = int.Parse(row["QTDE_DEVOLVIDA"].ToString()),
                            QTDE_AVARIA = int.Parse(row["QTDE_AVARIA"].ToString()),
                            QTDE_RECUSADA = int.Parse(row["QTDE_RECUSADA"].ToString()),
                            QTDE_NAO_DEVOLVIDA = int.Parse(row["QTDE_NAO_DEVOLVIDA"].ToString()),
                            ID_EXCEPTION = (string)row["ID_EXCEPTION"],
                            INDICA_TREATMENT = bool.Parse(row["INDICA_DEVOLUCAO"].ToString()),
                            QTDE_TOTAL = int.Parse(row["QTDE_TOTAL"].ToString()),
                            TICKET = row["TICKET"].ToString(),
                            FRETE = double.Parse(row["FRETE"].ToString()),
                            FRETE_TOTAL_TREATMENT = double.Parse(row["FRETE_SAC"].ToString()),
                            QTDE_VENDA = int.Parse(row["QTDE_VENDA"].ToString()),
                            TERMINAL = row["TERMINAL"].ToString().Trim(),
                            LANCAMENTO_CAIXA = row["LANCAMENTO_CAIXA"].ToString().Trim(),
                            NOTA_AUTORIZADA = int.Parse(row["NOTA_AUTORIZADA"].ToString()),
                            ID_RECORD = int.Parse(row["ID_RECORD"].ToString()),
                        });
                    }
                    catch (Exception ex)
                    {
                        // Per-row failures are logged with the same code and text as a whole-query
                        // failure, so the two are told apart only by the stack trace.
                        new LogCustomException(2057, "ExceptionRepository.GetOMSReturns", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2057, "ExceptionRepository.GetOMSReturns", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Looks up payment data for one ticket and uses the first row only. With no rows the
        /// result keeps its default field values.
        /// </summary>
        public DadosPagamento GetParcelaOmni(string ticket)
        {
            var result = new DadosPagamento();
            DataTable dataTable = new DataTable();

            try
            {
                var query = Properties.Resources.GetParcelaValeOmni;
                // The resource script carries a ##TICKET## placeholder, and swapping it for a
                // parameter name lets the ticket be bound as @TICKET instead of being pasted into
                // the SQL text.
                query = query.Replace("##TICKET##", "@TICKET");
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (var sqlDataAdapter = new SqlDataAdapter(query, sqlConnection))
                    {
                        // The ticket is trimmed before binding, so "123 " and "123" match the same
                        // rows. A null ticket throws here and ends in the catch below, which
                        // returns the empty result.
                        sqlDataAdapter.SelectCommand.Parameters.AddWithValue("@TICKET", ticket.Trim());
                        sqlDataAdapter.Fill(dataTable);
                    }
                }

                if (dataTable.Rows.Count > 0)
                {
                    result.tipoPgto = dataTable.Rows[0]["TipoPgto"].ToString().Trim();
                    result.numeroValeOmni = dataTable.Rows[0]["NumeroVale"].ToString().Trim();
                    result.codigoCliente = dataTable.Rows[0]["CodigoCliente"].ToString().Trim();
                    result.nsuHost = dataTable.Rows[0]["NsuHost"].ToString().Trim();
                    // The DateTime cast throws on DBNull after the string fields are already set,
                    // so the caller can get a partially filled object with only the error logged.
                    result.dataTransacao = (DateTime)dataTable.Rows[0]["DataTransacao"];
                }

            }
            catch (Exception ex)
            {
                new LogCustomException(2068, "ExceptionRepository.GetParcelaValeOmni", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Uses the same mapping as GetParcelaOmni but applies no filter: whichever row the script
        /// returns first is used.
        /// </summary>
        public DadosPagamento GetOMSTipoPgto()
        {
            DadosPagamento result = new DadosPagamento();
            DataTable dataTable = new DataTable();

            try
            {
                var query = Properties.Resources.GetOMSTipoPgto;

                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (var sqlDataAdapter = new SqlDataAdapter(query, sqlConnection))
                    {
                        sqlDataAdapter.Fill(dataTable);
                    }
                }
                if (dataTable.Rows.Count > 0)
                {
                    result.tipoPgto = dataTable.Rows[0]["TipoPgto"].ToString().Trim();
                    result.numeroValeOmni = dataTable.Rows[0]["NumeroVale"].ToString().Trim();
                    result.codigoCliente = dataTable.Rows[0]["CodigoCliente"].ToString().Trim();
                    result.nsuHost = dataTable.Rows[0]["NsuHost"].ToString().Trim();
                    result.dataTransacao = (DateTime)dataTable.Rows[0]["DataTransacao"];
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2058, "ExceptionRepository.GetOMSTipoPgto", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reuses the unfiltered GetOMSTipoPgto script and picks the order on the client side, so
        /// the whole result set is fetched on each call.
        /// </summary>
        public DadosPagamento GetOMSTipoPgtoByOrder(string strOrderID)
        {
            DadosPagamento result = new DadosPagamento();
            DataTable dataTable = new DataTable();

            try
            {
                var query = Properties.Resources.GetOMSTipoPgto;

                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (var sqlDataAdapter = new SqlDataAdapter(query, sqlConnection))
                    {
                        sqlDataAdapter.Fill(dataTable);
                    }
                }
                foreach (DataRow row in dataTable.Rows)
                {
                    // Compares the orderId text ordinally and case-sensitively. The first matching
                    // row wins and later duplicates are ignored. With no match the result stays
                    // empty, and if the script returns no orderId column the indexer throws and
                    // the error is logged.
                    if (row["orderId"].ToString().Equals(strOrderID))
                    {
                        result.tipoPgto = row["TipoPgto"].ToString().Trim();
                        result.numeroValeOmni = row["NumeroVale"].ToString().Trim();
                        result.codigoCliente = row["CodigoCliente"].ToString().Trim();
                        result.nsuHost = row["NsuHost"].ToString().Trim();
                        result.dataTransacao = (DateTime)row["DataTransacao"];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2058, "ExceptionRepository.GetOMSTipoPgto", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar dados de pagamento do pedido. " + ex.Message);
            }

            return result;
        }

    }
}
