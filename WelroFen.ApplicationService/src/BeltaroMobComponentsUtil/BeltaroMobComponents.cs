/*
 * Wraps COM components created by ProgID to generate sales, cancel sales, query NFC-e data and
 * print DANFEs. All methods are static, and each call creates its own component instances.
 * GeraVenda and CancelaVenda run the same steps in order: they decrypt the database connection
 * values from Configuracao, read the branch and terminal settings from the service executable's
 * config file, and call InitializePOS on a new cmainmobi instance. They then set properties,
 * invoke the operation and read the properties back. GeraVenda returns a ResultMain that
 * ImpressaoDanfe hands to the ConvertXML component and that ImpressaoDanfeNfe turns into arguments
 * for an external printnfe.exe. GetDirectoryPOS finds a POS folder that callers can pass to
 * GeraVenda, which carries it through pro_DirectoryPOS.
 */
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class BeltaroMobComponents
    {
        private const BindingFlags everything = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;


        private static string base64ImageRepresentation = string.Empty;

        /// <summary>
        /// Creates a ConsultaNFCe component and passes the seven strings to FromImpressaoNFCe by
        /// position, in the order of these parameters. The returned text is the component's StrJson
        /// property read after the call. The boolean result of FromImpressaoNFCe does not change
        /// what is returned, and no exception is caught here.
        /// </summary>
        public static string ConsultaNFCe(string filial, string numeroNF, string serieNF, string bGeraDanfe, string bDevolveXml, string versaoLayout, string ambienteNFCe)
        {
            object[] matrizArgs = { filial, numeroNF, serieNF, bGeraDanfe, bDevolveXml, versaoLayout, ambienteNFCe };

            // GetTypeFromProgID returns null when the ProgID is not registered, and CreateInstance
            // then throws ArgumentNullException to the caller.
            Type objComponenteConsulta = Type.GetTypeFromProgID("Beltaro.NFCe.FoxPro.ConsultaNFCe");
            object objConsultaNFCe = Activator.CreateInstance(objComponenteConsulta);

            bool retornoConsulta = (bool)objComponenteConsulta.InvokeMember("FromImpressaoNFCe", BindingFlags.InvokeMethod, null, objConsultaNFCe, matrizArgs);
            string strJson = (string)objConsultaNFCe.GetType().InvokeMember("StrJson", BindingFlags.GetProperty, null, objConsultaNFCe, null);
            string sError = (string)objConsultaNFCe.GetType().InvokeMember("sError", BindingFlags.GetProperty, null, objConsultaNFCe, null);

            return strJson;
        }

        /// <summary>
        /// Runs one sale through the cmainmobi component and copies its output properties into a
        /// ResultMain. An InitializePOS failure returns early with the component's messages.
        /// Exceptions inside the try are logged with code 5003 and become pro_process_ok false with
        /// a fixed message. strPedido must be non-null, because Trim runs before the try. It must
        /// also be numeric, because the catch parses it with int.Parse, and a FormatException there
        /// leaves the method.
        /// </summary>
        public static ResultMain GeraVenda(string strPedido, bool bContigencia, string strDirPOS = "")
        {
            // The literal yields doubled backslashes in the string; GetFullPath below turns the
            // finished path into a normal absolute path.
            string fnfile = "C:\\\\Temp\\\\BeltaroPOS\\\\Danfe\\\\";

            // The folder must exist before its path is handed to the component through
            // pro_TotemPath.
            if (!Directory.Exists(fnfile))
            {
                Directory.CreateDirectory(fnfile);
            }

            // The image path is unique per order and second, for example
            // BeltaroPOS_123_20240101120000.png. Two calls for the same order within one second
            // would get the same name.
            fnfile = fnfile + "BeltaroPOS_" + strPedido.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
            fnfile = Path.GetFullPath(fnfile);

            // Starts with pro_process_ok false and null strings; every path below either fills it
            // or sets the failure fields.
            ResultMain objRetorno = new ResultMain();

            string pro_mob_urlDanfe = "";
            string pro_mob_urlEnvio = "";

            try
            {
                // Opens the config file of the installed service executable by a fixed path to
                // read its appSettings. If CodigoFilial, NomeFilial or CodigoTerminal is missing,
                // the indexer yields null and .Value throws NullReferenceException. The catch then
                // reports the sale as failed.
                Configuration config = ConfigurationManager.OpenExeConfiguration("C:\\Program Files (x86)\\Beltaro Sistemas\\WelroFen\\WelroFen.Service.exe");
                Configuracao configuracao = new Configuracao();

                // Each connection value is stored encrypted; DecryptString followed by
                // ToInsecureString gives the plain string that InitializePOS receives.
                string datasource_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(configuracao.Dados.Datasource));
                string banco_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(configuracao.Dados.Banco));
                string usuario_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(configuracao.Dados.Usuario));
                // Pairs of single quotes are removed from the stored password text before
                // decryption, the same as in the other two methods.
                string senha_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(configuracao.Dados.Senha.Replace("''", "")));
                bool winAuth = configuracao.Dados.WinAuth;

                string strCodFilial = config.AppSettings.Settings["CodigoFilial"].Value;
                string strNomeFilial = config.AppSettings.Settings["NomeFilial"].Value;
                string strCodTerminal = config.AppSettings.Settings["CodigoTerminal"].Value;

                // InitializePOS takes its arguments by position, so this order must match the
                // component: data source, database, user, password, branch name, branch code,
                // terminal code.
                object[] matriz_args_InitializePOS = {
                        datasource_bkpp,
                        banco_bkpp,
                        usuario_bkpp,
                        senha_bkpp,
                        strNomeFilial, // Nome da filial
                        strCodFilial, // Código da filial
                        strCodTerminal // Código do terminal
                };

                Type objComponenteMOB = Type.GetTypeFromProgID("BeltaroMobComponents.cmainmobi");

                object objMOBcmainMobiPOS = Activator.CreateInstance(objComponenteMOB);

                // When initialization fails, geravenda is never called, and the caller gets the
                // component's own user and error messages with pro_process_ok false.
                if (!(bool)objComponenteMOB.InvokeMember("InitializePOS", BindingFlags.InvokeMethod, null, objMOBcmainMobiPOS, matriz_args_InitializePOS))
                {
                    string msgUserInit = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_user", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                    string msgErrorInit = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_error", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                    objRetorno.pro_process_ok = false;
                    objRetorno.pro_msg_user = msgUserInit;
                    objRetorno.pro_msg_error = msgErrorInit;
                    return objRetorno;
                }

                // Positional arguments for geravenda: the order number, the contingency flag and
                // two empty strings.
                object[] matriz_args_GeraVenda = { strPedido, bContigencia, "", "" };

                // These three properties are set after InitializePOS and before geravenda, so the
                // call sees the image path, the no-DANFE-print flag set to true and the caller's
                // POS folder.
                objMOBcmainMobiPOS.GetType().InvokeMember("pro_TotemPath", BindingFlags.SetProperty, null, objMOBcmainMobiPOS, new object[] { fnfile });
                objMOBcmainMobiPOS.GetType().InvokeMember("pro_OmsNaoImprimeDanfe", BindingFlags.SetProperty, null, objMOBcmainMobiPOS, new object[] { true });
                objMOBcmainMobiPOS.GetType().InvokeMember("pro_DirectoryPOS", BindingFlags.SetProperty, null, objMOBcmainMobiPOS, new object[] { strDirPOS });

                // The success reported to the caller comes from the pro_process_ok property read
                // next, not from this return value.
                bool retornoGeraVenda = (bool)objComponenteMOB.InvokeMember("geravenda", BindingFlags.InvokeMethod, null, objMOBcmainMobiPOS, matriz_args_GeraVenda);

                // The casts unbox late-bound results. A null or differently typed property value
                // makes the cast throw, and the catch reports that as a failed sale.
                bool pro_process_ok = (bool)objMOBcmainMobiPOS.GetType().InvokeMember("pro_process_ok", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                bool pro_mob_isnewinvoice = (bool)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_isnewinvoice", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_msg_user = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_user", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string pro_msg_error = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_error", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_mob_danfebase64 = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_danfebase64", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_nf_numero = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_nf_numero", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string pro_serie_nf = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_serie_nf", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string modeloFiscal = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_Mob_ModeloFiscal", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                bool pro_contemdoacao = (bool)objMOBcmainMobiPOS.GetType().InvokeMember("pro_contemdoacao", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_nf_numero_doacao = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_nf_numero_doacao", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string pro_serie_nf_doacao = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_serie_nf_doacao", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string pro_mob_XmlCompactado = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_XmlCompactado", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                // The two URLs are read only when the fiscal model is not "55". For example, model
                // "65" reads both, while "55" keeps the empty strings set at the top, so
                // ImpressaoDanfe receives empty URLs.
                if (modeloFiscal != "55")
                {
                    pro_mob_urlDanfe = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_urlDanfe", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                    pro_mob_urlEnvio = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_urlEnvio", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                }

                string pro_ticket = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_Ticket", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                string pro_mob_cabecalho_comprovantes = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_cabecalho_comprovantes", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_mob_strTicketPresente = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_strTicketPresente", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                string pro_mob_strTicketPresente56 = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_strticketpresente_56mm", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                // Each of these reads has its own empty catch, so a missing property or a failing
                // read does not fail the sale.
                try { string pro_XMLNFCE = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_XMLNFCE", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null); } catch { }
                try { string pro_UrlDanfe = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_UrlDanfe", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null); } catch { }

                objRetorno.pro_process_ok = pro_process_ok;
                objRetorno.pro_mob_isnewinvoice = pro_mob_isnewinvoice;
                objRetorno.pro_msg_user = pro_msg_user;
                objRetorno.pro_msg_error = pro_msg_error;
                objRetorno.pro_mob_danfebase64 = pro_mob_danfebase64;
                objRetorno.pro_ticket = pro_ticket;
                objRetorno.pro_Mob_ModeloFiscal = modeloFiscal;
                objRetorno.pro_DirectoryPOS = strDirPOS;
                objRetorno.pro_nf_numero = pro_nf_numero;
                objRetorno.pro_serie_nf = pro_serie_nf;
                objRetorno.pro_contemdoacao = pro_contemdoacao;
                objRetorno.pro_nf_numero_doacao = pro_nf_numero_doacao;
                objRetorno.pro_serie_nf_doacao = pro_serie_nf_doacao;
                objRetorno.pro_mob_urlEnvio = pro_mob_urlEnvio;
                objRetorno.pro_mob_urlDanfe = pro_mob_urlDanfe;
                objRetorno.pro_mob_XmlCompactado = pro_mob_XmlCompactado;
                // Always empty after GeraVenda; ImpressaoDanfe passes this value to
                // ConvertDocument.
                objRetorno.pro_mob_url_danfe_autorizacao = string.Empty;

                objRetorno.pro_mob_strTicketPresente = pro_mob_strTicketPresente;
                objRetorno.pro_mob_strTicketPresente56 = pro_mob_strTicketPresente56;
                objRetorno.pro_mob_cabecalho_comprovantes = pro_mob_cabecalho_comprovantes;
                // Holds the local image path built above, not a value read from the component.
                objRetorno.pro_mob_Comprovantes = fnfile;
            }
            catch (Exception ex)
            {
                // The component's messages are not copied here. The caller gets only this fixed
                // text, and the stack trace and message go to the log under code 5003.
                objRetorno.pro_process_ok = false;
                objRetorno.pro_msg_error = "Erro ao gerar a venda. Verifique o Log.";
                new LogCustomException(5003, "ServiceApplicationPOSOMS", int.Parse(strPedido), Envio.nNC, TipoEnvio.ERRO, TipoServico.Nenhum, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }

            return objRetorno;
        }

        /// <summary>
        /// Looks in the parent of the entry assembly's folder, tries BeltaroPOS-e before
        /// BeltaroPOS, and takes the first folder that contains the NF-e 4.00 schema. Returns an
        /// empty string when neither matches. Assembly.GetEntryAssembly can be null when hosted by
        /// unmanaged code.
        /// </summary>
        public static string GetDirectoryPOS()
        {            
            string DirBeltaroPOS = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // GetParent returns null when the entry folder is a drive root, and FullName then
            // throws.
            string DirBeltaroPosPAI = Directory.GetParent(DirBeltaroPOS).FullName;

            // Cleared so that an empty result means no folder matched. Example: with the entry
            // assembly at C:\App\Bin\svc.exe, the parent is C:\App, and the first check is
            // C:\App\BeltaroPOS-e\Schema_NFE\nfe_v4.00.xsd.
            DirBeltaroPOS = "";
            if (File.Exists(DirBeltaroPosPAI + "\\BeltaroPOS-e\\Schema_NFE\\nfe_v4.00.xsd"))
            {
                DirBeltaroPOS = DirBeltaroPosPAI + "\\BeltaroPOS-e";
            }
            if (string.IsNullOrEmpty(DirBeltaroPOS))
            {
                if (File.Exists(DirBeltaroPosPAI + "\\BeltaroPOS\\Schema_NFE\\nfe_v4.00.xsd"))
                {
                    DirBeltaroPOS = DirBeltaroPosPAI + "\\BeltaroPOS";
                }
            }
            return DirBeltaroPOS;
        }

        /// <summary>
        /// Prints through the ConvertXML component using the compressed XML and URLs from a
        /// GeraVenda result, with basePrint as the fifth positional argument. Returns true only
        /// when ConvertDocument returns true. Any exception, including one from a null
        /// pro_mob_urlDanfe, is logged with code 7004 and gives false. The exception is a
        /// non-numeric strPedido, which makes int.Parse in the catch throw to the caller.
        /// </summary>
        public static bool ImpressaoDanfe(ResultMain result, string basePrint, string strPedido)
        {
            bool rt = false;
            String CDanfe = basePrint;
            try
            {
                Type objComponenteMOB = Type.GetTypeFromProgID("Beltaro.NFCe.FoxPro.ConvertXML");
                object objConvertXML = Activator.CreateInstance(objComponenteMOB);

                // Replace rewrites "QRCode?=" to "QRCode?p=", so ".../QRCode?=abc" becomes
                // ".../QRCode?p=abc", and URLs without that text pass unchanged. The remaining
                // literals are positional arguments passed as they stand.
                object[] matrizArgs = { result.pro_mob_XmlCompactado, result.pro_mob_urlDanfe.Replace("QRCode?=", "QRCode?p="), 0, 2, CDanfe, result.pro_mob_url_danfe_autorizacao, null, true, null, "", false };
                // Reflection on the runtime type of the created object. When that type exposes a
                // public, writable UrlEmissor, it receives pro_mob_urlEnvio before ConvertDocument
                // runs; otherwise this step is skipped.
                var prop = objConvertXML.GetType().GetProperty("UrlEmissor", BindingFlags.Public | BindingFlags.Instance);
                if (null != prop && prop.CanWrite)
                {
                    prop.SetValue(objConvertXML, result.pro_mob_urlEnvio, null);
                }

                if ((bool)objComponenteMOB.InvokeMember("ConvertDocument", BindingFlags.InvokeMethod, null, objConvertXML, matrizArgs))
                {
                    rt = true;
                }

            }
            catch (Exception ex)
            {
                new LogCustomException(7004, "ServiceApplicationPOSOMS", int.Parse(strPedido), Envio.nNC, TipoEnvio.ERRO, TipoServico.Nenhum, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }

            return rt;
        }

        /// <summary>
        /// Prints through the external printnfe.exe rather than a COM component, passing
        /// connection, branch and invoice identifiers as command-line arguments. Its only return is
        /// true after the wait. Nothing is caught, so configuration, decryption and process-start
        /// errors reach the caller.
        /// </summary>
        public static bool ImpressaoDanfeNfe(ResultMain result, bool pro_contemdoacao)
        {
            string configFile = "C:\\Program Files (x86)\\Beltaro Sistemas\\WelroFen\\WelroFen.Service.exe";

            Configuration config = null;
            config = ConfigurationManager.OpenExeConfiguration(configFile);

            string serie_nf;
            string numero_nf;

            // With pro_contemdoacao true, the donation series and number are printed instead of
            // the sale's.
            if (!pro_contemdoacao)
            {
                serie_nf = result.pro_serie_nf;
                numero_nf = result.pro_nf_numero;
            }
            else
            {
                serie_nf = result.pro_serie_nf_doacao;
                numero_nf = result.pro_nf_numero_doacao;
            }

            Configuracao geralPOSConfig = new Configuracao();

            string datasource = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Datasource));
            string bancodados = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Banco));
            string usuario = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Usuario));
            string senha = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Senha.Replace("''", "")));

            // Here the branch name and terminal come from Configuracao and only the branch code
            // comes from appSettings, whereas GeraVenda takes all three from appSettings.
            string NomeFilial = geralPOSConfig.Dados.Filial;
            string CodFilial = config.AppSettings.Settings["CodigoFilial"].Value;
            string Terminal = geralPOSConfig.Dados.Terminal;
            string strDirectoryBeltaroPOS = result.pro_DirectoryPOS;

            // An empty user or password is replaced by a literal placeholder, so the external
            // program always gets non-empty text in those positions.
            if (string.IsNullOrEmpty(usuario))
            {
                usuario = "SEM USUARIO";
            }
            string senha2;
            if (string.IsNullOrEmpty(senha))
            {
                senha2 = "SEM SENHA";
            }
            else
            {
                senha2 = senha;
            }
            // Ten double-quoted values separated by spaces, in the order printnfe.exe reads them,
            // such as "SRV" "DB" "SEM USUARIO" and so on. The values must not contain double
            // quotes, or the argument boundaries move.
            string subPagas_Arguments = "\"" + datasource + "\" \"" + bancodados + "\" \"" + usuario + "\" \"" + senha2 + "\" \"" + NomeFilial + "\" \"" + CodFilial + "\" \"" + Terminal + "\" \"" + serie_nf + "\" \"" + numero_nf + "\" \"" + strDirectoryBeltaroPOS + "\" ";

            // The executable path is built from pro_DirectoryPOS. When that is empty, as
            // GetDirectoryPOS returns on no match, the path starts with a separator and resolves
            // against the root of the current drive.
            Process subPagasProcess = new Process
            {
                StartInfo =
                {
                    Arguments = subPagas_Arguments,
                    FileName = result.pro_DirectoryPOS + $"{Path.DirectorySeparatorChar}ServicePack{Path.DirectorySeparatorChar}FaturamentoOMS{Path.DirectorySeparatorChar}printnfe.exe",
                    UseShellExecute = false
                }
            };
            // Start throws when the executable cannot be found, and that exception leaves the
            // method.
            subPagasProcess.Start();

            // Para garantir o fechamento do processo, dormimos por alguns segundos
            int segundos = 10;
            // Blocks the calling thread for a fixed 10 000 ms (10 s × 1000). The process itself is
            // not waited on, so it may still be running or already finished when true is returned.
            TimeSpan tempo = new TimeSpan(0, 0, segundos);
            Thread.Sleep((int)tempo.TotalMilliseconds);

            return true;
        }

        /// <summary>
        /// Cancels the sale tied to an order through cmainmobi, using the same configuration and
        /// InitializePOS steps as GeraVenda. A failed cancellation is logged with code 7001 and the
        /// component's messages. A successful one sets pro_process_ok true and is logged with code
        /// 7002, and exceptions are logged with code 7003. Unlike GeraVenda, an InitializePOS
        /// failure falls through to the single return rather than returning early, and the message
        /// fields stay null on success.
        /// </summary>
        public static ResultMain CancelaVenda(string strPedido, string MotivoErroFaturamento)
        {
            ResultMain objRetorno = new ResultMain();

            string pro_msg_user = "";
            string pro_msg_error = "";

            try
            {
                Configuration config = null;
                config = ConfigurationManager.OpenExeConfiguration("C:\\Program Files (x86)\\Beltaro Sistemas\\WelroFen\\WelroFen.Service.exe");

                Configuracao geralPOSConfig = new Configuracao();

                string datasource_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Datasource));
                string banco_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Banco));
                string usuario_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Usuario));
                string senha_bkpp = ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(geralPOSConfig.Dados.Senha.Replace("''", "")));
                bool winAuth = geralPOSConfig.Dados.WinAuth;

                string strCodFilial = config.AppSettings.Settings["CodigoFilial"].Value;
                string strNomeFilial = config.AppSettings.Settings["NomeFilial"].Value;
                string strCodTerminal = config.AppSettings.Settings["CodigoTerminal"].Value;
                
                object[] matriz_args_InitializePOS = {
                        datasource_bkpp,
                        banco_bkpp,
                        usuario_bkpp,
                        senha_bkpp,
                        strNomeFilial, // Nome da filial
                        strCodFilial, // Código da filial
                        strCodTerminal // Código do terminal
                };

                Type objComponenteMOB = Type.GetTypeFromProgID("BeltaroMobComponents.cmainmobi");

                object objMOBcmainMobiPOS = Activator.CreateInstance(objComponenteMOB);

                if (!(bool)objComponenteMOB.InvokeMember("InitializePOS", BindingFlags.InvokeMethod, null, objMOBcmainMobiPOS, matriz_args_InitializePOS))
                {
                    pro_msg_user = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_user", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                    pro_msg_error = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_error", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                    objRetorno.pro_process_ok = false;
                    objRetorno.pro_msg_user = pro_msg_user;
                    objRetorno.pro_msg_error = pro_msg_error;
                }
                else
                {

                    // Positional arguments for cancelarvenda: the order number, true and 1.
                    object[] matriz_args_GeraVenda = { strPedido, true, 1 };

                    // Clears the image path and sets pro_OmsNaoImprimeDanfe to false before
                    // cancelling, the opposite of the values GeraVenda sets.
                    objMOBcmainMobiPOS.GetType().InvokeMember("pro_TotemPath", BindingFlags.SetProperty, null, objMOBcmainMobiPOS, new object[] { "" });
                    objMOBcmainMobiPOS.GetType().InvokeMember("pro_OmsNaoImprimeDanfe", BindingFlags.SetProperty, null, objMOBcmainMobiPOS, new object[] { false });

                    if (!(bool)objComponenteMOB.InvokeMember("cancelarvenda", BindingFlags.InvokeMethod, null, objMOBcmainMobiPOS, matriz_args_GeraVenda))
                    {
                        pro_msg_user = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_user", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);
                        pro_msg_error = (string)objMOBcmainMobiPOS.GetType().InvokeMember("pro_msg_error", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                        objRetorno.pro_process_ok = false;
                        objRetorno.pro_msg_user = pro_msg_user;
                        objRetorno.pro_msg_error = pro_msg_error;

                        // The log receives the caller's reason followed directly by the component
                        // error, so "Timeout " plus "X" gives "Timeout X".
                        new LogCustomException(7001, "ServiceApplicationPOSOMS", int.Parse(strPedido), Envio.nNC, TipoEnvio.ERRO, TipoServico.Nenhum, string.Empty, string.Empty, MotivoErroFaturamento + pro_msg_error, "Falha no cancelamento da venda vinculada ao pedido", string.Empty, string.Empty);
                    }
                    else
                    {
                        objRetorno.pro_process_ok = true;
                        bool pro_mob_venda_cancelada = (bool)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_venda_cancelada", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                        bool pro_mob_doc_fiscal_cancelado = (bool)objMOBcmainMobiPOS.GetType().InvokeMember("pro_mob_doc_fiscal_cancelado", BindingFlags.GetProperty, null, objMOBcmainMobiPOS, null);

                        new LogCustomException(7002, "ServiceApplicationPOSOMS", int.Parse(strPedido), Envio.nNC, TipoEnvio.ERRO, TipoServico.Nenhum, string.Empty, string.Empty, MotivoErroFaturamento, "Venda do pedido foi cancelada", string.Empty, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                objRetorno.pro_process_ok = false;
                objRetorno.pro_msg_error = "Erro ao gerar a venda. Verifique o Log.";
                new LogCustomException(7003, "ServiceApplicationPOSOMS", int.Parse(strPedido), Envio.nNC, TipoEnvio.ERRO, TipoServico.Nenhum, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }

            return objRetorno;
        }

        /// <summary>
        /// Serializable result that GeraVenda fills and that ImpressaoDanfe and ImpressaoDanfeNfe
        /// read; values are copied from component properties without checks.
        /// </summary>
        [Serializable]
        public class ResultMain
        {
            public bool pro_process_ok { get; set; }
            public string pro_msg_user { get; set; }
            public string pro_msg_error { get; set; }

            public bool pro_mob_isnewinvoice { get; set; }
            public string pro_mob_danfebase64 { get; set; }

            public string pro_ticket { get; set; }
            public string pro_mob_XmlCompactado { get; set; }
            /// <summary>
            /// Empty for fiscal model "55", because GeraVenda reads it only for other models.
            /// </summary>
            public string pro_mob_urlDanfe { get; set; }
            public string pro_mob_url_danfe_autorizacao { get; set; }
            public string pro_mob_urlEnvio { get; set; }
            public bool pro_usaImpressora56MM { get; set; }
            public string pro_mob_strTicketPresente { get; set; }
            public string pro_mob_strTicketPresente56 { get; set; }
            public string pro_mob_cabecalho_comprovantes { get; set; }

            /// <summary>
            /// Set by GeraVenda to the local image path it built.
            /// </summary>
            public string pro_mob_Comprovantes { get; set; }

            public string pro_Mob_ModeloFiscal { get; set; }
            /// <summary>
            /// Copied from GeraVenda's strDirPOS argument and used by ImpressaoDanfeNfe to locate
            /// printnfe.exe.
            /// </summary>
            public string pro_DirectoryPOS { get; set; }
            public string pro_nf_numero { get; set; }
            public string pro_serie_nf { get; set; }
            /// <summary>
            /// ImpressaoDanfeNfe takes its own flag argument, not this property, to choose between
            /// the donation and regular number and series.
            /// </summary>
            public bool pro_contemdoacao { get; set; }
            public string pro_nf_numero_doacao { get; set; }
            public string pro_serie_nf_doacao { get; set; }
        }
    }
}
