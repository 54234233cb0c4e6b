using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels.DAV;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security;

namespace WelroFen.Repository.SmartSales
{
    /// <summary>
    /// Reads orders awaiting cancellation and marks them cancelled in the store database; all
    /// queries use ConnectionString as set by the constructor.
    /// </summary>
    public class PendingDavRepository
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// An empty or omitted connection string makes the constructor build one from the
        /// appSettings of the config file that sits beside this assembly.
        /// </summary>
        public PendingDavRepository(string connectionString = "")
        {

            ConnectionString = connectionString;
            if (string.IsNullOrEmpty(ConnectionString))
            {
                AppSettingsSection appSettings = null;

                // The directory is cut at the last backslash, so the assembly path must be a
                // Windows path.
                var path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
                var config = ConfigurationManager.OpenExeConfiguration(string.Format(@"{0}\WelroFen.DataAccess.dll", path));

                appSettings = config.AppSettings;

                if (appSettings == null)
                {
                    throw new Exception("Arquivo de configuração inválido");
                }

                // Only the exact value "1" selects Windows authentication; a missing key throws
                // NullReferenceException instead of falling back.
                var useWindowsAuthentication = appSettings.Settings["windowsAuthentication"].Value == "1";

                // DecryptString returns an empty string when decryption fails, so an empty result
                // here means the setting is stored as plain text and the raw value is used.
                var server = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(server))
                {
                    server = appSettings.Settings["serverDB"].Value;
                }

                var user = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(user))
                {
                    user = appSettings.Settings["userDB"].Value;
                }

                var pwd = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(pwd))
                {
                    pwd = appSettings.Settings["pwdDB"].Value;
                }

                var database = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(appSettings.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(database))
                {
                    database = appSettings.Settings["databaseDB"].Value;
                }

                if (useWindowsAuthentication)
                {
                    // The user and password are ignored in this branch, and only this branch sets
                    // a 600-second connection timeout.
                    ConnectionString = string.Format(@"Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, database);
                }
                else
                {
                    ConnectionString = string.Format(@"Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, database, user, pwd);
                }
            }
        }

        /// <summary>
        /// Returns an empty list rather than throwing when the query fails; the error is logged
        /// with code 2810.
        /// </summary>
        public List<PendingDAV> GetPendingDav()
        {
            List<PendingDAV> pendingDavList = new List<PendingDAV>();

            var dt = new DataTable();

            try
            {
                var query = @" select * from w_oms_pedidos_pendentes ";

                using (var con = new SqlConnection(this.ConnectionString))
                {
                    con.Open();
                    using (var da = new SqlDataAdapter(query, con))
                    {
                        // The whole view is buffered in memory before mapping, and the connection
                        // is closed before any row is converted.
                        da.Fill(dt);
                    }
                }

                foreach (DataRow item in dt.Rows)
                {
                    // PEDIDO must be a non-null int column, otherwise the cast throws and the
                    // catch below drops every row already read.
                    PendingDAV pendingDav = new PendingDAV()
                    {
                        channelId = item["CHANNEL_ID"].ToString(),
                        fulfillmentId = item["ID_ENTREGA_ORIGEM"].ToString(),
                        orderId = item["ID_PEDIDO_ORIGEM"].ToString(),
                        pedido = (int)item["PEDIDO"]
                    };

                    pendingDavList.Add(pendingDav);
                }

            }
            catch (Exception ex)
            {
                new LogCustomException(2810, "PendingDavRepository.GetPendingDav", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar os pedidos pendentes para cancelamento. " + ex.Message);
            }

            return pendingDavList;
        }

        /// <summary>
        /// Sets SITUACAO_OMS to 99 only on rows that match the order number, origin order id and
        /// origin fulfillment id.
        /// </summary>
        public bool UpdatePendingDAV(PendingDAV pendingDAV)
        {
            bool executou;

            try
            {
                string sql = @"
                                UPDATE [DBO].[LOJA_PEDIDO]
                                SET    [SITUACAO_OMS] = 99,
                                       [DADOS_ADICIONAIS] = 'OMS - PEDIDO CANCELADO NO INSTORE!'
                                WHERE  PEDIDO = @PEDIDO
                                AND    ID_PEDIDO_ORIGEM = @ORDERID
                                AND    ID_ENTREGA_ORIGEM = @FULFILLMENTID                                ";

                executou = false;
                using (var conexao = new SqlConnection(ConnectionString))
                {
                    conexao.Open();

                    var comm = new SqlCommand(sql, conexao)
                    {
                        Parameters = { { "@PEDIDO", SqlDbType.Int }, { "@ORDERID", SqlDbType.VarChar, 20 }, { "@FULFILLMENTID", SqlDbType.VarChar, 20 } }
                    };

                    comm.Parameters["@PEDIDO"].Value = pendingDAV.pedido;
                    comm.Parameters["@ORDERID"].Value = pendingDAV.orderId;
                    comm.Parameters["@FULFILLMENTID"].Value = pendingDAV.fulfillmentId;

                    // The result is true even when zero rows match, because ExecuteNonQuery
                    // returns 0 in that case.
                    executou = comm.ExecuteNonQuery() >= 0;
                }

                return executou;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
