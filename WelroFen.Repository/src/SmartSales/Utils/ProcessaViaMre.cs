using System;
using System.Data.SqlClient;
using Beltaro.ModuloRequisicaoExterna.Util;
using Beltaro.ModuloRequisicaoExterna.Model;

namespace WelroFen.Repository.SmartSales.Utils
{
    public class ProcessaViaMre
    {
        public ProcessaViaMre()
        {

        }

        public bool ValidaMre()
        {
            return true;
        }

        /// <summary>
        /// Returns the external module's return code, or an empty string when it throws; the error
        /// is logged with code 1251.
        /// </summary>
        public string ProcessarPedidos(string codigoFilial, int numeroPedido, decimal? valorRe, SqlConnection connectionString)
        {
            string strModulo = "Download";

            try
            {
                ProcessarPedidos pedidoModuloRE = new ProcessarPedidos();
                // A null valorRe is sent as 0, and the order type is always "I".
                pedidoModuloRE.ConfigurarDados(new ParametersNew { CodigoFilial = codigoFilial, NumeroPedido = numeroPedido, ValorRE = valorRe.GetValueOrDefault(), TipoPedido = "I" });
                pedidoModuloRE.ConfigurarConnection(new ConnectionNew { Conexao = connectionString });
                Beltaro.ModuloRequisicaoExterna.Result result = pedidoModuloRE.ProcessarPedido();

                string strCodigo = result.CodigoRetorno;

                // These setters run after the code is read and do not affect the returned value.
                result.setMensagemRetorno();
                result.setDescricaoRetorno();
                result.setStatusRetorno();

                return strCodigo;
            }
            catch (Exception ex)
            {
                new LogCustomException(1251, strModulo, 0, Envio.Download, TipoEnvio.GET, TipoServico.FULLFILMENTS, string.Empty, string.Empty, ex.StackTrace, "Erro ao validar a utilização do MRE: " + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the success flag of the update, or false when the module throws.
        /// </summary>
        public bool AtualizarPedidoMre(string codigoFilial, int numeroPedido, decimal? valorRe, SqlConnection connectionString)
        {
            string strModulo = "Download";

            try
            {
                ProcessarPedidos pedidoModuloRE = new ProcessarPedidos();
                pedidoModuloRE.ConfigurarDados(new ParametersNew { CodigoFilial = codigoFilial, NumeroPedido = numeroPedido, ValorRE = valorRe.GetValueOrDefault(), TipoPedido = "I" });
                pedidoModuloRE.ConfigurarConnection(new ConnectionNew { Conexao = connectionString });

                return pedidoModuloRE.AtualizarPedido().setSucesso();
            }
            catch (Exception ex)
            {
                new LogCustomException(1251, strModulo, 0, Envio.Download, TipoEnvio.GET, TipoServico.FULLFILMENTS, string.Empty, string.Empty, ex.StackTrace, "Erro ao validar a utilização do MRE: " + ex.Message);
            }

            return false;
        }
    }
}
