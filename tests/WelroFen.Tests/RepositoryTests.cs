using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using VelviTix.Core.ViewModels.Conector;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using Xunit;

// Mono's runtime now and then crashed loading classes while test classes ran side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelroFen.Tests
{
    public class RepositoryTests
    {
        private static string NovoArquivo() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

        [Fact]
        public void LogFile_WritesEachEntryAndReadsThemBack()
        {
            string arquivo = NovoArquivo();
            LogFile log = new LogFile();

            log.WriteLogInformation(arquivo, "Beltaro OMS - Serviço iniciado");
            log.WriteLogInformation(arquivo, "Beltaro OMS - Iniciado o download");

            var linhas = log.ReadLogfile(arquivo).Tables["Log.BeltaroOMS"].Rows;
            Assert.Equal(2, linhas.Count);
            Assert.Equal("Beltaro OMS - Iniciado o download", linhas[1]["Mensagem"]);
        }

        [Fact]
        public void LogFile_DropsTheSameMessageWithinAMinute()
        {
            string arquivo = NovoArquivo();
            LogFile log = new LogFile();

            log.WriteLogInformation(arquivo, "Efetuando validação de acesso ao servidor");
            log.WriteLogInformation(arquivo, "Efetuando validação de acesso ao servidor");

            Assert.Single(log.ReadLogfile(arquivo).Tables["Log.BeltaroOMS"].Rows);
        }

        [Fact]
        public void ExceptionExtension_JoinsInnerMessagesAndDropsTheEntityFrameworkWrapper()
        {
            var ex = new Exception("Falha ao gravar", new Exception("An error occurred while executing the command definition. See the inner exception for details.", new Exception("Timeout expired")));

            Assert.Equal("Falha ao gravar\n\nTimeout expired", ex.GetCompleteExceptionMessage());
        }

        [Fact]
        public void ProtectedPassword_DecryptsWhatItEncryptedAndGivesEmptyForPlainText()
        {
            string cifrado = ProtectedPassword.EncryptString(ProtectedPassword.ToSecureString("senha"));

            Assert.Equal("senha", ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString(cifrado)));
            Assert.Equal("", ProtectedPassword.ToInsecureString(ProtectedPassword.DecryptString("servidor")));
        }

        [Fact]
        public void Util_StateNameGivesItsCodeAndUnknownNameGivesEmpty()
        {
            Assert.Equal("SP", new Util().ObterSiglaUF("São Paulo"));
            Assert.Equal("", new Util().ObterSiglaUF("Buenos Aires"));
        }

        [Fact]
        public void Util_CnpjCheckDigitsAreVerified()
        {
            Assert.True(new Util().IsCnpj("11.222.333/0001-81"));
            Assert.False(new Util().IsCnpj("11.222.333/0001-82"));
        }

        [Fact]
        public void Util_TelephoneSplitsIntoAreaCodeAndNumber()
        {
            Assert.Equal("11", new Util().GetDDDorDDI("11987654321"));
            Assert.Equal("987654321", new Util().RemoveDDDorDDI("11987654321"));
        }

        [Fact]
        public void OrderRepository_DavSequenceAddsOneAndKeepsTenDigits()
        {
            Assert.Equal("0000000100", new OrderRepository("Data Source=.").SomaString("0000000099", "1"));
        }

        [Fact]
        public void OrderRepository_OrderFromAnUnknownConnectorIsRefused()
        {
            var pedido = new PedidoConector(new PedidoCabecalhoConector(), new List<PedidoProdutoConector>(), new List<PedidoPgtoConector>(), new List<PedidoEntregaConector>(), new List<PedidoParcelaFiscalConector>());

            Assert.False(new OrderRepository("Data Source=.").ValidaPedidoConector(pedido, 99));
        }

        [DllImport("libc")]
        private static extern int mkdir(string pasta, int modo);

        [DllImport("libc")]
        private static extern int link(string existente, string novo);

        public class Servico : MarshalByRefObject
        {
            public string Conexao() => new OrderRepository("").ConnectionString;
        }

        [Fact]
        public void OrderRepository_BuiltAsTheServiceBuildsItConnectsFromTheShippedDataAccessConfig()
        {
            // The repository takes its folder from its location up to the last backslash, as on
            // Windows. Loaded from the folder named "<pasta>\bin" (made with libc, since Mono maps
            // backslashes in managed calls), it opens <pasta>\WelroFen.DataAccess.dll.config, which
            // MONO_IOMAP maps to the shipped file copied into <pasta>.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            foreach (string arquivo in Directory.GetFiles(bin, "WelroFen.DataAccess.dll*"))
                File.Copy(arquivo, Path.Combine(pasta, Path.GetFileName(arquivo)));
            Assert.Equal(0, mkdir(pasta + "\\bin", Convert.ToInt32("755", 8)));
            foreach (string dll in Directory.GetFiles(bin, "*.dll"))
                Assert.Equal(0, link(dll, pasta + "\\bin/" + Path.GetFileName(dll)));

            AppDomain dominio = AppDomain.CreateDomain("servico", null, new AppDomainSetup { ApplicationBase = pasta + "\\bin" });
            Servico servico = (Servico)dominio.CreateInstanceAndUnwrap(typeof(Servico).Assembly.FullName, typeof(Servico).FullName);

            Assert.Equal("Data Source=localhost;Initial Catalog=WELROFEN;Integrated Security=false;Persist Security Info=True;User ID=sa;Password=", servico.Conexao());
            AppDomain.Unload(dominio);
        }
    }
}
