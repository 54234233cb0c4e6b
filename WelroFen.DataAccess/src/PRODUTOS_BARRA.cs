/*
 * Ties a CODIGO_BARRA string to PRODUTO, COR_PRODUTO, TAMANHO, GRADE and ID_SKU; it is a plain
 * holder with no logic.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PRODUTOS_BARRA
    {
        public string CODIGO_BARRA { get; set; }


        public string PRODUTO { get; set; }


        public string COR_PRODUTO { get; set; }


        public int? TAMANHO { get; set; }


        public string GRADE { get; set; }


        public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }


        public byte[] LX_HASH { get; set; }


        public byte? TIPO_COD_BAR { get; set; }


        public int? ID_SKU { get; set; }


        public bool INATIVO { get; set; }


        /// <summary>
        /// Non-nullable int, so it reads 0 when unset, unlike the int? of the same name in
        /// PRODUTOS.
        /// </summary>
        public int LX_STATUS_REGISTRO { get; set; }


    }
}
