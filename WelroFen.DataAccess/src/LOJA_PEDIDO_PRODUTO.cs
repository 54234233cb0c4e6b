namespace WelroFen.DataAccess;

using System;

public class LOJA_PEDIDO_PRODUTO
{
    public string CODIGO_FILIAL_ORIGEM { get; set; }
    public int PEDIDO { get; set; }
    public int ITEM { get; set; }
    public short ID_VENDEDOR { get; set; }
    public string CODIGO_BARRA { get; set; }
    public string PRODUTO { get; set; }
    public string COR_PRODUTO { get; set; }
    public Nullable<short> TAMANHO { get; set; }
    public Nullable<int> QTDE { get; set; }
    public Nullable<int> QTDE_VENDA { get; set; }
    public Nullable<int> QTDE_TERCEIRO { get; set; }
    public Nullable<int> QTDE_DEVOLVIDA { get; set; }
    public Nullable<decimal> PRECO_LIQUIDO { get; set; }
    public Nullable<decimal> DESCONTO_ITEM { get; set; }
    public bool CANCELADO { get; set; }
    public Nullable<System.DateTime> DATA_PARA_TRANSFERENCIA { get; set; }
    public bool INDICA_ENTREGA_FUTURA { get; set; }
    public Nullable<System.DateTime> DATA_ENTREGA { get; set; }
    public Nullable<System.DateTime> DATA_INCLUSAO { get; set; }
    public bool INDICA_ITEM_ECOMMERCE { get; set; }
    public string DESCR_PRODUTO { get; set; }
    public string UNIDADE { get; set; }
    public string SITUACAO_TRIBUTARIA { get; set; }
    public decimal ALIQUOTA { get; set; }
    public Nullable<byte> DECIMAIS_QTDE { get; set; }
    public Nullable<byte> DECIMAIS_PREC_UNIT { get; set; }
    public byte[] LX_HASH { get; set; }
    public Nullable<bool> EMBRULHA_PRESENTE { get; set; }
    public string B2C_CAMISA_NOME { get; set; }
    public string B2C_CAMISA_NUMERO { get; set; }
    public string B2C_NOME_PERSONALIZACAO { get; set; }
    public string B2C_NUMERO_PERSONALIZACAO { get; set; }
    public Nullable<decimal> COMPRIMENTO { get; set; }
    public Nullable<decimal> LARGURA { get; set; }
    public Nullable<decimal> ESPESSURA { get; set; }
    public Nullable<int> TIPO_BONIFICACAO { get; set; }
    public string TRACKING { get; set; }
    public Nullable<bool> CONFERIDO { get; set; }
    public Nullable<int> QTDE_CONFERIDA { get; set; }
    public Nullable<byte> SEQ_ENTREGA { get; set; }
    public string DADOS_ADICIONAIS { get; set; }
    public string COMPROVANTE { get; set; }
    public Nullable<decimal> OUTRAS_DESPESAS { get; set; }
    public Nullable<int> QTD_TICKET_PRESENTE { get; set; }
    public Nullable<short> QTDE_EMBALAGEM_PRESENTE { get; set; }

    public LOJA_PEDIDO_PRODUTO ShallowCopy()
    {
        return (LOJA_PEDIDO_PRODUTO)MemberwiseClone();
    }
}
