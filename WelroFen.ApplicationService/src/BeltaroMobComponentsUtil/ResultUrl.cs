/*
 * Result container with an outcome flag, messages, fiscal key, URLs, XML, tickets, print data and
 * dictionaries keyed by order id.
 */
using System.Collections.Generic;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class ResultUrl
    {
        /// <summary>
        /// Only SmartPosImpressao and PrintComplement start as empty lists. ListaMotivosDesconto
        /// and all the dictionaries stay null until assigned, so callers must check them before
        /// use.
        /// </summary>
        public ResultUrl()
        {
            this.SmartPosImpressao = new List<ImpressaoSmartPos>();
            this.PrintComplement = new List<string>();
        }
        public string SequencialPreVenda { get; set; }
        public bool Resultado { get; set; }
        public string ChaveNfe { get; set; }
        public string Url { get; set; }
        public string Xml { get; set; }
        public string UrlDanfe { get; set; }

        public string Mensagem { get; set; }

        public string MensagemErro { get; set; }

        public string Ticket { get; set; }

        public List<MotivosDesconto> ListaMotivosDesconto { get; set; }

        public string IdPedidoOrigem { get; set; }

        public string Imagem { get; set; }

        /// <summary>
        /// Maps integer keys to text, separately from the single IdPedidoOrigem string.
        /// </summary>
        public Dictionary<int, string> IdPedidoOrigemDic { get; set; }

        public string LogoDanfeBase64 { get; set; }

        public string URLEnvio { get; set; }

        public string TicketPresente { get; set; }
        public string CabecalhoComprovante { get; set; }

        public List<ImpressaoSmartPos> SmartPosImpressao { get; set; }

        public Dictionary<string, string> ShipmentResponse { get; set; }
        public List<string> PrintComplement { get; set; }

        public string ListaPincodeGerados { get; set; }
        /// <summary>
        /// Values are nullable decimals, so a key can be present with no amount.
        /// </summary>
        public Dictionary<int, decimal?> PedidoOrigemValorAtualizado { get; set; }
    }
}
