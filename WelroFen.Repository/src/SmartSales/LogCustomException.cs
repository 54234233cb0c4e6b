/*
 * Records errors in LOG_PEDIDO_OMS through Entity Framework. Constructing LogCustomException with
 * details inserts a row when no matching entry exists, and otherwise refreshes that entry's
 * last-processing date. If the database work inside the try fails, LogEventViewer writes the
 * details to the Windows event log, and any failure there is swallowed. EnvioLogPelberex posts a
 * JSON copy of an error over HTTP.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using Newtonsoft.Json;
using System;
using System.Data.Entity.Validation;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace WelroFen.Repository.SmartSales
{
    public class LogCustomException
    {
        /// <summary>
        /// Writes nothing; only the detailed overload logs.
        /// </summary>
        public LogCustomException()
        {

        }
        public LogCustomException(int codigodeerro, string origem, int pedido, Envio envio, TipoEnvio tipoEnvio, TipoServico tipoServico, string jsonEnvio, string url, string exception, string message, string orderId = "", string fulFillment = "")
        {
            // This assembly's file version is stored as VERSAO_SERVICO and is part of the
            // duplicate match. A new build therefore starts new entries for errors an older build
            // already logged.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Util utils = null;
            LOG_PEDIDO_OMS log = null;
            try
            {
                utils = new Util();
                // DATA and DATA_ULTIMO_PROCESSAMENTO each come from a separate getDateDb call.
                log = new LOG_PEDIDO_OMS
                {
                    CODIGO_ERRO = codigodeerro,
                    ORIGEM = origem,
                    PEDIDO = pedido,
                    DATA = utils.getDateDb(),                    
                    ENVIO = envio.ToString(),
                    TIPO_ENVIO = tipoEnvio.ToString(),
                    JSON = jsonEnvio,
                    URL = url,
                    EXCEPTION = exception,
                    MENSAGEM = message,
                    TIPO_SERVICO = tipoServico.ToString(),
                    DATA_ULTIMO_PROCESSAMENTO = utils.getDateDb(),
                    VERSAO_SERVICO = fileVersionInfo.FileVersion
                };

                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    // The match uses every field except DATA, DATA_ULTIMO_PROCESSAMENTO and JSON,
                    // so the same error with different payloads counts as one entry.
                    // SingleOrDefault throws when two rows already match, which sends control to
                    // the event-log path.
                    var logExistent = db.LOG_PEDIDO_OMS.SingleOrDefault(x => x.CODIGO_ERRO == log.CODIGO_ERRO
                                                                    && x.ORIGEM == log.ORIGEM
                                                                    && x.PEDIDO == log.PEDIDO
                                                                    && x.ENVIO == log.ENVIO
                                                                    && x.TIPO_ENVIO == log.TIPO_ENVIO
                                                                    && x.URL == log.URL
                                                                    && x.EXCEPTION == log.EXCEPTION
                                                                    && x.MENSAGEM == log.MENSAGEM
                                                                    && x.TIPO_SERVICO == log.TIPO_SERVICO
                                                                    && x.VERSAO_SERVICO == log.VERSAO_SERVICO);

                    if (logExistent == null)
                    {
                        db.LOG_PEDIDO_OMS.Add(log);
                        db.SaveChanges();
                    }
                    else
                    {
                        // A repeat only moves the last-processing timestamp; the first DATA and
                        // JSON are kept.
                        logExistent.DATA_ULTIMO_PROCESSAMENTO = log.DATA_ULTIMO_PROCESSAMENTO;
                        logExistent.VERSAO_SERVICO = log.VERSAO_SERVICO;
                        db.SaveChanges();
                    }
                    
                }

            }
            catch (Exception ex)
            {
                // log is still null if Util or the entity could not be created, and LogEventViewer
                // then writes a shorter message.
                this.LogEventViewer("LogCustomException", ex, log);
                return;
            }
        }

        /// <summary>
        /// Writes one event-log entry under the source WelroFenService, creating that source in a
        /// log named "Error" when it does not yet exist. The detail depends on the input: all entry
        /// fields when log is given, the origin and exception message when only the exception is,
        /// and the origin alone otherwise.
        /// </summary>
        public void LogEventViewer(string origem, Exception exPrevious, LOG_PEDIDO_OMS log)
        {
            EventLog log2 = null;
            string entryError = string.Empty;

            try
            {
                // Creating an event source normally needs administrative rights; a failure here is
                // swallowed by the catch below like any other.
                if (!EventLog.SourceExists("WelroFenService"))
                {
                    EventLog.CreateEventSource("WelroFenService", "Error");
                }

                log2 = new EventLog
                {
                    Source = "WelroFenService"
                };

                if (log != null)
                {
                    // This branch reads exPrevious and log.DATA.Value, so both must be set. The hh
                    // pattern is a 12-hour clock, so 14:30 prints as 02:30 with no AM/PM mark.
                    entryError = string.Format("Origem:{0}\n\nERRO:\n{1}\n\nINNEREXCEPTION: \n{2}\n\nERRO ORIGINAL:\n\nPEDIDO: {3}\nDATA: {4}\nENVIO:{5}\nTIPO DE ENVIO: {6}\nJSON:{7}\nURL:{8}\nEXCEPTION: {9}\nMENSAGEM:{10}\nTIPO DE SERVIÇO:{11}\nORIGEM:{12}",
                                                origem,
                                                exPrevious.Message,
                                                exPrevious.InnerException,
                                                log.PEDIDO,
                                                log.DATA.Value.ToString("dd-MM-yyyy hh:mm"),
                                                log.ENVIO,
                                                log.TIPO_ENVIO,
                                                log.JSON,
                                                log.URL,
                                                log.EXCEPTION,
                                                log.MENSAGEM,
                                                log.TIPO_SERVICO,
                                                log.ORIGEM);

                }
                else if (exPrevious != null)
                {
                    entryError = string.Format("Origem:{0}\n\nErro:\n{1}", origem, exPrevious.Message);
                }
                else
                {
                    entryError = origem;
                }

                log2.WriteEntry(entryError);

            }
            catch (Exception)
            {
                // Every failure while writing to the event log ends here without a trace.
                return;
            }
        }

        /// <summary>
        /// Serialises pedido, a getDateDb timestamp, exception, message and json into one JSON
        /// object and posts it synchronously to uploadUrl, relative to url. The header is Basic
        /// authentication over the Base64 of "user:token"; for example, user "a" and token "b" give
        /// "Basic YTpi".
        /// </summary>
        private void EnvioLogPelberex(int pedido, string exception, string message, string json, string orderId, string fulfillment)
        {
            string token = "", user = "", url = "", uploadUrl = "";
            Util util = new Util();

            var log = JsonConvert.SerializeObject(new { pedido, date = util.getDateDb(), exception, message, json });

            using (HttpClient client1 = new HttpClient())
            {
                var Base64Auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + token));
                client1.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Base64Auth));
                client1.DefaultRequestHeaders.Add("ContentType", "application/json");
                client1.BaseAddress = new Uri(url);
                // GetAwaiter().GetResult() blocks until the response arrives, and the response
                // itself is discarded.
                client1.PostAsync(uploadUrl, new StringContent(log, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            }
        }
    }
}
