using System;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoProdutoConector
    {
        public string CODIGO_FILIAL_ORIGEM { get; set; }
        public Guid GUID_PEDIDO { get; set; }
        public int ITEM { get; set; }
        public short ID_VENDEDOR { get; set; }
        public string CODIGO_BARRA { get; set; }
        public string PRODUTO { get; set; }
        public string COR_PRODUTO { get; set; }
        public short? TAMANHO { get; set; }
        public int? QTDE { get; set; }
        public int? QTDE_VENDA { get; set; }
        public int? QTDE_TERCEIRO { get; set; }
        public int? QTDE_DEVOLVIDA { get; set; }
        public decimal? PRECO_LIQUIDO { get; set; }
        public decimal? DESCONTO_ITEM { get; set; }
        public bool CANCELADO { get; set; }
        public DateTime? DATA_INCLUSAO { get; set; }
        public string DESCR_PRODUTO { get; set; }
        public string UNIDADE { get; set; }
        public string SITUACAO_TRIBUTARIA { get; set; }
        public decimal ALIQUOTA { get; set; }
        public byte? DECIMAIS_QTDE { get; set; }
        public byte? DECIMAIS_PREC_UNIT { get; set; }
        public bool? EMBRULHA_PRESENTE { get; set; }
        public string DADOS_ADICIONAIS { get; set; }
        public decimal? OUTRAS_DESPESAS { get; set; }
        public byte[] LX_HASH { get; set; }
        public string LX_HASH1 { get; set; }
        public int? TIPO_BONIFICACAO { get; set; }
    }
}
