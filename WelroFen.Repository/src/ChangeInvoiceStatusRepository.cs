/*
 * Keeps a queue of invoice-status change rows in OMS_CHANGE_INVOICE_STATUS using plain ADO.NET.
 * The connection string is either passed in or assembled by the constructor from the data-access
 * DLL's config. AddChangeInvoiceStatus inserts a row whose status is always 'P'. Both Get queries
 * filter on STATUS = 'P' and join to a LOJA_VENDA_PGTO payment on branch, terminal and cash entry.
 * GetExchangeInfo fetches the OMS_EXCEPTION_CHANGE_TRACKING row whose ID is a row's ID_OECT, and
 * UpdateChangeInvoiceStatus rewrites one row's status by its ID, which takes the row out of the
 * 'P' results when the new status differs; each method opens and disposes its own connection, so
 * calls share only ConnectionString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Configuration;
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.Utils;

namespace WelroFen.Repository
{
	public class ChangeInvoiceStatusRepository
	{
		#region [ PROPERTIES ]
		/// <summary>
		/// Set by the constructor and read by every query method when it opens its connection; the
		/// three Get methods return an empty table instead of querying when it is null or empty.
		/// </summary>
		public string ConnectionString { get; set; }
		#endregion

		#region [ CONSTRUCTOR ]

		/// <summary>
		/// An empty or null connection string makes the constructor build one from the appSettings
		/// of WelroFen.DataAccess.dll in the folder of the executing assembly.
		/// </summary>
		public ChangeInvoiceStatusRepository(string connectionString = "")
		{
			this.ConnectionString = connectionString;

			//Se os dados de conexão não foram informados pega os configurados no arquivo de configuração da dll
			if (String.IsNullOrEmpty(this.ConnectionString))
			{
				// The folder is the executing assembly's Location cut at its last backslash, e.g.
				// C:\svc\WelroFen.Repository.dll gives C:\svc, so OpenExeConfiguration loads the
				// config belonging to WelroFen.DataAccess.dll in that same folder.
				var configFile = ConfigurationManager.OpenExeConfiguration(String.Format("{0}\\WelroFen.DataAccess.dll",
														System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0,
														System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'))));

				if (configFile == null)
					throw new Exception("Arquivo de configuração inválido");

				AppSettingsSection appSettings = configFile.AppSettings;
				// Only the exact string "1" selects Windows authentication; any other value, such
				// as "true", leads to the SQL-login form below.
				var windowsAuthentication = appSettings.Settings["windowsAuthentication"].Value == "1";
				// Each of the four values goes through ProtectedPassword decryption first, and
				// when that yields null or empty the raw setting value is used as it stands.
				var server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["serverDB"].Value));
				if (String.IsNullOrEmpty(server))
					server = appSettings.Settings["serverDB"].Value;
				var user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["userDB"].Value));
				if (String.IsNullOrEmpty(user))
					user = appSettings.Settings["userDB"].Value;
				var pwd = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["pwdDB"].Value));
				if (String.IsNullOrEmpty(pwd))
					pwd = appSettings.Settings["pwdDB"].Value;
				var database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["databaseDB"].Value));
				if (String.IsNullOrEmpty(database))
					database = appSettings.Settings["databaseDB"].Value;

				// With Windows authentication the user and password read above are left out and
				// the connection timeout is 600 seconds; the SQL-login form sets no timeout, so
				// the provider default applies.
				if (windowsAuthentication)
					this.ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, database);
				else
					this.ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, database, user, pwd);
			}
		}
		#endregion

		#region [ METHODS ]

        /// <summary>
        /// Inserts one row from the ReturnException: the id from ID_RECORD, the branch from
        /// LocationID, the terminal, the cash entry, and the typing date from PlacedAt, with status
        /// fixed at 'P', the value both Get queries select on.
        /// </summary>
        public Boolean AddChangeInvoiceStatus(ReturnException returnException, Boolean success = true)
        {
            try
            {
                string sqlQuery = @"
                    INSERT INTO [dbo].[OMS_CHANGE_INVOICE_STATUS]
                            ([ID_OECT],
                            [STATUS],
                            [CODIGO_FILIAL],
                            [TERMINAL],
                            [LANCAMENTO_CAIXA],
                            [DATA_DIGITACAO])
                    VALUES  
                            (@id_oect,
                             @status,
                             @locationid,
                             @terminal,
                             @lancamento_caixa,
                             @data_digitacao
                    )";

                bool success2;
                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();

                    // The string parameters are declared as fixed-width char of 1, 6, 3 and 7
                    // characters for status, branch, terminal and cash entry.
                    SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlConnection)
                    {
                        Parameters = { { "@id_oect", SqlDbType.Int },
                                       { "@status", SqlDbType.Char, 1 },
                                       { "@locationid", SqlDbType.Char, 6 },
                                       { "@terminal", SqlDbType.Char, 3 },
                                       { "@lancamento_caixa", SqlDbType.Char, 7 },
                                       { "@data_digitacao", SqlDbType.DateTime } }

                    };

                    sqlCommand.Parameters["@id_oect"].Value = returnException.ID_RECORD;
                    sqlCommand.Parameters["@status"].Value = "P";
                    sqlCommand.Parameters["@locationid"].Value = returnException.LocationID;
                    sqlCommand.Parameters["@terminal"].Value = returnException.TERMINAL;
                    sqlCommand.Parameters["@lancamento_caixa"].Value = returnException.LANCAMENTO_CAIXA;
                    sqlCommand.Parameters["@data_digitacao"].Value = returnException.PlacedAt;

                    // ExecuteNonQuery returns the affected row count, so any completed insert
                    // gives true; a failure reaches the caller as the rethrown exception, not as
                    // false.
                    success2 = sqlCommand.ExecuteNonQuery() >= 0;

                    sqlConnection.Close();
                }


                return success2;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets STATUS on the row whose ID is id_OCIS, sent as char(1); e.g. any value other than
        /// 'P' drops the row from both pending queries.
        /// </summary>
        public Boolean UpdateChangeInvoiceStatus(Int32 id_OCIS, String status)
        {
            try
            {
                string sqlQuery = @"
                    UPDATE 
                        [dbo].[OMS_CHANGE_INVOICE_STATUS]
                    SET
                        [STATUS] = @status
                    WHERE 
                        ID = @id_OCIS
                    ";

                bool success2;
                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();

                    SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlConnection)
                    {
                        Parameters = { { "@id_OCIS", SqlDbType.Int },
                                   { "@status", SqlDbType.Char, 1 }}
                    };

                    sqlCommand.Parameters["@id_OCIS"].Value = id_OCIS;
                    sqlCommand.Parameters["@status"].Value = status;

                    // An ID that matches no row gives 0 affected rows, and 0 >= 0 still yields
                    // true, so true does not mean a row changed.
                    success2 = sqlCommand.ExecuteNonQuery() >= 0;

                    sqlConnection.Close();
                }

                return success2;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns pending rows that also have a payment in LOJA_VENDA_PGTO and an entry note in
        /// LOJA_NOTA_FISCAL with STATUS_NFE 5, matched on branch, the payment's exchange fiscal
        /// number and its entry series. The inner joins drop rows missing either, and a row
        /// matching several payments or notes appears once per match.
        /// </summary>
        public DataTable GetExchangeInvoicePending()
        {
            var result = new DataTable();

            // With no connection string an empty table with no columns is returned in place of an
            // error.
            if (String.IsNullOrEmpty(this.ConnectionString))
                return result;

            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();

                using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT " +
                                                                     "OCIS.ID, OCIS.ID_OECT, OCIS.STATUS, OCIS.CODIGO_FILIAL, OCIS.TERMINAL, " +
                                                                     "OCIS.LANCAMENTO_CAIXA, OCIS.DATA_DIGITACAO" +
                                                                   " FROM " +
                                                                     "OMS_CHANGE_INVOICE_STATUS OCIS " +
                                                                   " INNER JOIN LOJA_VENDA_PGTO PG " +
                                                                     "ON PG.CODIGO_FILIAL = OCIS.CODIGO_FILIAL AND PG.TERMINAL = OCIS.TERMINAL AND PG.LANCAMENTO_CAIXA = OCIS.LANCAMENTO_CAIXA " +
                                                                   " INNER JOIN LOJA_NOTA_FISCAL NF " +
                                                                     "ON NF.CODIGO_FILIAL = PG.CODIGO_FILIAL AND NF.NF_NUMERO = PG.NUMERO_FISCAL_TROCA AND NF.SERIE_NF = PG.SERIE_NF_ENTRADA  " +
                                                                     "AND NF.STATUS_NFE = 5 " +
                                                                   " WHERE  " +
                                                                     "STATUS = 'P' ", conn))
                {
                    adapter.Fill(result);
                }

                conn.Close();
            }

            return result;
        }

		/// <summary>
		/// Same columns and filters as GetExchangeInvoicePending, but the note table is LEFT JOINed
		/// and nothing in WHERE tests it. The STATUS_NFE = 5 condition therefore only decides which
		/// note rows join, and every pending row with a payment match comes back whether or not a
		/// status-5 note exists.
		/// </summary>
		public DataTable GetExchangeInvoiceNotSended()
		{
			var result = new DataTable();

			if (String.IsNullOrEmpty(this.ConnectionString))
				return result;

			using (SqlConnection conn = new SqlConnection(this.ConnectionString))
			{
				conn.Open();

				using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT " +
																	 "OCIS.ID, OCIS.ID_OECT, OCIS.STATUS, OCIS.CODIGO_FILIAL, OCIS.TERMINAL, " +
																	 "OCIS.LANCAMENTO_CAIXA, OCIS.DATA_DIGITACAO" +
																   " FROM " +
																	 "OMS_CHANGE_INVOICE_STATUS OCIS " +
																   " INNER JOIN LOJA_VENDA_PGTO PG " +
																	 "ON PG.CODIGO_FILIAL = OCIS.CODIGO_FILIAL AND PG.TERMINAL = OCIS.TERMINAL AND PG.LANCAMENTO_CAIXA = OCIS.LANCAMENTO_CAIXA " +
																   " LEFT " +
																   " JOIN LOJA_NOTA_FISCAL NF " +
																	 "ON NF.CODIGO_FILIAL = PG.CODIGO_FILIAL AND NF.NF_NUMERO = PG.NUMERO_FISCAL_TROCA AND NF.SERIE_NF = PG.SERIE_NF_ENTRADA  " +
																	 "AND NF.STATUS_NFE = 5 " +
																   " WHERE  " +
																	 "STATUS = 'P' ", conn))
				{
					adapter.Fill(result);
				}

				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// Reads channel, order, fulfillment id and ticket from the OMS_EXCEPTION_CHANGE_TRACKING
		/// row whose ID is idOECT, the value AddChangeInvoiceStatus stores as ID_OECT; an unknown
		/// id gives a table with columns but no rows.
		/// </summary>
		public DataTable GetExchangeInfo(Int32 idOECT)
		{
			var result = new DataTable();

			if (String.IsNullOrEmpty(this.ConnectionString))
				return result;

			using (SqlConnection conn = new SqlConnection(this.ConnectionString))
			{
				conn.Open();

				using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT " +
                                                                     "CHANELID, ORDERID, ID_FULFILLMENT, TICKET" +
																   " FROM " +
																     "OMS_EXCEPTION_CHANGE_TRACKING " +
																   " WHERE  " +
                                                                     "ID = @idOECT", conn))
				{
					// The id is bound as an int parameter rather than concatenated into the SQL
					// text.
					adapter.SelectCommand.Parameters.Add("@idOECT", SqlDbType.Int).Value = idOECT;
					adapter.Fill(result);
				}

				conn.Close();
			}

			return result;
		}
		#endregion
	}
}
