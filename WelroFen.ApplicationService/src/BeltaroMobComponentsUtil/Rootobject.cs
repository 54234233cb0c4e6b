/*
 * Holds one customer record as plain auto-properties with no logic: address, contact numbers,
 * registration and birth dates, loyalty points, discount limits, blocking flags, and list and JSON
 * fields.
 */
using System;
using System.Data.SqlClient;
using WelroFen.DataAccess;
using log4net;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class Rootobject
    {

        public string Bairro { get; set; }
        /// <summary>
        /// Properties typed object accept any value, so a reader must cast or inspect them before
        /// use.
        /// </summary>
        public object CartaoFidelidade { get; set; }
        public string Celular { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public bool ClienteBloqueado { get; set; }
        public string CnpjCpf { get; set; }
        public object CodBandeiraRede { get; set; }
        public object CodFilial { get; set; }
        public string CodigoPfj { get; set; }
        public object CodLoja { get; set; }
        public string Complemento { get; set; }
        public object CpfOperCaixa { get; set; }
        /// <summary>
        /// DateTime properties cannot be null; when never set they keep DateTime.MinValue, which is
        /// what a reader sees for a missing date.
        /// </summary>
        public DateTime DataCadastro { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Ddd { get; set; }
        public string DddCelular { get; set; }
        /// <summary>
        /// Int properties start at zero when unset, so a zero cannot be told apart from a value
        /// that was never assigned.
        /// </summary>
        public int DescontoVenda { get; set; }
        public string Email { get; set; }
        public object ErrorInfo { get; set; }
        public string Filial { get; set; }
        public int IdBandeiraRede { get; set; }
        public object IdCrmPfj { get; set; }
        public bool IndicaLoyalty { get; set; }
        /// <summary>
        /// JsonCliente accepts any object, while UnicoJsonCliente below holds text; the two are
        /// separate, and setting one does not change the other.
        /// </summary>
        public object JsonCliente { get; set; }
        public string UnicoJsonCliente { get; set; }

        public string Logradouro { get; set; }
        public object Loja { get; set; }
        public string LxSexo { get; set; }
        public string NomeCliente { get; set; }
        public string Numero { get; set; }
        public string Obs { get; set; }
        public string Pais { get; set; }
        public bool PermiteAlterarNaLoja { get; set; }
        public bool PfPj { get; set; }
        public int PontosMaximos { get; set; }
        public object RgIe { get; set; }
        public int SaldoPontos { get; set; }
        public string Telefone { get; set; }
        public object LxTipoLogradouro { get; set; }
        public string TipoLogradouro { get; set; }
        public object TipoTelefone { get; set; }
        public string TipoVarejo { get; set; }
        public string Uf { get; set; }
        public DateTime UltimaCompra { get; set; }
        public int VlrMaximoDesconto { get; set; }
        public object VlrMultiplicidade { get; set; }
        public int VlrParidadeResgate { get; set; }
        public object VlrPercentualMaximoDesconto { get; set; }
        /// <summary>
        /// Both arrays stay null, not empty, until assigned.
        /// </summary>
        public object[] ClienteEnderecoList { get; set; }
        public object[] FidelidadePontosList { get; set; }
    }
}
