/*
 * Turns an order fulfillment's customer into a retail-customer row (CLIENTES_VAREJO), saves it,
 * and links the order to a delivery address. CreateObjectClienteVarejo reads the customer's
 * documents, name, first phone and billing address. It gets the customer code from
 * GetCodigoClienteByCpf and fills an unsaved entity with trimmed, truncated, upper-cased values
 * and fixed defaults. SaveClient then inserts that entity, or copies its fields onto the stored
 * row with the same CODIGO_CLIENTE through UpdateChanges. AtualizaEnderecoEntrega reuses or adds a
 * numbered delivery address and writes the order-to-address link. Every public method catches
 * failures, creates a LogCustomException with a numeric code and context, and rethrows, except
 * validation errors in SaveClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelroFen.DataAccess;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using VelviTix.Core.ViewModels;
using WelroFen.Repository.Base;

namespace WelroFen.Repository
{
    /// <summary>
    /// Repository for CLIENTES_VAREJO rows. SaveClient depends on the inherited Find to decide
    /// between insert and update, keyed by CODIGO_CLIENTE.
    /// </summary>
    public class ClienteVarejoRepository : Repository.Base.Repository<CLIENTES_VAREJO>
    {

        /// <summary>
        /// Only builds the entity and never saves it. The customer code must resolve to a non-empty
        /// value, or the method throws before any further field is set.
        /// </summary>
        public CLIENTES_VAREJO CreateObjectClienteVarejo(Fulfillment fulfillment)
        {
            // One Util instance serves every lookup in this method: column sizes, store, customer
            // type, phone split, postal-code data, store parameters and the database date.
            Utils.Util _util = new Utils.Util();

            CLIENTES_VAREJO clienteVarejo = new CLIENTES_VAREJO();
            Customer customer = null;
            String cpfCnpj = string.Empty;
            String rgIe = string.Empty;
            String nomeCliente = string.Empty;
            Filial filialSelected = null;
            string codCliente = string.Empty;
            // Holds the name of the section being run ("DadosCliente", "Endereço" or
            // "DadosFixos"). The catch puts it into the log label, so a failure shows which
            // section it happened in.
            string metodo = string.Empty;
            try
            {
                customer = fulfillment.Order.Customer;
                metodo = "DadosCliente";
                if (customer != null && customer.Documents != null)
                {
                    // The tax number comes from the first document whose type, lower-cased, is
                    // "cpf" or "cnpj". The number is copied only when it is not null, so cpfCnpj
                    // is never null and the later Trim calls are safe to run.
                    if (customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "cpf" || x.Type.ToLower() == "cnpj") != null)
                    {
                        if (customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "cpf" || x.Type.ToLower() == "cnpj").Number != null)
                            cpfCnpj = customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "cpf" || x.Type.ToLower() == "cnpj").Number;

                        // Reached only when a cpf/cnpj document exists but gave an empty number.
                        // In that case the number of the first document typed "1" is used instead.
                        if (string.IsNullOrEmpty(cpfCnpj))
                        {
                            if (customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "1").Number != null)
                                cpfCnpj = customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "1").Number;
                        }
                    }
                }

                // RG_IE
                if (customer != null && customer.Documents != null)
                {
                    // RG_IE comes from the first document typed "rg" or "ie", compared without
                    // case. When there is no such document, or its number is null, rgIe stays an
                    // empty string.
                    if (customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "rg" || x.Type.ToLower() == "ie") != null)
                    {
                        if (customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "rg" || x.Type.ToLower() == "ie").Number != null)
                            rgIe = customer.Documents.FirstOrDefault(x => x.Type.ToLower() == "rg" || x.Type.ToLower() == "ie").Number;
                    }
                }

                // PF_PJ is the result of IsCPF on the trimmed tax number. CPF_CGC stores that same
                // trimmed value, and the code lookup below also uses it.
                clienteVarejo.PF_PJ = _util.IsCPF(cpfCnpj.Trim());
                clienteVarejo.RG_IE = rgIe;
                clienteVarejo.CPF_CGC = cpfCnpj.Trim();
                // A null LastName counts as empty. For example, FirstName " Ana " with no last
                // name gives "Ana " with one trailing space.
                nomeCliente = customer.FirstName.Trim() + " " + (customer.LastName ?? "").Trim();

                // The column size comes from the database. A longer name is cut to one character
                // less than that size: with a size of 40, a 45-character name keeps its first 39
                // characters.
                int sizeNameCol = _util.GetColumnMaxLength("CLIENTES_VAREJO", "CLIENTE_VAREJO");
                nomeCliente = nomeCliente.Length > sizeNameCol ? nomeCliente.Substring(0, sizeNameCol - 1) : nomeCliente;

                // The selected store gives COD_FILIAL, used for the code lookup and the
                // VENDEDOR_PADRAO parameter, and FILIAL, which is stored on the record.
                filialSelected = _util.GetCodigoNomeFilial();

                //Codigo Cliente 
                codCliente = GetCodigoClienteByCpf(cpfCnpj.Trim(), filialSelected.COD_FILIAL);
                // With no code, this builds a log entry (code 1015) that carries the fulfillment
                // Id and throws. The outer catch then creates a second entry (code 1016) for the
                // "DadosCliente" section and rethrows.
                if (string.IsNullOrEmpty(codCliente))
                {
                    string valuesLog = string.Format("fulfillment : ID_PEDIDO_ORIGEM - {0}", fulfillment.Id);
                    LogCustomException errorLog = new LogCustomException(
                                                                     1015,
                                                                     "CreateObjectClienteVarejo",
                                                                     0,
                                                                     Utils.Envio.Download,
                                                                     Utils.TipoEnvio.DADOS,
                                                                     Utils.TipoServico.BANCO,
                                                                     fulfillment.ToString(),
                                                                     string.Empty,                                                                    
                                                                     valuesLog,
                                                                     "Não foi possível obter o código do cliente.");
                    throw new Exception("Não foi possível obter o código do cliente.");

                }
                else
                {
                    clienteVarejo.CODIGO_CLIENTE = codCliente;
                }

                //Conceito
                clienteVarejo.CONCEITO = null;
                clienteVarejo.TIPO_VAREJO = _util.GetTipoCliente();
                clienteVarejo.CLIENTE_VAREJO = nomeCliente;
                clienteVarejo.FILIAL = filialSelected.FILIAL;
                clienteVarejo.PONTUALIDADE = null;
                clienteVarejo.TIPO_BLOQUEIO = null;

                // Only the first telephone is used. With no telephones, TELEFONE and DDD are set
                // to empty strings rather than left null.
                if (customer.Telephones.Count > 0)
                {
                    // This writes the cleaned number back onto the customer's telephone, so the
                    // fulfillment passed in is changed too. "+55", parentheses and hyphens are
                    // removed before the split below.
                    customer.Telephones[0].Number = customer.Telephones[0].Number.Replace("+55", "").Replace("(", "").Replace(")", "").Replace("-", "");
                    // TELEFONE is the number without its area part, as returned by RemoveDDDorDDI,
                    // and is capped at 10 characters. DDD is taken from the same cleaned number.
                    clienteVarejo.TELEFONE = _util.RemoveDDDorDDI(customer.Telephones[0].Number).Length > 10 ? _util.RemoveDDDorDDI(customer.Telephones[0].Number).Substring(0, 10) : _util.RemoveDDDorDDI(customer.Telephones[0].Number);
                    clienteVarejo.DDD = _util.GetDDDorDDI(customer.Telephones[0].Number);
                }
                else
                {
                    clienteVarejo.TELEFONE = string.Empty;
                    clienteVarejo.DDD = string.Empty;
                }

                

                // SEXO keeps only the first character of Gender, for example "F" from "Female". An
                // empty or null Gender gives an empty string.
                clienteVarejo.SEXO = (string.IsNullOrEmpty(customer.Gender)) ? string.Empty : customer.Gender.Substring(0, 1);
                clienteVarejo.NUMERO = (customer.Addresses.Billing.Number).ToString() ?? "";
                clienteVarejo.EMAIL = customer.Email ?? "";


                //Endereco
                metodo = "Endereço";
                // Position of the first space in Address1, or -1 when the address is empty or has
                // no space. The text before the space becomes the street type and the rest the
                // street name, e.g. "Rua das Flores" gives 3, "RUA" and "DAS FLORES".
                int indexSpace = string.IsNullOrEmpty(customer.Addresses.Billing.Address1) ? -1 : customer.Addresses.Billing.Address1.IndexOf(" ");

                // The billing fields are used as given only when there is a space within the first
                // 11 characters and the neighbourhood is at most 60, Address1 at most 101, State
                // at most 2 and City at most 60 characters long. Anything else goes through the
                // postal-code lookups.
                if (indexSpace == -1 || indexSpace > 10
                                     || customer.Addresses.Billing.Neighbourhood.Length > 60
                                     || customer.Addresses.Billing.Address1.Length > 101
                                     || customer.Addresses.Billing.State.Length > 2
                                     || customer.Addresses.Billing.City.Length > 60)
                {
                    Cadcep cadcepObject = new Cadcep();
                    // A non-null UF_LOG means the full postal-code lookup found the code. Street
                    // type, street, neighbourhood, state and city then all come from that record,
                    // with accents removed from the city.
                    cadcepObject = _util.ObterDadosCadCep8(customer.Addresses.Billing.Zip);

                    if (cadcepObject.UF_LOG != null)
                    {
                        clienteVarejo.TIPO_LOGRADOURO = cadcepObject.TIPO_LOG.ToUpper();
                        clienteVarejo.UF = cadcepObject.UF_LOG.ToUpper();
                        clienteVarejo.CEP = customer.Addresses.Billing.Zip;
                        clienteVarejo.ENDERECO = cadcepObject.NOME_LOG.ToUpper();
                        clienteVarejo.BAIRRO = cadcepObject.BAIRRO_1_LOG.ToUpper();
                        clienteVarejo.CIDADE = _util.RemoverAcentuacao(cadcepObject.LOCAL_LOG).ToUpper();
                    }
                    else
                    {
                        Cadcep cadcepObjectCep5 = new Cadcep();
                        // Fallback lookup, used when the full one finds nothing. It supplies only
                        // state and city; street, street type and neighbourhood are still taken
                        // from the customer's address below.
                        cadcepObjectCep5 = _util.ObterDadosCadCep5(customer.Addresses.Billing.Zip);

                        if (cadcepObjectCep5.UF_LOG != null)
                        {
                            clienteVarejo.UF = cadcepObjectCep5.UF_LOG.ToUpper();
                            clienteVarejo.CIDADE = _util.RemoverAcentuacao(cadcepObjectCep5.LOCAL_LOG).ToUpper();
                        }
                        else
                        {
                            // Last resort when neither lookup finds the zip. The state name is
                            // turned into a code by ObterSiglaUF, and the city is cut to 60
                            // characters.
                            clienteVarejo.UF = _util.ObterSiglaUF(customer.Addresses.Billing.State).ToUpper();
                            clienteVarejo.CIDADE = customer.Addresses.Billing.City.Length > 60 ? customer.Addresses.Billing.City.Substring(0, 60).ToUpper() : customer.Addresses.Billing.City.ToUpper();
                        }

                        // Without a space the whole Address1 becomes ENDERECO and the street type
                        // is empty. Otherwise the address is split at the first space, as in the
                        // direct branch.
                        if (indexSpace == -1)
                        {
                            clienteVarejo.TIPO_LOGRADOURO = "";
                            clienteVarejo.ENDERECO = customer.Addresses.Billing.Address1.Length > 90 ? customer.Addresses.Billing.Address1.Substring(0, 90) : customer.Addresses.Billing.Address1;
                        }
                        else
                        {
                            clienteVarejo.TIPO_LOGRADOURO = customer.Addresses.Billing.Address1.Substring(0, indexSpace).ToUpper();
                            clienteVarejo.ENDERECO = customer.Addresses.Billing.Address1.Substring(indexSpace + 1);
                        }

                        // The street is capped at 90 characters and upper-cased after the split. A
                        // 95-character street keeps its first 90.
                        clienteVarejo.ENDERECO = clienteVarejo.ENDERECO.Length > 90 ? clienteVarejo.ENDERECO.Substring(0, 90).ToUpper() : clienteVarejo.ENDERECO.ToUpper();
                        clienteVarejo.CEP = customer.Addresses.Billing.Zip;
                        // The neighbourhood is cut to 60 characters here because this branch can
                        // be entered because of a long neighbourhood.
                        clienteVarejo.BAIRRO = customer.Addresses.Billing.Neighbourhood.Length> 60 ? customer.Addresses.Billing.Neighbourhood.Substring(0, 60).ToUpper() : customer.Addresses.Billing.Neighbourhood.ToUpper();                        
                    }
                }
                else
                {
                    // In this branch indexSpace is between 0 and 10 and every length check passed,
                    // so the values are only split and upper-cased, with no truncation.
                    clienteVarejo.TIPO_LOGRADOURO = customer.Addresses.Billing.Address1.Substring(0, indexSpace).ToUpper();
                    clienteVarejo.UF = customer.Addresses.Billing.State.ToUpper();
                    clienteVarejo.CEP = customer.Addresses.Billing.Zip;
                    clienteVarejo.ENDERECO = customer.Addresses.Billing.Address1.Substring(indexSpace + 1).ToUpper();
                    clienteVarejo.BAIRRO = customer.Addresses.Billing.Neighbourhood.ToUpper();
                    clienteVarejo.CIDADE = customer.Addresses.Billing.City.ToUpper();
                }

                // The country is set from billing in every branch, whatever the postal-code
                // lookups returned.
                clienteVarejo.PAIS = customer.Addresses.Billing.Country.ToUpper();
                if (string.IsNullOrEmpty(customer.Addresses.Billing.Address2))
                {
                    clienteVarejo.COMPLEMENTO = string.Empty;
                }
                else
                {
                    // If the column size from the database is 0 or less, 60 is used. The trimmed
                    // complement is then cut to that size and upper-cased: a 75-character
                    // complement with a 60 limit keeps 60 characters.
                    int sizeComplementoCol = _util.GetColumnMaxLength("CLIENTES_VAREJO", "COMPLEMENTO");
                    sizeComplementoCol = sizeComplementoCol > 0 ? sizeComplementoCol : 60;
                    clienteVarejo.COMPLEMENTO = customer.Addresses.Billing.Address2.Trim().Length > sizeComplementoCol ? customer.Addresses.Billing.Address2.Trim().Substring(0, sizeComplementoCol).ToUpper() : customer.Addresses.Billing.Address2.Trim().ToUpper();
                }

                //Campos Fixos             
                metodo = "DadosFixos";
                // VENDEDOR is the store's VENDEDOR_PADRAO parameter, trimmed. When the parameter
                // is missing or blank, VENDEDOR is null instead of an empty string. The parameter
                // is read a second time in the else branch.
                if (string.IsNullOrEmpty(_util.DbGetFxParametroLojaValue("VENDEDOR_PADRAO", filialSelected.COD_FILIAL, "")?.Trim()))
                {
                    clienteVarejo.VENDEDOR = null;
                }
                else
                {
                    string vendedor = _util.DbGetFxParametroLojaValue("VENDEDOR_PADRAO", filialSelected.COD_FILIAL, "")?.Trim();
                    clienteVarejo.VENDEDOR = vendedor;
                }

                // Fixed defaults for a new record. STATUS 1 is the value every lookup in this
                // class filters on, so a saved record can be found again later. CADASTRAMENTO
                // comes from the database date, and the lookups use it to pick the newest match.
                clienteVarejo.FAX = "";
                clienteVarejo.LIMITE_CREDITO = 0;
                clienteVarejo.ANIVERSARIO = null;
                clienteVarejo.SEM_CREDITO = false;
                clienteVarejo.CADASTRAMENTO = _util.getDateDb();
                clienteVarejo.TIPO_TELEFONE = null;
                clienteVarejo.OBS = null;
                clienteVarejo.ULTIMA_COMPRA = null;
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
            }
            catch (Exception ex)
            {
                // Covers every section, including the missing-code throw above. The section name
                // in metodo and the stack trace are put into the log entry (code 1016), and the
                // exception is then rethrown to the caller.
                LogCustomException errorLog = new LogCustomException(
                                                                    1016,
                                                                    string.Format("CreateObjectClienteVarejo - #region: {0}", metodo),
                                                                    0,
                                                                    Utils.Envio.Download,
                                                                    Utils.TipoEnvio.DADOS,
                                                                    Utils.TipoServico.BANCO,
                                                                    string.Empty,
                                                                    string.Empty, ex.StackTrace, ex.Message);
                throw ex;
            }

            return clienteVarejo;
        }

        /// <summary>
        /// Works out a customer code without searching existing customers, based on the value of
        /// the USA_CPF_RG_OU_CODIGO parameter. "2" generates a sequence-based code; any other
        /// non-empty value returns the cpf given; an empty value assigns no code.
        /// </summary>
        public string GetCodigoCliente(string cpf)
        {
            try
            {
                var clienteVarejo = new DataAccess.CLIENTES_VAREJO();
                var filial = new DataAccess.LOJAS_VAREJO();
                int valueChk = 0;


                using (var context = new WelroFenDBEntities())
                {
                    // Reads only the VALOR_ATUAL column of the first matching parameter row.
                    var usaVarias = context.PARAMETROS.Where(p => p.PARAMETRO == "USA_CPF_RG_OU_CODIGO").Select(it => new { it.VALOR_ATUAL }).FirstOrDefault();

                    if (!String.IsNullOrEmpty(usaVarias.VALOR_ATUAL))
                    {
                        if (usaVarias.VALOR_ATUAL.Equals("2"))
                        {
                            // Sorting by length and then by value makes numeric strings order as
                            // numbers: "1000" comes before "999". The store with the highest
                            // SEQUENCIA_CLIENTES gives the base value.
                            var seq = context.LOJAS_VAREJO.OrderByDescending(x => x.SEQUENCIA_CLIENTES.Length).ThenByDescending(x => x.SEQUENCIA_CLIENTES).FirstOrDefault().SEQUENCIA_CLIENTES;

                            // An empty sequence leaves valueChk at 0. A sequence of "1234" gives
                            // 1235, which is padded to "00001235" and followed by "/" and the
                            // store code.
                            if (!string.IsNullOrEmpty(seq))
                            {
                                valueChk = Convert.ToInt32(seq) + 1;
                            }                            

                            clienteVarejo.CODIGO_CLIENTE = valueChk.ToString().PadLeft(8, '0') + '/' + filial.CODIGO_FILIAL;

                        }
                        else
                        {
                            // For any parameter value other than "2", the cpf passed in is used as
                            // the customer code.
                            clienteVarejo.CODIGO_CLIENTE = cpf;
                        }
                    }

                }

                return clienteVarejo.CODIGO_CLIENTE;
            }
            catch (Exception ex)
            {
                // Creates a log entry with code 1140 and the stack trace, then rethrows.
                LogCustomException errorLog = new LogCustomException(
                                                                     1140,
                                                                     "GetCodigoCliente",
                                                                     0,
                                                                     Utils.Envio.Download,
                                                                     Utils.TipoEnvio.DADOS,
                                                                     Utils.TipoServico.BANCO,
                                                                     string.Empty,
                                                                     string.Empty,
                                                                     ex.StackTrace.ToString(),
                                                                     ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Finds the code of an existing active customer, or makes a new one. The steps are: newest
        /// active row matching cpf and, when the store sets OMS_CLI_PARAM, that TIPO_VAREJO; then
        /// newest active row with CPF_CGC equal to cpf; then newest active row whose CODIGO_CLIENTE
        /// equals cpf; then the same generation rule as GetCodigoCliente.
        /// </summary>
        public string GetCodigoClienteByCpf(string cpf, string codigoFilial)
        {
            Utils.Util _util = null;
            DataAccess.CLIENTES_VAREJO clienteVarejo = null;
            DataAccess.CLIENTES_VAREJO clienteVarejo2 = null;

            int valueChk = 0;

            try
            {
                _util = new Utils.Util();
                clienteVarejo = new DataAccess.CLIENTES_VAREJO();
                clienteVarejo2 = new DataAccess.CLIENTES_VAREJO();


                // All lookups share one context, which is disposed before the code is returned.
                using (var context = new WelroFenDBEntities())
                {
                    // OMS_CLI_PARAM is a store-level parameter for codigoFilial. When it is empty,
                    // the search restricted to a customer type is skipped.
                    string omsCliParam = _util.DbGetFxParametroLojaValue("OMS_CLI_PARAM", codigoFilial, "");
                    if (!string.IsNullOrEmpty(omsCliParam))
                    {
                        clienteVarejo2 = context.CLIENTES_VAREJO.Where(c => c.TIPO_VAREJO == omsCliParam
                                                                            && c.CPF_CGC == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    // Each fallback also runs when a row was found but its CODIGO_CLIENTE is
                    // empty, so a row without a code is never returned.
                    if (clienteVarejo2 == null || string.IsNullOrEmpty(clienteVarejo2.CODIGO_CLIENTE))
                    {
                        //Busca por CPF
                        clienteVarejo2 = context.CLIENTES_VAREJO.Where(c => c.CPF_CGC == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    // The cpf argument is also compared with CODIGO_CLIENTE, so it finds customers
                    // whose code was stored as their document number.
                    if (clienteVarejo2 == null || string.IsNullOrEmpty(clienteVarejo2.CODIGO_CLIENTE))
                    {
                        // se não achou busca por CODIGO_CLIENTE
                        clienteVarejo2 = context.CLIENTES_VAREJO.Where(c => c.CODIGO_CLIENTE == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    if (clienteVarejo2 == null || string.IsNullOrEmpty(clienteVarejo2.CODIGO_CLIENTE))
                    {

                        // Reached only when none of the three searches gave a code. A new code is
                        // then generated from USA_CPF_RG_OU_CODIGO.
                        var usaVarias = context.PARAMETROS.Where(p => p.PARAMETRO == "USA_CPF_RG_OU_CODIGO").Select(it => new { it.VALOR_ATUAL }).FirstOrDefault();

                        if (!String.IsNullOrEmpty(usaVarias.VALOR_ATUAL))
                        {
                            if (usaVarias.VALOR_ATUAL.Equals("2"))
                            {
                                // Same rule as in GetCodigoCliente, but the store suffix is
                                // codigoFilial. For example, sequence "1234" with store "05" gives
                                // "00001235/05".
                                var seq = context.LOJAS_VAREJO.OrderByDescending(x => x.SEQUENCIA_CLIENTES.Length).ThenByDescending(x => x.SEQUENCIA_CLIENTES).FirstOrDefault().SEQUENCIA_CLIENTES;

                                if (!string.IsNullOrEmpty(seq))
                                {
                                    valueChk = Convert.ToInt32(seq) + 1;
                                }

                                clienteVarejo.CODIGO_CLIENTE = valueChk.ToString().PadLeft(8, '0') + '/' + codigoFilial;
                            }
                            else
                            {
                                clienteVarejo.CODIGO_CLIENTE = cpf;
                            }
                        }
                    }
                    else
                    {
                        // An existing customer keeps its stored code, so saving the rebuilt record
                        // later updates that row instead of adding a new one.
                        clienteVarejo.CODIGO_CLIENTE = clienteVarejo2.CODIGO_CLIENTE;
                    }
                }                
                return clienteVarejo.CODIGO_CLIENTE;
            }
            catch (Exception ex)
            {
                // Creates a log entry with code 1141 and the stack trace, then rethrows.
                LogCustomException errorLog = new LogCustomException(
                                                                    1141,
                                                                    "GetCodigoClienteByCpf",
                                                                    0,
                                                                    Utils.Envio.Download,
                                                                    Utils.TipoEnvio.DADOS,
                                                                    Utils.TipoServico.BANCO,
                                                                    string.Empty,
                                                                    string.Empty,
                                                                    ex.StackTrace.ToString(),
                                                                    ex.Message,"","");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the customer entity itself instead of its code and never generates anything. The
        /// same three searches are tried in order, and each later search runs only while the result
        /// is still null.
        /// </summary>
        public CLIENTES_VAREJO GetClienteByCpfFilial(string cpf, string codigoFilial)
        {
            Utils.Util _util = null;
            DataAccess.CLIENTES_VAREJO clienteVarejo = null;

            try
            {
                _util = new Utils.Util();
                clienteVarejo = new CLIENTES_VAREJO();

                // One context serves all searches. The entity returned was loaded in this context,
                // which is disposed before returning.
                using (var context = new WelroFenDBEntities())
                {
                    string omsCliParam = _util.DbGetFxParametroLojaValue("OMS_CLI_PARAM", codigoFilial, "");
                    if (!string.IsNullOrEmpty(omsCliParam))
                    {
                        clienteVarejo = context.CLIENTES_VAREJO.Where(c => c.TIPO_VAREJO == omsCliParam
                                                                            && c.CPF_CGC == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    // The check is only for null. A row found with an empty CODIGO_CLIENTE is
                    // returned as it is, unlike GetCodigoClienteByCpf.
                    if (clienteVarejo == null)
                    {
                        //Busca por CPF
                        clienteVarejo = context.CLIENTES_VAREJO.Where(c => c.CPF_CGC == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }

                    if (clienteVarejo == null)
                    {
                        // se não achou busca por CODIGO_CLIENTE
                        clienteVarejo = context.CLIENTES_VAREJO.Where(c => c.CODIGO_CLIENTE == cpf
                                                                            && c.STATUS == 1).OrderByDescending(x => x.CADASTRAMENTO).FirstOrDefault();
                    }
                }                
                return clienteVarejo;
            }
            catch (Exception ex)
            {
                // Creates a log entry with code 1142 and the stack trace, then rethrows.
                LogCustomException errorLog = new LogCustomException(
                                                                    1142,
                                                                    "GetClienteByCpfFilial",
                                                                    0,
                                                                    Utils.Envio.Download,
                                                                    Utils.TipoEnvio.DADOS,
                                                                    Utils.TipoServico.BANCO,
                                                                    string.Empty,
                                                                    string.Empty,
                                                                    ex.StackTrace.ToString(),
                                                                    ex.Message,"","");
                throw ex;
            }

        }

        /// <summary>
        /// Copies only the listed fields from the rebuilt record onto the tracked row. Fields not
        /// listed, such as TIPO_VAREJO, STATUS, LIMITE_CREDITO and CODIGO_CLIENTE, keep their
        /// stored values. With input from CreateObjectClienteVarejo, CADASTRAMENTO takes the new
        /// database date and ULTIMA_COMPRA becomes null, so the updated row sorts newest in later
        /// lookups.
        /// </summary>
        void UpdateChanges(CLIENTES_VAREJO clientSaved, CLIENTES_VAREJO clienteVarejo)
        {
            // Update properties manually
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
        /// Inserts or updates by CODIGO_CLIENTE. The caller must set the code first, as
        /// CreateObjectClienteVarejo does.
        /// </summary>
        public void SaveClient(CLIENTES_VAREJO cliente)
        {            
            try
            {                      
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // Only tests whether a row with this code exists; the result is not the
                    // instance that gets updated.
                    CLIENTES_VAREJO clientSaved = Find(cliente.CODIGO_CLIENTE);

                    if(clientSaved == null)
                    {
                        // A new customer is added as the object passed in, with every field
                        // CreateObjectClienteVarejo set, including the fixed defaults.
                        context.CLIENTES_VAREJO.Add(cliente);
                        context.SaveChanges();
                    }
                    else
                    {
                        // The existing row is loaded again through this context, so the context
                        // that calls SaveChanges tracks the changes made by UpdateChanges.
                        clientSaved = context.CLIENTES_VAREJO.First(x => x.CODIGO_CLIENTE == cliente.CODIGO_CLIENTE);
                        UpdateChanges(clientSaved, cliente);
                        context.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Validation failures are flattened into one text, naming each entity type with
                // its state and each failing property with its message. This text goes into a log
                // entry with code 1017. The exception is not rethrown, so the caller gets a normal
                // return.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

                foreach (var dbItem in ex.EntityValidationErrors)
                {
                    stringBuilder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", dbItem.Entry.Entity.GetType().Name, dbItem.Entry.State);

                    foreach (var item in dbItem.ValidationErrors)
                    {
                        stringBuilder.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", item.PropertyName, item.ErrorMessage);
                    }
                }

                LogCustomException errorLog = new LogCustomException(
                                                                    1017,
                                                                    "SaveClient",
                                                                    0,
                                                                    Utils.Envio.Download,
                                                                    Utils.TipoEnvio.DADOS,
                                                                    Utils.TipoServico.BANCO,
                                                                    stringBuilder.ToString(),
                                                                    string.Empty,
                                                                    string.Empty,
                                                                    "seguintes erros de validação na entidade","","");
            }            
            catch (Exception ex)
            {
                // Any other failure creates a log entry with code 1018 and the stack trace, then
                // is rethrown.
                LogCustomException errorLog = new LogCustomException(
                                                                    1018,
                                                                    "SaveClient",
                                                                    0,
                                                                    Utils.Envio.Download,
                                                                    Utils.TipoEnvio.DADOS,
                                                                    Utils.TipoServico.BANCO,
                                                                    string.Empty,
                                                                    string.Empty,
                                                                    ex.StackTrace.ToString(),
                                                                    ex.Message, "","");
                throw ex;
            }
        }

        /// <summary>
        /// Links order pedido from store codioFilialOrigem to one of codCliente's delivery
        /// addresses. The link is written as a LOJA_PEDIDO_ENTREGA row with SEQ_ENTREGA 1 in every
        /// branch. A new address item is saved first whenever no stored address matches the
        /// shipment.
        /// </summary>
        public void AtualizaEnderecoEntrega(string codCliente, int pedido, string codioFilialOrigem, Fulfillment fulfillment)
        {
            List<DataAccess.CLIENTE_VAR_ENDERECOS> clienteVarEnderecoList = null;
            DataAccess.CLIENTE_VAR_ENDERECOS clienteVarEndereco = null;
            DataAccess.LOJA_PEDIDO_ENTREGA lojaPedidoEntrega = null;
            WelroFen.Repository.Utils.Util _util = new Utils.Util();
            ClienteVarEnderecosRepository clienteVarEnderecoRepository = null;
            LojaPedidoEntregaRepository lojaPedidoEntregaRepository = null;
            try
            {
                clienteVarEnderecoList = new List<DataAccess.CLIENTE_VAR_ENDERECOS>();
                clienteVarEndereco = new DataAccess.CLIENTE_VAR_ENDERECOS();
                lojaPedidoEntrega = new DataAccess.LOJA_PEDIDO_ENTREGA();
                OrderRepository orderRep = new OrderRepository("");
                clienteVarEnderecoRepository = new ClienteVarEnderecosRepository();
                lojaPedidoEntregaRepository = new LojaPedidoEntregaRepository();

                // Loads the addresses already saved for this customer. Both the match test and the
                // next item number depend on this list.
                clienteVarEnderecoList = clienteVarEnderecoRepository.GetClienteVarEnderecos(codCliente);

                // The street and number are joined with a comma, e.g. "Rua A" and "10" give "Rua
                // A, 10". NOME is set to a single space.
                clienteVarEndereco.ENDERECO = fulfillment.Shipment.Address.Address1.Trim() + ", " + fulfillment.Shipment.Address.Number.Trim();
                clienteVarEndereco.BAIRRO = fulfillment.Shipment.Address.Neighbourhood.Trim();
                clienteVarEndereco.CIDADE = fulfillment.Shipment.Address.City.Trim();
                clienteVarEndereco.UF = fulfillment.Shipment.Address.State.Trim().ToUpper();
                clienteVarEndereco.PAIS = string.IsNullOrEmpty(fulfillment.Shipment.Address.Country) ? string.Empty : fulfillment.Shipment.Address.Country.Trim();
                clienteVarEndereco.NOME = " ";
                clienteVarEndereco.CODIGO_CLIENTE = codCliente;

                //variavel local para verificar tamanho de coluna atualizado (obtido em DB)
                int sizeComplementoCol;

                if (string.IsNullOrEmpty(fulfillment.Shipment.Address.Address2))
                {
                    clienteVarEndereco.COMPLEMENTO = string.Empty;
                }
                else
                {
                    // The complement limit comes from this table's own column size, with 60 used
                    // when the lookup gives 0 or less. Unlike the customer record, the complement
                    // is not upper-cased here.
                    sizeComplementoCol = _util.GetColumnMaxLength("CLIENTE_VAR_ENDERECOS", "COMPLEMENTO");
                    sizeComplementoCol = sizeComplementoCol > 0 ? sizeComplementoCol : 60;
                    clienteVarEndereco.COMPLEMENTO = fulfillment.Shipment.Address.Address2.Trim().Length > sizeComplementoCol ? fulfillment.Shipment.Address.Address2.Trim().Substring(0, sizeComplementoCol) : fulfillment.Shipment.Address.Address2.Trim();
                }

                clienteVarEndereco.CEP = string.IsNullOrEmpty(fulfillment.Shipment.Address.Zip) ? string.Empty : fulfillment.Shipment.Address.Zip.Trim();

                // A customer with no saved addresses gets item "1". The address is saved before
                // the link row so the link can point to it.
                if (clienteVarEnderecoList == null || clienteVarEnderecoList.Count().Equals(0))
                {
                    clienteVarEndereco.ITEM_ENDERECO = "1";
                    clienteVarEnderecoRepository.SaveClienteVarEnderecos(clienteVarEndereco);

                    lojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                    lojaPedidoEntrega.PEDIDO = pedido;
                    lojaPedidoEntrega.SEQ_ENTREGA = 1;
                    lojaPedidoEntrega.ITEM_ENDERECO = clienteVarEndereco.ITEM_ENDERECO;

                    lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(lojaPedidoEntrega);
                }
                else
                {
                    // An address matches when ENDERECO equals the untrimmed Address1 + ", " +
                    // Number and CEP equals the untrimmed zip, compared exactly. Only then is the
                    // saved item reused.
                    if (!clienteVarEnderecoList.Exists(e => e.ENDERECO == (fulfillment.Shipment.Address.Address1 + ", " + fulfillment.Shipment.Address.Number) && e.CEP == fulfillment.Shipment.Address.Zip))
                    {
                        // This string maximum is empty or null only when every saved item number
                        // is blank. In that case the new address is item "1".
                        if (string.IsNullOrEmpty(clienteVarEnderecoList.Max(m => m.ITEM_ENDERECO)))
                        {
                            clienteVarEndereco.ITEM_ENDERECO = "1";
                        }
                        else
                        {
                            // The new item number is the highest saved item plus one, so a
                            // customer with saved items 1 and 3 gets item "4".
                            clienteVarEndereco.ITEM_ENDERECO = (clienteVarEnderecoList.Max(m => string.IsNullOrWhiteSpace(m.ITEM_ENDERECO) ? 0 : Convert.ToInt32(m.ITEM_ENDERECO)) + 1).ToString();
                        }
                        // Saves the new numbered address, then writes the link row that points to
                        // its item number.
                        clienteVarEnderecoRepository.SaveClienteVarEnderecos(clienteVarEndereco);

                        lojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                        lojaPedidoEntrega.PEDIDO = pedido;
                        lojaPedidoEntrega.SEQ_ENTREGA = 1;
                        lojaPedidoEntrega.ITEM_ENDERECO = clienteVarEndereco.ITEM_ENDERECO;

                        lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(lojaPedidoEntrega);
                    }
                    else
                    {
                        //Pegar o item endereco do ja salvo
                        lojaPedidoEntrega.CODIGO_FILIAL_ORIGEM = codioFilialOrigem;
                        lojaPedidoEntrega.PEDIDO = pedido;
                        lojaPedidoEntrega.SEQ_ENTREGA = 1;
                        // Reuses the item number of the first saved address that matches, trimmed,
                        // and saves no new address.
                        lojaPedidoEntrega.ITEM_ENDERECO = clienteVarEnderecoList.Find(e => e.ENDERECO == (fulfillment.Shipment.Address.Address1 + ", " + fulfillment.Shipment.Address.Number) && e.CEP == fulfillment.Shipment.Address.Zip).ITEM_ENDERECO.Trim();

                        lojaPedidoEntregaRepository.SaveLojaPedidoEntrega(lojaPedidoEntrega);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log label carries the customer code, order and origin store, along with the
                // fulfillment text and stack trace (code 1046). The exception is then rethrown.
                LogCustomException errorLog = new LogCustomException(
                                                                     1046,
                                                                     string.Format("AtualizaEnderecoEntrega(CodCliente={0}, Pedido={1}, CodFilialOrigem={2})", codCliente,pedido,codioFilialOrigem),
                                                                     0,
                                                                     Utils.Envio.Download,
                                                                     Utils.TipoEnvio.DADOS,
                                                                     Utils.TipoServico.BANCO,
                                                                     fulfillment.ToString(),
                                                                     string.Empty,
                                                                     ex.StackTrace,
                                                                     ex.Message);
                throw ex;
            }
        }
    }
}
