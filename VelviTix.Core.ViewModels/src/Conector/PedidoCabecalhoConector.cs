using System;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoCabecalhoConector
    {
        public string CODIGO_FILIAL_ORIGEM { get; set; }
        public Guid GUID_PEDIDO { get; set; }
        public byte ID_CONECTOR { get; set; }
        public string CODIGO_FILIAL_RETIRADA { get; set; }
        public DateTime? DATA { get; set; }
        public short TIPO_PEDIDO { get; set; }
        public string VENDEDOR { get; set; }
        public string CODIGO_CLIENTE { get; set; }
        public int? QTDE_TOTAL { get; set; }
        public decimal? VALOR_TOTAL { get; set; }
        public decimal? DESCONTO { get; set; }
        public string OPERACAO_VENDA { get; set; }
        public string COD_FORMA_PGTO { get; set; }
        public string CODIGO_TAB_PRECO { get; set; }
        public bool CANCELADO { get; set; }
        public bool ENTREGUE { get; set; }
        public DateTime? PREVISAO_RETORNO { get; set; }
        public bool DIGITACAO_ENCERRADA { get; set; }
        public string CPF_CGC_ECF { get; set; }
        public bool? PF_PJ_ECF { get; set; }
        public bool? NAO_GRAVA_CPF_ECF { get; set; }
        public decimal? FRETE { get; set; }
        public string IDENTIFICACAO_CLIENTE { get; set; }
        public byte? LX_STATUS_PEDIDO { get; set; }
        public string CNPJ_ESTABELECIMENTO { get; set; }
        public string MARCA { get; set; }
        public string CHANNEL_ID { get; set; }
        public byte? LX_PEDIDO_ORIGEM { get; set; }
        public string ID_ENTREGA_ORIGEM { get; set; }
        public string ID_PEDIDO_ORIGEM { get; set; }
        public byte? SITUACAO_OMS { get; set; }
        public byte? TIPO_ENTREGA { get; set; }
        public string TRANSPORTADORA { get; set; }
        public decimal? OUTRAS_DESPESAS_ITENS { get; set; }
        public byte SITUACAO_PROCESSAMENTO { get; set; }
        public int? PEDIDO { get; set; }
        public byte[] LX_HASH { get; set; }
        public string LX_HASH1 { get; set; }
        public string CNPJ_INTERMEDIADOR_TRANSACAO { get; set; }
        public string IDCADINTTRAN_INTERMEDIADOR_TRANSACAO { get; set; }
    }
}
