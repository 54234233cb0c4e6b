/*
 * Reads return-exception data and payment details for the OMS flow from SQL Server through
 * ADO.NET, with the SQL text stored in the project's resources. The constructor builds the
 * connection string the same way as ExceptionChangeTrackingRepository. LoadOMSReturns runs a
 * resource script only for its effect. GetOMSReturns maps each row of another script into
 * ReturnException objects. Three methods fill DadosPagamento: by ticket, from the first row, or by
 * order id. Each query method catches its errors, writes them through LogCustomException, and
 * returns a default or partial value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.SmartSales.Utils;

namespace WelroFen.Repository.SmartSales
{
    public class ExceptionRepository
    {
        /// <summary>
        /// Read by each query method, and each method opens and closes its own connection with it.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// A null or empty connectionString makes it build one from WelroFen.DataAccess.dll.config
        /// in this assembly's folder. The keys windowsAuthentication, serverDB, userDB, pwdDB and
        /// databaseDB are all read, even when Windows authentication is on.
        /// </summary>
        public ExceptionRepository(string connectionString = "")
        {
            this.ConnectionString = connectionString;
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                AppSettingsSection config = null;
                string dllFile = string.Format("{0}\\WelroFen.DataAccess.dll", Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')));
                config = ConfigurationManager.OpenExeConfiguration(dllFile).AppSettings;


                if (config == null)
                    throw new Exception("Arquivo de configuração inválido");

                // The text "1" alone selects integrated security; any other value selects a SQL
                // login.
                bool windowsAuthentication = config.Settings["windowsAuthentication"].Value == "1" ? true : false;
                // The decrypted value is used when it is non-empty; otherwise the raw setting text
                // is kept.
                string server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(server))
                    server = config.Settings["serverDB"].Value;

                string user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(user))
                    user = config.Settings["userDB"].Value;

                string password = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(password))
                    password = config.Settings["pwdDB"].Value;

                string database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(database))
                    database = config.Settings["databaseDB"].Value;

                if (windowsAuthentication)
                    this.ConnectionString = "Data Source=" + server + @";Initial Catalog=" + database + @";Integrated Security=SSPI;Connection Timeout=600";
                else
                    this.ConnectionString = "Data Source=" + server + @";Initial Catalog=" + database + @";Integrated Security=false;Persist Security Info=True;User ID=" + user + ";Password=" + password;
            }
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery gives zero or more. A returned -1, when the
        /// script reports no row count, or any exception leaves the result false.
        /// </summary>
        public bool LoadOMSReturns()
        {
            bool result = false;
            try
            {
                // The SQL text comes from the project resources, so what this call changes is
                // defined there.
                String strSql = WelroFen.Repository.Properties.Resources.LoadOMSReturns;

                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(strSql, connection);                    
                    result = (cmd.ExecuteNonQuery() >= 0 ? true : false);
                }
            }
            catch (Exception ex)
            {
                // Logged under code 2056 and swallowed, so the caller only sees false.
                var erro = new LogCustomException(2056
                                                 , "ExceptionRepository.LoadOMSReturns", 0
                                                 , Utils.Envio.Upload
                                                 , Utils.TipoEnvio.DADOS
                                                 , Utils.TipoServico.BANCO
                                                 , string.Empty
                                                 , string.Empty
                                                 , ex.StackTrace
                                                 , "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }
            return result; ;
        }

        /// <summary>
        /// A row that fails to parse logs error 2057 and is skipped; any other failure logs it and
        /// the rows read before it are still returned.
        /// </summary>
        public List<ReturnException> GetOMSReturns()
        {
            var list = new List<ReturnException>();

            // No parameters are bound; the resource query alone decides which rows come back.
            String strSql = WelroFen.Repository.Properties.Resources.GetOMSReturns;


            // The whole result set is buffered into dt, and the connection is closed before any
            // row is mapped.
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(strSql, connection))
                    {
                        sda.Fill(dt);
                    }
                }
                // Each column is turned into text and parsed back, using the current culture on
                // both sides. A DBNull becomes an empty string, which makes the int, double,
                // DateTime and bool parses throw, and that row is skipped.
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // ChannelID is lower-cased and LocationID is trimmed; the other text
                        // fields are copied unchanged. INDICA_TREATMENT is read from
                        // INDICA_DEVOLUCAO, and FRETE_TOTAL_TREATMENT from FRETE_SAC. ID_EXCEPTION
                        // is cast directly, so a NULL there throws as well.
                        list.Add(new ReturnException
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
                            SendToOMS = Boolean.Parse(row["PodeEnviarOms"].ToString()),
                            //Status Update
                            QTDE_DEVOLVIDA = int.Parse(row["QTDE_DEVOLVIDA"].ToString()),
                            QTDE_AVARIA = int.Parse(row["QTDE_AVARIA"].ToString()),
                            QTDE_RECUSADA = int.Parse(row["QTDE_RECUSADA"].ToString()),
                            QTDE_NAO_DEVOLVIDA = int.Parse(row["QTDE_NAO_DEVOLVIDA"].ToString()),
                            ID_EXCEPTION = (string)row["ID_EXCEPTION"],
                            INDICA_TREATMENT = bool.Parse(row["INDICA_DEVOLUCAO"].ToString()),                        
                            QTDE_TOTAL = int.Parse(row["QTDE_TOTAL"].ToString()),
                            TICKET = row["TICKET"].ToString(),
                            FRETE=double.Parse(row["FRETE"].ToString()),
                            FRETE_TOTAL_TREATMENT = double.Parse(row["FRETE_SAC"].ToString()),
                            QTDE_VENDA = int.Parse(row["QTDE_VENDA"].ToString())
                        });
                    }
                    catch (Exception ex)
                    {
                        // LogCustomException matches existing entries on code, origin, stack trace
                        // and message. Repeated failures of the same kind can therefore refresh
                        // one log row instead of adding one per row.
                        new LogCustomException(2057, "ExceptionRepository.GetOMSReturns", 0, Utils.Envio.Upload, Utils.TipoEnvio.DADOS, Utils.TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // A connection or Fill failure lands here before any row is mapped, so the list
                // comes back empty in that case.
                var erro = new LogCustomException(2057
                                                 , "ExceptionRepository.GetOMSReturns", 0
                                                 , Utils.Envio.Upload
                                                 , Utils.TipoEnvio.DADOS
                                                 , Utils.TipoServico.BANCO
                                                 , string.Empty
                                                 , string.Empty
                                                 , ex.StackTrace
                                                 , "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Fetches payment data for one ticket, and only the first returned row is used. With no
        /// row, every field of the returned DadosPagamento keeps its default. A null ticket throws
        /// at Trim, which is logged under 2068 and also returns that default object.
        /// </summary>
        public DadosPagamento GetParcelaOmni(string ticket)
        {
            var list = new DadosPagamento();

            DataTable dt = new DataTable();

            try
            {
                String strSql = WelroFen.Repository.Properties.Resources.GetParcelaValeOmni;
                // Swapping the ##TICKET## marker for a parameter name keeps the ticket value out
                // of the SQL text.
                strSql = strSql.Replace("##TICKET##", "@ticket");

                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(strSql, connection))
                    {
                        // The ticket is trimmed before binding; for example, " 123 " is sent as
                        // "123".
                        sda.SelectCommand.Parameters.AddWithValue("@ticket", ticket.Trim());
                        sda.Fill(dt);
                    }
                }

                // Extra rows are ignored; only index 0 is read.
                if (dt.Rows.Count > 0)
                {
                    list.tipoPgto = dt.Rows[0]["TipoPgto"].ToString().Trim();
                    list.numeroValeOmni = dt.Rows[0]["NumeroVale"].ToString().Trim();
                    list.codigoCliente = dt.Rows[0]["CodigoCliente"].ToString().Trim();
                    list.nsuHost = dt.Rows[0]["NsuHost"].ToString().Trim();
                    // DataTransacao is cast directly, so a NULL there throws after the four text
                    // fields are already set. The catch then returns that partly filled object.
                    list.dataTransacao = (DateTime)dt.Rows[0]["DataTransacao"];
                }
            }   
            catch (Exception ex)
            {
                // Logged under 2068; the caller still gets the object, whether empty or partly
                // filled.
                var erro = new LogCustomException(2068
                                                 , "ExceptionRepository.GetParcelaValeOmni", 0
                                                 , Utils.Envio.Upload
                                                 , Utils.TipoEnvio.DADOS
                                                 , Utils.TipoServico.BANCO
                                                 , string.Empty
                                                 , string.Empty
                                                 , ex.StackTrace
                                                 , "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return list;
        }


        /// <summary>
        /// Runs the GetOMSTipoPgto resource query with no parameters and takes its first row, in
        /// whatever order the query returns. Defaults and partial filling work as in
        /// GetParcelaOmni, and errors are logged under 2058.
        /// </summary>
        public DadosPagamento GetOMSTipoPgto()
        {
            var list = new DadosPagamento();
            string strOrderID = string.Empty;
                    
            DataTable dt = new DataTable();
            try
            {
                // excecao - pegar o vale do multipay
                var strSql = WelroFen.Repository.Properties.Resources.GetOMSTipoPgto;

                // Each call opens a new connection and closes it once Fill has buffered the rows.
                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(strSql, connection))
                    {
                        sda.Fill(dt);
                    }
                }

                // When the query returns several rows, only the first is used, so the result
                // depends on the query's ordering.
                if (dt.Rows.Count > 0)
                {
                    list.tipoPgto = dt.Rows[0]["TipoPgto"].ToString().Trim();
                    list.numeroValeOmni = dt.Rows[0]["NumeroVale"].ToString().Trim();
                    list.codigoCliente = dt.Rows[0]["CodigoCliente"].ToString().Trim();
                    list.nsuHost = dt.Rows[0]["NsuHost"].ToString().Trim();
                    list.dataTransacao = (DateTime) dt.Rows[0]["DataTransacao"];
                }                
            }
            catch (Exception ex)
            {
                var erro = new LogCustomException(2058
                                                 , "ExceptionRepository.GetOMSTipoPgto", 0
                                                 , Utils.Envio.Upload
                                                 , Utils.TipoEnvio.DADOS
                                                 , Utils.TipoServico.BANCO
                                                 , string.Empty
                                                 , string.Empty
                                                 , ex.StackTrace
                                                 , "Erro ao consultar OMS_EXCEPTION_CHANGE_TRACKING. " + ex.Message);
            }

            return list;
        }

        /// <summary>
        /// Loads every row of the same unparameterised GetOMSTipoPgto query and filters in memory
        /// for the first whose orderId equals strOrderID. No match returns a default
        /// DadosPagamento, and a result without an orderId column throws, which is logged below.
        /// </summary>
        public DadosPagamento GetOMSTipoPgtoByOrder(string strOrderID)
        {
            var list = new DadosPagamento();

            DataTable dt = new DataTable();
            try
            {
                // excecao - pegar o vale do multipay
                var strSql = WelroFen.Repository.Properties.Resources.GetOMSTipoPgto;
                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(strSql, connection))
                    {
                        sda.Fill(dt);
                    }
                }

                // Equals here is ordinal and case-sensitive with no trimming. For example, "A1"
                // does not match a stored "a1" or "A1 ".
                foreach (DataRow row in dt.Rows)
                {
                    if (row["orderId"].ToString().Equals(strOrderID))
                    {
                        list.tipoPgto = row["TipoPgto"].ToString().Trim();
                        list.numeroValeOmni = row["NumeroVale"].ToString().Trim();
                        list.codigoCliente = row["CodigoCliente"].ToString().Trim();
                        list.nsuHost = row["NsuHost"].ToString().Trim();
                        list.dataTransacao = (DateTime)row["DataTransacao"];
                        // break keeps the first match, and later rows for the same order are
                        // ignored.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shares code 2058 and origin text with GetOMSTipoPgto; only the message text
                // tells the two apart in the log.
                var erro = new LogCustomException(2058
                                                 , "ExceptionRepository.GetOMSTipoPgto", 0
                                                 , Utils.Envio.Upload
                                                 , Utils.TipoEnvio.DADOS
                                                 , Utils.TipoServico.BANCO
                                                 , string.Empty
                                                 , string.Empty
                                                 , ex.StackTrace
                                                 , "Erro ao consultar dados de pagamento do pedido. " + ex.Message);
            }

            return list;
        }
    }
}
