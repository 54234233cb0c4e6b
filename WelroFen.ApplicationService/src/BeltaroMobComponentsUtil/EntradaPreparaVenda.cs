/*
 * Holds the input of a sale preparation. PreparaVenda fills it from its loose arguments, and the
 * PreparaVenda overload that runs the sale in a separate AppDomain reads it. On that path
 * Ambiente, Pedido, IdPedido, CodLoja, ComprovantesTEF, TipoDispositivo, ModeloSmart, Terminal and
 * LxPedidoOrigem are set, but only Pedido, CodLoja and Terminal are passed into the domain.
 */
using System.Collections.Generic;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class EntradaPreparaVenda
    {
        public string Pedido { get; set; }
        public string IdPedido { get; set; }
        public string CodLoja { get; set; }
        public string Terminal { get; set; }
        public string Ambiente { get; set; }
        /// <summary>
        /// When called from automatic invoicing, this is a ten-slot array of nulls shared by all
        /// orders.
        /// </summary>
        public string[] ComprovantesTEF { get; set; }
        public string Cliente { get; set; }
        public bool FinalizaVenda { get; set; }
        public long? IdMotivoDesconto { get; set; }
        public string IdentificacaoPedido { get; set; }
        public string IdCrmPfj { get; set; }
        public string NomeCliente { get; set; }
        public string Cpf { get; set; }
        public bool DigitacaoEncerrada { get; set; }
        public bool SomenteVendaShowrooming { get; set; }
        public bool TipoDispositivo { get; set; }
        public byte TipoDocFiscal { get; set; }
        public string ModeloSmart { get; set; }
        public object UnicoVitrine { get; set; }
        public IList<object> UnicoVitrineProducts { get; set; }
        public string RedeemVoucher { get; set; }
        public Coupon CouponSynthesis { get; set; }
        public bool PartnerPromotion { get; set; }
        public object PartnerPromotionCancelObj { get; set; }
        public bool SomenteGift { get; set; }
        public List<GiftServiceTransaction> GiftServiceTransactionList { get; set; }
        public List<ValeTrocaTransaction> ValeTrocaTransactionList { get; set; }
        public string ValeCreditoTransactionNumber { get; set; }
        public string ValeCreditoDocumentId { get; set; }
        public object DadosPinCode { get; set; }
        public string DadosAdicionais { get; set; }
        public object DescontosPedidoUx { get; set; }
        public string Tiposmart { get; set; }
        public string Vendedor { get; set; }
        public int ValeTrocaNro { get; set; }
        public decimal ValeTrocaValor { get; set; }
        public string CustomerEmail { get; set; }
        public List<DeletingPedidoItemUX> DeletingItemList { get; set; }
        /// <summary>
        /// PreparaVenda overwrites this with 4 before running the sale, so any value the caller set
        /// is lost.
        /// </summary>
        public int LxPedidoOrigem { get; set; }
    }
}
