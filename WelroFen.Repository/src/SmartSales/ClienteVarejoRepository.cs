/*
 * Builds a retail customer record (CLIENTES_VAREJO) from an incoming Order, resolves its customer
 * code, saves it, and records the order's delivery address. CreateObjectClienteVarejo maps the
 * customer, billing address and fixed defaults into an unsaved entity, and calls
 * GetCodigoClienteByCpf to reuse an existing active customer's code or generate a new one.
 * SaveClient then inserts the entity or, when its CODIGO_CLIENTE already exists, copies a subset
 * of fields onto the stored row through UpdateChanges. AtualizaEnderecoEntrega links an order to a
 * numbered address item of the customer, reusing a stored address when text and ZIP match. Each
 * method opens its own WelroFenDBEntities context, and each public method creates a
 * LogCustomException with its own numeric code before rethrowing.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Base;
using WelroFen.Repository.SmartSales.Utils;
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelroFen.Repository.SmartSales
{
    /// <summary>
    /// Repository for CLIENTES_VAREJO rows that adds order-driven construction, CPF-based lookup,
    /// insert-or-update saving and delivery address linking.
    /// </summary>
    public class ClienteVarejoRepository : Repository<CLIENTES_VAREJO>
    {
        /// <summary>
        /// Returns an entity that is not yet persisted; the caller passes it to SaveClient.
        /// Requires order.Customer with a non-null FirstName and a non-null BillingAddress with
        /// Neighbourhood, State, City and Country set; a null there makes a dereference throw,
        /// which the catch below logs and rethrows.
        /// </summary>
        public CLIENTES_VAREJO CreateObjectClienteVarejo(Order order)
        {
            Util util = new Util();
            CLIENTES_VAREJO clienteVarejo = new CLIENTES_VAREJO();
            Customer orderCustomer;
            string cpf = string.Empty;
            string rg = string.Empty;
            string nomeCompleto = string.Empty;
            string codigoFilial = string.Empty;
            Filial filialEntity;
            Cadcep cadCEP;
            string codigoCliente = string.Empty;
            // Holds the name of the region being processed so the catch can report which section
            // failed ("DadosCliente", "Endereço" or "DadosFixos").
            string tela = string.Empty;

            try
            {
                #region Dados do Cliente
                orderCustomer = order.Customer;
                tela = "DadosCliente";
                if (orderCustomer != null)
                {
                    if (orderCustomer.DocumentNumber != null)
                    {
                        if (orderCustomer.DocumentNumber.cpf != null)
                        {
                            cpf = orderCustomer.DocumentNumber.cpf;
                        }

                        if (string.IsNullOrEmpty(cpf))
                        {
                            if (orderCustomer.DocumentNumber.cpf != null)
                            {
                                cpf = orderCustomer.DocumentNumber.cpf;
                            }
                        }

                        if (orderCustomer.DocumentNumber.rg != null)
                        {
                            rg = orderCustomer.DocumentNumber.rg;
                        }
                    }
                }
                //Verifica se informado CPF ou CNPJ.
                clienteVarejo.PF_PJ = util.IsCPF(cpf.Trim());
                // RG stays an empty string when the customer or document is missing.
                clienteVarejo.RG_IE = rg;
                // The trimmed CPF, possibly empty, is the key used for the customer code lookup
                // below.
                clienteVarejo.CPF_CGC = cpf.Trim();
                // LastName may be null and is then treated as empty, so "Ana" with no last name
                // gives "Ana " before truncation.
                nomeCompleto = orderCustomer.FirstName.Trim() + " " + (orderCustomer.LastName ?? "").Trim();

                // Caps the name at 39 characters; a 45-character name keeps only its first 39.
                nomeCompleto = (nomeCompleto.Length > 39 ? nomeCompleto.Substring(0, 39) : nomeCompleto);

                //Obtem o codigo da Filial.
                filialEntity = util.GetCodigoNomeFilial();
                // The same store entity supplies COD_FILIAL for the code lookup here and the
                // FILIAL name assigned further down.
                codigoFilial = filialEntity.COD_FILIAL;
                //Obtem o Codigo do Cliente.
                codigoCliente = GetCodigoClienteByCpf(cpf.Trim(), codigoFilial);

                // An empty code stops the build. The exception thrown here is caught by this
                // method's own catch, so two LogCustomException objects result: code 1015 with the
                // order id, then 1016 with region "DadosCliente".
                if (string.IsNullOrEmpty(codigoCliente))
                {
                    string msgLog = "fulfillment : ID_PEDIDO_ORIGEM - " + order.OrderId;

                    LogCustomException LogCustom = new LogCustomException(1015, "CreateObjectClienteVarejo", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.ToString(), string.Empty, msgLog, "Não foi possível obter o código do cliente.", "", "");
                    throw new Exception("Não foi possível obter o código do cliente.");
                }

                clienteVarejo.CODIGO_CLIENTE = codigoCliente;
                clienteVarejo.CONCEITO = null;
                clienteVarejo.TIPO_VAREJO = util.GetTipoCliente();
                clienteVarejo.CLIENTE_VAREJO = nomeCompleto;
                clienteVarejo.FILIAL = filialEntity.FILIAL;
                clienteVarejo.PONTUALIDADE = null;
                clienteVarejo.TIPO_BLOQUEIO = null;

                if (orderCustomer.MobilePhone != null)
                {
                    // Strips "+55", parentheses and hyphens and writes the result back into the
                    // order's MobilePhone, so the caller's order is changed. Example:
                    // "+55(11)98765-4321" becomes "11987654321"; spaces are kept.
                    orderCustomer.MobilePhone = orderCustomer.MobilePhone.Replace("+55", "").Replace("(", "").Replace(")", "").Replace("-", "");
                    // The result of RemoveDDDorDDI is cut to at most 10 characters to fit
                    // TELEFONE.
                    clienteVarejo.TELEFONE = util.RemoveDDDorDDI(orderCustomer.MobilePhone).Length > 10 ? util.RemoveDDDorDDI(orderCustomer.MobilePhone).Substring(0, 10) : util.RemoveDDDorDDI(orderCustomer.MobilePhone);
                    clienteVarejo.DDD = util.GetDDDorDDI(orderCustomer.MobilePhone);
                }
                else
                {
                    // Without a mobile phone both phone fields are empty strings rather than null.
                    clienteVarejo.TELEFONE = string.Empty;
                    clienteVarejo.DDD = string.Empty;
                }

                // Only the first character of Gender is kept, for example "Female" gives "F".
                clienteVarejo.SEXO = string.IsNullOrEmpty(orderCustomer.Gender) ? string.Empty : orderCustomer.Gender.Substring(0, 1);
                clienteVarejo.NUMERO = order.BillingAddress.Number;
                clienteVarejo.EMAIL = orderCustomer.Email ?? "";
                #endregion

                #region Endereço
                tela = "Endereço";

                // Position of the first space in AddressLine1, or -1 when the line is empty or has
                // no space. The text before it is treated as the street type: "RUA DAS FLORES"
                // gives 3, so type "RUA" and address "DAS FLORES".
                int separacaoEnderaco = string.IsNullOrEmpty(order.BillingAddress.AddressLine1) ? -1 : order.BillingAddress.AddressLine1.IndexOf(" ");

                // Falls back to ZIP-based data when the line cannot be split or any field exceeds
                // its limit: a first word longer than 10 characters, neighbourhood over 35, line
                // over 101, state over 2 or city over 35. When AddressLine1 is empty the first
                // test is already true, so its Length is not read.
                if (separacaoEnderaco == -1 || separacaoEnderaco > 10 || order.BillingAddress.Neighbourhood.Length > 35 ||
                    order.BillingAddress.AddressLine1.Length > 101 || order.BillingAddress.State.Length > 2 || order.BillingAddress.City.Length > 35)
                {
                    cadCEP = new Cadcep();
                    // A non-null UF_LOG marks a successful lookup; the street type, name,
                    // neighbourhood, state and city then all come from the ZIP record rather than
                    // from the order.
                    cadCEP = util.ObterDadosCadCep8(order.BillingAddress.ZipCode);
                    if (cadCEP.UF_LOG != null)
                    {
                        clienteVarejo.TIPO_LOGRADOURO = cadCEP.TIPO_LOG.ToUpper();
                        clienteVarejo.UF = cadCEP.UF_LOG.ToUpper();
                        clienteVarejo.CEP = order.BillingAddress.ZipCode;
                        clienteVarejo.ENDERECO = cadCEP.NOME_LOG.ToUpper();
                        clienteVarejo.BAIRRO = cadCEP.BAIRRO_1_LOG.ToUpper();
                        clienteVarejo.CIDADE = util.RemoverAcentuacao(cadCEP.LOCAL_LOG).ToUpper();
                    }
                    else
                    {
                        cadCEP = new Cadcep();

                        // The second lookup supplies only UF and city; the street and
                        // neighbourhood are still taken from the order below.
                        cadCEP = util.ObterDadosCadCep5(order.BillingAddress.ZipCode);
                        if (cadCEP.UF_LOG != null)
                        {
                            clienteVarejo.UF = cadCEP.UF_LOG.ToUpper();
                            clienteVarejo.CIDADE = util.RemoverAcentuacao(cadCEP.LOCAL_LOG).ToUpper();
                        }
                        else
                        {
                            // With no ZIP match the order's State goes through ObterSiglaUF and
                            // the city is capped at 35 characters.
                            clienteVarejo.UF = util.ObterSiglaUF(order.BillingAddress.State).ToUpper();
                            clienteVarejo.CIDADE = order.BillingAddress.City.Length > 35 ? order.BillingAddress.City.Substring(0, 35).ToUpper() : order.BillingAddress.City.ToUpper();
                        }

                        // Without a space the whole line becomes ENDERECO (capped at 90) and the
                        // street type is left empty.
                        if (separacaoEnderaco == -1)
                        {
                            clienteVarejo.TIPO_LOGRADOURO = "";
                            clienteVarejo.ENDERECO = order.BillingAddress.AddressLine1.Length > 90 ? order.BillingAddress.AddressLine1.Substring(0, 90) : order.BillingAddress.AddressLine1;
                        }
                        else
                        {
                            clienteVarejo.TIPO_LOGRADOURO = order.BillingAddress.AddressLine1.Substring(0, separacaoEnderaco).ToUpper();
                            clienteVarejo.ENDERECO = order.BillingAddress.AddressLine1.Substring(separacaoEnderaco + 1);
                        }

                        // Both sub-cases end with ENDERECO capped at 90 characters and uppercased.
                        clienteVarejo.ENDERECO = (clienteVarejo.ENDERECO.Length > 90 ? clienteVarejo.ENDERECO.Substring(0, 90).ToUpper() : clienteVarejo.ENDERECO.ToUpper());
                        clienteVarejo.CEP = order.BillingAddress.ZipCode;
                        // Neighbourhood is capped at 35 characters, matching the limit tested
                        // above.
                        clienteVarejo.BAIRRO = order.BillingAddress.Neighbourhood.Length > 35 ? order.BillingAddress.Neighbourhood.Substring(0, 35).ToUpper() : order.BillingAddress.Neighbourhood.ToUpper();
                    }
                }
                else
                {
                    // Every field already passed the length checks, so the order values are copied
                    // and uppercased without truncation. Unlike the ZIP path, the city here is not
                    // passed through RemoverAcentuacao.
                    clienteVarejo.TIPO_LOGRADOURO = order.BillingAddress.AddressLine1.Substring(0, separacaoEnderaco).ToUpper();
                    clienteVarejo.UF = order.BillingAddress.State.ToUpper();
                    clienteVarejo.CEP = order.BillingAddress.ZipCode;
                    clienteVarejo.ENDERECO = order.BillingAddress.AddressLine1.Substring(separacaoEnderaco + 1).ToUpper();
                    clienteVarejo.BAIRRO = order.BillingAddress.Neighbourhood.ToUpper();
                    clienteVarejo.CIDADE = order.BillingAddress.City.ToUpper();
                }

                // Country must be non-null; it is uppercased for every path.
                clienteVarejo.PAIS = order.BillingAddress.Country.ToUpper();

                if (string.IsNullOrEmpty(order.BillingAddress.AddressLine2))
                {
                    clienteVarejo.COMPLEMENTO = string.Empty;
                }
                else
                {
                    // AddressLine2 is trimmed, then capped at 20 characters and uppercased.
                    clienteVarejo.COMPLEMENTO = (order.BillingAddress.AddressLine2.Trim().Length > 20 ? order.BillingAddress.AddressLine2.Trim().Substring(0, 20).ToUpper() : order.BillingAddress.AddressLine2.Trim().ToUpper());
                }
            #endregion

            #region Dados Fixos
                tela = "DadosFixos";
                // The store parameter VENDEDOR_PADRAO sets the default seller; a null, empty or
                // whitespace-only value leaves VENDEDOR null.
                var vendedorPadrao = util.DbGetFxParametroLojaValue("VENDEDOR_PADRAO", filialEntity.COD_FILIAL, "")?.Trim();
                if (string.IsNullOrEmpty(vendedorPadrao))
                {
                    clienteVarejo.VENDEDOR = null;
                }
                else
                {
                    clienteVarejo.VENDEDOR = vendedorPadrao;
                }
                clienteVarejo.FAX = "";
                clienteVarejo.LIMITE_CREDITO = 0;
                clienteVarejo.ANIVERSARIO = null;
                clienteVarejo.SEM_CREDITO = false;
                // This date also orders the lookups in GetCodigoClienteByCpf, which pick the
                // newest active row first.
                clienteVarejo.CADASTRAMENTO = util.getDateDb();
                clienteVarejo.TIPO_TELEFONE = null;
                clienteVarejo.OBS = null;
                clienteVarejo.ULTIMA_COMPRA = null;
                // STATUS 1 is the value the lookups in this class filter on, so a saved record is
                // found by later searches.
                clienteVarejo.STATUS = 1;
                clienteVarejo.LIMITE_CREDITO_TOTAL = 0;
                clienteVarejo.NAO_CONSULTA_CHEQUE = 0;
                clienteVarejo.CARTAO_AFINIDADE = null;
                clienteVarejo.APELIDO = "";
                clienteVarejo.ESTADO_CIVIL = 0;
                clienteVarejo.PROFISSAO = "";
                clienteVarejo.CHECKSUM_ORIGEM = null;
                clienteVarejo.DDD_CELULAR = null;
                clienteVarejo.CELULAR = null;
                clienteVarejo.CODIGO_CONTATO = null;
                clienteVarejo.ID_ACAO_CAMPANHA = null;
                clienteVarejo.LX_STATUS_CLIENTE = 1;
                clienteVarejo.ID_CRM_PFJ = null;
                #endregion
            }
            #region Catch
            catch (Exception e)
            {
                // The region name appended to the method name shows which section failed; the
                // original exception is rethrown.
                LogCustomException LogCustom = new LogCustomException(1016, "CreateObjectClienteVarejo - #region: " + tela, 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace, e.Message, "", "");
                throw e;
            }
            #endregion

            return clienteVarejo;
        }
        /// <summary>
        /// Returns the code a new customer would get, based on the USA_CPF_RG_OU_CODIGO parameter:
        /// "2" generates a sequence code, any other non-empty value uses the CPF itself. When the
        /// parameter value is empty the code is left unset.
        /// </summary>
        public string GetCodigoCliente(string cpf)
        {
            try
            {
                CLIENTES_VAREJO cliente = new CLIENTES_VAREJO();
                LOJAS_VAREJO lojaVarejo = new LOJAS_VAREJO();
                int sequenciaCliente = 0;
                using (var db = new WelroFenDBEntities())
                {
                    var sql = db.PARAMETROS.Where(p => p.PARAMETRO == "USA_CPF_RG_OU_CODIGO").Select(pt => new {
                        VALOR_ATUAL = pt.VALOR_ATUAL
                    }).FirstOrDefault();
                    // FirstOrDefault yields null when no PARAMETROS row has this name, and reading
                    // VALOR_ATUAL then throws into the catch.
                    if (!string.IsNullOrEmpty(sql.VALOR_ATUAL))
                    {
                        if (sql.VALOR_ATUAL.Equals("2"))
                        {
                            // Length-first ordering makes "1002" rank above "987", so the numeric
                            // maximum is taken from the string column.
                            var sequenciaClientes = db.LOJAS_VAREJO.OrderByDescending(x => x.SEQUENCIA_CLIENTES.Length).ThenByDescending(x => x.SEQUENCIA_CLIENTES).FirstOrDefault().SEQUENCIA_CLIENTES;
                            if (!string.IsNullOrEmpty(sequenciaClientes))
                            {
                                // An empty sequence leaves the counter at 0. Example: a stored
                                // maximum "1002" gives 1003.
                                sequenciaCliente = Convert.ToInt32(sequenciaClientes) + 1;
                            }
                            // The number is left-padded to eight digits, so 1003 becomes
                            // "00001003" before the slash and store part.
                            cliente.CODIGO_CLIENTE = sequenciaCliente.ToString().PadLeft(8,'0') + '/' + lojaVarejo.CODIGO_FILIAL;
                        }
                        else
                        {
                            cliente.CODIGO_CLIENTE = cpf;
                        }
                    }
                }
                return cliente.CODIGO_CLIENTE;
            }
            catch (Exception e)
            {
                var LogCustom = new LogCustomException(1140, "GetCodigoCliente", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace.ToString(), e.Message, "", "");
                throw e;
            }
        }
        /// <summary>
        /// Looks up an active customer in three steps, newest CADASTRAMENTO first: by the store's
        /// OMS_CLI_PARAM retail type plus CPF_CGC, then by CPF_CGC alone, then by CODIGO_CLIENTE
        /// equal to the CPF. If none yields a code, a new one is generated as in GetCodigoCliente.
        /// A null or empty result makes CreateObjectClienteVarejo abort.
        /// </summary>
        public string GetCodigoClienteByCpf(string cpf, string codigoFilial)
        {
            Util util = null;
            CLIENTES_VAREJO cliente = null;
            CLIENTES_VAREJO clienteByCpf = null;
            int sequenciaCliente = 0;
            try
            {
                util = new Util();
                cliente = new CLIENTES_VAREJO();
                // Starts as an empty entity, not null, so when OMS_CLI_PARAM is empty the next
                // check still sees an empty code and runs the second step.
                clienteByCpf = new CLIENTES_VAREJO();

                using (var db = new WelroFenDBEntities())
                {
                    var omsCliParam = util.DbGetFxParametroLojaValue("OMS_CLI_PARAM", codigoFilial, "");
                    if (!string.IsNullOrEmpty(omsCliParam))
                    {
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.TIPO_VAREJO == omsCliParam && c.CPF_CGC == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    if (clienteByCpf == null || string.IsNullOrEmpty(clienteByCpf.CODIGO_CLIENTE))
                    {
                        // Second step: any retail type with the same document.
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.CPF_CGC == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    if (clienteByCpf == null || string.IsNullOrEmpty(clienteByCpf.CODIGO_CLIENTE))
                    {
                        // Third step covers customers whose code is the document itself, which is
                        // what the non-"2" branch below assigns.
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.CODIGO_CLIENTE == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    if (clienteByCpf == null || string.IsNullOrEmpty(clienteByCpf.CODIGO_CLIENTE))
                    {

                        // Reached only when no active customer matched; reading VALOR_ATUAL throws
                        // if the parameter row is missing.
                        var sql = db.PARAMETROS.Where(p => p.PARAMETRO == "USA_CPF_RG_OU_CODIGO").Select(pt => new {
                            VALOR_ATUAL = pt.VALOR_ATUAL
                        }).FirstOrDefault();
                        if (!string.IsNullOrEmpty(sql.VALOR_ATUAL))
                        {
                            if (sql.VALOR_ATUAL.Equals("2"))
                            {
                                // Ordering is done on the string column, first by length and then
                                // by text, so the maximum is chosen by number.
                                var sequenciaClientes = db.LOJAS_VAREJO.OrderByDescending(x => x.SEQUENCIA_CLIENTES.Length).ThenByDescending(x => x.SEQUENCIA_CLIENTES).FirstOrDefault().SEQUENCIA_CLIENTES;
                                if (!string.IsNullOrEmpty(sequenciaClientes))
                                {
                                    // Example: a stored maximum "1002" gives 1003, so the code is
                                    // "00001003/" followed by codigoFilial.
                                    sequenciaCliente = Convert.ToInt32(sequenciaClientes) + 1;
                                }
                                // The store part is the codigoFilial passed in.
                                cliente.CODIGO_CLIENTE = sequenciaCliente.ToString().PadLeft(8, '0') + '/' + codigoFilial;
                            }
                            else
                            {
                                // Any non-empty value other than "2" makes the CPF itself the
                                // customer code.
                                cliente.CODIGO_CLIENTE = cpf;
                            }
                        }
                    }
                    else
                    {
                        // A match reuses the existing customer's code, so SaveClient will update
                        // that row instead of inserting.
                        cliente.CODIGO_CLIENTE = clienteByCpf.CODIGO_CLIENTE;
                    }
                }

                return cliente.CODIGO_CLIENTE;
            }
            catch (Exception e)
            {
                var LogCustom = new LogCustomException(1141, "GetCodigoClienteByCpf", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace.ToString(), e.Message, "", "");
                throw e;
            }
        }
        /// <summary>
        /// Same three-step search as GetCodigoClienteByCpf, but returns the entity. When
        /// OMS_CLI_PARAM is empty, the first step is skipped and the search continues with the
        /// later steps.
        /// </summary>
        public CLIENTES_VAREJO GetClienteByCpfFilial(string cpf, string codigoFilial)
        {
            Util util = null;
            CLIENTES_VAREJO clienteByCpf = null;
            try
            {
                util = new Util();
                clienteByCpf = new CLIENTES_VAREJO();
                using (var db = new WelroFenDBEntities())
                {
                    var omsCliParam = util.DbGetFxParametroLojaValue("OMS_CLI_PARAM", codigoFilial, "");
                    if (!string.IsNullOrEmpty(omsCliParam))
                    {
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.TIPO_VAREJO == omsCliParam && c.CPF_CGC == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }
                    
                    if (clienteByCpf == null || string.IsNullOrEmpty(clienteByCpf.CODIGO_CLIENTE))
                    {
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.CPF_CGC == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }
                    
                    // The third step runs only when the second returned null; a row found by CPF
                    // with an empty code is returned as is.
                    if (clienteByCpf == null)
                    {
                        clienteByCpf = db.CLIENTES_VAREJO.Where(c => c.CODIGO_CLIENTE == cpf && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }
                }
                // Returns null when none of the steps matched.
                return clienteByCpf;
            }
            catch (Exception e)
            {
                var LogCustom = new LogCustomException(1142, "GetClienteByCpfFilial", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace.ToString(), e.Message, "", "");
                throw e;
            }
        }

        /// <summary>
        /// Copies 21 fields from the newly built entity onto the tracked row. Fields not listed,
        /// such as TIPO_VAREJO, STATUS and the credit limits, keep their stored values; a field
        /// added in CreateObjectClienteVarejo reaches existing rows only if it is also copied here.
        /// CADASTRAMENTO and ULTIMA_COMPRA are overwritten, the latter with the null set at build
        /// time.
        /// </summary>
        private void UpdateChanges(CLIENTES_VAREJO clientSaved, CLIENTES_VAREJO clienteVarejo)
        {

            clientSaved.CLIENTE_VAREJO = clienteVarejo.CLIENTE_VAREJO;
            clientSaved.FILIAL = clienteVarejo.FILIAL;
            clientSaved.ENDERECO = clienteVarejo.ENDERECO;
            clientSaved.PF_PJ = clienteVarejo.PF_PJ;
            clientSaved.RG_IE = clienteVarejo.RG_IE;
            clientSaved.CPF_CGC = clienteVarejo.CPF_CGC;
            clientSaved.CIDADE = clienteVarejo.CIDADE;
            clientSaved.COMPLEMENTO = clienteVarejo.COMPLEMENTO;
            clientSaved.CEP = clienteVarejo.CEP;
            clientSaved.TELEFONE = clienteVarejo.TELEFONE;
            clientSaved.CADASTRAMENTO = clienteVarejo.CADASTRAMENTO;
            clientSaved.DDD = clienteVarejo.DDD;
            clientSaved.SEXO = clienteVarejo.SEXO;
            clientSaved.UF = clienteVarejo.UF;
            clientSaved.EMAIL = clienteVarejo.EMAIL;
            clientSaved.ULTIMA_COMPRA = clienteVarejo.ULTIMA_COMPRA;
            clientSaved.BAIRRO = clienteVarejo.BAIRRO;
            clientSaved.NUMERO = clienteVarejo.NUMERO;
            clientSaved.VENDEDOR = clienteVarejo.VENDEDOR;
            clientSaved.PAIS = clienteVarejo.PAIS;
            clientSaved.TIPO_LOGRADOURO = clienteVarejo.TIPO_LOGRADOURO;
        }

        /// <summary>
        /// Salva um cliente na base da WELROFEN.CLIENTES_VAREJO
        /// </summary>
        /// <param name="cliente"></param>
        public void SaveClient(CLIENTES_VAREJO cliente)
        {
            try
            {
                using (var ctx = new WelroFenDBEntities())
                {
                    CLIENTES_VAREJO client;

                    // Find only decides between insert and update; on update the row is loaded
                    // again through ctx so this context tracks it and SaveChanges writes the
                    // copied values.
                    client = Find(cliente.CODIGO_CLIENTE);

                    if (client == null)
                    {
                        // The caller's entity is added as a new row with its CODIGO_CLIENTE as
                        // given.
                        ctx.CLIENTES_VAREJO.Add(cliente);
                        ctx.SaveChanges();
                    }
                    else
                    {
                        client = ctx.CLIENTES_VAREJO.First(x => x.CODIGO_CLIENTE == cliente.CODIGO_CLIENTE);
                        UpdateChanges(client, cliente);
                        ctx.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbr)
            {
                // Flattens every entity and property validation error into one string, which is
                // passed to the log entry; the bare throw keeps the original exception and its
                // stack.
                var errorMessages = new StringBuilder();
                foreach (var eve in dbr.EntityValidationErrors)
                {
                    errorMessages.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        errorMessages.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);

                    }
                }
                var LogCustom = new LogCustomException(1017, "SaveClient", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, errorMessages.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is recorded with code 1018 and rethrown.
                var LogCustom = new LogCustomException(1018, "SaveClient", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, e.StackTrace.ToString(), e.Message, "", "");
                throw e;
            }

        }

        /// <summary>
        /// Insere endereços de entrega de clientes
        /// </summary>
        public void AtualizaEnderecoEntrega(string codCliente, int pedido, string codioFilialOrigem, Order order)
        {
            List<CLIENTE_VAR_ENDERECOS> clienteEndereco;
            CLIENTE_VAR_ENDERECOS entityClienteVarEnderecos;
            LOJA_PEDIDO_ENTREGA entityLojaPedidoEntrega;
            Util util;
            OrderRepository orderRepository;
            ClienteVarEnderecosRepository clienteVarEnderecosRepository;
            LojaPedidoEntregaRepository lojaPedidoEntregaRepository;

            try
            {
                clienteEndereco = new List<CLIENTE_VAR_ENDERECOS>();
                entityClienteVarEnderecos = new CLIENTE_VAR_ENDERECOS();
                entityLojaPedidoEntrega = new LOJA_PEDIDO_ENTREGA();
                util = new Util();
                orderRepository = new OrderRepository("");
                clienteVarEnderecosRepository = new ClienteVarEnderecosRepository();
                lojaPedidoEntregaRepository = new LojaPedidoEntregaRepository();

                // Loads the customer's stored addresses; an empty or null list means this is the
                // customer's first address.
                clienteEndereco = clienteVarEnderecosRepository.GetClienteVarEnderecos(codCliente);

                #region Atualizando tabela CLIENTE_VAR_ENDERECOS

                // Only the first fulfillment's shipment is used, so the order needs at least one
                // fulfillment with an address.
                Shipment shippment = order.Fulfillments[0].Shipment;

                // The stored address is "line1, number" with both parts trimmed; this is the text
                // later orders are compared against.
                entityClienteVarEnderecos.ENDERECO = shippment.Address.AddressLine1.Trim() + ", " + shippment.Address.Number.Trim();
                entityClienteVarEnderecos.BAIRRO = shippment.Address.Neighbourhood.Trim();
                entityClienteVarEnderecos.CIDADE = (shippment.Address.City.Trim());
                entityClienteVarEnderecos.UF = shippment.Address.State.Trim().ToUpper();
                entityClienteVarEnderecos.PAIS = string.IsNullOrEmpty(shippment.Address.Country) ? string.Empty : shippment.Address.Country.Trim();
                entityClienteVarEnderecos.NOME = shippment.Address.AddressName;
                entityClienteVarEnderecos.CODIGO_CLIENTE = codCliente;
                // The complement is trimmed and capped at 20 characters, as for the customer
                // record.
                entityClienteVarEnderecos.COMPLEMENTO = string.IsNullOrEmpty(shippment.Address.AddressLine2) ? string.Empty : (shippment.Address.AddressLine2.Trim().Length > 20 ? shippment.Address.AddressLine2.Trim().Substring(0, 20) : shippment.Address.AddressLine2.Trim());
                entityClienteVarEnderecos.CEP = string.IsNullOrEmpty(shippment.Address.ZipCode) ? string.Empty : shippment.Address.ZipCode.Trim();

                if (clienteEndereco == null || clienteEndereco.Count().Equals(0))
                {
                    // A customer with no addresses gets item "1", and the order is linked to it.
                    entityClienteVarEnderecos.ITEM_ENDERECO = "1";
                    clienteVarEnderecosRepository.SaveClienteVarEnderecos(entityClienteVarEnderecos);

                    entityLojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                    entityLojaPedidoEntrega.PEDIDO = pedido;
                    // SEQ_ENTREGA is 1 in all three branches; only ITEM_ENDERECO differs.
                    entityLojaPedidoEntrega.SEQ_ENTREGA = 1;
                    entityLojaPedidoEntrega.ITEM_ENDERECO = entityClienteVarEnderecos.ITEM_ENDERECO;

                    lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(entityLojaPedidoEntrega);
                }
                else
                {
                    // Comparando endereços existentes no banco com o endereço atual
                    bool ret = clienteEndereco.Exists(e => ((e.ENDERECO == shippment.Address.AddressLine1 + ", " + shippment.Address.Number) && e.CEP == shippment.Address.ZipCode));

                    if (!ret)
                    {
                        // Max works on the string values. A non-empty maximum leads to numbering
                        // by the highest numeric item plus one. Example: stored items 1 and 3
                        // give item "4".
                        if (string.IsNullOrEmpty(clienteEndereco.Max(m => m.ITEM_ENDERECO)))
                        {
                            entityClienteVarEnderecos.ITEM_ENDERECO = "1";
                        }
                        else
                        {
                            // Blank items count as 0 in the numeric maximum.
                            entityClienteVarEnderecos.ITEM_ENDERECO = (clienteEndereco.Max(m => string.IsNullOrWhiteSpace(m.ITEM_ENDERECO) ? 0 : Convert.ToInt32(m.ITEM_ENDERECO)) + 1).ToString();
                        }

                        // The new address is saved before the order link that references its item
                        // number.
                        clienteVarEnderecosRepository.SaveClienteVarEnderecos(entityClienteVarEnderecos);

                        entityLojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                        entityLojaPedidoEntrega.PEDIDO = pedido;
                        entityLojaPedidoEntrega.SEQ_ENTREGA = 1;
                        entityLojaPedidoEntrega.ITEM_ENDERECO = entityClienteVarEnderecos.ITEM_ENDERECO;

                        lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(entityLojaPedidoEntrega);
                    }
                    // Caso tenha encontrado algum elemento igual, salva o código do endereço
                    else
                    {
                        entityLojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                        entityLojaPedidoEntrega.PEDIDO = pedido;
                        entityLojaPedidoEntrega.SEQ_ENTREGA = 1;
                        // Uses the same predicate as the Exists check above, so a match is present
                        // here; its item number is trimmed before linking.
                        entityLojaPedidoEntrega.ITEM_ENDERECO = clienteEndereco.Find(e => ((e.ENDERECO == shippment.Address.AddressLine1 + ", " + shippment.Address.Number) && e.CEP == shippment.Address.ZipCode)).ITEM_ENDERECO.Trim();

                        lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(entityLojaPedidoEntrega);
                    }
                }

                #endregion
            }
            catch (Exception e)
            {
                // The log entry carries the customer code, order number, source store and the
                // order text, then the exception is rethrown.
                var LogCustom = new LogCustomException(1046, string.Format("AtualizaEnderecoEntrega(CodCliente={0}, Pedido={1}, CodFilialOrigem={2})", codCliente, pedido, codioFilialOrigem), 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.ToString(), string.Empty, e.StackTrace, e.Message, "", "");
                throw e;
            }
        }
    }
}
