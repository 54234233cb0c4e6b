/*
 * Plain record of one tracked change per instance, with no behaviour; SYS_CHANGE_VERSION, ORDERID,
 * STATUS, PEDIDO and SITUACAO_OMS have counterparts in W_OMS_PEDIDO that differ in casing or
 * nullability.
 */
using System;

namespace WelroFen.DataAccess
{
    public class OMS_CHANGE_TRACKING
    {
        /// <summary>
        /// short caps ID at 32767.
        /// </summary>
        public short        ID { get; set; }

        /// <summary>
        /// long here but long? in W_OMS_PEDIDO; casting a null long? to long throws
        /// InvalidOperationException.
        /// </summary>
        public long         SYS_CHANGE_VERSION { get; set; }

        public string       ORDERID { get; set; }

        public string       CHANELID { get; set; }

        public string       OPERATOR_ID { get; set; }

        public string       STATUS { get; set; }

        public string       CLIENTID { get; set; }

        public DateTime     PROCESSEDAT { get; set; }

        public string       ID_FULFILLMENT { get; set; }

        public int?         PEDIDO { get; set; }

        public int?         SITUACAO_OMS { get; set; }




    }
}
