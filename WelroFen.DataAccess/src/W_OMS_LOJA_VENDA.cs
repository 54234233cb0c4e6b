/*
 * Holds one sale record per instance, keyed by names such as CODIGO_FILIAL and TICKET, with
 * totals, cancellation data, loyalty fields and an LX_HASH, and no logic of its own. Most amounts
 * are decimal? and most counts int?, so sums built from them follow C# lifted operators: if any
 * operand is null the result is null. For example, a VALOR_VENDA_BRUTA of 100 plus a null
 * VALOR_TROCA gives null, not 100.
 */
using System;

namespace WelroFen.DataAccess
{
    public class W_OMS_LOJA_VENDA
    {
        public string       CODIGO_FILIAL { get; set; }


        public string       TICKET { get; set; }


        /// <summary>
        /// DATA_VENDA is a non-nullable DateTime and reads DateTime.MinValue until set, while
        /// DATA_DIGITACAO below can be null.
        /// </summary>
        public DateTime     DATA_VENDA { get; set; }


        public string       CODIGO_DESCONTO { get; set; }


        public string       CODIGO_CLIENTE { get; set; }


        public string PERIODO { get; set; }


        public DateTime? DATA_DIGITACAO { get; set; }


        public string VENDEDOR { get; set; }


        public string OPERACAO_VENDA { get; set; }


        public string CODIGO_TAB_PRECO { get; set; }


        public decimal? COMISSAO { get; set; }


        public decimal? DESCONTO { get; set; }


        /// <summary>
        /// Quantities are int?, while QTDE_PONTOS_ACUMULADOS and QTDE_PONTOS_RESGATADOS are
        /// decimal? and can hold fractions.
        /// </summary>
        public int? QTDE_TOTAL { get; set; }


        public decimal? VALOR_TIKET { get; set; }


        public decimal? VALOR_VENDA_BRUTA { get; set; }


        public decimal? VALOR_TROCA { get; set; }


        public int? QTDE_TROCA_TOTAL { get; set; }


        /// <summary>
        /// bool, so it reads false when unset.
        /// </summary>
        public bool TICKET_IMPRESSO { get; set; }


        public string TERMINAL { get; set; }


        public string GERENTE_LOJA { get; set; }


        public string GERENTE_PERIODO { get; set; }


        public string CODIGO_FILIAL_PGTO { get; set; }


        public string TERMINAL_PGTO { get; set; }


        public string LANCAMENTO_CAIXA { get; set; }


        public decimal? VALOR_CANCELADO { get; set; }


        public int? TOTAL_QTDE_CANCELADA { get; set; }


        public DateTime? DATA_HORA_CANCELAMENTO { get; set; }


        public string PERIODO_FECHAMENTO { get; set; }


        public decimal? VALOR_PAGO { get; set; }


        public decimal? FATOR { get; set; }


        public string SUGESTAO_COD_FORMA_PGTO { get; set; }


        public decimal? VALOR_IPI { get; set; }


        public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }


        /// <summary>
        /// short? holds −32768 to 32767 or null, like ID_MOTIVO_DEVOLUCAO.
        /// </summary>
        public short? MOTIVO_CANCELAMENTO { get; set; }


        public int? COD_FIDELIDADE_PROGRAMA { get; set; }


        public decimal? QTDE_PONTOS_ACUMULADOS { get; set; }


        public decimal? QTDE_PONTOS_RESGATADOS { get; set; }


        public int? COD_FIDELIDADE_RESGATE { get; set; }


        public string CPF_CGC_ECF { get; set; }


        public byte[] LX_HASH { get; set; }


        public string NSU_ACUMULO_FIDELIDADE { get; set; }


        public string NSU_RESGATE_FIDELIDADE { get; set; }


        /// <summary>
        /// The HORA_ members are plain strings, not DateTime, so any parsing is left to callers.
        /// </summary>
        public string HORA_ACUMULO_FIDELIDADE { get; set; }


        public string HORA_RESGATE_FIDELIDADE { get; set; }


        public int? ID_ACAO_CAMPANHA { get; set; }


        public decimal? VALOR_FRETE { get; set; }


        public short? ID_MOTIVO_DEVOLUCAO { get; set; }


        public  string TERMINAL_VENDA_SUSPENSA { get; set; }


        public int? COD_PRODUTO_BARRA_LEITURA { get; set; }


        public string ANM_CODIGO_DESC_VALE { get; set; }


        /// <summary>
        /// byte? holds 0 to 255 or null.
        /// </summary>
        public byte? LX_VENDA_ORIGEM { get; set; }

    }
}
