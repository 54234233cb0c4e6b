/*
 * Windows service that runs a download loop and, when the store has OMS endpoints configured, an
 * upload loop, each on its own background thread. Each pass does its work and then sleeps for
 * timeProcess minutes. The constructor reads the store code from the config and looks up store
 * parameters through Util to set the two feature flags, and OnStart reads those flags to choose
 * which threads to start. Both loops run while _ServicoIniciado is true. OnStop clears that flag,
 * then waits up to five seconds per thread before aborting it. An error inside a pass is logged
 * and the loop goes on; an error before the loop ends that thread.
 */
using WelroFen.ApplicationService;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using VelviTix.ApplicationService;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace WelroFen.Service
{
    public partial class WelroFenService : ServiceBase
    {
        /// <summary>
        /// Loop flag shared by the worker threads: set in OnStart and cleared in OnStop. Each loop
        /// reads it only at the top of a pass, so a thread that is sleeping keeps sleeping.
        /// </summary>
        private bool _ServicoIniciado;
        /// <summary>
        /// True when all four OMS_* store parameters are non-empty; it gates both the upload thread
        /// and the OMS branch of Download.
        /// </summary>
        private bool _UtilizaOMS;
        /// <summary>
        /// The constructor overwrites this initial value through CargaConfiguracoes with whether
        /// both SMARTSALES_* parameters are non-empty.
        /// </summary>
        private bool _UtilizaSmartSales = true;
        /// <summary>
        /// Source used by the last download pass, OMS or SMARTSALES; Download reads it to alternate
        /// between the two when both are enabled.
        /// </summary>
        private string _UltimaExecucao;
        private Thread _DownloadThread;
        /// <summary>
        /// Stays null when _UtilizaOMS is false, and OnStop checks for that.
        /// </summary>
        private Thread _UploadThread;

        public WelroFenService()
        {
            InitializeComponent();
            // Also names the log file, <assembly directory>\WelroFenService.xml.
            this.ServiceName = "WelroFenService";
            // Runs during construction, so a config or database error here stops the service
            // object from being created, and Program rethrows it.
            CargaConfiguracoes();
        }

        /// <summary>
        /// Public wrapper that lets code outside the service control manager run OnStart with no
        /// arguments.
        /// </summary>
        public void Start()
        {
            this.OnStart(new string[0]);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Set before the threads start, so their while loops do not exit on the first
                // check.
                _ServicoIniciado = true;

                ThreadStart downloadDelegate = new ThreadStart(Download);
                _DownloadThread = new Thread(downloadDelegate);
                _DownloadThread.Priority = ThreadPriority.Normal;
                _DownloadThread.Name = "Download";
                // As a background thread it does not keep the process alive once the service host
                // ends.
                _DownloadThread.IsBackground = true;
                _DownloadThread.Start();

                // Without the OMS endpoints no upload thread is created, and _UploadThread stays
                // null.
                if (_UtilizaOMS)
                {
                    ThreadStart uploadDelegate = new ThreadStart(Upload);
                    _UploadThread = new Thread(uploadDelegate);
                    _UploadThread.Priority = ThreadPriority.Normal;
                    _UploadThread.Name = "Upload";
                    _UploadThread.IsBackground = true;
                    _UploadThread.Start();
                }
            }
            catch (Exception ex)
            {
                // Start errors go to the event log and are swallowed, so OnStart returns normally
                // even if a thread failed to launch.
                try { new LogCustomException().LogEventViewer("onStart", ex); }
                catch { }
            }
            finally
            {
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        protected override void OnStop()
        {
            // Tells both loops to finish after their current pass. A loop inside a sleep of
            // several minutes will not notice this within the five-second joins below.
            _ServicoIniciado = false;

            // Trava de exceção para aguardar o término do download e upload
            LogFile _Log = new LogFile();
            string diretorio = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
            _Log.WriteLogInformation(string.Format(@"{0}\{1}.xml", diretorio, this.ServiceName), "Beltaro OMS - Serviço de sincronização de movimentação e atualização de Loja finalizado!");

            // Waits up to five seconds for the thread to leave its loop, then aborts it.
            if (!_DownloadThread.Join(5000))
            {
                _DownloadThread.Abort();
            }

            // The null check covers the case where OnStart created no upload thread.
            if (_UploadThread != null && !_UploadThread.Join(5000))
            {
                _UploadThread.Abort();
            }

            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Appends a timestamped line to a fixed file on drive C each time it is called.
        /// </summary>
        private void timer1_Tick(object sender)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(@"c:\testeServico.txt", true);
            sw.WriteLine("Servico Rodando: " + DateTime.Now.ToString() + "");
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Efetua o upload do OMS.NET para o servidor "Beltaro OMS"
        /// </summary>
        private void Upload()
        {
            try
            {
                LogFile _Log = new LogFile();
                AppSettingsReader _ArquivoConfiguracao = new AppSettingsReader();
                AppSettingsSection _AppConfig = null;
                // Assembly directory, found by cutting the location at its last backslash; used to
                // build the log file path.
                string diretorio = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
                // The config is opened by the fixed file name WelroFen.Service.exe in the
                // assembly's directory, so that file's .config must sit there whatever the process
                // is named.
                _AppConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + @"\WelroFen.Service.exe").AppSettings;

                if (_AppConfig == null)
                    throw new Exception("Arquivo de configuração inválido");

                string url = string.Empty;
                // timeProcess is the pause between passes, in minutes. An empty value gives 1, and
                // a non-numeric or missing value throws into the outer catch and ends the thread.
                // For example, timeProcess=5 makes each pass sleep TimeSpan(0, 5, 0), which is
                // five minutes.
                int tempoProcesso = ((string)_AppConfig.Settings["timeProcess"].Value == "" ? 1 : Convert.ToInt32(_AppConfig.Settings["timeProcess"].Value));
                string filial = (string)_AppConfig.Settings["CodigoFilial"].Value;
                string nomeFilial = (string)_AppConfig.Settings["NomeFilial"].Value;
                string codigoLojaOMS = (string)_AppConfig.Settings["CodigoLojaOMS"].Value;

                try
                {
                    // The lock covers only this log write, so the Upload and Download start
                    // messages are not written to the shared log file at the same moment.
                    lock (this)
                    _Log.WriteLogInformation(string.Format(@"{0}\{1}.xml", diretorio, this.ServiceName), "Beltaro OMS - Iniciada extração e upload de dados OMS! - [Upload]");
                }
                catch { }

                // Each pass creates a fresh AppPosOmsFull and uploads for the branch code; the
                // flag is checked only here, between passes.
                while (_ServicoIniciado)
                {
                    try
                    {
                        AppPosOmsFull _NetWork = new AppPosOmsFull();
                        _NetWork.UpLoad(filial, "");
                        // Runs finalizers and a full collection here and again in finally, so a
                        // successful pass collects twice.
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        Thread.Sleep(new TimeSpan(0, tempoProcesso, 0));
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded by constructing this object, which is not
                        // thrown. The next attempt waits the same pause as a successful pass.
                        try
                        {
                            LogCustomException _LogCustomException = new LogCustomException(1143, "Upload", 0, Envio.LOJA_SERVIDOR, TipoEnvio.LOJA_SERVIDOR, TipoServico.DOWNLOAD, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                        }
                        catch { }
                        Thread.Sleep(new TimeSpan(0, tempoProcesso, 0));
                    }
                    finally
                    {
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // An error before the loop, such as a missing or non-numeric setting, is
                    // logged with code 1150 and ends the upload thread.
                    LogCustomException _LogCustomException = new LogCustomException(1150, "Upload", 0, Envio.LOJA_SERVIDOR, TipoEnvio.LOJA_SERVIDOR, TipoServico.DOWNLOAD, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                }
                catch { }
            }
            finally
            {
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // The thread aborts itself on the way out, which raises ThreadAbortException as
                // the method exits; Download, by contrast, simply returns.
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Carrega os parâmetros da loja que definem os serviços utilizados
        /// </summary>
        private void CargaConfiguracoes()
        {
            AppSettingsSection _AppConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + @"\WelroFen.Service.exe").AppSettings;

            if (_AppConfig == null)
                throw new Exception("Arquivo de configuração inválido");

            string url = string.Empty;
            string codigoLojaOMS = (string)_AppConfig.Settings["CodigoLojaOMS"].Value;
            // Each lookup asks Util for a store-level parameter for codigoLojaOMS, and an empty
            // result counts as not configured.
            var utils = new Util();

            var urlApiOmsGet       = utils.DbGetFxParametroLojaValue("SMARTSALES_URL_GET", codigoLojaOMS);
            var urlApiOmsKey       = utils.DbGetFxParametroLojaValue("SMARTSALES_APIKEY", codigoLojaOMS);

            var urlApiPosOmsGet    = utils.DbGetFxParametroLojaValue("OMS_URL_GET", codigoLojaOMS);
            var urlApiPosPedido    = utils.DbGetFxParametroLojaValue("OMS_URL_PEDIDO", codigoLojaOMS);
            var urlApiPosOmsPost   = utils.DbGetFxParametroLojaValue("OMS_URL_POST", codigoLojaOMS);
            var urlApiPosOmsPut    = utils.DbGetFxParametroLojaValue("OMS_URL_PUT", codigoLojaOMS);

            // Only string.Empty counts as unset here. For example, if OMS_URL_PUT is empty while
            // the other three OMS values are set, _UtilizaOMS is false and no upload thread
            // starts.
            _UtilizaSmartSales = ((urlApiOmsGet != string.Empty) && (urlApiOmsKey != string.Empty));
            _UtilizaOMS = ((urlApiPosOmsGet != string.Empty) && (urlApiPosPedido != string.Empty) && (urlApiPosOmsPost != string.Empty) && (urlApiPosOmsPut != string.Empty));
            // Empty means no source has run yet, so the first Download pass picks OMS if it is
            // enabled.
            _UltimaExecucao = "";
        }

        /// <summary>
        /// Efetua o download do dados do "Beltaro OMS" ou do "Smart Sales" para o WelroFen.NET
        /// </summary>
        private void Download()
        {
            try
            {
                LogFile _Log = new LogFile();
                AppSettingsReader _ArquivoConfiguracao = new AppSettingsReader();
                AppSettingsSection _AppConfig = null;
                string diretorio = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
                _AppConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + @"\WelroFen.Service.exe").AppSettings;

                if (_AppConfig == null)
                    throw new Exception("Arquivo de configuração inválido");

                string url;

                // Same minutes setting and the same empty-value default as in Upload.
                int tempoProcesso = ((string)_AppConfig.Settings["timeProcess"].Value == "" ? 1 : Convert.ToInt32(_AppConfig.Settings["timeProcess"].Value));
                string codigoLojaOMS = (string)_AppConfig.Settings["CodigoLojaOMS"].Value;
                string codigoTerminal = (string)_AppConfig.Settings["CodigoTerminal"].Value;

                try
                {
                    lock (this)
                    _Log.WriteLogInformation(string.Format(@"{0}\{1}.xml", diretorio, this.ServiceName), "Beltaro OMS - Iniciado o download de dados OMS! - [Download]");
                }
                catch { }

                while (_ServicoIniciado)
                {
                    try
                    {
                        // OMS runs when it is enabled and either SmartSales is off or the last
                        // pass was not OMS; otherwise SmartSales runs if enabled. With both
                        // enabled, the passes alternate: empty to OMS, OMS to SMARTSALES,
                        // SMARTSALES to OMS. With neither enabled, a pass only sleeps.
                        if ((_UtilizaOMS) && ((!_UtilizaSmartSales) || (_UltimaExecucao != "OMS")))
                        {
                            AppPosOmsFull _ApplicationService = new AppPosOmsFull();

                            // A blank store code skips the OMS work and leaves _UltimaExecucao as
                            // it was, so with both sources enabled the next pass picks OMS again.
                            if (codigoLojaOMS.Trim() != string.Empty)
                            {
                                _ApplicationService.Download(codigoLojaOMS, diretorio);
                                string filial = (string)_AppConfig.Settings["CodigoFilial"].Value;
                                // Orders are generated right after the OMS download. The branch
                                // code is reread from settings on each pass, while the terminal
                                // code was read once before the loop.
                                _ApplicationService.GeraVenda(filial, codigoTerminal);
                                _UltimaExecucao = "OMS";
                            }
                        }
                        else if (_UtilizaSmartSales)
                        {
                            AppPosSmartSalesFull _SmartSales = new AppPosSmartSalesFull();

                            if (codigoLojaOMS.Trim() != string.Empty)
                            {
                                _SmartSales.Download(codigoLojaOMS, diretorio);
                            }

                            // Set even when the store code is blank, so with both sources enabled
                            // the next pass goes back to OMS.
                            _UltimaExecucao = "SMARTSALES";
                        }


                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        // Sleeps the full interval after every pass, including a pass that did
                        // nothing.
                        Thread.Sleep(new TimeSpan(0, tempoProcesso, 0));
                    }
                    catch (Exception ex)
                    {
                        // As in Upload, a failed pass still waits before the next attempt. If
                        // writing the error record itself fails, that goes to the event log.
                        // Anything beyond that is swallowed so the loop keeps running.
                        try
                        {
                            LogCustomException _LogCustomException = new LogCustomException(1144, string.Format("Download(tempoProcesso: {0}", tempoProcesso.ToString()), 0, Envio.RETORNO, TipoEnvio.LOJA_SERVIDOR, TipoServico.DOWNLOAD, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                        }
                        catch (Exception ex1)
                        {
                            try
                            {
                                new LogCustomException().LogEventViewer("Download-1144", ex1);
                            }
                            catch { }
                        }
                        Thread.Sleep(new TimeSpan(0, tempoProcesso, 0));
                    }
                    finally
                    {
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // An error before the loop is logged with code 1145 and ends the download
                    // thread; if that record fails, the failure goes to the event log.
                    LogCustomException _LogCustomException = new LogCustomException(1145, "Download", 0, Envio.RETORNO, TipoEnvio.LOJA_SERVIDOR, TipoServico.DOWNLOAD, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                }
                catch (Exception ex1)
                {
                    try
                    {
                        new LogCustomException().LogEventViewer("Download-1145", ex1);
                    }
                    catch { }
                }
            }
            finally
            {
                try
                {
                    // Writes a finish entry to the event log whenever the method exits, whether
                    // the flag ended the loop or an error did.
                    new LogCustomException().LogEventViewer("Download Finished", null); 
                }
                catch { }

                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Reads a value from the current user's registry under two keys in turn, the one ending in
        /// -e first, and returns the first non-empty string found. If neither key has one, it
        /// returns an empty string.
        /// </summary>
        private string GetValorRegistro(string chave)
        {
            string conteudo = @"SOFTWARE\Beltaro Sistemas\BeltaroPOS-e";
            string conteudoValue = string.Empty;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(conteudo))
            {
                Object o = key.GetValue(chave);
                if (o != null)
                {
                    conteudoValue = o.ToString();
                }

                if (!string.IsNullOrEmpty(conteudoValue))
                {
                    return conteudoValue;
                }
            }

            // Reached only when the first key gave no non-empty value.
            conteudo = @"SOFTWARE\Beltaro Sistemas\BeltaroPOS";
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(conteudo))
            {
                Object o = key.GetValue(chave);
                if (o != null)
                {
                    conteudoValue = o.ToString();
                }

                if (!string.IsNullOrEmpty(conteudoValue))
                {
                    return conteudoValue;
                }
            }

            return conteudoValue;
        }

        /// <summary>
        /// Efetua o upload do OMS.NET para o servidor "Beltaro OMS" (TESTE)
        /// </summary>
        public void UploadTeste()
        {
            // Runs one upload pass on the calling thread, with the branch code read from the
            // config at the fixed install path.
            string filial = CarregaParametro("CodigoFilial");
            AppPosOmsFull _NetWork = new AppPosOmsFull();
            _NetWork.UpLoad(filial, "");
        }

        /// <summary>
        /// Efetua o download do dados do "Beltaro OMS" para o WelroFen.NET (TESTE)
        /// </summary>
        public void DownloadTeste()
        {
            // Fixed install directory, used in place of the assembly directory that the Download
            // loop passes.
            string diretorio = @"C:\Program Files (x86)\Beltaro Sistemas\WelroFen\";
            string codigoLojaOMS = CarregaParametro("CodigoLojaOMS");

            // Constructing this object records a start entry with code 900; the object is not
            // kept.
            new LogCustomException(900, "DownloadTeste", 0, Envio.LOJA_SERVIDOR, TipoEnvio.LOJA_SERVIDOR, TipoServico.DOWNLOAD_TESTE, string.Empty, string.Empty, string.Empty, "Inicialndo testes", "", "");
            AppPosOmsFull _NetWork = new AppPosOmsFull();
            _NetWork.Download(codigoLojaOMS, diretorio);
        }

        /// <summary>
        /// Carrega parâmetros do "WelroFen.Service.exe.config"
        /// </summary>
        private string CarregaParametro(string name)
        {
            // Fixed path that does not depend on where the assembly runs; OpenExeConfiguration
            // opens this path with .config appended.
            string arquivoConfig = @"C:\Program Files (x86)\Beltaro Sistemas\WelroFen\WelroFen.Service.exe";
            AppSettingsSection _AppConfig = null;
            string fieldName = string.Empty;

            try
            {
                fieldName = string.Format("CarregaParametro({0})", name);
                _AppConfig = ConfigurationManager.OpenExeConfiguration(arquivoConfig).AppSettings;
            }
            catch (Exception ex)
            {
                // A load failure is recorded with code 1000, with the requested setting's name in
                // fieldName.
                LogCustomException _LogCustomException = new LogCustomException(1000, fieldName, 0, Envio.SERVIDOR_LOJA, TipoEnvio.LOJA_SERVIDOR, TipoServico.UPLOAD, string.Empty, string.Empty, ex.Message, "Erro ao carregar parâmetros do arquivo .config", string.Empty, string.Empty);
            }

            // The value is trimmed, so spaces around it in the config do not reach callers.
            string retorno = _AppConfig.Settings[name].Value.Trim();

            return retorno;
        }

        /// <summary>
        /// Obter parâmetro do arquivo de configuração do serviço
        /// </summary>
        private void GetAccessToken(AppSettingsReader arquivoConfiguracao, LogFile arquivoLog, string diretorio)
        {
            // Reads the four main* connection settings and decrypts each through
            // ProtectedPassword, retrying until one attempt completes without an exception.
            try
            {
                arquivoLog.WriteLogInformation(string.Format(@"{0}\{1}.xml", diretorio, this.ServiceName), "Efetuando validação de acesso ao servidor do Beltaro OMS...");
            }
            catch { }

            var retorno = false;
            while (!retorno)
            {
                try
                {
                    string mainHost = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString((string)arquivoConfiguracao.GetValue("mainHost", typeof(string))));
                    string mainPort = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString((string)arquivoConfiguracao.GetValue("mainPort", typeof(string))));
                    string mainUser = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString((string)arquivoConfiguracao.GetValue("mainUser", typeof(string))));
                    string mainPwd = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString((string)arquivoConfiguracao.GetValue("mainPwd", typeof(string))));

                    // If any one value decrypts to empty, all four are reread as the raw config
                    // strings, so encrypted and plain values are never mixed.
                    if (string.IsNullOrEmpty(mainHost) || string.IsNullOrEmpty(mainPort) || string.IsNullOrEmpty(mainUser) || string.IsNullOrEmpty(mainPwd))
                    {
                        mainHost = (string)arquivoConfiguracao.GetValue("mainHost", typeof(string));
                        mainPort = (string)arquivoConfiguracao.GetValue("mainPort", typeof(string));
                        mainUser = (string)arquivoConfiguracao.GetValue("mainUser", typeof(string));
                        mainPwd = (string)arquivoConfiguracao.GetValue("mainPwd", typeof(string));
                    }

                    string[] parametros = new string[] { mainHost, mainPort, mainUser, mainPwd };
                    retorno = true;

                    try
                    {
                        arquivoLog.WriteLogInformation(string.Format(@"{0}\{1}.xml", diretorio, this.ServiceName), "Validação efetuada com sucesso. Acesso liberado!");
                    }
                    catch { }
                }
                catch
                {
                    retorno = false;
                    // A failed attempt, such as a missing key or a decrypt error, waits one minute
                    // and loops again; the method returns only after an attempt succeeds.
                    Thread.Sleep(60000);
                }
            }
        }

    }
}
