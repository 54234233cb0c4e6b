/*
 * Builds showrooming installment rows from an order's payments, one row per payment, in the order
 * the payments are listed. Each row takes the branch code, a payment-type code from
 * GetPaymentDescription, card-group and processor details, and one database timestamp shared by
 * every row. Errors are logged instead of being thrown to the caller.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;

namespace WelroFen.Repository
{
    internal class LojaVendaParcelaShowroomingRepository
    {
        public List<LOJA_VENDA_PARCELA_SHOWROOMING> CreateLojaParcelaShowrooming(Fulfillment fulfillment, decimal totalValorProd = 0)
        {
            List<LOJA_VENDA_PARCELA_SHOWROOMING> list = null;
            LOJA_VENDA_PARCELA_SHOWROOMING loja_venda_parcelas = null;
            Filial filial = null;

            try
            {
                var util = new Util();
                // The timestamp is read once before the loop, so every row built in this call gets
                // the same DATA_HORA_PGTO value.
                var dateDb = util.getDateDb();
                list = new List<LOJA_VENDA_PARCELA_SHOWROOMING>();
                filial = util.GetCodigoNomeFilial();

                foreach (var payment in fulfillment.Order.Payments)
                {
                    loja_venda_parcelas = new LOJA_VENDA_PARCELA_SHOWROOMING();
                    loja_venda_parcelas.CODIGO_FILIAL = filial.COD_FILIAL;
                    loja_venda_parcelas.TERMINAL = "";
                    loja_venda_parcelas.LANCAMENTO_CAIXA = "";
                    loja_venda_parcelas.ORDEM_ENVIO = 1;
                    // Pads to two digits: "3" becomes "03", while "12" or longer strings stay as
                    // they are. A null Installments throws, and the catch block then logs the
                    // error.
                    loja_venda_parcelas.PARCELA = payment.Installments.PadLeft(2, '0');
                    loja_venda_parcelas.COD_CREDENCIADORA = null;
                    // A payment with no amount is stored as 0, not null.
                    loja_venda_parcelas.VALOR = payment.Amount ?? 0;
                    loja_venda_parcelas.CNPJ_CREDENCIADORA = null;
                    loja_venda_parcelas.AUTORIZACAO = null;
                    loja_venda_parcelas.BANDEIRA = null;
                    // Any null link in the extensionAttributes.fisco chain throws here, and the
                    // payments after it get no row.
                    loja_venda_parcelas.TIPO_INTEGRA = payment.extensionAttributes.fisco.CardGroup.IntegrationType;
                    loja_venda_parcelas.TIPO_PGTO = GetPaymentDescription(payment.extensionAttributes.fisco.PaymentType);
                    // This replaces the empty TERMINAL set above, so the card group's terminal id
                    // is the value that gets stored.
                    loja_venda_parcelas.TERMINAL = payment.extensionAttributes.fisco.CardGroup.IdTermPag;
                    loja_venda_parcelas.CNPJ_BENEF = payment.extensionAttributes.fisco.CardGroup.BeneficiaryCnpj;
                    loja_venda_parcelas.UF_PAG = payment.extensionAttributes.fisco.PaymentProcessor.Uf;
                    loja_venda_parcelas.CNPJ_PAG = payment.extensionAttributes.fisco.PaymentProcessor.Cnpj;
                    loja_venda_parcelas.DATA_HORA_PGTO = dateDb;
                    loja_venda_parcelas.LX_METODO_PGTO = null;
                    list.Add(loja_venda_parcelas);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown. If getDateDb throws, the method returns null;
                // once the list is created it returns the list as it stood when the error happened.
                new LogCustomException(1039, "CreateLojaPedidoPgto", 0, Envio.Download, TipoEnvio.DADOS, TipoServico.BANCO, fulfillment.ToString(), String.Empty, ex.StackTrace, ex.Message, "", "");
            }

            return list;
        }

        /// <summary>
        /// Maps a payment-type string to a one-character code. Both spellings of credit and debit
        /// card give the same code. A null or unknown type falls to the default "D", which is also
        /// the code for CASH.
        /// </summary>
        public static string GetPaymentDescription(string paymentType)
        {
            switch (paymentType)
            {
                case "CREDIT_CARD":
                    return "I";
                case "CREDITCARD":
                    return "I";
                case "DEBIT_CARD":
                    return "K";
                case "DEBITCARD":
                    return "K";
                case "CASH":
                    return "D";
                case "CHECK":
                    return "C";
                case "CUSTOMER_CREDIT":
                    return "V";
                case "SLIP":
                    return "$";
                case "TRANSFER":
                    return "]";
                case "GIFTCARD":
                    return "@";
                // WALLET and PIX share the "+" code, so these rows cannot be told apart by
                // TIPO_PGTO.
                case "WALLET":
                    return "+";
                case "PIX":
                    return "+";
                default:
                    return "D";
            }
        }
    }
}
