using System;

namespace VelviTix.Core.ViewModels.Exceptions
{
    public class ReturnException
    {
        public string ChannelID { get; set; }
        public string OrderID { get; set; }
        public string ClientID { get; set; }
        public string OperatorID { get; set; }
        public string FulfillmentID { get; set; }
        public string LocationID { get; set; }
        public string SKU { get; set; }
        public int Qty { get; set; }
        public double RefundValue { get; set; }
        public DateTime PlacedAt { get; set; }
        public bool SendToOMS { get; set; }
        public int QTDE_DEVOLVIDA { get; set; }
        public int QTDE_AVARIA { get; set; }
        public int QTDE_RECUSADA { get; set; }
        public int QTDE_NAO_DEVOLVIDA { get; set; }
        public string ID_EXCEPTION { get; set; }
        public bool INDICA_TREATMENT { get; set; }
        public int QTDE_TOTAL { get; set; }
        public string TICKET { get; set; }
        public double FRETE { get; set; }
        public double FRETE_TOTAL_TREATMENT { get; set; }
        public int QTDE_VENDA { get; set; }
        public string TERMINAL { get; set; }
        public string LANCAMENTO_CAIXA { get; set; }
        public int NOTA_AUTORIZADA { get; set; }
        public int ID_RECORD { get; set; }
    }
}
