// Stands in for the external request module (Beltaro.ModuloRequisicaoExterna): holds the order and connection it is handed and numbers no pre-sale, so callers use their own DAV sequence.
using System.Data.SqlClient;
using Beltaro.ModuloRequisicaoExterna.Model;

namespace Beltaro.ModuloRequisicaoExterna
{
    public class Result
    {
        private readonly bool sucesso;

        public Result(bool sucesso)
        {
            this.sucesso = sucesso;
        }

        public string CodigoRetorno => string.Empty;

        public string GetSteps() => string.Empty;

        public bool Sucesso() => sucesso;

        public bool setSucesso() => sucesso;

        public void setMensagemRetorno() { }

        public void setDescricaoRetorno() { }

        public void setStatusRetorno() { }
    }
}

namespace Beltaro.ModuloRequisicaoExterna.Model
{
    public class ParametersNew
    {
        public string CodigoFilial { get; set; }
        public int NumeroPedido { get; set; }
        public decimal RefCredito { get; set; }
        public decimal ValorRE { get; set; }
        public string CanalOrigem { get; set; }
        public string TipoPedido { get; set; }
    }

    public class ConnectionNew
    {
        public SqlConnection Conexao { get; set; }

        public ConnectionNew SetConnection(SqlConnection conexao)
        {
            Conexao = conexao;
            return this;
        }
    }
}

namespace Beltaro.ModuloRequisicaoExterna.Util
{
    public class Processa
    {
        private ParametersNew parametros;
        private ConnectionNew conexao;

        public Processa SetParameters(ParametersNew parametros)
        {
            this.parametros = parametros;
            return this;
        }

        public Processa Connection(ConnectionNew conexao)
        {
            this.conexao = conexao;
            return this;
        }

        public Result ProcessaPedidoViaMre() => new Result(false);

        public Result AtualizaPedidoViaMre() => new Result(parametros?.NumeroPedido > 0 && conexao?.Conexao != null);
    }

    public class ProcessarPedidos
    {
        private readonly Processa processa = new Processa();

        public void ConfigurarDados(ParametersNew parametros) => processa.SetParameters(parametros);

        public void ConfigurarConnection(ConnectionNew conexao) => processa.Connection(conexao);

        public Result ProcessarPedido() => processa.ProcessaPedidoViaMre();

        public Result AtualizarPedido() => processa.AtualizaPedidoViaMre();
    }
}
