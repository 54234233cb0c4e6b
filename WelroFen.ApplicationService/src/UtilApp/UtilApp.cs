/*
 * Runs pending SQL scripts from a folder against the store database and records the outcome.
 * ExecutaScriptSQL reads the store code and file version from the assembly at the given path. It
 * then takes each script in name order, replaces the database placeholder, splits the script on GO
 * and runs the batches on a new connection. Each script, whether it succeeded or not, is then
 * copied to "Scripts Executados" and deleted, so it does not run again. After all scripts, one row
 * in LOJA_PROCESSOS_SP records whether every script succeeded, together with the version parts.
 */
using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Utils = WelroFen.Repository.Utils;

namespace WelroFen.ApplicationService.UtilApp
{
    public class UtilApp
    {
        #region Métodos
        /// <summary>
        /// currentDirectory is the folder holding the scripts; path is an assembly whose file
        /// version and .config are read. A script failure is logged and does not stop the remaining
        /// scripts. Any other failure is logged to the event log and rethrown.
        /// </summary>
        public void ExecutaScriptSQL(string currentDirectory, string path)
        {
            string _versaoServiceOMS = string.Empty;
            var directoryInfo = string.Empty;
            string databaseName = string.Empty;
            bool ok = true;
            Utils.LogFile logFile = null;
            SqlConnection sqlConnection = null;
            SqlCommand sqlCommand = null;
            string cnnString = string.Empty;


            #region Log

            // The assembly is loaded only to get its location, which gives the version info and
            // its own configuration file.
            var assembly = Assembly.LoadFile(path);
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            var config = ConfigurationManager.OpenExeConfiguration(assembly.Location);
            AppSettingsSection appSettings = config.AppSettings;

            // An empty store code setting becomes an empty string; otherwise the value is trimmed.
            string codigoFilial = string.IsNullOrEmpty(appSettings.Settings["CodigoFilial"].Value) ? "" : appSettings.Settings["CodigoFilial"].Value.Trim();
            #endregion Log

            try
            {
                logFile = new Utils.LogFile();
                // Only the folder itself is searched. The suffix tests are case-sensitive, so
                // "a.sql", "a.Sql" and "a.SQL" match but "a.sQl" does not. Sorting is by full path
                // as text, so "10_x.sql" runs before "9_x.sql"; zero-padded prefixes such as
                // "009_" keep the intended order.
                var filePaths = Directory
                                .GetFiles(currentDirectory, "*.*", SearchOption.TopDirectoryOnly)
                                .Where(s => s.EndsWith(".sql") || s.EndsWith("Sql") || s.EndsWith("SQL"))
                                .OrderBy(e => e);

                // The connection string comes from the running process's configuration, not from
                // the loaded assembly's file. The Entity Framework wrapper is stripped to get the
                // plain SQL Server string.
                cnnString = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["WelroFenDBEntities"].ToString()).ProviderConnectionString.ToString();

                // With no scripts, the method returns before writing the start marker or the log
                // row.
                if (filePaths.Count().Equals(0))
                    return;

                string nomeArquivoExecucao = Path.Combine(currentDirectory, "InicioExecucaoScripts.txt");
                string conteudoInicio = String.Format("Início da execução: {0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                // The start marker is overwritten on each run that has scripts.
                File.WriteAllText(nomeArquivoExecucao, conteudoInicio);

                foreach (var item in filePaths)
                {
                    // The database name is decrypted from the databaseDB setting and trimmed, then
                    // it replaces every "#DATABASENAME#" in the script. If the name decrypts to
                    // empty, the placeholder is replaced by nothing.
                    databaseName = string.IsNullOrEmpty(Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appSettings.Settings["databaseDB"].Value))) ? "" : Utils.ProtectedPassword.ToInsecureString(Utils.ProtectedPassword.DecryptString(appSettings.Settings["databaseDB"].Value)).Trim();

                    var arquivo = Path.GetFileName(item);

                    var sql = File.ReadAllText(string.Format("{0}\\{1}", currentDirectory, arquivo));
                    sql = sql.Replace("#DATABASENAME#", databaseName);

                    // GO is a batch separator for client tools, not T-SQL, so each batch is sent
                    // on its own. A GO alone on its line, in any letter case, splits, whether
                    // the line breaks are CRLF or LF and also on the last line of the file.
                    var sqlSplited = Regex.Split(sql, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(s => s.Trim().Length > 0).ToArray();

                    // Each script gets its own connection. No transaction is opened here, so
                    // batches that ran before a failing batch stay applied, and the rest of that
                    // script's batches are skipped.
                    try
                    {
                        sqlConnection = new SqlConnection();
                        sqlConnection.ConnectionString = cnnString.ToString();
                        sqlConnection.Open();
                        sqlCommand = new SqlCommand();
                        sqlCommand.Connection = sqlConnection;

                        sqlCommand = sqlConnection.CreateCommand();

                        foreach (var cmd in sqlSplited)
                        {
                            sqlCommand.CommandText = cmd;
                            sqlCommand.CommandTimeout = 0; //Não aplicar Timeout
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Marks the run as failed for the log row, while the loop goes on with the
                        // next script.
                        ok = false;

                        new Repository.LogCustomException().LogEventViewer("ExecutaScriptSQL", ex);

                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.AppendLine("Ocorreu um erro durante a execução do Script SQL");
                        stringBuilder.AppendLine("");
                        stringBuilder.AppendLine(string.Format("Script: {0}", arquivo));
                        stringBuilder.AppendLine("");
                        // Includes the text of the batch that failed, since CommandText still
                        // holds it.
                        stringBuilder.AppendLine(string.Format("SQL: {0}", sqlCommand == null ? "" : sqlCommand.CommandText));
                        stringBuilder.AppendLine("");
                        stringBuilder.AppendLine(string.Format("Error: {0}", ex.Message));
                        stringBuilder.AppendLine(string.Format("Error Datails: {0}", ex.InnerException == null ? "" : ex.InnerException.Message));

                        // The error details are appended to "Log de erros.xml" in the script
                        // folder.
                        logFile.WriteLogInformation(string.Format("{0}\\{1}.xml", currentDirectory, "Log de erros"), "[ExecutaScriptSQL] " + stringBuilder.ToString());
                    }
                    finally
                    {
                        if (sqlConnection.State == System.Data.ConnectionState.Open)
                            sqlConnection.Close();
                    }

                    // Clears attributes such as read-only so the delete below can remove the file.
                    File.SetAttributes(string.Format("{0}\\{1}", currentDirectory, arquivo), FileAttributes.Normal);

                    if (Directory.Exists(string.Format("{0}\\{1}", currentDirectory, "Scripts Executados")))
                    {
                        // The copy overwrites any same-named script executed earlier. The source
                        // is deleted afterwards, so a failed script is moved too and is not
                        // retried automatically.
                        File.Copy(string.Format("{0}\\{1}", currentDirectory, arquivo), string.Format("{0}\\{1}\\{2}", currentDirectory, "Scripts Executados", arquivo), true);
                    }
                    else
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", currentDirectory, "Scripts Executados"));
                        File.Copy(string.Format("{0}\\{1}", currentDirectory, arquivo), string.Format("{0}\\{1}\\{2}", currentDirectory, "Scripts Executados", arquivo), true);
                    }

                    File.Delete(string.Format("{0}\\{1}", currentDirectory, arquivo));

                    string nomeArquivoExecucaoTermino = Path.Combine(currentDirectory, "FimExecucaoScripts.txt");
                    string conteudoTermino = String.Format("Fim da execução: {0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    // Rewritten after every script, so it shows when the last script finished.
                    File.WriteAllText(nomeArquivoExecucaoTermino, conteudoTermino);

                }

                // GERAR LOG
                Utils.Util util = new Utils.Util();
                var queryUpdateInsertLojaProcessosSP = @"INSERT INTO LOJA_PROCESSOS_SP(CODIGO_FILIAL, DATA_ATUALIZACAO, 
                 APLICACAO, STATUS, USUARIO, VERSAO, BUILD, HOTFIX , DATA_PARA_TRANSFERENCIA)";

                queryUpdateInsertLojaProcessosSP += @" VALUES(@CodigoFilial, @DataAtualizacao, 'OMS Service', @Status, @Usuario, @Versao, @Build, @Hotfix, @DataParaTransferencia)";

                SqlParameter[] parametrosLojaProcessosSP =
                {
                    new SqlParameter("@CodigoFilial", codigoFilial),
                    new SqlParameter("@DataAtualizacao", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss")),
                    new SqlParameter("@Status", Convert.ToInt32(ok).ToString()),
                    new SqlParameter("@Usuario", _versaoServiceOMS.Trim()),
                    new SqlParameter("@Versao", fileVersionInfo.FileMajorPart.ToString()),
                    new SqlParameter("@Build", fileVersionInfo.FileMinorPart.ToString()),
                    new SqlParameter("@Hotfix", fileVersionInfo.FileBuildPart.ToString()),
                    new SqlParameter("@DataParaTransferencia", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"))
                };

                // The finally in the loop closes each script's connection, so the insert usually
                // takes the else branch and opens a new connection.
                if (sqlConnection.State == System.Data.ConnectionState.Open)
                {
                    sqlCommand.CommandText = queryUpdateInsertLojaProcessosSP;
                    sqlCommand.Parameters.AddRange(parametrosLojaProcessosSP);
                    sqlCommand.CommandTimeout = 0; //Não aplicar Timeout
                    sqlCommand.ExecuteNonQuery();

                    sqlConnection.Close();
                }
                else
                {
                    sqlConnection = new SqlConnection();
                    sqlConnection.ConnectionString = cnnString;
                    sqlConnection.Open();
                    sqlCommand = new SqlCommand();
                    sqlCommand.Connection = sqlConnection;

                    sqlCommand = sqlConnection.CreateCommand();
                    sqlCommand.CommandText = queryUpdateInsertLojaProcessosSP;
                    sqlCommand.Parameters.AddRange(parametrosLojaProcessosSP);
                    sqlCommand.CommandTimeout = 0; //Não aplicar Timeout
                    sqlCommand.ExecuteNonQuery();

                    sqlConnection.Close();
                }
                //GERAR LOG
            }
            catch (Exception ex)
            {
                ok = false;
                new Repository.LogCustomException().LogEventViewer("ExecutaScriptSQL", ex);
                // Failures outside a script, such as reading settings, listing files or the log
                // insert, reach the caller after being logged.
                throw ex;
            }
        }
        #endregion
    }
}
