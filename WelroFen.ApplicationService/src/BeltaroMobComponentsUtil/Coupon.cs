/*
 * Plain data holder for a coupon record: branch, order, promotion id, coupon and voucher
 * identifiers, order and transfer dates, return message, prefix, status and terminal.
 */
using System;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class Coupon
    {
        public string CodigoFilial { get; set; }
        public int Pedido { get; set; }
        public int IdPromocao { get; set; }
        public string CouponID { get; set; }
        public string VoucherNumber { get; set; }
        public DateTime DataPedido { get; set; }
        public string MensagemRetorno { get; set; }
        public DateTime DataParaTransferencia { get; set; }
        public string PrefixoCupom { get; set; }
        public string StatusCupom { get; set; }
        public string Terminal { get; set; }
    }
}
