using WelroFen.DataAccess;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelroFen.Repository.SmartSales.Utils
{
    public class Util
    {

        #region "Variáveis"
        /// <summary>
        /// This holds the path of the service executable last set by GetCodigoNomeFilial or
        /// GetTipoCliente. Both overwrite it on every call.
        /// </summary>
        public string _Path { get; set; }
        #endregion


        #region "Métodos"

        /// <summary>
        /// Valida se um cpf é possível conforme estabelecido na regra.
        /// </summary>
        /// <param name="cpf"></param>
        /// <returns></returns>
        public Boolean IsCPF(string cpf)
        {
            if (!string.IsNullOrWhiteSpace(cpf))
            {
                // Only the length is checked: any eleven characters pass, including letters or
                // punctuation. Input that is null, empty or only spaces returns false.
                if (cpf.Length != 11)
                    return false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Remove os numeros de DDI ou DDD da string.
        /// </summary>
        /// <param name="telephone"></param>
        /// <returns></returns>
        public String RemoveDDDorDDI(string telephone)
        {
            string number = string.Empty;

            try
            {
                // The first two characters are removed as the area or country code. A non-blank
                // value shorter than two characters makes Remove throw, which is swallowed, so the
                // result stays an empty string.
                number = string.IsNullOrWhiteSpace(telephone) ? "" : telephone.Remove(0, 2);
            }
            catch
            {
            }

            return number;
        }

        /// <summary>
        /// Pega Numeros de DDI ou DDD da string.
        /// </summary>
        /// <param name="telephone"></param>
        /// <returns></returns>
        public String GetDDDorDDI(string telephone)
        {
            string number = string.Empty;

            try
            {
                // Only values with more than two characters after trimming give a code. The
                // Substring works on the untrimmed text, so leading spaces end up inside the
                // returned code.
                if (!string.IsNullOrWhiteSpace(telephone) && telephone.Trim().Length > 2)
                {
                    number = string.IsNullOrWhiteSpace(telephone) ? "" : telephone.Substring(0, 2);
                }
            }
            catch
            {
            }

            return number;
        }


        /// <summary>
        ///  Método para retornar data do banco.
        /// </summary>
        public DateTime getDateDb()
        {
            DateTime dataNodeBanco;
            using (WelroFenDBEntities context = new WelroFenDBEntities())
            {
                // GETDATE runs on the database server. The query always yields exactly one row, so
                // index 0 is present.
                dataNodeBanco = context.Database.SqlQuery<DateTime>("SELECT GETDATE()").ToArray()[0];
            }
            return dataNodeBanco;
        }

        /// <summary>
        /// Método para retornar um parametro do banco
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_PARAMETRO_LOJA")]
        public string DbGetFxParametroLojaValue(string parametro, string codigoFilial, string parametroPadrao = "")
        {
            var FxParameters = new List<ObjectParameter>(2);

            FxParameters.Add(new ObjectParameter("PARAMETRO", parametro));
            FxParameters.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));

            string retorno = string.Empty;

            try
            {
                using (WelroFenDBEntities entities = new WelroFenDBEntities())
                {
                    // The store function is called through Entity SQL on the ObjectContext. The
                    // names in the query must match the names of the ObjectParameter entries,
                    // without the @.
                    retorno = ((IObjectContextAdapter)entities)
                        .ObjectContext
                        .CreateQuery<string>("WelroFenDB.Store.FX_PARAMETRO_LOJA(@PARAMETRO, @CODIGO_FILIAL)", FxParameters.ToArray())
                        .Execute(MergeOption.NoTracking).FirstOrDefault();
                }

                // The default replaces the result only when the function returns null or an empty
                // string. A value made only of spaces is not replaced; it is trimmed to an empty
                // string below.
                if (string.IsNullOrEmpty(retorno) && !string.IsNullOrEmpty(parametroPadrao))
                    return parametroPadrao;

                // The function can return a null row, and the null-conditional keeps the trim from
                // throwing on it.
                return retorno?.Trim();
            }
            catch (DbEntityValidationException dbEx)
            {
                StringBuilder strBuilderEx = new StringBuilder();

                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    strBuilderEx.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        strBuilderEx.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }

                new LogCustomException(1080, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    strBuilderEx.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw dbEx;
            }
            catch (Exception ex)
            {
                new LogCustomException(1081, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Método para retornar um parametro do banco.
        ///  
        /// OBS: Adicionada conexão personalizada para ser utilizada pelo WelroFen.Watchdog, onde varias instancias de conexões podem estar ocorrendo simultaneamente.
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_PARAMETRO_LOJA")]
        public string DbGetFxParametroLojaValue(string parametro, string codigoFilial, string parametroPadrao, string connectionString)
        {
            var FxParameters = new List<ObjectParameter>(2);

            FxParameters.Add(new ObjectParameter("PARAMETRO", parametro));
            FxParameters.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));

            string retorno = string.Empty;

            try
            {
                using (WelroFenDBEntities entities = new WelroFenDBEntities(connectionString))
                {
                    retorno = ((IObjectContextAdapter)entities)
                        .ObjectContext
                        .CreateQuery<string>("WelroFenDB.Store.FX_PARAMETRO_LOJA(@PARAMETRO, @CODIGO_FILIAL)", FxParameters.ToArray())
                        .Execute(MergeOption.NoTracking).FirstOrDefault();
                }

                if (string.IsNullOrEmpty(retorno) && !string.IsNullOrEmpty(parametroPadrao))
                    return parametroPadrao;

                return retorno?.Trim();
            }
            catch (DbEntityValidationException dbEx)
            {
                StringBuilder strBuilderEx = new StringBuilder();

                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    strBuilderEx.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        strBuilderEx.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }

                new LogCustomException(1083, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    strBuilderEx.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw dbEx;
            }
            catch (Exception ex)
            {
                new LogCustomException(1084, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Método para obter a lista de pagamentos de um determinado pedido.
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_OMS_PEDIDO_PGTO")]
        public List<DbDataRecord> DbGetFxOmsPedidoPgtoValue(string codigoFilial, int pedido)
        {
            var FxParameters = new List<ObjectParameter>(2);

            FxParameters.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            FxParameters.Add(new ObjectParameter("PEDIDO", pedido));

            try
            {
                List<DbDataRecord> resultado;

                using (WelroFenDBEntities entities = new WelroFenDBEntities())
                {
                    // ToList runs inside the using block, so the records are fully read before the
                    // context is disposed. Deferred enumeration after disposal would fail.
                    resultado = ((IObjectContextAdapter)entities)
                        .ObjectContext
                        .CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_PEDIDO_PGTO(@CODIGO_FILIAL,@PEDIDO)", FxParameters.ToArray())
                        .Execute(MergeOption.NoTracking).ToList();
                }

                return resultado;
            }
            catch (DbEntityValidationException dbEx)
            {
                StringBuilder strBuilderEx = new StringBuilder();

                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    strBuilderEx.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        strBuilderEx.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }

                new LogCustomException(1053, "DbGetFxOmsPedidoPgtoValue", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO,
                    strBuilderEx.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw dbEx;
            }
            catch (Exception ex)
            {
                new LogCustomException(1054, "DbGetFxOmsPedidoPgtoValue", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO,
                    string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }

        /// <summary>
        /// Método para obter nfs relacionadas a um ticket específico
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_OMS_NF_EXCEPTION")]
        public List<DbDataRecord> DbGetFxOmsNfException(string codigoFilial, string ticket)
        {
            try
            {
                List<DbDataRecord> resultado;

                var FxParameters = new List<ObjectParameter>(2);

                FxParameters.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
                FxParameters.Add(new ObjectParameter("TICKET", ticket));

                using (WelroFenDBEntities entities = new WelroFenDBEntities())
                {
                    resultado = ((IObjectContextAdapter)entities)
                        .ObjectContext
                        .CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_NF_EXCEPTION(@CODIGO_FILIAL,@TICKET)", FxParameters.ToArray())
                        .Execute(MergeOption.NoTracking).ToList();
                }

                return resultado;
            }
            catch (Exception ex)
            {
                // Unlike the other query helpers, this one logs the error with code 1999 and
                // returns null instead of rethrowing. Callers must check for null before using the
                // list.
                new LogCustomException(1999, "DbGetFxOmsNfException", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");

                return null;
            }
        }

        /// <summary>
        /// Método para obter a lista de pagamentos de um determinado pedido das tabelas de crédito
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_OMS_PEDIDO_CREDITO")]
        public List<DbDataRecord> DbGetFxOmsPedidoCreditoValue(string codigoFilial, int pedido)
        {
            var FxParameters = new List<ObjectParameter>(2);

            FxParameters.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            FxParameters.Add(new ObjectParameter("PEDIDO", pedido));

            try
            {
                List<DbDataRecord> resultado;

                using (WelroFenDBEntities entities = new WelroFenDBEntities())
                {
                    resultado = ((IObjectContextAdapter)entities)
                        .ObjectContext
                        .CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_PEDIDO_CREDITO(@CODIGO_FILIAL,@PEDIDO)", FxParameters.ToArray())
                        .Execute(MergeOption.NoTracking).ToList();
                }

                return resultado;
            }
            catch (DbEntityValidationException dbEx)
            {
                StringBuilder strBuilderEx = new StringBuilder();

                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    strBuilderEx.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:",
                        validationErrors.Entry.Entity.GetType().Name, validationErrors.Entry.State);

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        strBuilderEx.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"",
                            validationError.PropertyName, validationError.ErrorMessage);
                    }
                }

                new LogCustomException(1085, "DbGetFxOmsPedidoCreditoValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    strBuilderEx.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");

                throw dbEx;
            }
            catch (Exception ex)
            {
                new LogCustomException(1086, "DbGetFxOmsPedidoCreditoValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                    string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");

                throw ex;
            }
        }


        /// <summary>
        ///  Método para retornar o vendedor
        /// </summary>
        public string DbGetVendedor(string codigoFilial, string id, string cpf, string rg, string nomeVendedor)
        {
            string vendedorCorrespondente = string.Empty;

            // pegar a data do banco para ser usada nas validações de data
            DateTime dataAtual = getDateDb();

            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // validar se há algum vendedor na LOJA_VENDEDORES com o id retornado na API (considerar somente vendedores ativos - SEM DATA DE DESATIVACAO - E desativados posterior a hoje (DATA_DESATIVACAO > dataAtual) 
                    var vendedorLoja = context.LOJA_VENDEDORES.Where(v => v.VENDEDOR == id && v.CODIGO_FILIAL == codigoFilial && (v.DATA_DESATIVACAO == null || v.DATA_DESATIVACAO > dataAtual)).Select(v => new { VENDEDOR = v.VENDEDOR }).FirstOrDefault();
                    if (vendedorLoja == null)
                    {
                        // caso nao tenha, verificar se há algum vendedor com CPF informado
                        var vendedorCPF = context.LOJA_VENDEDORES.Where(v => v.CPF == cpf && v.CODIGO_FILIAL == codigoFilial && (v.DATA_DESATIVACAO == null || v.DATA_DESATIVACAO > dataAtual)).Select(v => new { VENDEDOR = v.VENDEDOR }).FirstOrDefault();
                        if (vendedorCPF == null)
                        {
                            // caso não tenha, verificar se há vendedor com o RG informado
                            var vendedorRG = context.LOJA_VENDEDORES.Where(v => v.RG == rg && v.CODIGO_FILIAL == codigoFilial && (v.DATA_DESATIVACAO == null || v.DATA_DESATIVACAO > dataAtual)).Select(v => new { VENDEDOR = v.VENDEDOR }).FirstOrDefault();
                            if (vendedorRG == null)
                            {
                                // caso não tenha, verificar se há vendedor com o nome informado
                                var vendedorNome = context.LOJA_VENDEDORES.Where(v => v.NOME_VENDEDOR == nomeVendedor && v.CODIGO_FILIAL == codigoFilial && (v.DATA_DESATIVACAO == null || v.DATA_DESATIVACAO > dataAtual)).Select(v => new { VENDEDOR = v.VENDEDOR }).FirstOrDefault();
                                if (vendedorNome != null)
                                    vendedorCorrespondente = vendedorNome.VENDEDOR;
                            }
                            else
                                vendedorCorrespondente = vendedorRG.VENDEDOR;
                        }
                        else
                            vendedorCorrespondente = vendedorCPF.VENDEDOR;
                    }
                    else
                        vendedorCorrespondente = vendedorLoja.VENDEDOR;
                }

                // caso tenha falhado na obtenção dos dados do vendedor (ou seja, não foi encontrado nenhum vendedor na LOJA_VENDEDORES 
                // com os dadso passados pela API), então será utilizado o vendedor definido no parâmetro VENDEDOR_PADRAO
                // caso esse parâmetro não esteja preenchido, então será isenrido o numero do vendedor nulo no banco
                if (string.IsNullOrEmpty(vendedorCorrespondente))
                {
                    // The parameter lookup runs twice, once for the empty test and once for the
                    // value. Both calls pass no default, so an empty or missing VENDEDOR_PADRAO
                    // makes the stored salesperson null, not an empty string.
                    vendedorCorrespondente = string.IsNullOrEmpty(DbGetFxParametroLojaValue("VENDEDOR_PADRAO", codigoFilial)?.Trim()) ? 
                        null : DbGetFxParametroLojaValue("VENDEDOR_PADRAO", codigoFilial)?.Trim();
                }

            }
            catch (Exception ex)
            {
                new LogCustomException(1084, "DbGetVendedor", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                  string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

            return vendedorCorrespondente;

        }


        public void GetConsultaOrcamento()
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {

                    // The result is not returned or stored, so calling this only runs the query
                    // and rethrows any failure after logging it with code 1087.
                    var cliente = context.LOJA_PEDIDO.Where(p => p.CNPJ_ESTABELECIMENTO == "")
                                                         .Select(p => new { CODIGO_CLIENTE = p.CODIGO_CLIENTE }).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1087, "GetConsultaOrcamento", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                  string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;

            }
        }
    
        /// <summary>
        /// Método para criar uma lista com as lojas já com o DE X PARA delas
        /// </summary>
        public List<string> GetCodigoNomeLoja()
        {
            List<string> listaComDeXPara = new List<string>();

            using (WelroFenDBEntities context = new WelroFenDBEntities())
            {
                // The connection is opened explicitly, so the query below runs on this connection,
                // which stays open until the context is disposed.
                context.Database.Connection.Open();

                // The join keeps only stores that also exist in FILIAIS. Each entry has the form
                // "code - name", trimmed, and the list is sorted by code.
                var lista = from x in context.LOJAS_VAREJO
                            join y in context.FILIAIS on x.CODIGO_FILIAL equals y.COD_FILIAL
                            select new { x.CODIGO_FILIAL, x.FILIAL };

                //Ordenando dados e jogando na lista
                foreach (var filiaisOrdenados in lista.OrderBy(x => x.CODIGO_FILIAL))
                {
                    listaComDeXPara.Add($"{filiaisOrdenados.CODIGO_FILIAL.ToString().Trim()} - {filiaisOrdenados.FILIAL.ToString().Trim()}");

                }
            }

            return listaComDeXPara;
        }

        public Filial GetCodigoNomeFilial()
        {
            try
            {
                AppSettingsSection configappSettings = null;

                Filial filial = new Filial();

                // The configuration is read from WelroFen.Service.exe in the same folder as this
                // assembly, whatever process loads this library. The folder is the part of the
                // assembly path before the last backslash.
                _Path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + "\\WelroFen.Service.exe";

                // OpenExeConfiguration reads that executable's .config file when this call runs,
                // so a change to the file is seen on the next call without a restart.
                var configuration = ConfigurationManager.OpenExeConfiguration(_Path);

                configappSettings = configuration.AppSettings;


                // A missing NomeFilial or CodigoFilial key gives a null setting, and reading its
                // Value then throws. That exception is logged with code 1088 and rethrown.
                filial.FILIAL = configappSettings.Settings["NomeFilial"].Value.Trim();
                filial.COD_FILIAL = configappSettings.Settings["CodigoFilial"].Value.Trim();

                return filial;
            }
            catch (Exception ex)
            {
                new LogCustomException(1088, "GetCodigoNomeFilial", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }


        public string GetTipoCliente()
        {
            try
            {
                var codigoCliente = string.Empty;
                AppSettingsSection configappSettings = null;

                _Path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + "\\WelroFen.Service.exe";

                var configuration = ConfigurationManager.OpenExeConfiguration(_Path);

                configappSettings = configuration.AppSettings;

                var tipoCliente = configappSettings.Settings["TipoCliente"].Value.Trim();


                // Only the part after the first hyphen is kept. For example, "VAREJO - 01" gives
                // "01", and "A-B-C" gives "B". A value with no hyphen gives an empty string.
                if (tipoCliente.Contains('-'))
                {
                    codigoCliente = tipoCliente.Split('-')[1].Trim();

                }

                return codigoCliente;

            }
            catch (Exception ex)
            {
                new LogCustomException(1089, "GetTipoCliente", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// The store lookup is by exact branch code. If the code is not found, the anonymous result
        /// is null and the property reads throw, which is logged with code 1090 and rethrown.
        /// </summary>
        public LOJAS_VAREJO CreateObjectLojasVarejo(string codigoFilial)
        {
            LOJAS_VAREJO lojasVarejo = new LOJAS_VAREJO();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var lista = context.LOJAS_VAREJO.Where(l => l.CODIGO_FILIAL == codigoFilial)
                                                    .Select(l => new { l.CODIGO_FILIAL, l.FILIAL })
                                                    .FirstOrDefault();
                    lojasVarejo.CODIGO_FILIAL = lista.CODIGO_FILIAL;
                    lojasVarejo.FILIAL = lista.FILIAL;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1090, "CreateObjectLojasVarejo", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
            return lojasVarejo;
        }

        public FILIAIS GetCnpj(string filial)
        {
            FILIAIS filiais = new FILIAIS();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var lista = from fili in context.FILIAIS join clif in context.CADASTRO_CLI_FOR 
                                on fili.CLIFOR equals clif.CLIFOR
                                where fili.FILIAL == filial
                                select new {fili.FILIAL, clif.CLIFOR,clif.CGC_CPF };

                    // Each FirstOrDefault sends the joined query again. The three values come from
                    // the first row of separate runs, so they match only when the branch name has
                    // a single row.
                    filiais.FILIAL = lista.FirstOrDefault().FILIAL;
                    filiais.CLIFOR = lista.FirstOrDefault().CLIFOR;
                    filiais.CGC_CPF = lista.FirstOrDefault().CGC_CPF;

                }
                return filiais;
            }
            catch (Exception ex)
            {
                new LogCustomException(1091, "GetCnpj", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO,
                string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

        }


        /// <summary>
        /// The order id, the fulfillment id and the order number must all match a tracking row for
        /// the result to be "RETURN".
        /// </summary>
        public string ObtemExceptionType(VelviTix.Core.ViewModels.DAV.DAV dav)
        {
            string origemCancelDevolution = string.Empty;

            using (WelroFenDBEntities context = new WelroFenDBEntities())
            {
                var origem = context.OMS_CHANGE_TRACKING.Where(p => p.ORDERID == dav.OrderId && p.ID_FULFILLMENT == dav.Id && 
                                                       p.PEDIDO == dav.PEDIDO).Select(p => new { p.ORDERID, p.ID_FULFILLMENT })
                                                       .FirstOrDefault();
                    // A tracking row matching the order id, the fulfillment id and the order
                    // number marks a return. If no such row exists, the exception is treated as a
                    // cancellation, so an order with no tracking data always comes back as
                    // "CANCEL".
                    origemCancelDevolution = origem == null ? "CANCEL" : "RETURN";

            }
            return origemCancelDevolution;
        }

        #endregion

        #region "Métodos Buscar CEP"

        public VelviTix.Core.ViewModels.Cadcep ObterDadosCadCep8(string cep)
        {
            // Hyphens are removed before parsing, so "01234-567" becomes the number 1234567. The
            // leading zero is lost, and the number is compared with CEP8_LOG as a number. The
            // parse runs outside the try, so a value that is not numeric throws to the caller.
            var codigo = int.Parse(cep.Replace("-", ""));
            System.Data.Entity.Infrastructure.DbRawSqlQuery<VelviTix.Core.ViewModels.Cadcep> list = null;
            VelviTix.Core.ViewModels.Cadcep result = new VelviTix.Core.ViewModels.Cadcep();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // TOP(1) returns one row even when several share the code. @p0 is filled
                    // positionally from the argument that follows.
                    list = context.Database.SqlQuery<VelviTix.Core.ViewModels.Cadcep>(@"SELECT TOP(1)  NOME_LOG, LOCAL_LOG, BAIRRO_1_LOG, UF_LOG, TIPO_LOG FROM CADCEP WHERE CEP8_LOG = @p0 ", codigo);
                    // DbRawSqlQuery runs again each time it is enumerated. Count and each
                    // FirstOrDefault are separate trips to the database, made while the context is
                    // still open.
                    if (list.Count() > 0)
                    {
                        result.BAIRRO_1_LOG = list.FirstOrDefault().BAIRRO_1_LOG.Trim();
                        result.LOCAL_LOG = list.FirstOrDefault().LOCAL_LOG.Trim();
                        result.NOME_LOG = list.FirstOrDefault().NOME_LOG.Trim();
                        result.TIPO_LOG = list.FirstOrDefault().TIPO_LOG.Trim();
                        result.UF_LOG = list.FirstOrDefault().UF_LOG.Trim();
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Any failure, including a null column before Trim, returns the object in whatever
                // state it reached, with some fields possibly filled. Callers see the same empty
                // result for "no such CEP" and for "error".
                return result;
            }
        }

        public VelviTix.Core.ViewModels.Cadcep ObterDadosCadCep5(string cep)
        {
            // Only the first five digits are used. For example, "01234-567" gives "01234", kept as
            // a string so the leading zero stays. The Substring runs outside the try, so input
            // shorter than five digits throws to the caller.
            cep = cep.Replace("-", "").Substring(0, 5);
            System.Data.Entity.Infrastructure.DbRawSqlQuery<VelviTix.Core.ViewModels.Cadcep> list = null;
            VelviTix.Core.ViewModels.Cadcep result = new VelviTix.Core.ViewModels.Cadcep();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    list = context.Database.SqlQuery<VelviTix.Core.ViewModels.Cadcep>(@"SELECT TOP(1)  NOME_LOG, LOCAL_LOG, BAIRRO_1_LOG, UF_LOG, TIPO_LOG FROM CADCEP WHERE CEP5_LOG = @p0 ", cep);
                    if (list.Count() > 0)
                    {
                        result.BAIRRO_1_LOG = list.FirstOrDefault().BAIRRO_1_LOG.Trim();
                        result.LOCAL_LOG = list.FirstOrDefault().LOCAL_LOG.Trim();
                        result.NOME_LOG = list.FirstOrDefault().NOME_LOG.Trim();
                        result.TIPO_LOG = list.FirstOrDefault().TIPO_LOG.Trim();
                        result.UF_LOG = list.FirstOrDefault().UF_LOG.Trim();
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }


        #endregion

        #region "UF"

        public string ObterSiglaUF(string ufFulfillment)
        {
            var siglaUf = string.Empty;
            // Accents are removed and the text is upper-cased before comparing, so "São Paulo"
            // matches "SAO PAULO". The comparison is otherwise exact, so extra spaces or an
            // abbreviation do not match, and the result is an empty string.
            ufFulfillment = RemoverAcentuacao(ufFulfillment);
            foreach (var item in JsonUf().ESTADOS)
            {
                // The table is rebuilt from JSON on every call to this method.
                if (ufFulfillment.ToUpper() == item.NOME)
                {
                    siglaUf = item.SIGLA;
                    break;
                }
            }
            return siglaUf;
        }

        public VelviTix.Core.ViewModels.Uf JsonUf()
        {
            // The names are stored in upper case without accents, which is the form ObterSiglaUF
            // produces before comparing. New entries must follow the same form or they never
            // match. Json.NET accepts the single quotes used here.
            var json = JsonConvert.DeserializeObject<VelviTix.Core.ViewModels.Uf>(@"{
            'ESTADOS': [
            {'SIGLA': 'AC','NOME': 'ACRE'},
            {'SIGLA': 'AL','NOME': 'ALAGOAS'},
            {'SIGLA': 'AP','NOME': 'AMAPA'},
            {'SIGLA': 'AM','NOME': 'AMAZONAS'},
            {'SIGLA': 'BA','NOME': 'BAHIA'},
            {'SIGLA': 'CE','NOME': 'CEARA'},
            {'SIGLA': 'DF','NOME': 'DISTRITO FEDERAL'},
            {'SIGLA': 'ES','NOME': 'ESPIRITO SANTO'},
            {'SIGLA': 'GO','NOME': 'GOIAS'},
            {'SIGLA': 'MA','NOME': 'MARANHAO'},
            {'SIGLA': 'MS','NOME': 'MATO GROSSO DO SUL'},
            {'SIGLA': 'MT','NOME': 'MATO GROSSO'},
            {'SIGLA': 'MG','NOME': 'MINAS GERAIS'},
            {'SIGLA': 'PA','NOME': 'PARA'},
            {'SIGLA': 'PB','NOME': 'PARAIBA'},
            {'SIGLA': 'PR','NOME': 'PARANA'},
            {'SIGLA': 'PE','NOME': 'PERNAMBUCO'},
            {'SIGLA': 'PI','NOME': 'PIAUI'},
            {'SIGLA': 'RJ','NOME': 'RIO DE JANEIRO'},
            {'SIGLA': 'RN','NOME': 'RIO GRANDE DO NORTE'},
            {'SIGLA': 'RS','NOME': 'RIO GRANDE DO SUL'},
            {'SIGLA': 'RO','NOME': 'RONDONIA'},
            {'SIGLA': 'RR','NOME': 'RORAIMA'},
            {'SIGLA': 'SC','NOME': 'SANTA CATARINA'},
            {'SIGLA': 'SP','NOME': 'SAO PAULO'},
            {'SIGLA': 'SE','NOME': 'SERGIPE'},
            {'SIGLA': 'TO','NOME': 'TOCANTINS'}
            ]}");

            return json;
        }


        public string RemoverAcentuacao(string text)
        {
            // FormD splits each accented letter into the base letter plus a combining mark.
            // Dropping the NonSpacingMark characters leaves only the base letters, so "Ceará"
            // becomes "Ceara". A null text throws.
            return new string(text.Normalize(NormalizationForm.FormD)
                                  .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                                  .ToArray());
        }


        #endregion
    }
}
