/*
 * Plain data for one card transaction: order, branch, card number, CNPJ, request type, decimal
 * amount, timestamp, both NSU values and PIN; it has no behavior.
 */
using System;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class GiftServiceTransaction
    {
        public int Pedido { get; set; }
        public string CodigoFilial { get; set; }
        public string NumeroCartao { get; set; }
        public string Cnpj { get; set; }
        public int TipoRequisicao { get; set; }
        public decimal Valor { get; set; }
        public DateTime DataHoraTransacao { get; set; }
        public string Nsu { get; set; }
        public string NsuHost { get; set; }
        public string Pin { get; set; }
    }
}
