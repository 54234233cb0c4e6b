/*
 * Runs every SQL script found in a folder against the database and then records the outcome in
 * LOJA_PROCESSOS_SP. Each script is split into batches, run batch by batch on its own connection,
 * and then moved to a "Scripts Executados" subfolder, whether it succeeded or not. One shared
 * success flag is cleared by any failure. Once every script has been handled, that flag and the
 * file version of the assembly at the given path go into a single status row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Data.Common;
using System.Data;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Reflection;
using log4net.Config;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using System.Data.OleDb;
using WelroFen.DataAccess;
using System.Data.Entity.Core.EntityClient;

namespace VelviTix.ApplicationService.UtilApp
{
    public class UtilApp
    {
        public void ExecutaScriptSQL(string currentDirectory, string path)
        {
            string msgError = string.Empty;
            string databaseName = string.Empty;
            string query = string.Empty;
            bool success = true;

            LogFile log = null;
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            string cString = string.Empty;
            // The assembly at path is loaded only to read its file version and its own exe
            // configuration, which supply CodigoFilial and databaseDB.
            Assembly assem = Assembly.LoadFile(path);
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assem.Location);
            System.Configuration.AppSettingsSection myAppSettings = System.Configuration.ConfigurationManager.OpenExeConfiguration(assem.Location).AppSettings;
            // An empty CodigoFilial setting becomes "", otherwise the value is trimmed.
            string codFilial = string.IsNullOrEmpty(myAppSettings.Settings["CodigoFilial"].Value) ? "" : myAppSettings.Settings["CodigoFilial"].Value.Trim();

            try
            {
                log = new LogFile();
                // Only the top folder is scanned, and names ending in ".sql", "Sql" or "SQL"
                // match. OrderBy sorts by full path, so scripts run in alphabetical order, e.g.
                // 001.sql before 002.sql.
                var files = Directory.GetFiles(currentDirectory, "*.*", SearchOption.TopDirectoryOnly)
                                     .Where(s => s.EndsWith(".sql") || s.EndsWith("Sql") || s.EndsWith("SQL")).OrderBy(e => e);

                // The plain ADO.NET connection string comes from the Entity Framework connection
                // string in the running application's config, not from the loaded assembly's
                // config.
                var connectionStr = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["WelroFenDBEntities"].ToString()).ProviderConnectionString.ToString();

                // With no scripts the method returns here, so no status row is written.
                if (files.Count().Equals(0))
                    return;

                foreach (var file in files)
                {
                    // The setting is decrypted and converted twice, once for the empty check and
                    // once for the trimmed value. It fills the #DATABASENAME# placeholder in each
                    // script.
                    databaseName = string.IsNullOrEmpty(ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(myAppSettings.Settings["databaseDB"].Value))) ? "" : ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(myAppSettings.Settings["databaseDB"].Value)).Trim();

                    string fileName = Path.GetFileName(file);
                    var sqlText = File.ReadAllText(string.Format(@"{0}\{1}", currentDirectory, fileName));
                    sqlText = sqlText.Replace("#DATABASENAME#", databaseName);

                    // Split on every GO alone on its line, in any letter case, with CRLF or LF
                    // line breaks and also on the last line of the file.
                    string[] commands = Regex.Split(sqlText, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(s => s.Trim().Length > 0).ToArray();

                    // Each script gets a fresh connection. The first failing batch stops the rest
                    // of that script, but the outer loop still goes on to the next script.
                    try
                    {
                        myConnection = new SqlConnection();
                        myConnection.ConnectionString = connectionStr.ToString();
                        myConnection.Open();
                        myCommand = new SqlCommand();
                        myCommand.Connection = myConnection;
                        // CreateCommand replaces the command built two lines above, so the command
                        // ends up bound to the open connection.
                        myCommand = myConnection.CreateCommand();

                        foreach (string line in commands)
                        {
                            myCommand.CommandText = line;
                            // A timeout of 0 lets a batch run with no time limit.
                            myCommand.CommandTimeout = 0;
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Once any script fails, success stays false for the rest of the run and
                        // the status row records 0.
                        success = false;
                        new LogCustomException().LogEventViewer("ExecutaScriptSQL", ex);

                        StringBuilder sbLog = new StringBuilder();
                        sbLog.AppendLine("Ocorreu um erro durante a execução do Script SQL");
                        sbLog.AppendLine("");
                        sbLog.AppendLine(string.Format("Script: {0}", fileName));
                        sbLog.AppendLine("");
                        // CommandText still holds the batch that was running when the error
                        // occurred.
                        sbLog.AppendLine(string.Format("SQL: {0}", myCommand == null ? "" : myCommand.CommandText));
                        sbLog.AppendLine("");
                        sbLog.AppendLine(string.Format("Error: {0}", ex.Message));
                        sbLog.AppendLine(string.Format("Error Datails: {0}", ex.InnerException == null ? "" : ex.InnerException.Message));
                        // The error text goes to "Log de erros.xml" in the scripts folder.
                        log.WriteLogInformation(string.Format(@"{0}\{1}.xml", currentDirectory, "Log de erros"), "[ExecutaScriptSQL] " + sbLog.ToString());
                    }
                    finally
                    {
                        // The connection is closed after every script, whether its batches
                        // succeeded or failed.
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                    }

                    // Attributes are reset to Normal so that a read-only script can still be
                    // copied over and deleted.
                    File.SetAttributes(string.Format(@"{0}\{1}", currentDirectory, fileName), FileAttributes.Normal);


                    // Both branches overwrite any earlier copy with the same name. Failed scripts
                    // are moved as well, so a later run will not pick them up again.
                    if (Directory.Exists(string.Format(@"{0}\{1}", currentDirectory, "Scripts Executados")))
                    {
                        File.Copy(string.Format(@"{0}\{1}", currentDirectory, fileName),
                                  string.Format(@"{0}\{1}\{2}", currentDirectory, "Scripts Executados", fileName), true);
                    }
                    else
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\{1}", currentDirectory, "Scripts Executados"));
                        File.Copy(string.Format(@"{0}\{1}", currentDirectory, fileName),
                                  string.Format(@"{0}\{1}\{2}", currentDirectory, "Scripts Executados", fileName), true);
                    }
                    // Removing the original leaves only unprocessed scripts in the folder.
                    File.Delete(string.Format(@"{0}\{1}", currentDirectory, fileName));

                }



                var util = new Util();
                string querySQL = "INSERT INTO LOJA_PROCESSOS_SP(CODIGO_FILIAL, DATA_ATUALIZACAO, \r\n" +
                                 "                 APLICACAO, STATUS, USUARIO, VERSAO, BUILD, HOTFIX , DATA_PARA_TRANSFERENCIA)"
                                 ;
                                 querySQL += 
                                 " VALUES(@codFilial, @dataAtualizacao, 'OMS Service', @status, @usuario, @versao, @build, @hotfix, @dataTransferencia)";

                SqlParameter[] parametros = new[]
                {
                    new SqlParameter("@codFilial", codFilial),
                    new SqlParameter("@dataAtualizacao", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss")),
                    new SqlParameter("@status", Convert.ToInt32(success).ToString()),
                    new SqlParameter("@usuario", query.Trim()),
                    new SqlParameter("@versao", fileVersion.FileMajorPart.ToString()),
                    new SqlParameter("@build", fileVersion.FileMinorPart.ToString()),
                    new SqlParameter("@hotfix", fileVersion.FileBuildPart.ToString()),
                    new SqlParameter("@dataTransferencia", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"))
                };
               
                // The finally block has already closed the connection after the last script, so
                // the else branch, which opens a new connection, is the one that normally runs.
                if (myConnection.State == ConnectionState.Open)
                {
                    myCommand.CommandText = querySQL;
                    myCommand.Parameters.AddRange(parametros);
                    myCommand.CommandTimeout = 0;
                    myCommand.ExecuteNonQuery();
                    myConnection.Close();
                }
                else
                {
                    myConnection = new SqlConnection();
                    myConnection.ConnectionString = connectionStr;
                    myConnection.Open();
                    myCommand = new SqlCommand();
                    myCommand.Connection = myConnection;
                    myCommand = myConnection.CreateCommand();
                    myCommand.CommandText = querySQL;
                    myCommand.Parameters.AddRange(parametros);
                    myCommand.CommandTimeout = 0;
                    myCommand.ExecuteNonQuery();
                    myConnection.Close();
                }
            }
            catch (Exception ex)
            {
                success = false;
                new LogCustomException().LogEventViewer("ExecutaScriptSQL", ex);
                // Errors from inside a script are handled in the per-script catch, so this catch
                // sees failures in setup, file moves or the status insert. It logs them and then
                // passes them on to the caller.
                throw ex;
            }
        }
    }
}
