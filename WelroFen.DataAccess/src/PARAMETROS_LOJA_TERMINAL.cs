/*
 * Narrows a PARAMETRO value to one CODIGO_FILIAL and TERMINAL pair; it is a plain holder with no
 * logic, and unlike PARAMETROS_LOJA it has no status byte.
 */
using System;

namespace WelroFen.DataAccess
{
    public class PARAMETROS_LOJA_TERMINAL
    {

        public string           PARAMETRO { get; set; }


        public string           CODIGO_FILIAL { get; set; }


        public string           TERMINAL { get; set; }


        public string           VALOR_ATUAL { get; set; }


        /// <summary>
        /// bool, so it reads false when unset.
        /// </summary>
        public bool             PERMITE_ALTERAR_NO_TERMINAL { get; set; }


        public DateTime?        DATA_PARA_TRANSFERENCIA { get; set; }

    }
}
