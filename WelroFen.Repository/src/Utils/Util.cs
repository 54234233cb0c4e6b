using WelroFen.DataAccess;
using VelviTix.Core.ViewModels;
using VelviTix.Core.ViewModels.DAV;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelroFen.Repository.Utils
{
    public class Util
    {
        public string _Path { get; set; }

        /// <summary>
        /// Checks only that the value is non-blank and exactly 11 characters long. It does not
        /// check for digits or verify check digits, so "abcdefghijk" returns true.
        /// </summary>
        public bool IsCPF(string cpf)
        {
            if (!string.IsNullOrWhiteSpace(cpf))
            {
                if (cpf.Length != 11)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the first two characters, whatever they are. Blank input returns "". A
        /// one-character input makes Remove throw, the catch swallows it, and "" is returned.
        /// </summary>
        public string RemoveDDDorDDI(string telephone)
        {
            string retDddDDI = string.Empty;
            try
            {
                retDddDDI = String.IsNullOrWhiteSpace(telephone) ? "" : telephone.Remove(0, 2);
            }
            catch (Exception)
            {

            }

            return retDddDDI;
        }

        /// <summary>
        /// Returns the first two characters only when the trimmed length is above 2. The length
        /// test uses the trimmed value but Substring works on the untrimmed one, so leading spaces
        /// become part of the result.
        /// </summary>
        public string GetDDDorDDI(string telephone)
        {
            string retDddDDI = string.Empty;
            try
            {
                if (!string.IsNullOrWhiteSpace(telephone) && telephone.Trim().Length > 2)
                    retDddDDI = String.IsNullOrWhiteSpace(telephone) ? "" : telephone.Substring(0, 2);
            }
            catch (Exception)
            {

            }

            return retDddDDI;
        }

        /// <summary>
        /// Maps a connector id to a fixed key string. Ids other than 1 and 2 return "", so callers
        /// must treat an empty result as "no connector".
        /// </summary>
        public string GetChaveConector(int idConector)
        {
            string chaveLoja;
            switch (idConector)
            {
                case 1:
                    {
                        chaveLoja = "41942FF3-E13B-4D3C-8F1B-430FAE4005E6";
                        break;
                    }
                case 2:
                    {
                        chaveLoja = "76B2490A-3545-463E-B839-95D5327BA3FB";
                        break;
                    }
                default:
                    {
                        chaveLoja = "";
                        break;
                    }
            }
            return chaveLoja;
        }
        /// <summary>
        /// Reads the clock of the database server with GETDATE(), not the local machine clock, so
        /// timestamps match those the database writes itself.
        /// </summary>
        public DateTime getDateDb()
        {
            DateTime dateDb;

            using (WelroFenDBEntities dbContext = new WelroFenDBEntities())
            {
                // ToArray()[0] assumes the query returns a row. GETDATE() always returns one row,
                // so the index is in range.
                dateDb = dbContext.Database.SqlQuery<DateTime>("SELECT GETDATE()").ToArray()[0];
            }

            return dateDb;
        }

        /// <summary>
        /// The attribute binds this method to the store function FX_PARAMETRO_LOJA. The body runs
        /// the same function through Entity SQL, so renaming either one breaks the other.
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_PARAMETRO_LOJA")]
        public string DbGetFxParametroLojaValue(string parametro, string codigoFilial, string parametroPadrao = "")
        {
            List<ObjectParameter> list = new List<ObjectParameter>(2);
            list.Add(new ObjectParameter("PARAMETRO", parametro));
            list.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            string result = string.Empty;
            
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // Only the first row returned is used. MergeOption.NoTracking avoids attaching
                    // results to the context, which is disposed right after.
                    result = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<string>("WelroFenDB.Store.FX_PARAMETRO_LOJA(@PARAMETRO, @CODIGO_FILIAL)", list.ToArray()).Execute(MergeOption.NoTracking).FirstOrDefault<string>();
                }
                // The default replaces only a null or empty result. A value made only of spaces is
                // returned trimmed to "", not replaced by the default.
                if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(parametroPadrao))
                {
                    return parametroPadrao;
                }
                string text = result;
                // Null stays null when no row exists and no default was given, so callers that
                // call Trim on the result must handle null.
                return (text != null) ? text.Trim() : text;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex2)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (System.Data.Entity.Validation.DbEntityValidationResult current in ex2.EntityValidationErrors)
                {
                    stringBuilder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", current.Entry.Entity.GetType().Name, current.Entry.State);
                    foreach (System.Data.Entity.Validation.DbValidationError current2 in current.ValidationErrors)
                    {
                        stringBuilder.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", current2.PropertyName, current2.ErrorMessage);
                    }
                }
                new LogCustomException(1080, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, stringBuilder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                // "throw ex" resets the stack trace to this line. The original trace survives only
                // in the log entry written just before.
                throw ex2;
            }
            catch (Exception ex)
            {
                new LogCustomException(1081, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Usada para durante a execução do software de varejo, informar a string de conexão do banco de dados
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_PARAMETRO_LOJA")]
        public string DbGetFxParametroLojaValue(string parametro, string codigoFilial, string parametroPadrao, string connectionString)
        {
            List<ObjectParameter> list = new List<ObjectParameter>(2);
            list.Add(new ObjectParameter("PARAMETRO", parametro));
            list.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            string result = string.Empty;

            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities(connectionString))
                {
                    result = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<string>("WelroFenDB.Store.FX_PARAMETRO_LOJA(@PARAMETRO, @CODIGO_FILIAL)", list.ToArray()).Execute(MergeOption.NoTracking).FirstOrDefault<string>();
                }
                if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(parametroPadrao))
                {
                    return parametroPadrao;
                }
                return result != null ? result.Trim() : result;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex2)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (System.Data.Entity.Validation.DbEntityValidationResult current in ex2.EntityValidationErrors)
                {
                    stringBuilder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", current.Entry.Entity.GetType().Name, current.Entry.State);
                    foreach (System.Data.Entity.Validation.DbValidationError current2 in current.ValidationErrors)
                    {
                        stringBuilder.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", current2.PropertyName, current2.ErrorMessage);
                    }
                }
                new LogCustomException(1083, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, stringBuilder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw ex2;
            }
            catch (Exception ex)
            {
                new LogCustomException(1084, "DbGetFxParametroLojaValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }
        /// <summary>
        /// Returns every row of FX_OMS_PEDIDO_PGTO for the branch and order. The records are
        /// materialized with ToList before the context is disposed, so they stay readable
        /// afterwards.
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_OMS_PEDIDO_PGTO")]
        public List<DbDataRecord> DbGetFxOmsPedidoPgtoValue(string codigoFilial, int pedido)
        {
            List<ObjectParameter> list = new List<ObjectParameter>(2);
            list.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            list.Add(new ObjectParameter("PEDIDO", pedido));
            try
            {
                List<DbDataRecord> result;
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    result = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_PEDIDO_PGTO(@CODIGO_FILIAL,@PEDIDO)", list.ToArray()).Execute(MergeOption.NoTracking).ToList<DbDataRecord>();
                }
                return result;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex2)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (System.Data.Entity.Validation.DbEntityValidationResult current in ex2.EntityValidationErrors)
                {
                    stringBuilder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", current.Entry.Entity.GetType().Name, current.Entry.State);
                    foreach (System.Data.Entity.Validation.DbValidationError current2 in current.ValidationErrors)
                    {
                        stringBuilder.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", current2.PropertyName, current2.ErrorMessage);
                    }
                }
                new LogCustomException(1053, "DbGetFxOmsPedidoPgtoValue", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, stringBuilder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw ex2;
            }
            catch (Exception ex)
            {
                new LogCustomException(1054, "DbGetFxOmsPedidoPgtoValue", 0, Envio.Upload, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }
        /// <summary>
        /// Unlike its siblings, this method never throws. Any failure is logged and null is
        /// returned, so callers must check for null as well as for an empty list.
        /// </summary>
        [DbFunction("WelroFenDB.Store", "FX_OMS_NF_EXCEPTION")]
        public List<DbDataRecord> DbGetFxOmsNfException(string codigoFilial, string ticket)
        {
            List<DbDataRecord> result;
            try
            {
                List<ObjectParameter> list = new List<ObjectParameter>(2);
                // Null arguments are sent as empty strings, because ObjectParameter needs a typed
                // value.
                list.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial ?? string.Empty));
                list.Add(new ObjectParameter("TICKET", ticket ?? string.Empty));
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    result = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_NF_EXCEPTION(@CODIGO_FILIAL,@TICKET)", list.ToArray()).Execute(MergeOption.NoTracking).ToList<DbDataRecord>();
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1999, "DbGetFxOmsNfException", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                result = null;
            }
            return result;
        }
        [DbFunction("WelroFenDB.Store", "FX_OMS_PEDIDO_CREDITO")]
        public List<DbDataRecord> DbGetFxOmsPedidoCreditoValue(string codigoFilial, int pedido)
        {
            List<ObjectParameter> list = new List<ObjectParameter>(2);
            list.Add(new ObjectParameter("CODIGO_FILIAL", codigoFilial));
            list.Add(new ObjectParameter("PEDIDO", pedido));
            try
            {
                List<DbDataRecord> result;
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    result = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<DbDataRecord>("WelroFenDB.Store.FX_OMS_PEDIDO_CREDITO(@CODIGO_FILIAL,@PEDIDO)", list.ToArray()).Execute(MergeOption.NoTracking).ToList<DbDataRecord>();
                }
                return result;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex2)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (System.Data.Entity.Validation.DbEntityValidationResult current in ex2.EntityValidationErrors)
                {
                    stringBuilder.AppendFormat("Entidade do tipo \"{0}\" no estado \"{1}\" tem os seguintes erros de validação:", current.Entry.Entity.GetType().Name, current.Entry.State);
                    foreach (System.Data.Entity.Validation.DbValidationError current2 in current.ValidationErrors)
                    {
                        stringBuilder.AppendFormat("- Property: \"{0}\", Erro: \"{1}\"", current2.PropertyName, current2.ErrorMessage);
                    }
                }
                new LogCustomException(1085, "DbGetFxOmsPedidoCreditoValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, stringBuilder.ToString(), string.Empty, string.Empty, "seguintes erros de validação na entidade", "", "");
                throw ex2;
            }
            catch (Exception ex)
            {
                new LogCustomException(1086, "DbGetFxOmsPedidoCreditoValue", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Runs a query and discards the result, so its only observable effects are the database
        /// round trip and a thrown exception on failure.
        /// </summary>
        public void GetConsultaOrcamento()
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var r = context.LOJA_PEDIDO.Where(p => p.CNPJ_ESTABELECIMENTO == "").Select(it => new
                    {
                        CODIGO_CLIENTE = it.CODIGO_CLIENTE
                        ,
                        DATA_PEDIDO = it.DATA
                        ,
                        DESCONTO_PEDIDO = it.DESCONTO
                        ,
                        ENTREGUE = it.ENTREGUE

                    }).FirstOrDefault(); ;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1087, "GetConsultaOrcamento", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        public List<string> GetCodigoNomeLoja()
        {
            var lista = new List<string>();

            using (WelroFenDBEntities context = new WelroFenDBEntities())
            {
                // The connection is opened explicitly, so it stays open for the whole foreach
                // enumeration and is closed when the context is disposed.
                context.Database.Connection.Open();

                var result = from x in context.LOJAS_VAREJO
                             join y in context.FILIAIS on x.CODIGO_FILIAL equals y.COD_FILIAL
                             orderby x.CODIGO_FILIAL
                             select new
                             {
                                 CODIGO_FILIAL = x.CODIGO_FILIAL,
                                 FILIAL = x.FILIAL
                             };
                foreach (var item in result)
                {
                    // Each entry has the form "code - name", for example "000123 - LOJA CENTRO".
                    // Both parts are trimmed because the columns may be padded.
                    lista.Add($"{item.CODIGO_FILIAL.ToString().Trim()} - {item.FILIAL.ToString().Trim()}");
                }
            }
            return lista;
        }

        /// <summary>
        /// Reads NomeFilial and CodigoFilial from the config file of WelroFen.Service.exe in the
        /// same folder as this assembly, not from the calling process's own config.
        /// </summary>
        public Filial GetCodigoNomeFilial()
        {
            try
            {
                var Parametros = new AppSettingsSection();
                Filial filial = new Filial();
                // The directory is cut at the last backslash of this assembly's location, so the
                // exe must sit beside this DLL. The path is also kept in _Path.
                _Path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + "\\WelroFen.Service.exe";
                Parametros = ConfigurationManager.OpenExeConfiguration(_Path).AppSettings;
                // A missing key makes Settings[...] return null, so .Value throws
                // NullReferenceException, which is logged and rethrown.
                filial.FILIAL = Parametros.Settings["NomeFilial"].Value.Trim();
                filial.COD_FILIAL = Parametros.Settings["CodigoFilial"].Value.Trim();
                return filial;
            }
            catch (Exception ex)
            {
                new LogCustomException(1088, "GetCodigoNomeFilial", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        public string GetTipoCliente()
        {
            try
            {
                var tipoCliente = string.Empty;
                var Parametros = new AppSettingsSection();
                _Path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\')) + "\\WelroFen.Service.exe";
                Parametros = ConfigurationManager.OpenExeConfiguration(_Path).AppSettings;
                var parm = Parametros.Settings["TipoCliente"].Value.Trim();
                // Only the text after the first '-' is returned. For example "1 - VAREJO" gives
                // "VAREJO", a value with no '-' gives "", and "a-b-c" gives "b".
                if (parm.Contains('-'))
                    tipoCliente = parm.Split('-')[1].Trim();
                return tipoCliente;
            }
            catch (Exception ex)
            {
                new LogCustomException(1089, "GetTipoCliente", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        public LOJAS_VAREJO CreateObjectLojasVarejo(string codigoFilial)
        {
            LOJAS_VAREJO ret = new LOJAS_VAREJO();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    // When no store matches, result is null and the next line throws. The caller
                    // then gets a logged, rethrown NullReferenceException, not an empty object.
                    var result = context.LOJAS_VAREJO.Where(l => l.CODIGO_FILIAL == codigoFilial)
                        .Select(it => new {
                            CODIGO_FILIAL = it.CODIGO_FILIAL,
                            FILIAL = it.FILIAL
                        }).FirstOrDefault();

                    ret.CODIGO_FILIAL = result.CODIGO_FILIAL;
                    ret.FILIAL = result.FILIAL;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1090, "CreateObjectLojasVarejo", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

            return ret;
        }

        public FILIAIS GetCnpj(string filial)
        {
            FILIAIS result = new FILIAIS();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var query = from fili in context.FILIAIS
                                join clif in context.CADASTRO_CLI_FOR on fili.CLIFOR equals clif.CLIFOR
                                where fili.FILIAL == filial
                                select new { fili.FILIAL, clif.CLIFOR, clif.CGC_CPF };

                    // Each FirstOrDefault re-runs the query, so three round trips are made. No
                    // matching branch throws NullReferenceException on the first line.
                    result.FILIAL = query.FirstOrDefault().FILIAL;
                    result.CLIFOR = query.FirstOrDefault().CLIFOR;
                    result.CGC_CPF = query.FirstOrDefault().CGC_CPF;
                }

                return result;
            }
            catch (Exception ex)
            {
                new LogCustomException(1091, "GetCnpj", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Returns "CANCEL" when no change-tracking row matches the order, fulfillment and order
        /// number, and "RETURN" when one exists.
        /// </summary>
        public string ObtemExceptionType(DAV dav)
        {
            string typeException;

            using (var context = new WelroFenDBEntities())
            {
                typeException = context.OMS_CHANGE_TRACKING
                    .Where(p => p.ORDERID == dav.OrderId && p.ID_FULFILLMENT == dav.Id & p.PEDIDO == dav.PEDIDO)
                    .Select(it => new
                    {
                        ORDERID = it.ORDERID,
                        ID_FULFILLMENT = it.ID_FULFILLMENT
                    }).FirstOrDefault<dynamic>() == null ? "CANCEL" : "RETURN";
            }

            return typeException;
        }

        /// <summary>
        /// Looks up an address by the full 8-digit postal code. The parse runs outside the try, so
        /// a null or non-numeric code throws to the caller. Once inside the try, any failure
        /// returns the partly filled or empty Cadcep.
        /// </summary>
        public Cadcep ObterDadosCadCep8(string cep)
        {
            // The hyphen is removed and the code is compared as an integer, so "01310-100" is
            // matched as 1310100. Leading zeros therefore do not matter.
            int intCEP = Int32.Parse(cep.Replace("-", ""));
            DbRawSqlQuery<Cadcep> result = null;
            Cadcep cepRet = new Cadcep();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    result = context.Database.SqlQuery<Cadcep>("SELECT TOP(1)  NOME_LOG, LOCAL_LOG, BAIRRO_1_LOG, UF_LOG, TIPO_LOG FROM CADCEP WHERE CEP8_LOG = @cep ", new SqlParameter("@cep", intCEP));
                    // Count() and each FirstOrDefault() run the raw query again, so six round
                    // trips are made. A null column makes Trim throw, and the catch then returns
                    // the fields set so far.
                    if (result.Count() > 0)
                    {
                        cepRet.BAIRRO_1_LOG = result.FirstOrDefault().BAIRRO_1_LOG.Trim();
                        cepRet.LOCAL_LOG = result.FirstOrDefault().LOCAL_LOG.Trim();
                        cepRet.NOME_LOG = result.FirstOrDefault().NOME_LOG.Trim();
                        cepRet.TIPO_LOG = result.FirstOrDefault().TIPO_LOG.Trim();
                        cepRet.UF_LOG = result.FirstOrDefault().UF_LOG.Trim();
                    }
                }
                return cepRet;
            }
            catch (Exception ex)
            {
                return cepRet;
            }
        }

        /// <summary>
        /// Looks up by the first five digits only. Substring throws, outside the try, when fewer
        /// than 5 characters remain after the hyphen is removed.
        /// </summary>
        public Cadcep ObterDadosCadCep5(string cep)
        {
            cep = cep.Replace("-", "").Substring(0, 5);
            DbRawSqlQuery<Cadcep> result = null;
            Cadcep cepRet = new Cadcep();
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    result = context.Database.SqlQuery<Cadcep>("SELECT TOP(1)  NOME_LOG, LOCAL_LOG, BAIRRO_1_LOG, UF_LOG, TIPO_LOG FROM CADCEP WHERE CEP5_LOG = @cep ", new SqlParameter("@cep", cep));
                    if (result.Count() > 0)
                    {
                        cepRet.BAIRRO_1_LOG = result.FirstOrDefault().BAIRRO_1_LOG.Trim();
                        cepRet.LOCAL_LOG = result.FirstOrDefault().LOCAL_LOG.Trim();
                        cepRet.NOME_LOG = result.FirstOrDefault().NOME_LOG.Trim();
                        cepRet.TIPO_LOG = result.FirstOrDefault().TIPO_LOG.Trim();
                        cepRet.UF_LOG = result.FirstOrDefault().UF_LOG.Trim();
                    }
                }
                return cepRet;
            }
            catch (Exception ex)
            {
                return cepRet;
            }
        }

        /// <summary>
        /// Accents are removed and the name is upper-cased before matching. For example "São Paulo"
        /// becomes "SAO PAULO" and gives "SP". Names that are not in the table give "".
        /// </summary>
        public string ObterSiglaUF(string ufFulfillment)
        {
            string ufSigla = string.Empty;            
            ufFulfillment = RemoverAcentuacao(ufFulfillment);

            // The table is parsed from JSON again on every call.
            foreach (ESTADO Estado in JsonUf().ESTADOS)
            {
                if (ufFulfillment.ToUpper() == Estado.NOME)
                {
                    ufSigla = Estado.SIGLA;
                    break;                        
                }
            }

            return ufSigla;
        }

        public Uf JsonUf()
        {
            // Names are stored upper-case and without accents, because ObterSiglaUF compares
            // against text normalized that way.
            var jsonUf = "{\r\n            'ESTADOS': [\r\n            {'SIGLA': 'AC','NOME': 'ACRE'},\r\n            {'SIGLA': 'AL','NOME': 'ALAGOAS'},\r\n            {'SIGLA': 'AP','NOME': 'AMAPA'},\r\n            {'SIGLA': 'AM','NOME': 'AMAZONAS'},\r\n            {'SIGLA': 'BA','NOME': 'BAHIA'},\r\n            {'SIGLA': 'CE','NOME': 'CEARA'},\r\n            {'SIGLA': 'DF','NOME': 'DISTRITO FEDERAL'},\r\n            {'SIGLA': 'ES','NOME': 'ESPIRITO SANTO'},\r\n            {'SIGLA': 'GO','NOME': 'GOIAS'},\r\n            {'SIGLA': 'MA','NOME': 'MARANHAO'},\r\n            {'SIGLA': 'MS','NOME': 'MATO GROSSO DO SUL'},\r\n            {'SIGLA': 'MT','NOME': 'MATO GROSSO'},\r\n            {'SIGLA': 'MG','NOME': 'MINAS GERAIS'},\r\n            {'SIGLA': 'PA','NOME': 'PARA'},\r\n            {'SIGLA': 'PB','NOME': 'PARAIBA'},\r\n            {'SIGLA': 'PR','NOME': 'PARANA'},\r\n            {'SIGLA': 'PE','NOME': 'PERNAMBUCO'},\r\n            {'SIGLA': 'PI','NOME': 'PIAUI'},\r\n            {'SIGLA': 'RJ','NOME': 'RIO DE JANEIRO'},\r\n            {'SIGLA': 'RN','NOME': 'RIO GRANDE DO NORTE'},\r\n            {'SIGLA': 'RS','NOME': 'RIO GRANDE DO SUL'},\r\n            {'SIGLA': 'RO','NOME': 'RONDONIA'},\r\n            {'SIGLA': 'RR','NOME': 'RORAIMA'},\r\n            {'SIGLA': 'SC','NOME': 'SANTA CATARINA'},\r\n            {'SIGLA': 'SP','NOME': 'SAO PAULO'},\r\n            {'SIGLA': 'SE','NOME': 'SERGIPE'},\r\n            {'SIGLA': 'TO','NOME': 'TOCANTINS'}\r\n            ]}";

            return JsonConvert.DeserializeObject<Uf>(jsonUf);                
        }

        public string RemoverAcentuacao(string text)
        {
            // FormD splits accented letters into a base letter plus combining marks, and the marks
            // are dropped. For example "é" becomes "e". A null text throws.
            return new string(text.Normalize(NormalizationForm.FormD).Where(ch => char.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
        }

        // Verifica se o faturamento automatico na Central de Pedidos esta habilitado.
        public bool FaturamentoAutomaticoOMSHabilitado(string codigoLoja, string codigoTerminal)
        {
            bool ret = false;
            // The codigoLoja and codigoTerminal arguments are not used. The branch always comes
            // from the service config file.
            string parm = DbGetFxParametroLojaValue("OMS_FATURAMENTOAUTOMATICO", GetCodigoNomeFilial().COD_FILIAL.Trim());
            // Only the exact string ".T." counts as enabled. Null, "", "T" and ".t." all count as
            // disabled.
            ret = ".T.".Equals(parm);
            return ret;
        }

        // Verifica se a doação esta habilitada.
        public bool DoacaoHabilitada(string codigoLoja, string codigoTerminal)
        {
            bool ret = false;
            string parm = DbGetFxParametroLojaValue("DOACAO_PERMITE", GetCodigoNomeFilial().COD_FILIAL.Trim());
            ret = ".T.".Equals(parm);
            return ret;
        }

        /// <summary>
        /// True only when both SERVICO_MIDE_CLIENT and PORTA_IP_MIDE_CLIENT have a non-blank value
        /// at some level. Each is searched terminal first, then branch, then global, and the search
        /// stops at the first level that has a value.
        /// </summary>
        public bool UtilizaDFe(string codigoLoja, string codigoTerminal)
        {
            bool ret = false;
            try
            {
                var parametroMide = false;
                var parametroPortaIP = false;
                var listPrmLojaTerm = new List<PARAMETROS_LOJA_TERMINAL>();
                var listPrmLoja = new List<PARAMETROS_LOJA>();
                var listPrm = new List<PARAMETROS>();

                // Tenta achar algum registro no PARAMETROS_LOJA_TERMINAL específico para o terminal.
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql =
                        "Select * From parametros_loja_terminal " +
                        "Where parametro = 'SERVICO_MIDE_CLIENT' " +
                        "And Rtrim(Ltrim(valor_atual)) <> '' " +
                        "And codigo_filial = @codigoFilial " +
                        "And terminal = @terminal";
                    listPrmLojaTerm = context.Database.SqlQuery<PARAMETROS_LOJA_TERMINAL>(sql,
                        new SqlParameter("@codigoFilial", codigoLoja),
                        new SqlParameter("@terminal", codigoTerminal)).ToList();
                }
                // Rows whose value is only blanks are excluded by the SQL, so such a row does not
                // stop the fall-through to the next level.
                parametroMide = (listPrmLojaTerm.Count > 0);

                // Se não encontrou, tenta achar algum registro no PARAMETROS_LOJA, para algum terminal.
                if (!parametroMide)
                {
                    using (WelroFenDBEntities context = new WelroFenDBEntities())
                    {
                        var sql =
                            "Select * From parametros_loja " +
                            "Where parametro = 'SERVICO_MIDE_CLIENT' " +
                            "And Rtrim(Ltrim(valor_atual)) <> '' " +
                            "And codigo_filial = @codigoFilial";
                        listPrmLoja = context.Database.SqlQuery<PARAMETROS_LOJA>(sql,
                            new SqlParameter("@codigoFilial", codigoLoja)).ToList();
                    }
                    parametroMide = (listPrmLoja.Count > 0);
                }

                // Se não encontrou, tenta achar algum registro no PARAMETROS, para algum terminal.
                if (!parametroMide)
                {
                    using (WelroFenDBEntities context = new WelroFenDBEntities())
                    {
                        var sql =
                            "Select * From parametros " +
                            "Where parametro = 'SERVICO_MIDE_CLIENT' " +
                            "And Rtrim(Ltrim(valor_atual)) <> ''";
                        listPrm = context.Database.SqlQuery<PARAMETROS>(sql).ToList();
                    }
                    parametroMide = (listPrm.Count > 0);
                }


                // Tenta achar algum registro no PARAMETROS_LOJA_TERMINAL específico para o terminal.
                if (parametroMide)
                {
                    using (WelroFenDBEntities context = new WelroFenDBEntities())
                    {
                        var sql =
                            "Select * From parametros_loja_terminal " +
                            "Where parametro = 'PORTA_IP_MIDE_CLIENT' " +
                            "And Rtrim(Ltrim(valor_atual)) <> '' " +
                            "And codigo_filial = @codigoFilial " +
                            "And terminal = @terminal";
                        listPrmLojaTerm = context.Database.SqlQuery<PARAMETROS_LOJA_TERMINAL>(sql,
                            new SqlParameter("@codigoFilial", codigoLoja),
                            new SqlParameter("@terminal", codigoTerminal)).ToList();
                    }
                    parametroPortaIP = (listPrmLojaTerm.Count > 0);

                    // Se não encontrou, tenta achar algum registro no PARAMETROS_LOJA, para algum terminal.
                    if (!parametroPortaIP)
                    {
                        using (WelroFenDBEntities context = new WelroFenDBEntities())
                        {
                            var sql =
                                "Select * From parametros_loja " +
                                "Where parametro = 'PORTA_IP_MIDE_CLIENT' " +
                                "And Rtrim(Ltrim(valor_atual)) <> '' " +
                                "And codigo_filial = @codigoFilial";
                            listPrmLoja = context.Database.SqlQuery<PARAMETROS_LOJA>(sql,
                                new SqlParameter("@codigoFilial", codigoLoja)).ToList();
                        }
                        parametroPortaIP = (listPrmLoja.Count > 0);
                    }

                    // Se não encontrou, tenta achar algum registro no PARAMETROS, para algum terminal.
                    if (!parametroPortaIP)
                    {
                        using (WelroFenDBEntities context = new WelroFenDBEntities())
                        {
                            var sql =
                                "Select * From parametros " +
                                "Where parametro = 'PORTA_IP_MIDE_CLIENT' " +
                                "And Rtrim(Ltrim(valor_atual)) <> ''";
                            listPrm = context.Database.SqlQuery<PARAMETROS>(sql).ToList();
                        }
                        parametroPortaIP = (listPrm.Count > 0);
                    }
                }

                ret = (parametroMide && parametroPortaIP);
            }
            catch (Exception ex)
            {
                new LogCustomException(1094, "UtilizaDFe", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Picks the receipt printer from IMPRESSORA_NFCE, terminal level first, then branch, then
        /// global. A level's value is accepted only if a printer with that exact name is installed.
        /// Otherwise the search falls back to the machine's default printer.
        /// </summary>
        public string GetImpressora(string codigoLoja, string terminal)
        {
            string ret = "";
            try
            {
                var listPrmLojaTerm = new List<PARAMETROS_LOJA_TERMINAL>();
                var listPrmLoja = new List<PARAMETROS_LOJA>();
                var listPrm = new List<PARAMETROS>();

                // Tentativa 1: Sujeito ao nivel terminal por loja. (Caso exista)
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql =
                        "Select * From parametros_loja_terminal " +
                        "Where parametro = 'IMPRESSORA_NFCE' " +
                        "And codigo_filial = @codigoFilial " +
                        "And terminal = @terminal";
                    listPrmLojaTerm = context.Database.SqlQuery<PARAMETROS_LOJA_TERMINAL>(sql,
                        new SqlParameter("@codigoFilial", codigoLoja),
                        new SqlParameter("@terminal", terminal)).ToList();
                }
                if (listPrmLojaTerm.Count > 0)
                {
                    ret = listPrmLojaTerm.FirstOrDefault().VALOR_ATUAL;
                    // The installed-printer check uses the trimmed name, but the untrimmed value
                    // is returned, so padded names reach the caller as they are.
                    if (ImpressoraExiste(ret.Trim())) return ret;
                }

                // Tentativa 2: Sujeito ao nivel loja por filial. (Caso exista)
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql =
                        "Select * From parametros_loja " +
                        "Where parametro = 'IMPRESSORA_NFCE' " +
                        "And codigo_filial = @codigoFilial";
                    listPrmLoja = context.Database.SqlQuery<PARAMETROS_LOJA>(sql,
                        new SqlParameter("@codigoFilial", codigoLoja)).ToList();
                }
                if (listPrmLoja.Count > 0)
                {
                    ret = listPrmLoja.FirstOrDefault().VALOR_ATUAL;
                    if (ImpressoraExiste(ret.Trim())) return ret;
                }

                // Tentativa 3: Sujeito ao nivel loja geral. (Caso exista)
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql =
                        "Select * From parametros " +
                        "Where parametro= 'IMPRESSORA_NFCE'";
                    listPrm = context.Database.SqlQuery<PARAMETROS>(sql).ToList();
                }
                if (listPrm.Count > 0)
                {
                    // The global value is not returned directly. It goes through the same
                    // installed check below, and the default printer replaces it when the check
                    // fails.
                    ret = listPrm.FirstOrDefault().VALOR_ATUAL;
                }

                if (!ImpressoraExiste(ret.Trim()))
                {
                    ret = GetImpressoraPadrao();
                }
            }
            catch (Exception)
            {
                // Any error, including a null VALOR_ATUAL hitting Trim, yields "", meaning no
                // printer.
                ret = "";
            }

            return ret;
        }

        /// <summary>
        /// Sets the order back to not delivered with origin 4, then deletes its sale links. The two
        /// statements run separately, so a failure in the second leaves the first applied.
        /// </summary>
        public void RetornarPedidoParaPendente(string strPedido, string strCodLoja)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql = "Update Loja_Pedido set Entregue = 0, lx_pedido_origem = 4 Where codigo_filial_origem = @strCodLoja and pedido = @pedido";
                    context.Database.ExecuteSqlCommand(sql, new SqlParameter("@pedido", strPedido), new SqlParameter("@strCodLoja", strCodLoja));
                    sql = "Delete Loja_Pedido_Venda Where codigo_filial_origem = @strCodLoja and pedido = @pedido";
                    context.Database.ExecuteSqlCommand(sql, new SqlParameter("@pedido", strPedido), new SqlParameter("@strCodLoja", strCodLoja));
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1092, "RetornarPedidoParaPendente", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Sets situacao_oms to 4 for the order. The log entry reuses code 1092 and the name of
        /// RetornarPedidoParaPendente.
        /// </summary>
        public void AtualizarSituacaoPedido(string strPedido, string strCodLoja)
        {
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var sql = "Update Loja_Pedido set situacao_oms = 4 Where codigo_filial_origem = @strCodLoja and pedido = @pedido";
                    context.Database.ExecuteSqlCommand(sql, new SqlParameter("@pedido", strPedido), new SqlParameter("@strCodLoja", strCodLoja));
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1092, "RetornarPedidoParaPendente", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        public void AtualizarSituacaoProcessamento(Guid guidPedido, int idPedido, int situacao, string strCodLoja)
        {
            try
            {
                var strSql = "";
                using (var context = new WelroFenDBEntities())
                {
                    // An idPedido of 0 means no order number yet, so only the status is updated
                    // and the stored pedido is left alone.
                    if (idPedido != 0)
                    {
                        strSql = "Update Loja_Conector_Pedido Set " +
                                 " Situacao_Processamento = @situacao, " +
                                 " pedido = @pedido " +
                                 " Where codigo_filial_origem = @strCodLoja and Guid_Pedido = @guidPedido";
                        context.Database.ExecuteSqlCommand(strSql, new SqlParameter("@guidPedido", guidPedido),
                                                                  new SqlParameter("@strCodLoja", strCodLoja),
                                                                  new SqlParameter("@situacao", situacao),
                                                                  new SqlParameter("@pedido", idPedido));
                    }
                    else
                    {
                        strSql = "Update Loja_Conector_Pedido Set " +
                                 " Situacao_Processamento = @situacao " +
                                 " Where codigo_filial_origem = @strCodLoja and Guid_Pedido = @guidPedido";
                        context.Database.ExecuteSqlCommand(strSql, new SqlParameter("@guidPedido", guidPedido),
                                                                  new SqlParameter("@strCodLoja", strCodLoja),
                                                                  new SqlParameter("@situacao", situacao));
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1092, "AtualizarSituacaoProcessamento", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Returns SITUACAO_OMS of the first matching order. A missing order or a null status both
        /// return 0, so 0 cannot be told apart from "not found".
        /// </summary>
        public int VerificaStatusPedido(string idPedidoOrigem, string idEntregaOrigem, string strCodLoja)
        {
            LOJA_PEDIDO result = new LOJA_PEDIDO();
            int statusOMS = 0;
            try
            {
                using (WelroFenDBEntities context = new WelroFenDBEntities())
                {
                    var query = context.LOJA_PEDIDO.Where(l => l.CODIGO_FILIAL_ORIGEM == strCodLoja && l.ID_PEDIDO_ORIGEM == idPedidoOrigem && l.ID_ENTREGA_ORIGEM == idEntregaOrigem)
                        .Select(it => new
                        {
                            CODIGO_FILIAL_ORIGEM = it.CODIGO_FILIAL_ORIGEM,
                            SITUACAO_OMS = it.SITUACAO_OMS,
                            PEDIDO = it.PEDIDO
                        }).FirstOrDefault<dynamic>();

                    if (query != null)
                    {
                        result.CODIGO_FILIAL_ORIGEM = query.CODIGO_FILIAL_ORIGEM;
                        result.SITUACAO_OMS = query.SITUACAO_OMS;
                        result.PEDIDO = query.PEDIDO;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1097, "VerificaStatusPedido", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }

            if (result.SITUACAO_OMS.HasValue)
            {
                statusOMS = result.SITUACAO_OMS.Value;
            }

            return statusOMS;
        }

        #region PRIVATE METHODS
        private bool ImpressoraExiste(string printerName)
        {
            // Pega lista de impressoras.
            foreach (string strPrinter in PrinterSettings.InstalledPrinters)
            {
                // The match is exact and case-sensitive against the names Windows reports.
                if ((string)strPrinter == printerName)
                    return true;
            }
            return false;
        }

        private string GetImpressoraPadrao()
        {
            string ret = "";
            PrinterSettings Settings = new PrinterSettings();
            // An empty string is returned when no default printer is configured.
            if (Settings.PrinterName != null && !Settings.PrinterName.Equals(""))
            {
                ret = Settings.PrinterName;
            }
            return ret;
        }

        public ResultStatusTerminal GetStatusLojaTerminal(string codigoLoja, string terminal)
        {
            ResultStatusTerminal result;
            // Only the local date is passed, without the time, so the procedure sees the
            // terminal's status for today.
            var data = DateTime.Now.Date;

            using (var contexto = new WelroFenDBEntities())
            {
                result = contexto.Database.SqlQuery<ResultStatusTerminal>(
                    $"exec LX_LJ_STATUS_TERMINAL @codigoLoja, @terminal, @data",
                new SqlParameter[] {
                        new SqlParameter("@codigoLoja", codigoLoja),
                        new SqlParameter("@terminal", terminal),
                        new SqlParameter("@data", data)
                }).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when the column is not found. A varchar(max) column reports -1, and a column
        /// that is not character data returns NULL, which int materialization cannot hold.
        /// </summary>
        public int GetColumnMaxLength(string tableName, string column)
        {
            int ret = 0;
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    var sql = "select CHARACTER_MAXIMUM_LENGTH from INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @column";
                    // When the table name exists in several schemas, only the first row is used.
                    ret = context.Database.SqlQuery<int>(sql, new SqlParameter("@tableName", tableName),
                                                               new SqlParameter("@column", column)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1301, "GetColumnMaxLength", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Returns null, not "", when no branch has that name, because FirstOrDefault overwrites
        /// the initial value.
        /// </summary>
        public string GetCodFilial(string nomeFilial)
        {
            string ret = "";
            try
            {
                using (var context = new WelroFenDBEntities())
                {
                    var sql = "select COD_FILIAL from FILIAIS where FILIAL = @nomefilial";
                    ret = context.Database.SqlQuery<string>(sql, new SqlParameter("@nomefilial", nomeFilial)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1302, "GetCodFilial", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, "", "");
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Reads the value from the first registry key, then from the "-e" key only when the first
        /// is missing or empty. A value that is not a string makes the cast throw.
        /// </summary>
        public string GetRegistryValue(string chavePesq)
        {
            string valor = string.Empty;
            string chaveWelroFenDB = string.Empty;
            string chaveBeltaroPOS = string.Empty;

            chaveWelroFenDB = @"HKEY_CURRENT_USER\Software\Beltaro Sistemas\BeltaroPOS";
            chaveBeltaroPOS = @"HKEY_CURRENT_USER\Software\Beltaro Sistemas\BeltaroPOS-e";
            
            valor = (string)Registry.GetValue(chaveWelroFenDB, chavePesq, "") ?? "";

            if (string.IsNullOrEmpty(valor))
            {
                valor = (string)Registry.GetValue(chaveBeltaroPOS, chavePesq, "") ?? "";
            }

            return valor;
        }

        public bool IsCnpj(string cnpj)
        {
            // Check-digit validation for a 14-digit tax ID. The first 12 digits are weighted by
            // multiplicador1 to get the 13th digit, then those 13 by multiplicador2 to get the
            // 14th. A remainder mod 11 below 2 gives digit 0, otherwise the digit is 11 minus the
            // remainder.
            int[] multiplicador1 = new int[12] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[13] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            // Punctuation is stripped before the length check, so "12.345.678/0001-95" and
            // "12345678000195" are treated the same. A null input throws here instead of returning
            // false.
            cnpj = cnpj.Trim();
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");
            // Only exactly 14 characters after stripping can pass. Any other length returns false
            // before any digit is parsed.
            if (cnpj.Length != 14)
            {
                return false;
            }
            string tempCnpj = cnpj.Substring(0, 12);
            int soma = 0;
            for (int i = 0; i < 12; i++)
            {
                // int.Parse throws FormatException on a non-digit character, so letters among the
                // 14 characters surface as an exception, not as false.
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador1[i];
            }
            // Example: a sum of 200 gives 200 % 11 = 2, so the digit is 11 - 2 = 9. A sum of 198
            // gives remainder 0, so the digit is 0.
            int resto = (soma % 11);
            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }
            string digito = resto.ToString();
            tempCnpj = tempCnpj + digito;
            soma = 0;
            for (int i = 0; i < 13; i++)
            {
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador2[i];
            }
            resto = (soma % 11);
            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }
            digito = digito + resto.ToString();
            // Both computed digits are compared as a two-character suffix, so the input must end
            // with exactly those two digits in order.
            return cnpj.EndsWith(digito);
        }
        #endregion PRIVATE METHODS
    }
}
