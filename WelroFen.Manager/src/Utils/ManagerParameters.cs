using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.EntityClient;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

namespace WelroFen.Manager.Utils
{
    /// <summary>
    /// Holds the settings the setup screens edit and moves them to and from the service's config
    /// file; the database fields are stored encrypted for this machine only.
    /// </summary>
    public class ManagerParameters
    {
        public string _ServiceName { get; set; }
        public string _ServiceAccount { get; set; }
        public string _Path { get; set; }
        public string _ServicePath { get; set; }
        public string _ServerDb { get; set; }
        public bool _WindowsAuthentication { get; set; }
        public string _UserDb { get; set; }
        public string _PwdUserDb { get; set; }
        public string _DatabaseName { get; set; }
        public bool _RepositorioIntegrado { get; set; }
        public string _ServerDbRep { get; set; }
        public bool _WindowsAuthenticationRep { get; set; }
        public string _UserDbRep { get; set; }
        public string _PwdUserDbRep { get; set; }
        public string _DatabaseNameRep { get; set; }
        public string _CodigoFilial { get; set; }
        public string _CodigoLojaOMS { get; set; }
        public string _CodigoTerminal { get; set; }
        public string _DataInicial { get; set; }
        public string _TimeProcess { get; set; }
        public static string _AppDirectory { get; set; }
        public string _Branch { get; set; }
        public string _DescricaoFilial { get; set; }
        public string _TimeLog { get; set; }
        public string _TipoCliente {get; set; }


        /// <summary>
        /// An empty pathServico means the config beside this._Path is edited; otherwise the one at
        /// pathServico, which is also written back as directoryService.
        /// </summary>
        public void SetParametersSettings(string pathServico = "" )
        {
            try
            {
                System.Configuration.Configuration configuration = null;
                if (string.IsNullOrEmpty(pathServico))
                {
                    configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(this._Path);
                }
                else
                {
                    configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(pathServico);
                }

                var config = configuration.AppSettings;
                if (config == null)
                {
                    // OpenExeConfiguration returns an AppSettings section even when the file has
                    // none, so in practice a missing key fails below with a null reference rather
                    // than here.
                    throw new Exception("Arquivo de configuração inválido");
                }

                if (string.IsNullOrEmpty(pathServico))
                {
                    // Every key written here must already exist in the file: Settings[key] returns
                    // null for an absent key and the assignment throws.
                    config.Settings["directoryService"].Value = this._Path;
                }
                else
                {
                    config.Settings["directoryService"].Value = pathServico;
                }
                config.Settings["serviceName"].Value = this._ServiceName;
                config.Settings["serviceAccount"].Value = this._ServiceAccount;
                config.Settings["timeProcess"].Value = this._TimeProcess;
                config.Settings["windowsAuthentication"].Value = (this._WindowsAuthentication ? "1" : "0");
                // Server and database names are encrypted with LocalMachine scope, so a copied
                // config file only decrypts on the machine that wrote it.
                config.Settings["serverDB"].Value = (ProtectedPassword.EncryptString((ProtectedPassword.ToSecureString(this._ServerDb))));
                config.Settings["databaseDB"].Value = (ProtectedPassword.EncryptString((ProtectedPassword.ToSecureString(this._DatabaseName))));
                config.Settings["CodigoLojaOMS"].Value = this._CodigoLojaOMS;

                // Empty user and password are stored as empty text, not encrypted, so
                // GetParameters can read them back as empty without decrypting.
                if (string.IsNullOrEmpty(this._UserDb))
                {
                    config.Settings["userDB"].Value = "";
                }
                else
                {
                    config.Settings["userDB"].Value = ProtectedPassword.EncryptString((ProtectedPassword.ToSecureString(this._UserDb)));
                }

                if (string.IsNullOrEmpty(this._PwdUserDb))
                {
                    config.Settings["pwdDB"].Value = "";
                }
                else
                {
                    config.Settings["pwdDB"].Value = ProtectedPassword.EncryptString((ProtectedPassword.ToSecureString(this._PwdUserDb)));
                    
                }

                // TipoCliente is kept only when it has the "code - description" form built by
                // GetTipoCliente; otherwise the old value stays in the file.
                if(!string.IsNullOrEmpty(this._TipoCliente) && this._TipoCliente.Trim().Contains(" - "))
                {
                    config.Settings["TipoCliente"].Value = (this._TipoCliente != "" ? this._TipoCliente.Trim() : "");
                }                    

                // CodigoFilial takes the text before the first hyphen, so "12 - CENTRO" stores
                // "12".
                if (!string.IsNullOrEmpty(this._Branch) && this._Branch.Trim().Contains(" - "))
                {
                    config.Settings["CodigoFilial"].Value = (this._Branch != "" ? this._Branch.Substring(0, this._Branch.IndexOf("-")).Trim() : "");
                }

                // NomeFilial is written even when the guard above fails; a null _Branch throws
                // here, and a branch with no hyphen makes IndexOf -1, so the whole string is
                // stored as the name.
                config.Settings["NomeFilial"].Value = (this._Branch != ""
                        ? this._Branch.Substring(this._Branch.IndexOf("-") + 1,
                                this._Branch.Length - this._Branch.IndexOf("-") - 1).Trim()
                        : "");

                
                if (string.IsNullOrEmpty(this._CodigoTerminal))
                {
                    config.Settings["CodigoTerminal"].Value = "";
                }
                else
                {
                    config.Settings["CodigoTerminal"].Value = this._CodigoTerminal;
                }
                // Full mode writes every setting, not only the changed ones.
                configuration.Save(System.Configuration.ConfigurationSaveMode.Full);

                // Refresh drops the cached section so later reads in this process see the values
                // just saved.
                System.Configuration.ConfigurationManager.RefreshSection("appSettings");

                // The repositories read the database and store fields from
                // WelroFen.DataAccess.dll.config beside the service, so they get the same values.
                string[] chavesDataAccess = { "windowsAuthentication", "serverDB", "databaseDB", "userDB", "pwdDB", "CodigoFilial", "NomeFilial", "CodigoTerminal", "TipoCliente" };
                this.UpdateAppSettings(chavesDataAccess.ToDictionary(chave => chave, chave => config.Settings[chave].Value),
                    Path.Combine(Path.GetDirectoryName(configuration.FilePath), "WelroFen.DataAccess.dll"));

                if (!string.IsNullOrEmpty(pathServico))
                {
                    // Connection strings are rebuilt only after appSettings is saved, from the
                    // same in-memory fields.
                    this.SetParametersConnection(pathServico);
                }
                else
                {
                    this.SetParametersConnection();
                }
                
            }
            catch (IOException ioError)
            {
                throw new Exception(
                    "Beltaro OMS - Não foi possível atualizar o arquivo de configurações (Parameter). Erro: " +
                    this.GetCompleteMessageException(ioError));
            }
            catch (Exception error)
            {
                throw new Exception(
                    "Beltaro OMS - Erro geral durante atualização do arquivo de configuração (Parameter). Erro: " +
                    this.GetCompleteMessageException(error));
            }
        }

        /// <summary>
        /// Rewrites every connection string except LocalSqlServer to point at the chosen server and
        /// database, keeping each entry's Entity Framework metadata.
        /// </summary>
        private void SetParametersConnection(string pathServico = "")
        {
            try
            {
                System.Configuration.Configuration configuration = null;
                if (string.IsNullOrEmpty(pathServico))
                {
                    configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(this._Path);
                }
                else
                {
                    configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(pathServico);
                }

                var connectionStrings = configuration.ConnectionStrings;
                var connectionSection = configuration.ConnectionStrings;
                // Entries are removed from and added back to the collection while the loop walks a copy of it.
                foreach (System.Configuration.ConnectionStringSettings cs in configuration.ConnectionStrings.ConnectionStrings.Cast<System.Configuration.ConnectionStringSettings>().ToList())
                {
                    var cString = cs.ToString();
                    if (cs.Name != "LocalSqlServer")
                    {                      
                        connectionStrings.ConnectionStrings.Remove(cs.Name.ToString());

                        System.Data.SqlClient.SqlConnectionStringBuilder sqlConection = new System.Data.SqlClient.SqlConnectionStringBuilder();
                        sqlConection.DataSource = this._ServerDb;
                        sqlConection.InitialCatalog = this._DatabaseName;
                        if (this._WindowsAuthentication)
                            sqlConection.IntegratedSecurity = true;
                        else
                        {
                            sqlConection.UserID = this._UserDb;
                            sqlConection.Password = this._PwdUserDb;
                        }
                        sqlConection.ConnectTimeout = 6000;
                        sqlConection.ApplicationName = this._ServiceName;
                        sqlConection.MultipleActiveResultSets = true;
                        sqlConection.PersistSecurityInfo = true;

                        // The old string supplies the metadata and provider; only the inner SQL
                        // connection string is replaced.
                        EntityConnectionStringBuilder edmxConnection = new EntityConnectionStringBuilder(cString);
                        edmxConnection.ProviderConnectionString = sqlConection.ConnectionString;
                        edmxConnection.Name = cs.Name.ToString();
                        

                        // The name= part that the builder adds is removed, because the entry's
                        // name is already held by the settings element.
                        System.Configuration.ConnectionStringSettings configSetings = new System.Configuration.ConnectionStringSettings(edmxConnection.Name, edmxConnection.ConnectionString.Replace("name=" + edmxConnection.Name + ";", ""), @"System.Data.EntityClient");                                                
                        
                        connectionSection.ConnectionStrings.Add(configSetings);                                               
                    }

                }
                configuration.Save();
                System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
            }
            catch (IOException ioError)
            {
                throw new Exception(
                    "Beltaro OMS - Não foi possível atualizar o arquivo de configurações (Connection). Erro: " +
                    this.GetCompleteMessageException(ioError));
            }
            catch (Exception error)
            {
                throw new Exception(
                    "Beltaro OMS - Erro geral durante atualização do arquivo de configuração (Connection). Erro: " +
                    this.GetCompleteMessageException(error));
            }
        }

        /// <summary>
        /// Lists visible SQL Server instances as "server" or "server\instance"; any failure yields
        /// the list collected so far, possibly empty.
        /// </summary>
        public List<string> GetListServerDB()
        {
            List<string> listServerDB = new List<string>();
            string servername = "";
            string instacename = "";
            try
            {
                var serverslist = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in serverslist.Rows)
                {
                    // Relies on ServerName coming before InstanceName in the table's columns; the
                    // break skips the rest of the row once one entry is added.
                    foreach (DataColumn col in serverslist.Columns)
                    {
                        if (col.ColumnName == "ServerName")
                        {
                            servername = (string)row[col];
                        }

                        if (col.ColumnName == "InstanceName")
                        {
                            instacename = (string)row[col].ToString();
                            listServerDB.Add(string.Format("{0}{1}", servername,
                                instacename == "" ? "" : string.Format("\\{0}", instacename)));
                            break;
                        }
                    }
                }

                return listServerDB;
            }
            catch
            {
                return listServerDB;
            }
        }

        /// <summary>
        /// Keys used: 1 is "True" for Windows authentication, 2 the server, 3 the user and 4 the
        /// password; a missing key throws KeyNotFoundException before the try.
        /// </summary>
        public List<string> GetListDatabaseDB(Dictionary<int, string> connectionParameters)
        {
            List<string> listDatabase = new List<string>();
            string sConn = "";
            // Clears the chosen database because the server list has changed.
            this._DatabaseName = String.Empty;
            if (connectionParameters[1] == "True")
            {
                sConn = String.Format(@"Data Source={0};Integrated Security=SSPI;Connection Timeout=400",
                    connectionParameters[2]);
            }
            else
            {
                sConn = String.Format(@"Data Source={0};User ID={1};Password={2};Connection Timeout=400",
                    connectionParameters[2], connectionParameters[3], connectionParameters[4]);
            }

            try
            {
                using (var con = new SqlConnection(sConn))
                {
                    con.Open();

                    using (DataTable databases = con.GetSchema("Databases"))
                    {
                        // The schema table is already filled, so the connection can close before
                        // the rows are read.
                        con.Close();

                        foreach (DataRow database in databases.Rows)
                        {
                            // The four system databases are left out of the choices.
                            if (database["database_name"].ToString().Trim() != "master" &&
                                database["database_name"].ToString().Trim() != "model" &&
                                database["database_name"].ToString().Trim() != "msdb" &&
                                database["database_name"].ToString().Trim() != "tempdb")
                            {
                                listDatabase.Add(database["database_name"].ToString());
                            }
                        }
                    }
                }

                return listDatabase;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same query and rules as GetListDatabaseDB.
        /// </summary>
        public List<string> GetListLojaDB(Dictionary<int, string> connectionParameters)
        {
            List<string> listDatabase = new List<string>();
            string sConn = "";
            this._DatabaseName = String.Empty;
            if (connectionParameters[1] == "True")
            {
                sConn = String.Format(@"Data Source={0};Integrated Security=SSPI;Connection Timeout=400",
                    connectionParameters[2]);
            }
            else
            {
                sConn = String.Format(@"Data Source={0};User ID={1};Password={2};Connection Timeout=400",
                    connectionParameters[2], connectionParameters[3], connectionParameters[4]);
            }

            try
            {
                using (var con = new SqlConnection(sConn))
                {
                    con.Open();

                    using (DataTable databases = con.GetSchema("Databases"))
                    {
                        con.Close();

                        foreach (DataRow database in databases.Rows)
                        {
                            if (database["database_name"].ToString().Trim() != "master" &&
                                database["database_name"].ToString().Trim() != "model" &&
                                database["database_name"].ToString().Trim() != "msdb" &&
                                database["database_name"].ToString().Trim() != "tempdb")
                            {
                                listDatabase.Add(database["database_name"].ToString());
                            }
                        }
                    }
                }

                return listDatabase;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public bool CheckAdministrator()
        {
            try
            {
                var principle = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principle.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception error)
            {
                throw new Exception("Beltaro OMS - Erro durante a validação de permissões de usuário. Erro: " +
                    this.GetCompleteMessageException(error));
            }
        }

        /// <summary>
        /// Returns branches as "code - name", the form SetParametersSettings splits; any error
        /// yields the rows read so far.
        /// </summary>
        public List<string> GetBranchs()
        {
            var result = new List<string>();
            string strConn = string.Empty;

            if (this._WindowsAuthentication)
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600",
                    this._ServerDb, this._DatabaseName);
            }
            else
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connection Timeout=600",
                    this._ServerDb, this._DatabaseName, this._UserDb, this._PwdUserDb);
            }

            try
            {
                using (var dtResult = new DataTable())
                {
                    using (var sqlConn = new SqlConnection(strConn))
                    {
                        if (sqlConn.State == System.Data.ConnectionState.Closed)
                        {
                            sqlConn.Open();
                        }

                        var sqlDa = new SqlDataAdapter(
                            @" SELECT A.CODIGO_FILIAL, A.FILIAL FROM LOJAS_VAREJO A INNER JOIN FILIAIS B ON A.FILIAL = B.FILIAL ORDER BY A.CODIGO_FILIAL ",
                            sqlConn);

                        sqlDa.Fill(dtResult);

                        foreach (DataRow dr in dtResult.Rows)
                        {
                            result.Add(String.Format("{0} - {1}", dr["CODIGO_FILIAL"].ToString().Trim(),
                                dr["FILIAL"].ToString().Trim()));
                        }

                        sqlConn.Close();
                    }
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// With validaApenasTipoCliente true, or when no active store operations are found, falls
        /// back to the sale operation from parameters, using the branch override first and then the
        /// global value or '001'.
        /// </summary>
        public List<string> GetTipoCliente(bool validaApenasTipoCliente)
        {
            var result = new List<string>();
            string strConn = string.Empty;

            if (this._WindowsAuthentication)
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600",
                    this._ServerDb, this._DatabaseName);
            }
            else
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connection Timeout=600",
                    this._ServerDb, this._DatabaseName, this._UserDb, this._PwdUserDb);
            }

            try
            {
                using (var dtResult = new DataTable())
                {
                    using (var sqlConn = new SqlConnection(strConn))
                    {
                        if (sqlConn.State == System.Data.ConnectionState.Closed)
                        {
                            sqlConn.Open();
                        }
                        if (!validaApenasTipoCliente)
                        {
                            var sqlDa = new SqlDataAdapter("SELECT OPERACAO_VENDA,TIPO_VAREJO FROM LOJA_OPERACAO_CLIENTE WHERE INATIVO =0", sqlConn);
                            sqlDa.Fill(dtResult);

                            foreach (DataRow dr in dtResult.Rows)
                            {
                                result.Add(string.Format("{0} - {1}", dr["OPERACAO_VENDA"].ToString().Trim(),
                                    dr["TIPO_VAREJO"].ToString().Trim()));
                            }
                        }

                        if (result.Count() == 0)
                        {
                            var sqlDa = new SqlDataAdapter(
                                " select TOP(1) COALESCE(B.valor_atual, A.VALOR_ATUAL,'001') VALOR_ATUAL from parametros A left join parametros_loja B on a.parametro = B.PARAMETRO and b.codigo_filial = @codigoFilial where a.parametro = 'OPERACAO_VENDA'  ",
                                sqlConn);
                            sqlDa.SelectCommand.Parameters.AddWithValue("@codigoFilial", this._CodigoFilial ?? string.Empty);
                            sqlDa.Fill(dtResult);
                            // Rows[0] throws if the OPERACAO_VENDA parameter row is missing; the
                            // catch then returns an empty list.
                            var operacaoVenda= dtResult.Rows[0]["VALOR_ATUAL"].ToString();
                            dtResult.Clear();

                            // The same operation code is paired with every active customer type.
                            var sqlDataAdapter = new SqlDataAdapter("SELECT @operacaoVenda AS OPERACAO_VENDA,TIPO_VAREJO FROM CLIENTE_VAR_TIPOS WHERE INATIVO = 0", sqlConn);
                            sqlDataAdapter.SelectCommand.Parameters.AddWithValue("@operacaoVenda", operacaoVenda);
                            sqlDataAdapter.Fill(dtResult);

                            foreach (DataRow dr in dtResult.Rows)
                            {
                                result.Add(string.Format("{0} - {1}", dr["OPERACAO_VENDA"].ToString().Trim(),
                                    dr["TIPO_VAREJO"].ToString().Trim()));
                            }
                        }

                        sqlConn.Close();
                    }
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Uses this object's fields for server, database and credentials, not its own arguments;
        /// only isWindowsAuthentication affects the result.
        /// </summary>
        public string TemplateConnString(string sDtSource, string sBd, string sUsu, string sSenha, string sName, bool isWindowsAuthentication)
        {
            string strConn = "";

            if (isWindowsAuthentication)
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Connection Timeout=600",
                    this._ServerDb, this._DatabaseName);
            }
            else
            {
                strConn = string.Format(
                    @"Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connection Timeout=600",
                    this._ServerDb, this._DatabaseName, this._UserDb, this._PwdUserDb);
            }

            return strConn;
        }
        

        /// <summary>
        /// Loads the config at this._Path into the fields and then adds any missing repository keys
        /// as empty entries.
        /// </summary>
        public void GetParameters()
        {
            var utilRepository = new WelroFen.Repository.Utils.Util();

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            System.Configuration.AppSettingsSection config = null;

            try
            {
                config = System.Configuration.ConfigurationManager.OpenExeConfiguration(this._Path).AppSettings;
                if (config == null)
                {
                    throw new Exception("Arquivo de configuração inválido");
                }

                this._WindowsAuthentication = (config.Settings["windowsAuthentication"].Value == "1" ? true : false);
                // A value that fails to decrypt comes back empty, so the raw text is used instead;
                // this lets a file with plain values still load.
                this._ServerDb = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["serverDB"].Value));
                if (string.IsNullOrEmpty(this._ServerDb))
                    this._ServerDb = config.Settings["serverDB"].Value;

                this._UserDb = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["userDB"].Value));
                if (string.IsNullOrEmpty(this._UserDb))
                    this._UserDb = config.Settings["userDB"].Value;

                this._PwdUserDb = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["pwdDB"].Value));
                if (string.IsNullOrEmpty(this._PwdUserDb))
                    this._PwdUserDb = config.Settings["pwdDB"].Value;

                this._DatabaseName = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["databaseDB"].Value));
                if (string.IsNullOrEmpty(this._DatabaseName))
                    this._DatabaseName = config.Settings["databaseDB"].Value;

                // _Branch is rebuilt in the "code - name" form that the branch list shows.
                this._Branch = config.Settings["CodigoFilial"].Value.Trim() == "" ? "" : string.Format("{0} - {1}", config.Settings["CodigoFilial"].Value, config.Settings["NomeFilial"].Value);
                
                // Service name and account from the caller take precedence over the file.
                if (string.IsNullOrEmpty(this._ServiceName))
                    this._ServiceName = config.Settings["serviceName"].Value;

                if (string.IsNullOrEmpty(this._ServiceAccount))
                    this._ServiceAccount = config.Settings["serviceAccount"].Value;

                this._CodigoFilial = config.Settings["CodigoFilial"].Value.Trim();

                // Repository keys are optional; absent ones are collected so UpdateAppSettings
                // adds them with empty values.
                if (config.Settings["windowsAuthenticationRep"] == null)
                {
                    parameters.Add("windowsAuthenticationRep", "");
                }
                else
                {
                    this._WindowsAuthenticationRep =
                        (config.Settings["windowsAuthenticationRep"].Value == "1" ? true : false);
                }

                if (config.Settings["serverDBRep"] == null)
                {
                    parameters.Add("serverDBRep", "");
                }
                else
                {
                    this._ServerDbRep = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["serverDBRep"].Value));
                }

                if (config.Settings["userDBRep"] == null)
                {
                    parameters.Add("userDBRep", "");
                }
                else
                {
                    this._UserDbRep = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["userDBRep"].Value));
                }

                if (config.Settings["pwdDBRep"] == null)
                {
                    parameters.Add("pwdDBRep", "");
                }
                else
                {
                    this._PwdUserDbRep = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["pwdDBRep"].Value));
                }

                if (config.Settings["databaseDBRep"] == null)
                {
                    parameters.Add("databaseDBRep", "");
                }
                else
                {
                    this._DatabaseNameRep = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(config.Settings["databaseDBRep"].Value));
                }

                this._TimeProcess = config.Settings["timeProcess"].Value;
                this._CodigoLojaOMS = config.Settings["CodigoLojaOMS"].Value;
                this._CodigoTerminal = config.Settings["CodigoTerminal"].Value;

                this._TipoCliente = config.Settings["TipoCliente"].Value;

                // With nothing missing the dictionary is empty and the file is left untouched.
                this.UpdateAppSettings(parameters, this._Path);
                
                return;
            }
            catch (System.Configuration.ConfigurationErrorsException ceError)
            {
                throw new System.Configuration.ConfigurationErrorsException(
                    "Beltaro OMS - Não foi possível ler o arquivo de configurações (Parameter). Erro: " +
                    this.GetCompleteMessageException(ceError));
            }
            catch (IOException ioError)
            {
                throw new IOException(
                    "Beltaro OMS - Não foi possível ler o arquivo de configurações (Parameter). Erro: " +
                    this.GetCompleteMessageException(ioError));
            }
            catch (Exception error)
            {
                throw new Exception(
                    "Beltaro OMS - Erro geral durante leitura do arquivo de configuração (Parameter). Erro: " +
                    this.GetCompleteMessageException(error));
            }
            finally
            {
                parameters = null;
                config = null;
            }
        }

        public void UpdateAppSettings(Dictionary<string, string> parameters, string path)
        {
            try
            {
                // The file is opened and saved once per key, so every earlier key is on disk
                // before the next is added.
                foreach (var param in parameters)
                {
                    System.Configuration.Configuration configuration =
                        System.Configuration.ConfigurationManager.OpenExeConfiguration(path);
                    // Remove before Add because Add on an existing key appends to its value
                    // instead of replacing it.
                    configuration.AppSettings.Settings.Remove(param.Key);
                    configuration.AppSettings.Settings.Add(param.Key, param.Value);
                    configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
                    System.Configuration.ConfigurationManager.RefreshSection("appSettings");
                }
            }
            catch (Exception error)
            {
                throw new Exception(string.Format(@"Não foi possível atualizar o arquivo de configuração devido ao seguinte erro: {0}", error.Message));
            }
        }

        public static System.Collections.Specialized.NameValueCollection AppSettings { get; set; }

        /// <summary>
        /// Reads appSettings straight from App.config in the folder of AppDirectory, without the
        /// configuration system; if the file is missing the user is told and the app exits.
        /// </summary>
        public static void LoadSettings(string AppDirectory)
        {
            string file = Path.Combine(Path.GetDirectoryName(AppDirectory), "App.config");
            if (!File.Exists(file))
            {
                System.Windows.Forms.MessageBox.Show("Arquivo de configuração não existe.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                Application.Exit();
                return;
            }
            XmlDocument d = new XmlDocument();
            // No resolver means no external DTDs or entities are fetched while loading.
            d.XmlResolver = null;
            d.Load(file);
            XmlNodeList appSettingsNodes = d.GetElementsByTagName("appSettings");
            AppSettings = new System.Collections.Specialized.NameValueCollection();
            foreach (var appSettingsNode in appSettingsNodes)
            {
                foreach (XmlNode node in ((XmlNode)appSettingsNode).ChildNodes)
                {
                    // Every child must carry key and value attributes; a comment node or a clear
                    // element has none and throws here.
                    AppSettings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            _AppDirectory = AppDirectory;
        }

        /// <summary>
        /// Joins the messages of the exception and all inner exceptions, one per line.
        /// </summary>
        public string GetCompleteMessageException(Exception exep)
        {
            var errorResult = string.Empty;

            Action<Exception> concat = null;
            concat = (e) =>
            {
                if (e != null)
                {
                    errorResult += e.Message + "\r\n";
                    // Always the outer exception's stack trace, repeated for each level.
                    errorResult += exep.StackTrace + "\r\n";
                    concat(e.InnerException);
                }
            };

            concat(exep);

            return errorResult.Trim();
        }

        /// <summary>
        /// Returns null if the file, the named entry or the string cannot be read.
        /// </summary>
        public EntityConnection GetEntityConnection(string path,string nameConnection)
        {
            try
            {
                return new EntityConnection(System.Configuration.ConfigurationManager.OpenExeConfiguration(path).ConnectionStrings
                .ConnectionStrings[nameConnection].ToString());
            }
            catch (Exception)
            {
                return null;
            }
            
        }

    }
}
