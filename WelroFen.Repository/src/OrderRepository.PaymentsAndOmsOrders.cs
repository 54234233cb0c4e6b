/*
 * Looks up store data for orders coming from an order management system (OMS): country names,
 * payment-type mappings, pending pickup orders, whether a sale's fiscal documents allow
 * cancellation, card acquirer CNPJs, reservations, transaction intermediaries and raw order rows.
 * Each public method opens its own SqlConnection or Entity Framework context and disposes it
 * before returning, so no database state is shared between calls. Store parameters read through
 * Util decide which orders are listed, which payment codes are added and which intermediary query
 * runs. GetListPaymentTypes and GetPaymentType work as a pair: the first builds the ordered
 * mapping list, the second resolves a payment character through it.
 */
using VelviTix.Core.ViewModels.Order;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static WelroFen.Repository.Utils.Util;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;

namespace WelroFen.Repository
{
    public partial class OrderRepository
    {
        /// <summary>
        /// Resolves a country name from a code. Five codes map directly; any other code is matched
        /// by prefix against the country table. sigla must not be null, since Equals and ToUpper
        /// are called on it.
        /// </summary>
        public string GetNomePais(string sigla)
        {
            string nomePais = string.Empty;

            if (string.IsNullOrEmpty(nomePais))
            {
                if (sigla.Equals("BR"))
                {
                    nomePais = "BRASIL";
                }
                else if (sigla.Equals("AR"))
                {
                    nomePais = "ARGENTINA";
                }
                else if (sigla.Equals("CL"))
                {
                    nomePais = "CHILE";
                }
                else if (sigla.Equals("PAR"))
                {
                    nomePais = "PARAGUAI";
                }
                else if (sigla.Equals("UY"))
                {
                    nomePais = "URUGUAI";
                }
            }

            // Fallback for codes outside the fixed set: for a code such as "PE", every trimmed
            // DESC_PAIS starting with "PE" matches. The loop has no break, and the rows are
            // ordered by name, so the alphabetically last match wins. With no match the empty
            // string is returned.
            if (string.IsNullOrEmpty(nomePais))
            {
                DataTable dataTable = new DataTable();

                string sql = $@"SELECT LTRIM(RTRIM(DESC_PAIS)) AS DESC_PAIS FROM LCF_LX_PAIS ORDER BY DESC_PAIS;";

                using (SqlConnection cn = new SqlConnection(this.ConnectionString))
                {
                    cn.Open();

                    using (SqlDataAdapter da = new SqlDataAdapter(sql, cn))
                    {
                        da.Fill(dataTable);
                    }
                }

                foreach (DataRow dr in dataTable.Rows)
                {
                    // Only the code is upper-cased and StartsWith is case-sensitive, so country
                    // names stored in lower case never match.
                    if (dr["DESC_PAIS"].ToString().StartsWith(sigla.ToUpper()))
                    {
                        nomePais = dr["DESC_PAIS"].ToString().Trim();
                    }
                }
            }

            return nomePais;
        }


        #region Classes Internas

        /// <summary>
        /// One mapping from a payment character to an OMS payment type name. Padrao is 1 for
        /// built-in entries and 0 for entries added from the store parameter.
        /// </summary>
        internal class PaymentType
        {
            public int Id { get; set; }
            public string PgtoCaracter { get; set; }
            public string PgtoOMS { get; set; }
            public int Padrao { get; set; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts from the built-in list, then appends pairs from the OMS_SHW_TIPOS_PAGAMENTOS
        /// store parameter. The parameter holds "code=TYPE" items separated by '|'.
        /// </summary>
        private List<PaymentType> GetListPaymentTypes(string codigoFilial)
        {
            var LST_PGTO = new List<PaymentType>() {
                    new PaymentType(){Id = 1, PgtoCaracter = "I", PgtoOMS = "CREDIT_CARD", Padrao = 1},
                    new PaymentType(){Id = 2, PgtoCaracter = "A", PgtoOMS = "CREDIT_CARD", Padrao = 1},
                    new PaymentType(){Id = 3, PgtoCaracter = "K", PgtoOMS = "DEBIT_CARD", Padrao = 1},
                    new PaymentType(){Id = 4, PgtoCaracter = "E", PgtoOMS = "DEBIT_CARD", Padrao = 1},
                    new PaymentType(){Id = 5, PgtoCaracter = "D", PgtoOMS = "CASH", Padrao = 1},
                    new PaymentType(){Id = 6, PgtoCaracter = "C", PgtoOMS = "CHECK", Padrao = 1},
                    new PaymentType(){Id = 7, PgtoCaracter = "P", PgtoOMS = "CHECK", Padrao = 1},
                    new PaymentType(){Id = 8, PgtoCaracter = "V", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1},
                    new PaymentType(){Id = 9, PgtoCaracter = ">", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1},
                    new PaymentType(){Id = 10, PgtoCaracter = "@", PgtoOMS = "CUSTOMER_CREDIT", Padrao = 1},
                    new PaymentType(){Id = 10, PgtoCaracter = "$", PgtoOMS = "BOLETO", Padrao = 1}
                };

            var paymentTypes = util.DbGetFxParametroLojaValue("OMS_SHW_TIPOS_PAGAMENTOS", codigoFilial, "");

            if (!string.IsNullOrEmpty(paymentTypes))
            {
                var listTypes = paymentTypes.Split('|');

                for (int i = 0; i <= listTypes.Length - 1; i++)
                {
                    // Items without '=' or with an empty side, such as "Q" or "Q=", are skipped.
                    // For "A=B=C" only A and B are used.
                    string[] parPartes = listTypes[i].Split('=');

                    if (parPartes.Length > 1 && !string.IsNullOrEmpty(parPartes[0]) && !string.IsNullOrEmpty(parPartes[1]))
                    {
                        // Ids continue after the current count, so the first added entry gets Id
                        // 12, following the eleven built-in entries.
                        LST_PGTO.Add(new PaymentType { Id = LST_PGTO.Count + 1, PgtoCaracter = parPartes[0], PgtoOMS = parPartes[1], Padrao = 0 });
                    }
                }
            }

            // Sorting by Padrao ascending puts parameter entries ahead of built-in ones. For
            // example, a parameter item "I=PIX" sorts before the built-in I/CREDIT_CARD entry, so
            // GetPaymentType returns "PIX" for "I".
            return LST_PGTO.OrderBy(p => p.Padrao).ThenBy(p => p.PgtoCaracter).ToList();
        }

        /// <summary>
        /// Returns the OMS type of the first entry whose character matches exactly, with case and
        /// culture ignored only as InvariantCulture allows. With the list from GetListPaymentTypes,
        /// parameter entries therefore override built-in ones. An unknown character yields "".
        /// </summary>
        private string GetPaymentType(List<PaymentType> ListPayments, string PgtoCaracter)
        {
            var paymentType = ListPayments.Find(x => string.Equals(x.PgtoCaracter, PgtoCaracter, StringComparison.InvariantCulture));

            if (paymentType == null)
            {
                return "";
            }

            return paymentType.PgtoOMS;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Lists orders awaiting OMS processing whose pickup store is codigoLoja, ordered by order
        /// number. The two auto-billing flags come from store parameters keyed by NomeFilial.
        /// </summary>
        public List<LOJA_PEDIDO> GetListOrderOMS(string codigoLoja, string terminal)
        {
            Util util = new Util();
            string flagFatAutomaticoShip       = util.DbGetFxParametroLojaValue("OMS_FAT_AUT_SHIP", NomeFilial, "");
            string flagFatAutomaticoRetirada   = util.DbGetFxParametroLojaValue("OMS_FAT_AUT_PICKUP", NomeFilial, "");

            List<LOJA_PEDIDO> ListOrder = new List<LOJA_PEDIDO>();

            using (var db = new WelroFenDBEntities())
            {
                // Orders already present in LOG_PEDIDO_OMS are excluded. The flag block selects
                // delivery types: both flags on allows types 1 to 4, only the ship flag allows 3
                // and 4, and only the pickup flag allows 2. With both flags off, no rows are
                // returned. An unset parameter is sent as '', which SQL Server converts to 0,
                // meaning off.
                var sql = @"
                    SELECT 
                        A.*
                    FROM
                        LOJA_PEDIDO A 
                        LEFT JOIN CADASTRO_CLI_FOR B      ON B.NOME_CLIFOR = @nomeFilial
                        LEFT JOIN CLIENTES_VAREJO C       ON C.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                        LEFT JOIN LOJA_PEDIDO_ENTREGA D   ON D.PEDIDO = A.PEDIDO AND D.CODIGO_FILIAL_ORIGEM = A.CODIGO_FILIAL_ORIGEM
                        LEFT JOIN CLIENTE_VAR_ENDERECOS E ON E.ITEM_ENDERECO = D.ITEM_ENDERECO AND E.CODIGO_CLIENTE = A.CODIGO_CLIENTE
                    WHERE 
                        A.LX_PEDIDO_ORIGEM = 4
                        AND A.ENTREGUE = 0 
                        AND A.CANCELADO = 0 
                        AND A.SITUACAO_OMS = 1
                        AND A.DIGITACAO_ENCERRADA = 1
                        AND A.LX_TIPO_PRE_VENDA IN (1, 2)
                        AND A.CODIGO_FILIAL_RETIRADA = @codigoLoja
                        AND A.PEDIDO NOT IN (SELECT DISTINCT PEDIDO FROM LOG_PEDIDO_OMS)
                        AND (
                            ( CONVERT(INT, @flagShip) <> '0' AND CONVERT(INT, @flagRetirada) <> '0' AND A.TIPO_ENTREGA IN (1, 2, 3, 4) )
                            OR 
                            ( CONVERT(INT, @flagShip) <> '0' AND A.TIPO_ENTREGA IN (3, 4) )
                            OR 
                            ( CONVERT(INT, @flagRetirada) <> '0' AND A.TIPO_ENTREGA = 2)
                        )
                    ORDER
                        BY A.PEDIDO ";

                ListOrder = db.Database.SqlQuery<LOJA_PEDIDO>(sql,
                    new SqlParameter("@codigoLoja", codigoLoja ?? string.Empty),
                    new SqlParameter("@nomeFilial", NomeFilial ?? string.Empty),
                    new SqlParameter("@flagShip", flagFatAutomaticoShip ?? string.Empty),
                    new SqlParameter("@flagRetirada", flagFatAutomaticoRetirada ?? string.Empty)).ToList();
            }

            return ListOrder;
        }

        /// <summary>
        /// Returns false when any fiscal document tied to the order through its sale payments
        /// blocks cancellation. When no documents are found, it returns true.
        /// </summary>
        public bool ValidaCancelarVenda(string pedido)
        {
            bool permiteCancelar = true;

            // The first branch reads documents from LOJA_NOTA_FISCAL and the second from
            // LOJA_CF_SAT. Both reach the order through LOJA_VENDA_PGTO, LOJA_VENDA and
            // LOJA_PEDIDO_VENDA, and they align their columns so that one loop can check every
            // row.
            string sql = " SELECT DISTINCT F.PEDIDO, A.NF_NUMERO AS NUM_DOC, A.SERIE_NF AS SERIE_DOC,  A.STATUS_NFE, A.TIPO_EMISSAO_NFE, C.NUMERO_MODELO_FISCAL, convert(uniqueidentifier, NULL) AS GUID_VENDA_SAT  FROM LOJA_NOTA_FISCAL A   INNER JOIN SERIES_NF B ON A.SERIE_NF = B.SERIE_NF   INNER JOIN CTB_ESPECIE_SERIE C ON B.ESPECIE_SERIE = C.ESPECIE_SERIE   inner join LOJA_VENDA_PGTO D ON A.CODIGO_FILIAL = D.CODIGO_FILIAL AND A.SERIE_NF = D.SERIE_NF_SAIDA AND A.NF_NUMERO = D.NUMERO_FISCAL_VENDA  INNER JOIN LOJA_VENDA E ON D.CODIGO_FILIAL = E.CODIGO_FILIAL AND D.LANCAMENTO_CAIXA = E.LANCAMENTO_CAIXA AND D.TERMINAL = E.TERMINAL  INNER JOIN LOJA_PEDIDO_VENDA F ON E.CODIGO_FILIAL = F.CODIGO_FILIAL AND E.TICKET = F.TICKET AND E.DATA_VENDA = F.DATA_VENDA  WHERE F.PEDIDO = @pedido  UNION ALL  select DISTINCT F.PEDIDO, CONVERT(VARCHAR(10), A.CF_NUMERO) AS NUM_DOC, A.SERIE_NF AS SERIE_DOC, A.STATUS_CFE AS STATUS_NFE, 0 AS TIPO_EMISSAO_NFE, C.NUMERO_MODELO_FISCAL,    A.GUID_VENDA_SAT  FROM LOJA_CF_SAT A  INNER JOIN SERIES_NF B ON A.SERIE_NF = B.SERIE_NF  INNER JOIN CTB_ESPECIE_SERIE C ON B.ESPECIE_SERIE = C.ESPECIE_SERIE  inner join LOJA_VENDA_PGTO D ON A.CODIGO_FILIAL = D.CODIGO_FILIAL AND A.SERIE_NF = D.SERIE_NF_SAIDA AND A.GUID_VENDA_SAT = D.GUID_VENDA_SAT  INNER JOIN LOJA_VENDA E ON D.CODIGO_FILIAL = E.CODIGO_FILIAL AND D.LANCAMENTO_CAIXA = E.LANCAMENTO_CAIXA AND D.TERMINAL = E.TERMINAL  INNER JOIN LOJA_PEDIDO_VENDA F ON E.CODIGO_FILIAL = F.CODIGO_FILIAL AND E.TICKET = F.TICKET AND E.DATA_VENDA = F.DATA_VENDA  WHERE F.PEDIDO = @pedido ";

            // The connection string comes from a repository built with an empty connection string,
            // not from this instance.
            OrderRepository pedEnt = new OrderRepository("");

            DataTable ConsultaVenda = new DataTable();

            using (SqlConnection cn = new SqlConnection(pedEnt.ConnectionString))
            {
                cn.Open();

                using (SqlDataAdapter da = new SqlDataAdapter(sql, cn))
                {
                    da.SelectCommand.Parameters.AddWithValue("@pedido", pedido ?? string.Empty);
                    da.Fill(ConsultaVenda);
                }
            }

            // A row blocks cancellation when it is model 65 with status 5, model 65 with emission
            // type 9, or model 59 with status 5 or higher. For example, model 59 with status 7
            // blocks. Rows matching none of these cases leave the result unchanged. A model 59 row
            // whose status is not numeric throws.
            foreach (DataRow dr in ConsultaVenda.Rows)
            {
                if (dr["NUMERO_MODELO_FISCAL"].ToString() == "65" && dr["STATUS_NFE"].ToString() == "5")
                {
                    permiteCancelar = false;
                }
                else if (dr["NUMERO_MODELO_FISCAL"].ToString() == "65" && dr["TIPO_EMISSAO_NFE"].ToString() == "9")
                {
                    permiteCancelar = false;
                }
                else if (dr["NUMERO_MODELO_FISCAL"].ToString() == "59" && Convert.ToInt32(dr["STATUS_NFE"].ToString()) >= 5)
                {
                    permiteCancelar = false;
                }
            }

            return permiteCancelar;
        }

        /// <summary>
        /// Returns the trimmed CNPJ_CREDENCIADORA of the first active acquirer with the trimmed
        /// code. A null or empty code skips the query and returns "".
        /// </summary>
        public string GetCnpjCredenciadora(string COD_CREDENCIADORA)
        {
            string CnpjCredenciadora = string.Empty;

            if (!string.IsNullOrEmpty(COD_CREDENCIADORA))
            {
                DataTable dataTable = new DataTable();

                string sql = @"select top 1 * from CREDENCIADORA_CARTAO where COD_CREDENCIADORA = @codCredenciadora and inativo = 0;";

                using (SqlConnection cn = new SqlConnection(this.ConnectionString))
                {
                    cn.Open();

                    using (SqlDataAdapter da = new SqlDataAdapter(sql, cn))
                    {
                        da.SelectCommand.Parameters.AddWithValue("@codCredenciadora", COD_CREDENCIADORA.Trim());
                        da.Fill(dataTable);
                    }
                }

                foreach (DataRow dr in dataTable.Rows)
                {
                    CnpjCredenciadora = dr["CNPJ_CREDENCIADORA"].ToString().Trim();
                }
            }

            return CnpjCredenciadora;
        }

        /// <summary>
        /// Returns true only when an active (STATUS = 1) reservation row exists for this store,
        /// order number and origin order id. An empty connection string returns false without
        /// querying.
        /// </summary>
        public bool GetOMSReserva(int pedido, string codigoLoja, string orderId)
        {
            DataTable dataTable = new DataTable();

            if (string.IsNullOrEmpty(ConnectionString))
            {
                return false;
            }

            try
            {
                using (SqlConnection cn = new SqlConnection(ConnectionString))
                {
                    cn.Open();

                    using (SqlDataAdapter da = new SqlDataAdapter($@"SELECT 1 FROM  OMS_DADOS_RESERVA WHERE   CODIGO_FILIAL_ORIGEM = @codigoLoja  AND PEDIDO = {pedido.ToString().Trim()} AND ID_PEDIDO_ORIGEM = @orderId  AND STATUS = 1 ", cn))
                    {
                        da.SelectCommand.Parameters.AddWithValue("@codigoLoja", codigoLoja ?? string.Empty);
                        da.SelectCommand.Parameters.AddWithValue("@orderId", orderId ?? string.Empty);
                        da.Fill(dataTable);
                    }

                    cn.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed query also ends in false.
                new LogCustomException(1285, "GetOMSReserva", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.INDEFINIDO, string.Empty, string.Empty, ex.StackTrace, ex.Message, applicationInteractionNumber: "", applicationName: "");
            }

            return dataTable.Rows.Count > 0;
        }

        /// <summary>
        /// Returns (found, intermediary CNPJ, IDCADINTTRAN) for the store. The default (false, "",
        /// "") is kept in three cases: the parameter is unset, it is neither "1" nor "2", or no row
        /// has both values.
        /// </summary>
        public (bool, string, string) GetIntermediaryUpload(string codFilial, int pedido)
        {
            (bool, string, string) tupleInter = (false, "", "");
            Util util = new Util();

            try
            {
                // The parameter is read for the branch given by util.GetCodigoNomeFilial, while
                // the queries filter on the codFilial argument. The value is trimmed and
                // lower-cased before it is compared.
                string parInter = util.DbGetFxParametroLojaValue("OMS_ORIGEM_INTERMEDIADOR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").Trim().ToLower();
                if (!string.IsNullOrEmpty(parInter))
                {
                    if (parInter == "1" || parInter == "2")
                    {
                        DataTable dataTable = new DataTable();

                        string sql = "";

                        if (parInter == "1")
                        {
                            // Mode "1" picks the active intermediary whose CNPJ equals the
                            // branch's own CGC_CPF, linked to that branch.
                            sql = @"SELECT TOP 1 INTER.CNPJ, INTERFILIAL.IDCADINTTRAN from LOJAS_VAREJO LOJAS
                        INNER JOIN FILIAIS FILIAIS ON FILIAIS.FILIAL = LOJAS.FILIAL 
                        LEFT JOIN LOJA_INTERMEDIADORES_TRANSACAO INTER ON INTER.CNPJ = FILIAIS.CGC_CPF
                        LEFT JOIN LOJA_INTERMEDIADORES_TRANSACAO_FILIAL INTERFILIAL ON INTER.ID_INTERMEDIADOR = INTERFILIAL.ID_INTERMEDIADOR 
                        WHERE LOJAS.CODIGO_FILIAL = @codFilial AND INTERFILIAL.COD_FILIAL = FILIAIS.COD_FILIAL AND INTER.INATIVO = 0 AND INTERFILIAL.INATIVO = 0;";
                        }
                        else if (parInter == "2")
                        {
                            // Mode "2" picks the intermediary whose id is the
                            // ID_INTERMEDIADOR_PADRAO store parameter, evaluated inside SQL for
                            // codFilial.
                            sql = @"SELECT TOP 1 INTER.CNPJ, INTERFILIAL.IDCADINTTRAN from LOJAS_VAREJO LOJAS
                        INNER JOIN FILIAIS FILIAIS ON FILIAIS.FILIAL = LOJAS.FILIAL 
                        LEFT JOIN LOJA_INTERMEDIADORES_TRANSACAO INTER ON INTER.ID_INTERMEDIADOR = DBO.FX_PARAMETRO_LOJA('ID_INTERMEDIADOR_PADRAO', @codFilial) 
                        LEFT JOIN LOJA_INTERMEDIADORES_TRANSACAO_FILIAL INTERFILIAL ON INTER.ID_INTERMEDIADOR = INTERFILIAL.ID_INTERMEDIADOR 
                        WHERE LOJAS.CODIGO_FILIAL = @codFilial AND INTERFILIAL.COD_FILIAL = FILIAIS.COD_FILIAL AND INTER.INATIVO = 0 AND INTERFILIAL.INATIVO = 0; ";
                        }

                        if (!string.IsNullOrEmpty(sql))
                        {
                            using (SqlConnection cn = new SqlConnection(this.ConnectionString))
                            {
                                cn.Open();

                                using (SqlDataAdapter da = new SqlDataAdapter(sql, cn))
                                {
                                    da.SelectCommand.Parameters.AddWithValue("@codFilial", codFilial ?? string.Empty);
                                    da.Fill(dataTable);
                                }

                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    // Both values must be non-empty before the tuple is marked
                                    // found, and both are trimmed.
                                    if (!string.IsNullOrEmpty((string)dr["CNPJ"]) && !string.IsNullOrEmpty((string)dr["IDCADINTTRAN"]))
                                    {
                                        tupleInter.Item1 = true;
                                        tupleInter.Item2 = ((string)dr["CNPJ"]).Trim();
                                        tupleInter.Item3 = ((string)dr["IDCADINTTRAN"]).Trim();
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the order number and then rethrown to the caller.
                new LogCustomException(1290, "GetIntermediaryUpload", pedido, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, applicationInteractionNumber: "", applicationName: "");
                throw ex;
            }

            return tupleInter;
        }

        /// <summary>
        /// Returns the LOJA_PEDIDO rows for this pickup store and order number. An empty list means
        /// no match.
        /// </summary>
        public List<LOJA_PEDIDO> GetDadosPedido(string codigoLoja, int pedido)
        {
            List<LOJA_PEDIDO> orderList;

            using (var db = new WelroFenDBEntities())
            {
                var sql = $@"
                    SELECT
                        *
                    FROM
                        LOJA_PEDIDO 
                    WHERE 
                        CODIGO_FILIAL_RETIRADA = @codigoLoja
                        AND PEDIDO = {pedido.ToString().Trim()}";

                orderList = db.Database.SqlQuery<LOJA_PEDIDO>(sql, new SqlParameter("@codigoLoja", codigoLoja ?? string.Empty)).ToList();
            }

            return orderList;
        }

        #endregion
    }
}
