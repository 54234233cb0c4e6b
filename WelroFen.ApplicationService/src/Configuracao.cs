/*
 * Builds a ConfiguracaoModel from appSettings: server, database, user, password, branch code,
 * branch name and terminal. Windows authentication is always off. pwdDb must be present, and every
 * pair of adjacent single quotes is removed from it.
 */
using System;
using System.Configuration;

namespace WelroFen.ApplicationService
{
    public class Configuracao
    {
        public ConfiguracaoModel Dados { get; set; }

        public Configuracao()
        {
            this.Dados = new ConfiguracaoModel();
            var settings = ConfigurationManager.AppSettings;

            this.Dados.Datasource = settings["ServerDb"];
            this.Dados.Banco = settings["databaseDB"];
            this.Dados.Usuario = settings["userDB"];
            this.Dados.Senha = settings["pwdDb"].Replace("''", "");
            this.Dados.WinAuth = false;            
            this.Dados.CodFilial = settings["CodigoLojaOMS"];
            this.Dados.Filial = settings["NomeFilial"];
            this.Dados.Terminal = settings["CodigoTerminal"];
        }                
    }
}
