/*
 * Plain settings holder filled by Configuracao: branch code and name, terminal, database server
 * and name, credentials and a Windows-authentication flag.
 */
namespace WelroFen.ApplicationService
{
    public class ConfiguracaoModel
    {
        public string CodFilial { get; set; }

        public string Filial { get; set; }

        public string Terminal { get; set; }

        public string Datasource { get; set; }

        public string Banco { get; set; }

        public string Usuario { get; set; }

        public string Senha { get; set; }

        public bool WinAuth { get; set; }
    }
}
