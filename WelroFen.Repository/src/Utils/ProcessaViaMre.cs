/*
 * Sends an order to the external request module in Beltaro.ModuloRequisicaoExterna, either to
 * process it or to update it, over a caller-supplied SqlConnection. Both methods set up a Processa
 * object with the same parameters and connection before calling it, and they report failure by
 * logging with code 1251 and returning an empty or false result.
 */
using System;
using System.Data.SqlClient;
using Beltaro.ModuloRequisicaoExterna;
using Beltaro.ModuloRequisicaoExterna.Model;
using Beltaro.ModuloRequisicaoExterna.Util;

namespace WelroFen.Repository.Utils
{
    public class ProcessaViaMre
    {
        public ProcessaViaMre()
        {

        }

        /// <summary>
        /// This method has no condition and returns true on every call.
        /// </summary>
        public bool ValidaMre()
        {

            return true;
        }


        public string ProcessarPedidos(string codigoFilial, int numeroPedido, decimal? valorRe, SqlConnection connectionString)
        {
            string metodo = "Download";
            try
            {
                Processa ProcessaMre = new Processa();
                // Parameters and connection must be set before ProcessaPedidoViaMre is called. A
                // null valorRe is sent as 0, and the origin channel is always "I".
                Result result = ProcessaMre.SetParameters(new ParametersNew
                {
                    CodigoFilial = codigoFilial,
                    NumeroPedido = numeroPedido,
                    RefCredito = valorRe.GetValueOrDefault(),
                    CanalOrigem = "I"
                })
                    .Connection(new ConnectionNew().SetConnection(connectionString))
                    .ProcessaPedidoViaMre();

                // The result is the text from GetSteps. On error, the method returns an empty
                // string instead.
                return result.GetSteps();
            }
            catch (Exception exLog)
            {
                var log = new LogCustomException(1251, metodo, 0, Envio.Download, TipoEnvio.GET, TipoServico.FULLFILMENTS, string.Empty, string.Empty, exLog.StackTrace, "Erro ao validar a utilização do MRE: " + exLog.Message, "", "");
                return string.Empty;
            }
        }
        public bool AtualizarPedidoMre(string codigoFilial, int numeroPedido, decimal? valorRe, SqlConnection connectionString)
        {
            string metodo = "Download";
            try
            {
                Processa ProcessaMre = new Processa();
                ProcessaMre.SetParameters(new ParametersNew
                {
                    CodigoFilial = codigoFilial,
                    NumeroPedido = numeroPedido,
                    RefCredito = valorRe.GetValueOrDefault(),
                    CanalOrigem = "I"
                })
                   .Connection(new ConnectionNew().SetConnection(connectionString));


                // The update call comes after SetParameters and Connection have configured the
                // same object. The method returns only the success flag from the result.
                return ProcessaMre.AtualizaPedidoViaMre().Sucesso();
            }
            catch (Exception exLog)
            {
                // The log entry uses the same code and message text as ProcessarPedidos, so the
                // log alone does not show which of the two methods failed.
                var log = new LogCustomException(1251, metodo, 0, Envio.Download, TipoEnvio.GET, TipoServico.FULLFILMENTS, string.Empty, string.Empty, exLog.StackTrace, "Erro ao validar a utilização do MRE: " + exLog.Message, "", "");
                return false;
            }
        }
    }
}
