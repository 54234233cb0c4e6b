/*
 * Wide flat record for one product, with auto-properties only and no logic, validation or defaults
 * beyond those of the language. Value-type members that are not nullable, such as the many bool
 * flags, read false or 0 when the source leaves them out, while the nullable decimal, int, short,
 * byte and DateTime members keep null apart from zero. Several groups come in numbered sets of
 * four, and many names repeat in LX_LJ_INFO_PRODUTO_Result, PRODUTO_CORES and PRODUTOS_BARRA, so
 * values can be copied by name; SORTIMENTO_COR is the exception, being bool here and decimal? in
 * PRODUTO_CORES.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PRODUTOS
    {
        public string  CODIGO_PRECO { get; set; }


        public string  PRODUTO { get; set; }


        public string  MATERIAL { get; set; }


        public string  PERIODO_PCP { get; set; }


        public string  TABELA_OPERACOES { get; set; }


        /// <summary>
        /// decimal?, so null and 0 stay distinct.
        /// </summary>
        public decimal? FATOR_OPERACOES { get; set; }


        public string  CLASSIF_FISCAL { get; set; }


        public string  TIPO_PRODUTO { get; set; }


        public string  TABELA_MEDIDAS { get; set; }


        public string  DESC_PRODUTO { get; set; }


        public string  GRUPO_PRODUTO { get; set; }


        public string  SUBGRUPO_PRODUTO { get; set; }


        public string  COLECAO { get; set; }


        public string  GRADE { get; set; }


        public string  DESC_PROD_NF { get; set; }


        public string  LINHA { get; set; }


        public string  GRIFFE { get; set; }


        public string  CARTELA { get; set; }


        public string  UNIDADE { get; set; }


        /// <summary>
        /// PESO is decimal? here and in LX_LJ_INFO_PRODUTO_Result, so it copies across directly.
        /// </summary>
        public decimal? PESO { get; set; }


        public bool     REVENDA { get; set; }


        public string  REFER_FABRICANTE { get; set; }


        public string  MODELAGEM { get; set; }


        /// <summary>
        /// bool here, while PRODUTO_CORES uses the same name as decimal?, so the compiler rejects a
        /// direct assignment between the two.
        /// </summary>
        public bool     SORTIMENTO_COR { get; set; }


        public string  FABRICANTE { get; set; }


        public bool     SORTIMENTO_TAMANHO { get; set; }


        public string  OBS { get; set; }


        public bool VARIA_PRECO_COR { get; set; }


        public bool VARIA_PRECO_TAM { get; set; }


        public string  PONTEIRO_PRECO_TAM { get; set; }


        public bool     VARIA_CUSTO_COR { get; set; }


        public bool     PERTENCE_A_CONJUNTO { get; set; }


        public string  TRIBUT_ICMS { get; set; }


        public string  TRIBUT_ORIGEM { get; set; }


        public bool     VARIA_CUSTO_TAM { get; set; }


        /// <summary>
        /// Four CUSTO_REPOSICAO slots with no underscore before the digit, unlike the
        /// PRECO_REPOSICAO_ sets below; each name must be spelled as it stands.
        /// </summary>
        public decimal? CUSTO_REPOSICAO1 { get; set; }


        public decimal? CUSTO_REPOSICAO2 { get; set; }


        public decimal? CUSTO_REPOSICAO3 { get; set; }


        public decimal? CUSTO_REPOSICAO4 { get; set; }


        public DateTime? DATA_REPOSICAO { get; set; }


        public string  ESTILISTA { get; set; }


        public string  MODELISTA { get; set; }


        public int? TAMANHO_BASE { get; set; }


        public int? GIRO_ENTREGA { get; set; }


        public bool INATIVO { get; set; }


        public bool     ENVIA_LOJA_VAREJO { get; set; }


        public bool     ENVIA_LOJA_ATACADO { get; set; }


        public bool     ENVIA_REPRESENTANTE { get; set; }


        public bool     ENVIA_VAREJO_INTERNET { get; set; }


        public bool     ENVIA_ATACADO_INTERNET { get; set; }


        public string  MODELO { get; set; }


        public string  REDE_LOJAS { get; set; }


        public decimal? FABRICANTE_ICMS_ABATER { get; set; }


        public int? FABRICANTE_PRAZO_PGTO { get; set; }


        public decimal? TAXA_JUROS_DEFLACIONAR { get; set; }


        public decimal? TAXAS_IMPOSTOS_APLICAR { get; set; }


        /// <summary>
        /// PRECO_REPOSICAO_1 to _4 and the PRECO_A_VISTA_REPOSICAO_ set each hold one decimal? per
        /// slot; nothing in this class ties a slot to the CUSTO_REPOSICAO slot with the same
        /// number.
        /// </summary>
        public decimal? PRECO_REPOSICAO_1 { get; set; }


        public decimal? PRECO_REPOSICAO_2 { get; set; }


        public decimal? PRECO_REPOSICAO_3 { get; set; }


        public decimal? PRECO_REPOSICAO_4 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_1 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_2 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_3 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_4 { get; set; }


        public decimal? FABRICANTE_FRETE { get; set; }


        /// <summary>
        /// short? holds −32768 to 32767 or null.
        /// </summary>
        public short? DROP_DE_TAMANHOS { get; set; }


        public DateTime? DATA_CADASTRAMENTO { get; set; }


        public string STATUS_PRODUTO { get; set; }


        public int? TIPO_STATUS_PRODUTO { get; set; }


        public DateTime?   DATA_PARA_TRANSFERENCIA  { get; set; }


        public string COD_CATEGORIA { get; set; }


        public string COD_SUBCATEGORIA { get; set; }


        public short? SEXO_TIPO { get; set; }


        public byte? INDICADOR_CFOP { get; set; }


        public int? ID_EXCECAO_GRUPO { get; set; }


        public string  CONTA_CONTABIL { get; set; }


        public string  CONTA_CONTABIL_COMPRA { get; set; }


        public string  CONTA_CONTABIL_VENDA { get; set; }


        public string  CONTA_CONTABIL_DEV_COMPRA { get; set; }


        public string  CONTA_CONTABIL_DEV_VENDA { get; set; }


        public bool PERMITE_ENTREGA_FUTURA { get; set; }


        /// <summary>
        /// byte[] is a reference type, so assigning LX_HASH shares the array rather than copying
        /// it, and a byte changed through one reference shows through the other.
        /// </summary>
        public byte[] LX_HASH { get; set; }


        public bool POSSUI_GTIN { get; set; }


        public int? ID_ARTIGO { get; set; }


        public byte? MONTAGEM_KIT { get; set; }


        /// <summary>
        /// int? here but int in PRODUTOS_BARRA, where an unset status reads 0.
        /// </summary>
        public int? LX_STATUS_REGISTRO { get; set; }


        public bool            ARREDONDA { get; set; }


        /// <summary>
        /// One int? where LX_LJ_INFO_PRODUTO_Result holds CODIGO_CEST and CODIGO_NCM as strings.
        /// </summary>
        public int?            ID_CEST_NCM { get; set; }


        public int?  EMPRESA { get; set; }


        /// <summary>
        /// LARGURA, ALTURA and COMPRIMENTO are separate decimal? values; nothing requires all three
        /// to be set together.
        /// </summary>
        public decimal? LARGURA { get; set; }


        public decimal? ALTURA { get; set; }


        public decimal? COMPRIMENTO { get; set; }


    }
}
