/*
 * Writes error records into the LOG_PEDIDO_OMS table and falls back to the Windows event log when
 * that write fails. The work happens in the constructor, so callers write new
 * LogCustomException(...) purely for its side effect and discard the object. Repeated errors are
 * folded into one row: an identical earlier entry only gets its last-processed time refreshed.
 * Failures while building or saving the row are caught here, so the caller's own exception
 * handling goes on unaffected.
 */
using WelroFen.DataAccess;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace WelroFen.Repository
{
    public class LogCustomException
    {
        public LogCustomException()
        {

        }

        public LogCustomException(int codigodeerro, string origem, int pedido, Utils.Envio envio, Utils.TipoEnvio tipoEnvio, Utils.TipoServico tipoServico, string jsonEnvio, string url, string exception, string message, string applicationInteractionNumber = "",
            string applicationName = "")
        {
            // The running assembly's file version is stored with each entry and is part of the
            // duplicate match, so a new build starts fresh rows for errors already seen.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            Utils.Util util = null;
            LOG_PEDIDO_OMS log = null;
            try
            {
                util = new Utils.Util();
                // The Trim calls throw on a null origem, url or message. That sends the error to
                // the event log with log still null.
                log = new LOG_PEDIDO_OMS()
                {
                    CODIGO_ERRO = codigodeerro,
                    ORIGEM = origem.Trim(),
                    PEDIDO = pedido,
                    DATA = util.getDateDb(),
                    ENVIO = envio.ToString(),
                    TIPO_ENVIO = tipoEnvio.ToString(),
                    JSON = jsonEnvio,
                    URL = url.Trim(),
                    EXCEPTION = exception,
                    MENSAGEM = message.Trim(),
                    TIPO_SERVICO = tipoServico.ToString().Trim(),
                    DATA_ULTIMO_PROCESSAMENTO = util.getDateDb(),
                    VERSAO_SERVICO = fileVersionInfo.FileVersion.Trim()
                };
                using (var context = new WelroFenDBEntities())
                {
                    // Matches on every descriptive field except JSON and the two dates, so entries
                    // that differ only in payload still merge. SingleOrDefault throws if two rows
                    // already match, and that case also falls to the event log.
                    var logExistente = context.LOG_PEDIDO_OMS.Where(x => x.CODIGO_ERRO == log.CODIGO_ERRO
                                && x.ORIGEM == log.ORIGEM
                                && x.PEDIDO == log.PEDIDO
                                && x.ENVIO == log.ENVIO
                                && x.TIPO_ENVIO == log.TIPO_ENVIO
                                && x.URL == log.URL
                                && x.EXCEPTION == log.EXCEPTION
                                && x.MENSAGEM == log.MENSAGEM
                                && x.TIPO_SERVICO == log.TIPO_SERVICO
                                && x.VERSAO_SERVICO == log.VERSAO_SERVICO).SingleOrDefault();

                    if (logExistente == null)
                    {
                        context.LOG_PEDIDO_OMS.Add(log);
                        context.SaveChanges();
                    }
                    else
                    {
                        // Only the last-processed time changes; DATA keeps the time the error was
                        // first recorded.
                        logExistente.DATA_ULTIMO_PROCESSAMENTO = log.DATA_ULTIMO_PROCESSAMENTO;
                        logExistente.VERSAO_SERVICO = log.VERSAO_SERVICO;
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LogEventViewer("LogCustomException", ex, log);
            }
        }

        public void LogEventViewer(string origem, Exception exPrevious, LOG_PEDIDO_OMS log = null)
        {
            EventLog eventLog = null;
            string message = string.Empty;
            try
            {
                // Registering an event source needs administrative rights. If that fails, the
                // exception is swallowed below and nothing is written anywhere.
                if (!EventLog.SourceExists("WelroFenService"))
                {
                    EventLog.CreateEventSource("WelroFenService", "Error");
                }
                eventLog = new EventLog();
                eventLog.Source = "WelroFenService";

                // The fullest message is built when the failed row exists. Without it only the
                // exception message is used, and with neither only the origin text.
                if (log != null)
                {
                    message = string.Format("Origem:{0}\n\nERRO:\n{1}\n\nINNEREXCEPTION: \n{2}\n\nERRO ORIGINAL:\n\nPEDIDO: {3}\nDATA: {4}\nENVIO:{5}\nTIPO DE ENVIO: {6}\nJSON:{7}\nURL:{8}\nEXCEPTION: {9}\nMENSAGEM:{10}\nTIPO DE SERVIÇO:{11}\nORIGEM:{12}"
                    , origem
                    , exPrevious.Message
                    , exPrevious.InnerException
                    , log.PEDIDO
                    , log.DATA.Value.ToString("dd-MM-yyyy hh:mm")
                    , log.ENVIO
                    , log.TIPO_ENVIO
                    , log.JSON
                    , log.URL
                    , log.EXCEPTION
                    , log.MENSAGEM
                    , log.TIPO_SERVICO
                    , log.ORIGEM);
                }
                else if (exPrevious != null)
                {
                    message = string.Format("Origem:{0}\n\nErro:\n{1}", origem, exPrevious.Message);
                }
                else
                {
                    message = origem;
                }
                eventLog.WriteEntry(message);
            }
            catch (Exception) { }
        }
    }
}
