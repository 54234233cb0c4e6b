/*
 * Holds one setting entry as text values, bool flags and dates, with no logic. PARAMETRO and
 * VALOR_ATUAL also appear in PARAMETROS_LOJA and PARAMETROS_LOJA_TERMINAL, which add CODIGO_FILIAL
 * and then TERMINAL beside the same PARAMETRO string, and all three carry a
 * DATA_PARA_TRANSFERENCIA of type DateTime?.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PARAMETROS
    {

        public string           PARAMETRO { get; set; }

        /// <summary>
        /// Both update dates are non-nullable DateTime, so an unset one reads DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime         PENULT_ATUALIZACAO { get; set; }

        /// <summary>
        /// VALOR_DEFAULT, VALOR_ATUAL and RANGE_VALOR_ATUAL are all strings; any parsing into
        /// numbers or dates happens outside this class.
        /// </summary>
        public string           VALOR_DEFAULT { get; set; }

        public DateTime         ULT_ATUALIZACAO { get; set; }

        public string           VALOR_ATUAL { get; set; }

        public string           DESC_PARAMETRO { get; set; }

        public string           TIPO_DADO { get; set; }

        public string           RANGE_VALOR_ATUAL { get; set; }

        /// <summary>
        /// GLOBAL, POR_USUARIO_OK and every PERMITE_ and ENVIA_ flag below are plain bool values
        /// that default to false.
        /// </summary>
        public  bool            GLOBAL { get; set; }

        public  string          NOTA_PROGRAMADOR { get; set; }

        /// <summary>
        /// int?, so a missing ESCOPO stays null instead of reading 0.
        /// </summary>
        public int?             ESCOPO { get; set; }

        public bool             POR_USUARIO_OK { get; set; }

        public bool             PERMITE_POR_EMPRESA { get; set; }

        public bool             ENVIA_PARA_LOJA { get; set; }

        public bool             PERMITE_POR_LOJA { get; set; }

        public bool             PERMITE_POR_TERMINAL { get; set; }

        public bool             PERMITE_ALTERAR_NA_LOJA { get; set; }

        public bool             PERMITE_ALTERAR_NO_TERMINAL { get; set; }

        public bool             ENVIA_PARA_REPRESENTANTE { get; set; }

        public bool             PERMITE_POR_REPRESENTANTE { get; set; }

        public bool             PERMITE_ALTERAR_NO_REPRESENTANTE { get; set; }

        public DateTime?         DATA_PARA_TRANSFERENCIA { get; set; }


        public string           APLICACAO { get; set; }



}

}
