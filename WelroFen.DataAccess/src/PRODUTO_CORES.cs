/*
 * Holds one PRODUTO and COR_PRODUTO pair per instance, with descriptions, dates and the same
 * numbered cost and price slots as PRODUTOS, and no logic. It ends with the same
 * LX_STATUS_REGISTRO and LX_HASH pair that PRODUTOS carries, so those copy across with no
 * conversion.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PRODUTO_CORES
    {

        public string  PRODUTO { get; set; }


        public string  COR_PRODUTO { get; set; }


        public string  DESC_COR_PRODUTO { get; set; }


        /// <summary>
        /// decimal? here while PRODUTOS has SORTIMENTO_COR as bool, so neither can be assigned to
        /// the other without a conversion.
        /// </summary>
        public decimal? SORTIMENTO_COR { get; set; }


        public bool            COR_SORTIDA { get; set; }


        public string  STATUS_VENDA_ATUAL { get; set; }


        /// <summary>
        /// INICIO_VENDAS and FIM_VENDAS are independent DateTime? values; nothing here checks that
        /// one comes before the other.
        /// </summary>
        public DateTime? INICIO_VENDAS { get; set; }


        public DateTime? FIM_VENDAS { get; set; }


        public string  COR_FABRICANTE { get; set; }


        public string  TIPO_LAVAGEM_TINTURARIA { get; set; }


        public bool            TINTURARIA_LAVAGEM { get; set; }


        public string  COR { get; set; }


        public string  MATERIAL { get; set; }


        public string  COR_MATERIAL { get; set; }


        public string  ETIQUETA { get; set; }


        public string  VARIANTE_TAMANHO { get; set; }


        public decimal? CUSTO_REPOSICAO1 { get; set; }


        public decimal? CUSTO_REPOSICAO2 { get; set; }


        public decimal? CUSTO_REPOSICAO3 { get; set; }


        public decimal? CUSTO_REPOSICAO4 { get; set; }


        /// <summary>
        /// int?, so a missing SIMILAR stays null rather than 0.
        /// </summary>
        public int? SIMILAR { get; set; }


        public decimal? PRECO_REPOSICAO_1 { get; set; }


        public decimal? PRECO_REPOSICAO_2 { get; set; }


        public decimal? PRECO_REPOSICAO_3 { get; set; }


        public decimal? PRECO_REPOSICAO_4 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_1 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_2 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_3 { get; set; }


        public decimal? PRECO_A_VISTA_REPOSICAO_4 { get; set; }


        public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }


        public string CLASSIF_FISCAL { get; set; }


        public string TRIBUT_ORIGEM { get; set; }


        public int? LX_STATUS_REGISTRO { get; set; }


        /// <summary>
        /// An array reference, shared on assignment and not copied.
        /// </summary>
        public byte[] LX_HASH { get; set; }
    }
}
