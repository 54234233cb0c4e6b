/*
 * Reads and writes stock data in a SQL Server database through ADO.NET, opening a new connection
 * on every call. The constructor keeps a given connection string or builds one from a DLL config
 * file, and every method reads the shared ConnectionString property when it runs. GetStockToSend
 * returns pending rows from OMS_SEND_STOCK, and UpdateStockToSended marks one product, color and
 * size as sent, so a caller that updates each row after sending it keeps that row out of the next
 * read. Each method catches its own exceptions, hands them to LogCustomException and returns false
 * or a DataTable instead of throwing.
 */
using WelroFen.Repository.Utils;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace WelroFen.Repository
{
    public class StockRepository
    {
        /// <summary>
        /// Every method reads this at call time, so setting it after construction changes the
        /// database used by all later calls.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// An empty or null connection string makes the constructor build one from the appSettings
        /// of WelroFen.DataAccess.dll in the folder of this assembly, not from the calling exe's
        /// config.
        /// </summary>
        public StockRepository(string connectionString = "")
        {

            this.ConnectionString = connectionString;
            if (string.IsNullOrEmpty(ConnectionString))
            {
                AppSettingsSection section = null;

                //USADO PARA PEGAR QUAL PASTA O EXE ESTA RODANDO E USAR A CONFIG POIS PODE SER CHAMADO POR VARIOS PROJETOS 
                string dirProdutos = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
                // Given a file path, OpenExeConfiguration opens that path plus ".config", so the
                // settings come from WelroFen.DataAccess.dll.config in the folder taken as
                // everything before the last backslash of this assembly's location.
                Configuration config = ConfigurationManager.OpenExeConfiguration(string.Format(@"{0}\WelroFen.DataAccess.dll", dirProdutos));

                section = config.AppSettings;


                if (section == null) throw new Exception("Arquivo de configuração inválido");

                // Only the exact string "1" selects Windows authentication; "true" or any other
                // value selects SQL login. A missing key makes the Settings indexer return null,
                // so the .Value access throws.
                bool windowsAuthentication = (section.Settings["windowsAuthentication"].Value == "1") ? true : false;
                // The same pattern repeats for all four settings: the value is passed through
                // ProtectedPassword, and if that yields null or empty the raw setting is used as
                // plain text, so the config may hold either form.
                string server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(section.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(server)) server = section.Settings["serverDB"].Value;
                string user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(section.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(user)) user = section.Settings["userDB"].Value;
                string pwd = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(section.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(pwd)) pwd = section.Settings["pwdDB"].Value;
                string database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(section.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(database)) database = section.Settings["databaseDB"].Value;

                if (windowsAuthentication)
                {
                    // This branch reads user and pwd but does not use them, and it is the only one
                    // that sets a 600-second connection timeout.
                    ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, database);
                }
                else
                {
                    // With no Connection Timeout in this string, SQL login connections use the
                    // SqlClient default.
                    ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, database, user, pwd);
                }
            }
            



        }



        /// <summary>
        /// Runs the LX_STOCK_PRODUCTS_OMS procedure for one store code. It does not check for an
        /// empty ConnectionString, so an empty one fails at Open, the exception is caught, and the
        /// method returns false.
        /// </summary>
        public bool CalculateStock(string codigoLoja)
        {
            bool result = false;
            try
            {
                string sSQL = @"EXEC LX_STOCK_PRODUCTS_OMS @CODIGO_FILIAL = @codigoLoja";

                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();

                    SqlCommand command = new SqlCommand(sSQL, cnn)
                    {
                        Parameters = {
                            { "@codigoLoja", SqlDbType.Char,6 }
                        }
                    };
                    // The parameter size is 6, so a longer store code is cut to its first 6
                    // characters before it is sent.
                    command.Parameters["@codigoLoja"].Value = codigoLoja;

                    // ExecuteNonQuery returns the affected row count, or -1 when none is reported,
                    // so the result is true for 0 or more rows and false for -1.
                    result = command.ExecuteNonQuery() >= 0;

                    cnn.Close();
                }
                return result;
            }
            catch (Exception ex)
            {
                // The logged error uses code 6007. Execution then reaches the final return with
                // result still false.
                var log = new LogCustomException(6007, "CalculateStock", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.ESTOQUE, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
            }

            return result;
        }
        /// <summary>
        /// Returns the OMS_SEND_STOCK rows not yet sent. The table is empty when no connection
        /// string is set, when nothing is pending, or when the query fails after being logged with
        /// code 6008.
        /// </summary>
        public DataTable GetStockToSend()
        {
            DataTable dt = new DataTable();
            if (string.IsNullOrEmpty(this.ConnectionString))
                return dt;
            try
            {

                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    con.Open();
                    // Ordering by ATUALIZACAO returns the oldest pending changes first.
                    string squery =
                        "SELECT  PRODUTO, COR_PRODUTO, TAMANHO, ESTOQUE FROM  OMS_SEND_STOCK WHERE   ENVIADO = 0 ORDER  BY ATUALIZACAO ";


                    using (SqlDataAdapter sda = new SqlDataAdapter(squery, con))
                    {
                        sda.Fill(dt);
                    }
                    con.Close();
                }

            }
            catch (Exception e)
            {
                var log = new LogCustomException(6008, "GetStockToSend", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.ESTOQUE, string.Empty, string.Empty, e.StackTrace,
                   e.Message, "", "");

            }

            return dt;
        }

        /// <summary>
        /// Looks up active barcodes and their GRADE for one product, color and size, optionally
        /// limited to the default barcode. The result is empty when no connection string is set or
        /// on error, which is logged with code 6009 under the name "GetCodBar".
        /// </summary>
        public DataTable GetCodBarDefault(string produto, string cor_produto, int tamanho,
            bool codigoBarraPadrao)
        {
            DataTable dt = new DataTable();
            // When the flag is false, the extra filter is an empty string and all active barcodes
            // match.
            string parametroCodigoBarra = (codigoBarraPadrao ? " AND CODIGO_BARRA_PADRAO = 1" : "") ; 
            if (string.IsNullOrEmpty(this.ConnectionString))
                return dt;
            try
            {

                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    con.Open();
                    // Because tamanho is an int, it is written straight into the SQL text. For
                    // example, tamanho 3 with the flag true ends the query with "AND TAMANHO = 3
                    // AND INATIVO = 0  AND CODIGO_BARRA_PADRAO = 1".
                    var squery =
                        "SELECT CODIGO_BARRA, GRADE FROM  PRODUTOS_BARRA WHERE   PRODUTO = @produto " +
                          " AND COR_PRODUTO = @cor_produto " +
                          $" AND TAMANHO = {tamanho.ToString().Trim()}" +
                          $" AND INATIVO = 0 {parametroCodigoBarra}";

                    using (SqlCommand command = new SqlCommand(squery, con))
                    {
                        // A null product or color is sent as an empty string rather than DBNull.
                        // Both are fixed-length Char parameters of size 12 and 10.
                        command.Parameters.Add("@produto", SqlDbType.Char, 12).Value = produto ?? string.Empty;
                        command.Parameters.Add("@cor_produto", SqlDbType.Char, 10).Value = cor_produto ?? string.Empty;

                        using (SqlDataAdapter sda = new SqlDataAdapter(command))
                        {
                            sda.Fill(dt);
                        }
                    }
                    con.Close();
                }

            }
            catch (Exception e)
            {
                var log = new LogCustomException(6009, "GetCodBar", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.ESTOQUE, 
                    string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
            }
            return dt;
        }




        /// <summary>
        /// Gets barcodes from the LX_GET_CODBAR procedure instead of a direct query. The result is
        /// empty when no connection string is set or on failure, which is logged with code 6010.
        /// </summary>
        public DataTable GetCodBarPOS(string produto, string cor_produto, int tamanho)
        {
            DataTable dt = new DataTable();
            if (string.IsNullOrEmpty(this.ConnectionString))
                return dt;
            try
            {

                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    con.Open();
                    // The procedure's arguments are passed by position: product, color, then the
                    // size written into the SQL text as a number.
                    var squery = " EXEC LX_GET_CODBAR @produto, @cor_produto, " + tamanho.ToString().Trim();

                    using (SqlCommand command = new SqlCommand(squery, con))
                    {
                        // Unlike GetCodBarDefault, these parameters are VarChar, so the values are
                        // not padded to 12 and 10 characters.
                        command.Parameters.Add("@produto", SqlDbType.VarChar, 12).Value = produto ?? string.Empty;
                        command.Parameters.Add("@cor_produto", SqlDbType.VarChar, 10).Value = cor_produto ?? string.Empty;

                        using (SqlDataAdapter sda = new SqlDataAdapter(command))
                        {
                            sda.Fill(dt);
                        }
                    }
                    con.Close();
                }

            }
            catch (Exception e)
            {
                var log = new LogCustomException(6010, "GetCodBarPOS", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.ESTOQUE,
                    string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
            }

            return dt;
        }


        /// <summary>
        /// Marks one product, color and size as sent and records the send time. After this update,
        /// GetStockToSend no longer returns that row.
        /// </summary>
        public bool UpdateStockToSended(string produto, string cor_produto, int tamanho,
            DateTime dataHoraEnvio)
        {
            bool result = false;
            try
            {
                string sSQL = @"
                    UPDATE 
                        OMS_SEND_STOCK
                    SET
                        ENVIADO = 1,
                        ULTIMO_ENVIO = @ultimo_envio
                    WHERE 
                        PRODUTO = @produto AND 
                        COR_PRODUTO = @cor_produto AND 
                        TAMANHO = @tamanho
                    ";

                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();

                    SqlCommand command = new SqlCommand(sSQL, cnn)
                    {
                        Parameters = {
                            { "@produto", SqlDbType.Char,12 },
                            { "@cor_produto", SqlDbType.Char,10 },
                            { "@tamanho", SqlDbType.Int },
                            { "@ultimo_envio", SqlDbType.DateTime }
                        }
                    };
                    command.Parameters["@produto"].Value = produto;
                    command.Parameters["@cor_produto"].Value = cor_produto;
                    command.Parameters["@tamanho"].Value = tamanho;
                    // SqlDbType.DateTime accepts only dates from 1753 onward, so DateTime.MinValue
                    // throws here; the exception is caught and the method returns false.
                    command.Parameters["@ultimo_envio"].Value = dataHoraEnvio;

                    // An UPDATE that matches no row returns 0, so the method still returns true
                    // even when nothing was marked.
                    result = command.ExecuteNonQuery() >= 0;

                    cnn.Close();
                }
                return result;
            }
            catch (Exception ex)
            {
                var log = new LogCustomException(6006, "UpdateStockToSended", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.ESTOQUE, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
            }

            return result;
        }
    }
}
