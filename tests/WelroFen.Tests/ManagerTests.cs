using System.Configuration;
using System.IO;
using WelroFen.Manager.Utils;
using Xunit;

namespace WelroFen.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void SettingsSavedEncryptedAreReadBack()
        {
            var exe = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "WelroFen.Service.exe");
            File.WriteAllText(exe, "");
            var dataAccess = Path.Combine(Path.GetDirectoryName(exe), "WelroFen.DataAccess.dll");
            File.WriteAllText(dataAccess, "");
            File.WriteAllText(exe + ".config", @"<configuration><appSettings>
  <add key=""directoryService"" value="""" /><add key=""serviceName"" value="""" /><add key=""serviceAccount"" value="""" /><add key=""timeProcess"" value="""" />
  <add key=""windowsAuthentication"" value="""" /><add key=""serverDB"" value="""" /><add key=""databaseDB"" value="""" /><add key=""userDB"" value="""" />
  <add key=""pwdDB"" value="""" /><add key=""CodigoFilial"" value="""" /><add key=""NomeFilial"" value="""" /><add key=""CodigoLojaOMS"" value="""" />
  <add key=""CodigoTerminal"" value="""" /><add key=""TipoCliente"" value="""" /></appSettings>
<connectionStrings><remove name=""LocalSqliteServer"" />
  <add name=""WelroFenDBEntities"" connectionString=""metadata=res://*/WelroFenDB.csdl|res://*/WelroFenDB.ssdl|res://*/WelroFenDB.msl;provider=System.Data.SqlClient;provider connection string=&quot;data source=old&quot;"" providerName=""System.Data.EntityClient"" />
</connectionStrings></configuration>");

            new ManagerParameters { _Path = exe, _ServiceName = "WelroFenService", _ServiceAccount = "LocalSystem", _TimeProcess = "60000", _ServerDb = @"srv\SQL", _DatabaseName = "LOJA",
                _UserDb = "sa", _PwdUserDb = "senha", _Branch = "12 - CENTRO", _TipoCliente = "001 - VAREJO", _CodigoLojaOMS = "L1", _CodigoTerminal = "T1" }.SetParametersSettings();

            var file = ConfigurationManager.OpenExeConfiguration(exe);
            foreach (var key in new[] { "serverDB", "databaseDB", "userDB", "pwdDB" })
            {
                Assert.DoesNotContain(file.AppSettings.Settings[key].Value, new[] { @"srv\SQL", "LOJA", "sa", "senha", "" });
            }
            var repositories = ConfigurationManager.OpenExeConfiguration(dataAccess).AppSettings.Settings;
            foreach (var key in new[] { "windowsAuthentication", "serverDB", "databaseDB", "userDB", "pwdDB", "CodigoFilial", "NomeFilial", "CodigoTerminal", "TipoCliente" })
            {
                Assert.Equal(file.AppSettings.Settings[key].Value, repositories[key].Value);
            }
            Assert.Equal("CENTRO", repositories["NomeFilial"].Value);
            Assert.Contains(@"Data Source=srv\SQL;Initial Catalog=LOJA;Persist Security Info=True;User ID=sa;Password=senha", file.ConnectionStrings.ConnectionStrings["WelroFenDBEntities"].ConnectionString);
            var read = new ManagerParameters { _Path = exe };
            read.GetParameters();
            Assert.Equal((@"srv\SQL", "LOJA", "sa", "senha", "12 - CENTRO", "12", "WelroFenService", "001 - VAREJO", "T1"),
                (read._ServerDb, read._DatabaseName, read._UserDb, read._PwdUserDb, read._Branch, read._CodigoFilial, read._ServiceName, read._TipoCliente, read._CodigoTerminal));
        }

        [Fact]
        public void TemplateConnStringUsesTheFieldsForEitherAuthentication()
        {
            var parameters = new ManagerParameters { _ServerDb = "srv", _DatabaseName = "LOJA", _UserDb = "sa", _PwdUserDb = "x" };
            Assert.Equal("Data Source=srv;Initial Catalog=LOJA;Integrated Security=SSPI;Connection Timeout=600", parameters.TemplateConnString("a", "b", "c", "d", "e", true));
            Assert.Equal("Data Source=srv;Initial Catalog=LOJA;User ID=sa;Password=x;Connection Timeout=600", parameters.TemplateConnString("a", "b", "c", "d", "e", false));
        }
    }
}
