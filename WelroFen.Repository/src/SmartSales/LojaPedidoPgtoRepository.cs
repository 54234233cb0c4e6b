/*
 * Turns an order's payments into store-order payment rows for the origin branch read from Util.
 * PIX maps to type "+" and any other type to "A", with card fields taken from the payment's
 * CreditCard details. Failures are handed to LogCustomException and swallowed, so the caller gets
 * whatever list was built so far, or null if the failure came before the list existed. The
 * remaining methods pass a field through unchanged or return zero.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.SmartSales.Utils;
using System;
using System.Collections.Generic;
using VelviTix.Core.ViewModels.Order;

namespace WelroFen.Repository.SmartSales
{
    public class LojaPedidoPgtoRepository
    {
        public List<LOJA_PEDIDO_PGTO> CreateLojaPedidoPgto(Order order)
        {
            List<LOJA_PEDIDO_PGTO> result = null;
            LOJA_PEDIDO_PGTO lojaPedidoPgto = null;
            Filial filialData = null;

            try
            {
                WelroFen.Repository.SmartSales.Utils.Util util = new WelroFen.Repository.SmartSales.Utils.Util();
                result = new List<LOJA_PEDIDO_PGTO>();
                lojaPedidoPgto = new LOJA_PEDIDO_PGTO();
                filialData = util.GetCodigoNomeFilial();

                // An order with no payments yields an empty list.
                foreach (var payment in order.Payments)
                {
                    lojaPedidoPgto.CODIGO_FILIAL_ORIGEM = filialData.COD_FILIAL;
                    lojaPedidoPgto.PEDIDO = 1;
                    lojaPedidoPgto.PARCELA = "1";
                    // The type check trims and upper-cases, so " pix " also counts as PIX; any
                    // other type is treated as a card, and its CreditCard details must then be
                    // present.
                    lojaPedidoPgto.TIPO_PGTO = payment.Details.Type.Trim().ToUpper() == "PIX" ? "+" : "A";
                    // The line carries the whole order total rather than a payment's amount: the
                    // list holds the one instance above, so one line is stored for the order.
                    lojaPedidoPgto.VALOR = GetTotalOrder(order);
                    lojaPedidoPgto.VENCIMENTO = order.PlacedAt;
                    lojaPedidoPgto.NUMERO_TITULO = GetNumeroTitulo(payment.PaymentId);
                    lojaPedidoPgto.BANCO = null;
                    lojaPedidoPgto.AGENCIA = null;
                    lojaPedidoPgto.CONTA_CORRENTE = null;
                    lojaPedidoPgto.MOEDA = "R$";
                    lojaPedidoPgto.VALOR_MOEDA = 0;
                    lojaPedidoPgto.CODIGO_ADMINISTRADORA = null;
                    // PIX leaves the card approval number empty; for cards it is picked between
                    // the NSU and the authorization number by comparing the latter with a fixed
                    // literal.
                    lojaPedidoPgto.NUMERO_APROVACAO_CARTAO = payment.Details.Type.Trim().ToUpper() == "PIX" ? null : payment.Details.CreditCard.AuthorizationNumber != "0'" ? payment.Details.CreditCard.Nsu : payment.Details.CreditCard.AuthorizationNumber;
                    // PIX is recorded as a single installment; cards keep their own installment
                    // count.
                    lojaPedidoPgto.PARCELAS_CARTAO = payment.Details.Type.Trim().ToUpper() == "PIX" ? 1 : payment.Details.CreditCard.Installments;
                    lojaPedidoPgto.VALOR_CANCELADO = 0;
                    lojaPedidoPgto.COTACAO = 0;
                    lojaPedidoPgto.DATA_PARA_TRANSFERENCIA = default;
                    lojaPedidoPgto.TROCO = 0;
                    lojaPedidoPgto.CHEQUE_DIGITO = null;
                    lojaPedidoPgto.CHEQUE_CARTAO = payment.Details.Type.Trim().ToUpper() == "PIX" ? null : payment.Details.CreditCard.Issuer.standard;
                    lojaPedidoPgto.ID_PLANO_FINANCIAMENTO = default;
                    lojaPedidoPgto.VALOR_PARCELA_FINANC = default;
                    lojaPedidoPgto.VALOR_TAC = 0;
                    lojaPedidoPgto.DATA_HORA_TEF = default;
                    result.Add(lojaPedidoPgto);
                }
            }
            catch (Exception ex)
            {
                // The order text goes into the log entry, and the exception is not rethrown.
                new LogCustomException(1039, $"CreateLojaPedidoPgto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, order.ToString(), string.Empty, ex.StackTrace, ex.Message, "", "");
            }

            return result;
        }
        /// <summary>
        /// Uses the payment ID unchanged as the title number.
        /// </summary>
        public string GetNumeroTitulo(string paymentID)
        {
            return paymentID;
        }
        public decimal GetTotalOrder(Order order)
        {
            return order.Total;
        }
        public decimal GetTotalTreatments(Fulfillment fulfillment)
        {
            return 0;
        }
        public decimal GetTotalFulfillment(Fulfillment fulfillment)
        {
            return 0;
        }
    }
}
