using System;

namespace VelviTix.Core.ViewModels.Exceptions
{
    public class DadosPagamento
    {
        public string tipoPgto { get; set; }
        public string numeroValeOmni { get; set; }
        public string codigoCliente { get; set; }
        public string nsuHost { get; set; }
        public DateTime dataTransacao { get; set; }
    }
}
