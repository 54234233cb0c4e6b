/*
 * Runs automatic invoicing of pending OMS orders for a store and terminal, one order at a time.
 * FaturarPedidos checks that the terminal is logged in and that automatic invoicing and DFe are
 * enabled. It then passes each order through PreparaVenda, which runs the static GeraVendaLocal in
 * a fresh AppDomain, with the order, store, terminal and POS directory handed over as domain data.
 * GeraVendaLocal generates the sale and prints the fiscal document when it succeeds. When it
 * fails, it reports the failure status and may cancel the sale and return the order to pending.
 * Failures at each level are reported through EnviaStatusFalhaFat and logged with codes 4001 to
 * 4004.
 */
using System;
using System.Threading;
using System.Timers;
using System.Configuration;
using WelroFen.Repository.Utils;
using WelroFen.Repository;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class BeltaroAppPedidoPedido
    {
        /// <summary>
        /// Order number and store code of the order being invoiced. FaturarPedidos sets them, and
        /// the parameterless EnviaStatusFalhaFat reads them, so a catch block can report the
        /// failure without passing the order.
        /// </summary>
        private int _pedidoFat = 0;
        private string _codigoFilial;
        /// <summary>
        /// With no store code, it reports the failure for the order held in the fields; otherwise
        /// it reports for the given store and order. It blocks until the status call finishes.
        /// </summary>
        public void EnviaStatusFalhaFat(string codigoFilial = null, int pedido = 0)
        {
            if (string.IsNullOrEmpty(codigoFilial))
                orderApplicationService.PutStatusOMS("", "OMS_STATUS_FALHA_FAT", _codigoFilial, _pedidoFat).GetAwaiter().GetResult();
            else
                orderApplicationService.PutStatusOMS("", "OMS_STATUS_FALHA_FAT", codigoFilial, pedido).GetAwaiter().GetResult();

        }
        public void FaturarPedidos(string codigoFilial, string terminal)
        {
            _codigoFilial = codigoFilial;
            var identificacaoProcesso = string.Format("Download: {0} - {1}", codigoFilial, terminal);
            Util util = new Util();
            bool terminalLogado = false;

            // With an empty terminal, terminalLogado stays false and no order is processed.
            if (!string.IsNullOrEmpty(terminal))
            {
                var terminalLogin = util.GetStatusLojaTerminal(codigoFilial, terminal);
                // Only a login record with Status 1 counts as logged in; a missing record counts
                // as not logged in.
                terminalLogado = (terminalLogin != null && terminalLogin.Status == 1) ? true : false;
            }
            try
            {
                const int tempoSuspensaoRequisicoes = 5000;

                if (terminalLogado && util.FaturamentoAutomaticoOMSHabilitado(codigoFilial, terminal) && util.UtilizaDFe(codigoFilial, terminal))
                {
                    // The same ten-slot array of null receipts is passed for every order.
                    string[] comprovantesTef = new string[10];
                    var pedidos = new OrderRepository("").GetListOrderOMS(codigoFilial, terminal);
                    foreach (var item in pedidos)
                    {
                        // Recorded before the sale so that EnviaStatusFalhaFat in the catch below
                        // reports this order.
                        _pedidoFat = item.PEDIDO;
                        PreparaVenda(item.PEDIDO.ToString(), item.PEDIDO.ToString(), codigoFilial, "POS", comprovantesTef,false, "",terminal);
                        // Waits five seconds after each order before starting the next one.
                        Thread.Sleep(tempoSuspensaoRequisicoes);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the order last stored in _pedidoFat. If the throw came before the loop,
                // that is whatever an earlier call left there, initially 0.
                EnviaStatusFalhaFat();
                new LogCustomException(4001, identificacaoProcesso, 0, Envio.OMSPedidoOMS, TipoEnvio.FaturamentoAutomatico,
                                       TipoServico.PreparaVenda, "", "", ex.StackTrace, "Erro ao fazer Preparar pedidos OMS: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds an EntradaPreparaVenda from the arguments and runs it through the overload below.
        /// FaturarPedidos passes the order number as both pedido and idPedido.
        /// </summary>
        public void PreparaVenda(string pedido, string idPedido, string codLoja, string ambiente, string[] ComprovantesTEF, bool TipoDispositivo,string modeloSmart, string terminal, string dadosAdicionais = "")
        {
            var identificacaoProcesso = string.Format("Download: {0} - {1}", pedido, idPedido);
            try
            {
                var entradaPreparaVenda = new EntradaPreparaVenda()
                {
                    Ambiente = ambiente,
                    Pedido = pedido,
                    IdPedido = idPedido,
                    CodLoja = codLoja,
                    ComprovantesTEF = ComprovantesTEF,
                    TipoDispositivo = TipoDispositivo,
                    ModeloSmart = modeloSmart,
                    Terminal = terminal
                };
                PreparaVenda(entradaPreparaVenda);
            }
            catch (Exception ex)
            {
                EnviaStatusFalhaFat();
                new LogCustomException(4002, identificacaoProcesso, 0, Envio.OMSPedidoOMS, TipoEnvio.FaturamentoAutomatico,
                                       TipoServico.PreparaVenda, "", "", ex.StackTrace, "Erro ao fazer Preparar pedidos OMS: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs one sale in its own AppDomain. Only Pedido, CodLoja, Terminal and the POS directory
        /// reach the callback; the other fields of param do not cross. If creating or running the
        /// domain throws, Resultado is set to false and MensagemErro holds the message.
        /// </summary>
        public ResultUrl PreparaVenda(EntradaPreparaVenda param)
        {
            ResultUrl result = new ResultUrl();
            // Overwrites any origin value the caller set.
            param.LxPedidoOrigem = 4;
            AppDomain domain = null;

            try
            {
                // Each sale runs in a new AppDomain that is unloaded once the sale ends. Inputs and the
                // result pass as domain data because the callback is static.
                domain = AppDomain.CreateDomain("BeltaroMobComponents");
                // GeraVendaLocal reads these values back with GetData under exactly these keys, so
                // renaming a key here needs the same change there.
                domain.SetData("strPedido", param.Pedido);
                domain.SetData("strCodLoja", param.CodLoja);
                domain.SetData("strTerminal", param.Terminal);
                domain.SetData("strDirPOS", BeltaroMobComponents.GetDirectoryPOS());
                domain.DoCallBack(new CrossAppDomainDelegate(GeraVendaLocal));
                var resultado = domain.GetData("result");
            }
            catch (Exception ex)
            {
                EnviaStatusFalhaFat();
                result.Resultado = false;
                result.MensagemErro = ex.Message;
                new LogCustomException(4003, "", 0, Envio.OMSPedidoOMS, TipoEnvio.FaturamentoAutomatico,
                                       TipoServico.PreparaVenda, "", "", ex.StackTrace, "Erro ao fazer Preparar pedidos OMS: " + ex.Message);
            }
            finally
            {
                // Unloading in finally releases the domain even when the callback throws.
                if (domain != null)
                    AppDomain.Unload(domain);
            }

            return result;
        }

        /// <summary>
        /// Callback that runs inside the sale's AppDomain. It reads its inputs from the domain
        /// data, calls GeraVenda, and stores the ResultMain under "result" so the creating domain
        /// can fetch it.
        /// </summary>
        public static void GeraVendaLocal()
        {
            Util util = new Util();
            OrderRepository orderRepository = new OrderRepository("");
            string strPedido = "0";
            string strImpressora;
            string strCodLoja = "";
            string strTerminal = "";
            string strDirPOS = "";
            // This instance belongs to the new domain, so its fields are empty; that is why
            // EnviaStatusFalhaFat is always called below with the store and order passed
            // explicitly.
            BeltaroAppPedidoPedido beltaroAppPedidoPedido = new BeltaroAppPedidoPedido();
            // Set once the failure status has been sent, so the catch does not send it a second
            // time.
            bool erroSuspensaoPed = false;

            try
            {
                strPedido = AppDomain.CurrentDomain.GetData("strPedido") as string;
                strCodLoja = AppDomain.CurrentDomain.GetData("strCodLoja") as string;
                strTerminal = AppDomain.CurrentDomain.GetData("strTerminal") as string;
                strDirPOS = AppDomain.CurrentDomain.GetData("strDirPOS") as string;
                strImpressora = util.GetImpressora(strCodLoja, strTerminal).Trim();
                
                BeltaroMobComponents.ResultMain result = BeltaroMobComponents.GeraVenda(strPedido, false, strDirPOS);
                AppDomain.CurrentDomain.SetData("result", result);
                
                // Success needs both the process flag and non-empty receipts; anything else goes
                // to the failure branch.
                if (result.pro_process_ok && !string.IsNullOrEmpty(result.pro_mob_Comprovantes))
                {
                    // Model "55" goes to ImpressaoDanfeNfe and every other model goes to
                    // ImpressaoDanfe, so exactly one of the two prints. A donation adds one more
                    // ImpressaoDanfeNfe call with the flag set to true.
                    if (result.pro_Mob_ModeloFiscal != "55")
                        BeltaroMobComponents.ImpressaoDanfe(result, strImpressora, strPedido);

                    if (result.pro_Mob_ModeloFiscal == "55")
                        BeltaroMobComponents.ImpressaoDanfeNfe(result, false);

                    if (result.pro_contemdoacao == true)
                        BeltaroMobComponents.ImpressaoDanfeNfe(result, result.pro_contemdoacao);

                    // Only model "59" updates the order situation after printing.
                    if (result.pro_Mob_ModeloFiscal == "59")
                        util.AtualizarSituacaoPedido(strPedido, strCodLoja);
                }
                else
                {
                    beltaroAppPedidoPedido.EnviaStatusFalhaFat(strCodLoja, int.Parse(strPedido));
                    erroSuspensaoPed = true;

                    // Cancels only when the repository allows it. After a successful cancel, the
                    // order goes back to pending and the receipt is printed; if the cancel fails,
                    // the order keeps the failure status.
                    if (orderRepository.ValidaCancelarVenda(strPedido))
                    {
                        var resultCancelamento = BeltaroMobComponents.CancelaVenda(strPedido, result.pro_msg_error);
                        if (resultCancelamento.pro_process_ok)
                        {
                            util.RetornarPedidoParaPendente(strPedido, strCodLoja);
                            BeltaroMobComponents.ImpressaoDanfe(result, strImpressora, strPedido);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Example: if GeraVenda throws, erroSuspensaoPed is still false, so the status is
                // sent here. If the throw came after the failure branch had already reported, only
                // the log entry is written. If no store code was read, no status is sent.
                if (!erroSuspensaoPed && !string.IsNullOrEmpty(strCodLoja))
                {
                    beltaroAppPedidoPedido.EnviaStatusFalhaFat(strCodLoja, int.Parse(strPedido));
                }
                // Convert.ToInt32 turns a null order into 0 for the log.
                new LogCustomException(4004, "", Convert.ToInt32(strPedido), Envio.OMSPedidoOMS, TipoEnvio.FaturamentoAutomatico,
                                       TipoServico.PreparaVenda, "", "", ex.StackTrace, "Erro ao gerar venda pelo BeltaroMobComponents: " + ex.Message);
            }
            System.Threading.Thread.Sleep(new TimeSpan(0, 0, 60)); // Threads devem encerrar em 60 Segundos
        }

        //Chamada de geração de DANFE Omnis
        public static void GerarImpressaoDanfe(BeltaroMobComponents.ResultMain result, string strPedido)
        {
            // Reads the store and terminal from the installed service's own configuration file,
            // not from the running process's config, then prints the DANFE on that terminal's
            // printer.
            var config = ConfigurationManager.OpenExeConfiguration(@"C:\Program Files (x86)\Beltaro Sistemas\WelroFen\WelroFen.Service.exe");
            AppSettingsSection appSettings = config.AppSettings;

            string codigoFilial = appSettings.Settings["CodigoFilial"].Value;
            string terminal = appSettings.Settings["CodigoTerminal"].Value;

            string strImpressora = new Util().GetImpressora(codigoFilial, terminal);
            BeltaroMobComponents.ImpressaoDanfe(result, strImpressora, strPedido);
        }
        #region Service References
        /// <summary>
        /// Status client used by EnviaStatusFalhaFat. Each instance, including the one
        /// GeraVendaLocal creates, has its own.
        /// </summary>
        OrderApplicationService orderApplicationService = new OrderApplicationService();
        #endregion
    }
}
