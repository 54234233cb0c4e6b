/*
 * Flat holder of product values with only public auto-properties and no logic, so nothing checks
 * or links the values; the code that fills an instance decides what they hold. Several names and
 * types match other classes here, such as PRODUTO, COR_PRODUTO, TAMANHO, GRADE, ID_SKU and
 * CODIGO_BARRA in PRODUTOS_BARRA and the four CUSTO_REPOSICAO slots in PRODUTOS, so those values
 * can be copied across by name without conversion.
 */
using System;

namespace WelroFen.DataAccess
{
    public class LX_LJ_INFO_PRODUTO_Result
    {

        public string   PRODUTO { get; set; }

        public string   DESC_PROD_NF { get; set; }


        public string   UNIDADE { get; set; }


        /// <summary>
        /// VARIA_PRECO_COR and VARIA_PRECO_TAM are plain bool, so an instance that never has them
        /// set reads false, not unknown.
        /// </summary>
        public bool     VARIA_PRECO_COR { get; set; }


        public bool     VARIA_PRECO_TAM { get; set; }


        public decimal? PESO { get; set; }


        public bool     INATIVO { get; set; }


        public string PONTEIRO_PRECO_TAM { get; set; }


        public string COR_PRODUTO { get; set; }


        public string DESC_COR_PRODUTO { get; set; }


        public int? TAMANHO { get; set; }


        public string GRADE { get; set; }


        public string CLASSIF_FISCAL { get; set; }


        public string CLASSIF_REDUZIDA { get; set; }


        public string TRIBUT_ICMS { get; set; }


        public string TRIBUT_ORIGEM { get; set; }


        public decimal? IPI { get; set; }


        public decimal? ALIQUOTA { get; set; }


        public decimal? ISS { get; set; }


        public decimal? PRECO { get; set; }


        public decimal? PRECO_LIQUIDO { get; set; }


        public decimal? LIMITE_DESCONTO { get; set; }


        public decimal? PROMOCAO_DESCONTO { get; set; }


        public DateTime? INICIO_PROMOCAO { get; set; }


        public DateTime? FIM_PROMOCAO { get; set; }


        /// <summary>
        /// Unlike INATIVO, FIM_VENDA is bool? and has three states: true, false, or null when no
        /// value was given.
        /// </summary>
        public bool? FIM_VENDA { get; set; }


        public string PATH_FOTO { get; set; }


        public bool VARIA_CUSTO_TAM { get; set; }


        public decimal? CUSTO_REPOSICAO1 { get; set; }


        public decimal? CUSTO_REPOSICAO2 { get; set; }


        public decimal? CUSTO_REPOSICAO3 { get; set; }


        public decimal? CUSTO_REPOSICAO4 { get; set; }


        /// <summary>
        /// ESTOQUE is a non-nullable int, so an unset value and a real 0 look the same to any
        /// reader.
        /// </summary>
        public int ESTOQUE { get; set; }


        /// <summary>
        /// byte? holds 0 to 255 or null, the same type PRODUTOS uses for INDICADOR_CFOP.
        /// </summary>
        public byte? INDICADOR_CFOP { get; set; }


        public string TRIBUT_ORIGEM_DESCRICAO { get; set; }


        public string DESC_CLASSIFICACAO { get; set; }


        public string DESCRICAO_INDICADOR_CFOP { get; set; }


        public string CONTA_CONTABIL { get; set; }


        public string CONTA_CONTABIL_VENDA { get; set; }


        public string CONTA_CONTABIL_DEV_VENDA { get; set; }


        public bool PERMITE_ENTREGA_FUTURA { get; set; }


        public int? ID_SKU { get; set; }


        public  int? ID_ARTIGO { get; set; }


        public byte? MONTAGEM_KIT { get; set; }


        public bool ARREDONDA { get; set; }


        public string CODIGO_BARRA { get; set; }


        public byte? TIPO_COD_BAR { get; set; }


        /// <summary>
        /// CODIGO_CEST and CODIGO_NCM are two strings here, while PRODUTOS holds a single int?
        /// named ID_CEST_NCM instead.
        /// </summary>
        public string CODIGO_CEST { get; set; }


        public string CODIGO_NCM { get; set; }


    }
}
