/*
 * Marks an exception row in OMS_EXCEPTION_CHANGE_TRACKING as finished once the outcome of its
 * upload is known, using plain ADO.NET. The constructor uses the same fallback as the
 * config-reading repository: a blank connection string is replaced by one built from the
 * appSettings of WelroFen.DataAccess.dll beside the executing assembly. SaveChangeTracking then
 * moves a matching row out of WAITING_OMS_UPLOAD into a done or error status.
 */
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository.Utils;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace WelroFen.Repository
{
    public class ExceptionChangeTrackingRepository
    {
        /// <summary>
        /// Read by SaveChangeTracking each time it opens a connection.
        /// </summary>
        public string ConnectionString { get; set; }

        public ExceptionChangeTrackingRepository(string connectionString = "")
        {
            this.ConnectionString = connectionString;

            //Se os dados de conexão não foram informados pega os configurados no arquivo de configuração da dll
            if (String.IsNullOrEmpty(this.ConnectionString))
            {
                // Takes the executing assembly's folder, e.g. C:\svc\WelroFen.Repository.dll gives
                // C:\svc, and opens the config belonging to WelroFen.DataAccess.dll in that
                // folder.
                var configFile = ConfigurationManager.OpenExeConfiguration(String.Format("{0}\\WelroFen.DataAccess.dll",
                                                                            Assembly.GetExecutingAssembly().Location.Substring(0,
                                                                            Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'))));

                if (configFile == null)
                    throw new Exception("Arquivo de configuração inválido");

                AppSettingsSection appSettings = configFile.AppSettings;
                var windowsAuthentication = appSettings.Settings["windowsAuthentication"].Value == "1";
                // The server, user, password and database values are each decrypted first, and the
                // raw setting is used when decryption yields null or empty.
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

                // Only windowsAuthentication equal to "1" picks SSPI, which leaves out user and
                // password and sets a 600-second connection timeout.
                if (windowsAuthentication)
                    this.ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600", server, database);
                else
                    this.ConnectionString = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=false;Persist Security Info=True;User ID={2};Password={3}", server, database, user, pwd);
            }
        }

        /// <summary>
        /// Updates only rows whose order, channel, operator, client, SKU and fulfillment id all
        /// equal the ReturnException's values and whose status is still WAITING_OMS_UPLOAD;
        /// PROCESSEDAT takes the database server's Getdate().
        /// </summary>
        public Boolean SaveChangeTracking(ReturnException returnException, Boolean success = true)
        {
            try
            {
                // Because the waiting status is part of WHERE, a second call for the same row
                // finds nothing to update and the first outcome stays in place.
                var sql = @"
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
                bool success2;
                using (SqlConnection sqlConnection = new SqlConnection(this.ConnectionString))
                {
                    sqlConnection.Open();

                    SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection);
                    // Declares VarChar sizes of 20, 50, 5, 50, 20, 20 and 25 for order, channel,
                    // operator, new status, client, fulfillment and SKU.
                    sqlCommand.Parameters.Add("@orderid", SqlDbType.VarChar, 20);
                    sqlCommand.Parameters.Add("@chanelid", SqlDbType.VarChar, 50);
                    sqlCommand.Parameters.Add("@operator_id", SqlDbType.VarChar, 5);
                    sqlCommand.Parameters.Add("@new_status", SqlDbType.VarChar, 50);
                    sqlCommand.Parameters.Add("@clientid", SqlDbType.VarChar, 20);
                    sqlCommand.Parameters.Add("@id_fulfillment", SqlDbType.VarChar, 20);
                    sqlCommand.Parameters.Add("@sku", SqlDbType.VarChar, 25);
                    sqlCommand.Parameters["@orderid"].Value = returnException.OrderID;
                    sqlCommand.Parameters["@chanelid"].Value = returnException.ChannelID;
                    sqlCommand.Parameters["@operator_id"].Value = returnException.OperatorID;
                    // Starts as ERROR_OMS_UPLOAD and is replaced by DONE_OMS_UPLOAD only when
                    // success is true, e.g. success false keeps the error status.
                    sqlCommand.Parameters["@new_status"].Value = "ERROR_OMS_UPLOAD";
                    if (success)
                        sqlCommand.Parameters["@new_status"].Value = "DONE_OMS_UPLOAD";

                    sqlCommand.Parameters["@clientid"].Value = returnException.ClientID;
                    sqlCommand.Parameters["@id_fulfillment"].Value = returnException.FulfillmentID;
                    sqlCommand.Parameters["@sku"].Value = returnException.SKU;
                    // Zero matched rows still gives 0 >= 0, which is true; errors reach the caller
                    // as the rethrown exception, not as false.
                    success2 = sqlCommand.ExecuteNonQuery() >= 0;
                }
                return success2;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
