/*
 * Holds the value of one PARAMETRO for one CODIGO_FILIAL, as a plain holder with no logic.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PARAMETROS_LOJA
    {
        public string           PARAMETRO { get; set; }

        public string           CODIGO_FILIAL { get; set; }

        public string           VALOR_ATUAL { get; set; }


        public bool             PERMITE_ALTERAR_NA_LOJA { get; set; }

        public DateTime?        DATA_PARA_TRANSFERENCIA { get; set; }

        /// <summary>
        /// Non-nullable byte, so it reads 0 until it is set.
        /// </summary>
        public byte             LX_STATUS_PARAMETRO { get; set; }
    }
}
