using System;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoPgtoConector
    {
        public string CODIGO_FILIAL_ORIGEM { get; set; }
        public Guid GUID_PEDIDO { get; set; }
        public string PARCELA { get; set; }
        public string TIPO_PGTO { get; set; }
        public decimal VALOR { get; set; }
        public DateTime VENCIMENTO { get; set; }
        public string NUMERO_TITULO { get; set; }
        public string MOEDA { get; set; }
        public decimal? VALOR_MOEDA { get; set; }
        public string NUMERO_APROVACAO_CARTAO { get; set; }
        public int? PARCELAS_CARTAO { get; set; }
        public decimal? VALOR_CANCELADO { get; set; }
        public decimal? COTACAO { get; set; }
        public decimal? TROCO { get; set; }
        public string CHEQUE_CARTAO { get; set; }
        public decimal? VALOR_TAC { get; set; }
        public byte[] LX_HASH { get; set; }
        public string LX_HASH1 { get; set; }
    }
}
