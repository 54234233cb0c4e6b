/*
 * Flat row shape with one property per field and no constructor or logic. It mixes non-nullable
 * value types, such as PEDIDO, ITEM, ID_VENDEDOR, CANCELADO, ALIQUOTA and the INDICA_ flags, with
 * nullable ones that can carry an absent value. Strings and LX_HASH therefore start null, while
 * non-nullable numbers and flags start at 0 or false.
 */
using System;

namespace VelviTix.Core.ViewModels
{
    public class LojaPedidoProdutoGrade
    {
        public string CODIGO_FILIAL_ORIGEM { get; set; }
        public int PEDIDO { get; set; }
        public int ITEM { get; set; }
        /// <summary>
        /// A short, so values must fit between -32768 and 32767.
        /// </summary>
        public short ID_VENDEDOR { get; set; }
        public string CODIGO_BARRA { get; set; }
        public string PRODUTO { get; set; }
        public string COR_PRODUTO { get; set; }
        public string GRADE { get; set; }
        public short? TAMANHO { get; set; }
        public int? QTDE { get; set; }
        public int? QTDE_VENDA { get; set; }
        public int? QTDE_TERCEIRO { get; set; }
        public int? QTDE_DEVOLVIDA { get; set; }
        public decimal? PRECO_LIQUIDO { get; set; }
        public decimal? DESCONTO_ITEM { get; set; }
        /// <summary>
        /// Non-nullable, so an unset row reads as false, unlike the bool? fields such as
        /// EMBRULHA_PRESENTE and CONFERIDO.
        /// </summary>
        public bool CANCELADO { get; set; }
        public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }
        public bool INDICA_ENTREGA_FUTURA { get; set; }
        public DateTime? DATA_ENTREGA { get; set; }
        public DateTime? DATA_INCLUSAO { get; set; }
        public bool INDICA_ITEM_ECOMMERCE { get; set; }
        public string DESCR_PRODUTO { get; set; }
        public string UNIDADE { get; set; }
        public string SITUACAO_TRIBUTARIA { get; set; }
        public decimal ALIQUOTA { get; set; }
        /// <summary>
        /// byte? fields hold 0 to 255 or null.
        /// </summary>
        public byte? DECIMAIS_QTDE { get; set; }
        public byte? DECIMAIS_PREC_UNIT { get; set; }
        /// <summary>
        /// An array is a reference type, so assigning it shares the same byte array rather than
        /// copying it.
        /// </summary>
        public byte[] LX_HASH { get; set; }
        public bool? EMBRULHA_PRESENTE { get; set; }
        public string B2C_CAMISA_NOME { get; set; }
        public string B2C_CAMISA_NUMERO { get; set; }
        public string B2C_NOME_PERSONALIZACAO { get; set; }
        public string B2C_NUMERO_PERSONALIZACAO { get; set; }
        public decimal? COMPRIMENTO { get; set; }
        public decimal? LARGURA { get; set; }
        public decimal? ESPESSURA { get; set; }
        public int? TIPO_BONIFICACAO { get; set; }
        public string TRACKING { get; set; }
        public bool? CONFERIDO { get; set; }
        public int? QTDE_CONFERIDA { get; set; }
        /// <summary>
        /// byte?, so at most 255.
        /// </summary>
        public byte? SEQ_ENTREGA { get; set; }
        public string DADOS_ADICIONAIS { get; set; }
        public string COMPROVANTE { get; set; }
        public decimal? OUTRAS_DESPESAS { get; set; }
        public int? QTD_TICKET_PRESENTE { get; set; }
        public short? QTDE_EMBALAGEM_PRESENTE { get; set; }
    }
}
