using System;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoParcelaFiscalConector
    {
        public string CODIGO_FILIAL { get; set; }
        public Guid GUID_PEDIDO { get; set; }
        public string ID_ENTREGA_ORIGEM { get; set; }
        public string ID_PEDIDO_ORIGEM { get; set; }
        public string TERMINAL { get; set; }
        public int ORDEM_ENVIO { get; set; }
        public decimal? VALOR { get; set; }
        public string CNPJ_CREDENCIADORA { get; set; }
        public string AUTORIZACAO { get; set; }
        public string BANDEIRA { get; set; }
        public int? TIPO_INTEGRA { get; set; }
        public string TIPO_PAGAMENTO { get; set; }
        public string CODIGO_ADMINISTRADORA { get; set; }
        public DateTime? DATA_PARA_TRANSFERENCIA { get; set; }
        public DateTime? DATA_HORA_PGTO { get; set; }
        public string CNPJ_BENEF { get; set; }
        public string UF_PAG { get; set; }
        public string CNPJ_PAG { get; set; }
        public string TERMINAL_PGTO { get; set; }
    }
}
