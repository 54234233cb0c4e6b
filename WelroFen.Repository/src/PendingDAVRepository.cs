/*
 * Reads orders pending cancellation from the w_oms_pedidos_pendentes view and marks each one
 * cancelled in LOJA_PEDIDO. The constructor settles the connection string once, either from the
 * argument or from the data access library's configuration. Both methods open a fresh connection
 * with that string. GetPendingDav logs errors and returns what it has, while UpdatePendingDAV lets
 * errors reach the caller.
 */
using VelviTix.Core.ViewModels.DAV;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Linq;
using WelroFen.Repository.Utils;

namespace WelroFen.Repository
{
    public class PendingDavRepository
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// When no connection string is given, the settings come from the config file of
        /// WelroFen.DataAccess.dll in the folder of the executing assembly.
        /// </summary>
        public PendingDavRepository(string connectionString = "")
        {
            this.ConnectionString = connectionString;

            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                AppSettingsSection app = null;

                // The directory is everything before the last backslash of this assembly's path,
                // so the configuration is looked up next to this assembly.
                string nameDir = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));

                app = ConfigurationManager.OpenExeConfiguration(string.Format("{0}\\WelroFen.DataAccess.dll", nameDir)).AppSettings;

                if (app == null)
                {
                    throw new Exception("Arquivo de configuração inválido");
                }

                // Only the exact value "1" enables Windows authentication. Any other value makes
                // the connection use the SQL user and password.
                var authWindows = app.Settings["windowsAuthentication"].Value == "1" ? 1 : 0;
                // Each setting is decrypted first. When decryption yields an empty string, the raw
                // value is used, so both encrypted and plain values are accepted. The same pattern
                // repeats for user, password and catalog.
                var server      = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(app.Settings["serverDB"].Value)); if (string.IsNullOrEmpty(server)) { server = app.Settings["serverDB"].Value; }
                var user        = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(app.Settings["userDB"].Value)); if (string.IsNullOrEmpty(user)) { user = app.Settings["userDB"].Value; }
                var password    = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(app.Settings["pwdDB"].Value)); if (string.IsNullOrEmpty(password)) { password = app.Settings["pwdDB"].Value; }
                var initCatalog = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(app.Settings["databaseDB"].Value)); if (string.IsNullOrEmpty(initCatalog)) { initCatalog = app.Settings["databaseDB"].Value; }



                if (authWindows != 0)
                {
                    // Uses integrated security with a 600-second connection timeout, so the user
                    // and password settings are not used.
                    this.ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, initCatalog);
                }
                else
                {
                    // Builds a SQL login connection string with the resolved server, catalog, user
                    // and password.
                    this.ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, initCatalog, user, password);
                }
            }
        }

        /// <summary>
        /// Maps each view row to a PendingDAV: channel, fulfillment and order ids as strings, and
        /// PEDIDO as an int. On an error the failure is logged and the rows read so far are
        /// returned. An empty list can therefore mean either no pending orders or a failed query.
        /// </summary>
        public List<PendingDAV> GetPendingDav()
        {
            var listPendingDav = new List<PendingDAV>();

            var dataTable = new DataTable();

            try
            {
                var sqlQry = $" select * from w_oms_pedidos_pendentes ";

                using (SqlConnection cn = new SqlConnection(this.ConnectionString))
                {
                    cn.Open();

                    using (SqlDataAdapter da = new SqlDataAdapter(sqlQry, cn))
                    {
                        da.Fill(dataTable);
                    }
                }

                foreach (DataRow dr in dataTable.Rows)
                {
                    var pendingDav               = new PendingDAV();
                    pendingDav.channelId         = dr["CHANNEL_ID"].ToString();
                    pendingDav.fulfillmentId     = dr["ID_ENTREGA_ORIGEM"].ToString();
                    pendingDav.orderId           = dr["ID_PEDIDO_ORIGEM"].ToString();
                    // The direct cast needs PEDIDO to be a non-NULL int column. Any other value
                    // throws, which leads into the catch below.
                    pendingDav.pedido            = (int)dr["PEDIDO"];

                    listPendingDav.Add(pendingDav);
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(2810, "PendingDavRepository.GetPendingDav", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, "Erro ao consultar os pedidos pendentes para cancelamento. " + ex.Message, applicationInteractionNumber: "", applicationName: "");
            }

            return listPendingDav;
        }

        /// <summary>
        /// Sets the order as cancelled and delivered, with OMS status 2 and a fixed note. The row
        /// is matched on order number plus both the origin order id and the fulfillment id.
        /// </summary>
        public bool UpdatePendingDAV(PendingDAV pendingDAV)
        {
            try
            {
                var sqlQry = @"
                    UPDATE [DBO].[LOJA_PEDIDO]
                    SET    [SITUACAO_OMS] = 2,
                           [CANCELADO] = 1,
                           [ENTREGUE] = 1,
                           [DADOS_ADICIONAIS] = 'OMS - PEDIDO CANCELADO NO INSTORE!'
                    WHERE  PEDIDO = @PEDIDO
                    AND    ID_PEDIDO_ORIGEM = @ORDERID
                    AND    ID_ENTREGA_ORIGEM = @FULFILLMENTID ";

                var result = false;

                using (SqlConnection cn = new SqlConnection(this.ConnectionString))
                {
                    cn.Open();

                    // The ids are typed as VarChar of length 20, and the order number as Int.
                    SqlCommand cmd = new SqlCommand(sqlQry, cn)
                    {
                        Parameters =
                           {
                            { "@PEDIDO", SqlDbType.Int },
                            { "@ORDERID", SqlDbType.VarChar, 20 },
                            { "@FULFILLMENTID", SqlDbType.VarChar, 20 }
                           }
                    };

                    cmd.Parameters["@PEDIDO"].Value         = pendingDAV.pedido;
                    cmd.Parameters["@ORDERID"].Value        = pendingDAV.orderId;
                    cmd.Parameters["@FULFILLMENTID"].Value  = pendingDAV.fulfillmentId;

                    // ExecuteNonQuery returns the number of affected rows, so the result is true
                    // even when no row matched. Only an exception signals failure.
                    result = cmd.ExecuteNonQuery() >= 0;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any database error is passed on to the caller instead of being logged here.
                throw ex;
            }
        }
    }
}
