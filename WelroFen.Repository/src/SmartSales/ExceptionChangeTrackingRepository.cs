/*
 * Marks rows of OMS_EXCEPTION_CHANGE_TRACKING as uploaded or failed, using plain ADO.NET. The
 * constructor settles the connection string once. A given string is used as is; otherwise one is
 * built from appSettings beside this assembly, with each value passed through ProtectedPassword
 * decryption and the raw text kept when that yields nothing. SaveChangeTracking then opens its own
 * connection on each call and runs one parameterised UPDATE keyed by the order's identifiers.
 */
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.Utils;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace WelroFen.Repository.SmartSales
{
    public class ExceptionChangeTrackingRepository
    {
        /// <summary>
        /// Read on every SaveChangeTracking call; setting it after construction redirects later
        /// updates.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// An empty connection string makes the constructor build one from the appSettings in
        /// WelroFen.DataAccess.dll.config, found next to this assembly.
        /// </summary>
        public ExceptionChangeTrackingRepository(string connectionString = "")
        {
            this.ConnectionString = connectionString;
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                AppSettingsSection config = null;
                // Cuts the executing assembly's Location at its last backslash to get its folder.
                // For example, C:\svc\bin\WelroFen.Repository.dll gives
                // C:\svc\bin\WelroFen.DataAccess.dll, and OpenExeConfiguration then loads that
                // dll's .config file.
                string dllFile = string.Format("{0}\\WelroFen.DataAccess.dll", Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')));
                config = ConfigurationManager.OpenExeConfiguration(dllFile).AppSettings;


                if (config == null)
                    throw new Exception("Arquivo de configuração inválido");

                // Only the exact text "1" selects Windows authentication. A missing key gives a
                // null setting, and reading its Value throws here, as it does for the other four
                // keys.
                bool windowsAuthentication = config.Settings["windowsAuthentication"].Value == "1" ? true : false;
                // When decryption and ToInsecureString give a null or empty string, the raw
                // setting text is used in its place.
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

                // Integrated security leaves out user and password and sets a 600-second connect
                // timeout. SQL login embeds both credentials with Persist Security Info on.
                if (windowsAuthentication)
                    this.ConnectionString = "Data Source=" + server + @";Initial Catalog=" + database + @";Integrated Security=SSPI;Connection Timeout=600";
                else
                    this.ConnectionString = "Data Source=" + server + @";Initial Catalog=" + database + @";Integrated Security=false;Persist Security Info=True;User ID=" + user + ";Password=" + password;
            }
        }

        public bool SaveChangeTracking(ReturnException returnException, bool success = true)
        {
            try
            {
                // Only rows still in WAITING_OMS_UPLOAD that match all six identifiers change, so
                // repeating a call for the same row updates nothing. PROCESSEDAT takes the
                // database server's clock.
                String strSql = @"
                                UPDATE [dbo].[OMS_EXCEPTION_CHANGE_TRACKING]
                                SET    [STATUS] = @new_status,
                                       [PROCESSEDAT] = Getdate()
                                WHERE  orderid = @orderid
                                      AND chanelid = @chanelid 
                                      AND operator_id = @operator_id
                                      AND status = 'WAITING_OMS_UPLOAD'
                                      AND clientid = @clientid
                                      AND sku = @sku
                                      AND id_fulfillment = @id_fulfillment
";
                bool result = false;
                // A new connection is opened and closed inside each call; nothing is held between
                // calls.
                using (SqlConnection connection = new SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(strSql, connection);
                    // Types and lengths are declared first, then the values are assigned below.
                    cmd.Parameters.Add("@orderid", SqlDbType.VarChar, 20);
                    cmd.Parameters.Add("@chanelid", SqlDbType.VarChar, 50);
                    cmd.Parameters.Add("@operator_id", SqlDbType.VarChar, 5);
                    cmd.Parameters.Add("@new_status", SqlDbType.VarChar, 50);
                    cmd.Parameters.Add("@clientid", SqlDbType.VarChar, 20);
                    cmd.Parameters.Add("@id_fulfillment", SqlDbType.VarChar, 20);
                    cmd.Parameters.Add("@sku", SqlDbType.VarChar, 25);
                    cmd.Parameters["@orderid"].Value = returnException.OrderID;
                    cmd.Parameters["@chanelid"].Value = returnException.ChannelID;
                    cmd.Parameters["@operator_id"].Value = returnException.OperatorID;
                    // The status starts as the error value and is replaced only when success is
                    // true.
                    cmd.Parameters["@new_status"].Value = "ERROR_OMS_UPLOAD";
                    if (success)
                        cmd.Parameters["@new_status"].Value = "DONE_OMS_UPLOAD";
                    cmd.Parameters["@clientid"].Value = returnException.ClientID;
                    cmd.Parameters["@id_fulfillment"].Value = returnException.FulfillmentID;
                    cmd.Parameters["@sku"].Value = returnException.SKU;
                    // ExecuteNonQuery returns the number of rows the UPDATE changed. Zero passes
                    // the >= 0 test, so true comes back even when no row matched, and a failure
                    // shows up as an exception instead.
                    result = (cmd.ExecuteNonQuery() >= 0 ? true : false);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a connection error, reaches the caller.
                throw ex;
            }
        }
    }
}
