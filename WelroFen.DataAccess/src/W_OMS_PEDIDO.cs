/*
 * Holds one order record per instance, with no logic, mixing lowercase, camelCase and uppercase
 * member names that must be used exactly as written. After the order fields it carries four sets
 * of document data with one shape: an id, a number as int?, then serial number, operation,
 * ELETRONICKEY, AUTORIZATION_PROTOCOL, observation, XML text as a string, and an issued date as
 * DateTime?. The first set uses invoice_ and invoice_nfe_ names, and the others use the
 * DFE_VENDA_, CF_VENDA_ and NFE_DOACAO_ prefixes.
 */
using System;

namespace WelroFen.DataAccess
{
    public class W_OMS_PEDIDO
    {

        /// <summary>
        /// long? here, while OMS_CHANGE_TRACKING keeps SYS_CHANGE_VERSION as a non-nullable long,
        /// so copying there must deal with null; casting a null value throws
        /// InvalidOperationException.
        /// </summary>
        public long? SYS_CHANGE_VERSION { get; set; }


        public string CODIGO_FILIAL { get; set; }


        public string	id { get; set; }


        public string	orderid { get; set; }


        public string	chanelId { get; set; }


        public string	clientId { get; set; }


        public	string	status { get; set; }


        /// <summary>
        /// processedAt is a non-nullable DateTime and reads DateTime.MinValue when unset.
        /// </summary>
        public	DateTime	processedAt	{ get; set; }


        public	string	operator_id	{ get; set; }


        public	string	operator_name	{ get; set; }


        public	string	invoice_id	{ get; set; }


        public	int?	invoice_number	{ get; set; }


        public	string	invoice_nfe_serialNumber	{ get; set; }


        public	string	invoice_nfe_operation	{ get; set; }


        public	string	invoice_nfe_eletronickey	{ get; set; }


        public	string	invoice_nfe_autorization_protocol	{ get; set; }


        public	string	invoice_nfe_observation	{ get; set; }


        public	string	saleTicket	{ get; set; }


        public	int?	TIPO_ENTREGA	{ get; set; }


        /// <summary>
        /// PEDIDO is a non-nullable int here and reads 0 when unset, while OMS_CHANGE_TRACKING
        /// holds PEDIDO as int?.
        /// </summary>
        public	int	PEDIDO	{ get; set; }


        public	string	BackOfficeId	{ get; set; }


        public	decimal?	VALOR_TOTAL	{ get; set; }


        public	decimal?	VALOR_CANCELADO	{ get; set; }


        public	int?	LX_PEDIDO_ORIGEM	{ get; set; }


        public	int?	SITUACAO_OMS	{ get; set; }


        public	DateTime?	invoice_nfe_issuedAt { get; set; }


        public	decimal?	FRETE	{ get; set; }


        public	decimal?	OUTRAS_DESPESAS_ITENS	{ get; set; }


        /// <summary>
        /// Holds the XML of the first document set as one string; it sits apart from the other
        /// invoice_ members, and INVOICE_TYPE next to it has no counterpart in the later sets.
        /// </summary>
        public	string	INVOICE_XML	{ get; set; }


        public string	INVOICE_TYPE	{ get; set; }


        public string	DFE_VENDA_ID	{ get; set; }


        public int?	DFE_VENDA_NUMBER	{ get; set; }


        public	string	DFE_VENDA_SERIALNUMBER	{ get; set; }


        public string	DFE_VENDA_OPERATION	{ get; set; }


        public	string	DFE_VENDA_ELETRONICKEY	{ get; set; }


        public	string	DFE_VENDA_AUTORIZATION_PROTOCOL	{get; set; }


        public	string	DFE_VENDA_OBSERVATION	{ get; set; }


        public string	DFE_VENDA_INVOICE_XML	{ get; set; }


        /// <summary>
        /// Each set's ISSUEDAT is DateTime?, so a missing date stays null instead of reading
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? DFE_VENDA_ISSUEDAT { get; set; }

        public string CF_VENDA_ID	{ get; set; }


        public int? CF_VENDA_NUMBER	{ get; set; }


        public string	CF_VENDA_SERIALNUMBER	{ get; set; }


        public	string	CF_VENDA_OPERATION	{ get; set; }


        public string	CF_VENDA_ELETRONICKEY	{ get; set; }


        public string	CF_VENDA_AUTORIZATION_PROTOCOL	{ get; set; }


        public string	CF_VENDA_OBSERVATION	{ get; set; }


        public	string	CF_VENDA_INVOICE_XML { get; set; }


        public DateTime?	CF_VENDA_ISSUEDAT { get; set; }


        public string	NFE_DOACAO_ID { get; set; }


        public int?	NFE_DOACAO_NUMBER { get; set; }


        public string	NFE_DOACAO_SERIALNUMBER { get; set; }


        public string	NFE_DOACAO_OPERATION	{ get; set; }


        public string NFE_DOACAO_ELETRONICKEY	{ get; set; }


        public string NFE_DOACAO_AUTORIZATION_PROTOCOL { get; set; }


        public string NFE_DOACAO_OBSERVATION { get; set; }


        public string NFE_DOACAO_INVOICE_XML { get; set; }


        public DateTime? NFE_DOACAO_ISSUEDAT { get; set; }

    }
}
