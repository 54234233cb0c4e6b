using VelviTix.Core.ViewModels.Conector;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository
{
    public class LojaPedidoPgtoRepository
    {
        public List<LOJA_PEDIDO_PGTO> CreateLojaPedidoPgto(Fulfillment fulfillment, decimal valorTotal)
        {
            string codigoFilial = new Util().GetCodigoNomeFilial().COD_FILIAL;
            // Each payment is scaled to the product total by its share of the payments' sum. When
            // they sum to 0 there is no share to take, and each keeps its own amount, as a zero
            // rounded total falls back to the raw one in CreateDav.
            decimal valorPagamentos = fulfillment.Order.Payments.Sum(x => x.Amount ?? 0);

            return fulfillment.Order.Payments.Select(payment => new LOJA_PEDIDO_PGTO
            {
                CODIGO_FILIAL_ORIGEM = codigoFilial,
                PARCELA = (payment.PaymentNumber ?? 0).ToString(),
                TIPO_PGTO = payment.extensionAttributes.MethodType,
                VALOR = valorPagamentos > 0 ? Math.Round((payment.Amount ?? 0) * valorTotal / valorPagamentos, 2) : payment.Amount ?? 0,
                VENCIMENTO = payment.extensionAttributes.TransactionDate ?? DateTime.Now,
                NUMERO_TITULO = payment.extensionAttributes.AuthorizationCode,
                BANCO = payment.extensionAttributes.BankCode,
                AGENCIA = payment.extensionAttributes.BankBranch,
                CONTA_CORRENTE = payment.extensionAttributes.BankAccount,
                MOEDA = "R$",
                CODIGO_ADMINISTRADORA = payment.extensionAttributes.AdministratorCode,
                NUMERO_APROVACAO_CARTAO = payment.TransactionNumber,
                PARCELAS_CARTAO = int.TryParse(payment.Installments, out int parcelas) ? parcelas : 1
            }).ToList();
        }

        public List<LOJA_PEDIDO_PGTO> CreateLojaPedidoPgtoConector(List<PedidoPgtoConector> pgtos)
        {
            return pgtos.Select(pgto => new LOJA_PEDIDO_PGTO
            {
                CODIGO_FILIAL_ORIGEM = pgto.CODIGO_FILIAL_ORIGEM,
                PARCELA = pgto.PARCELA,
                TIPO_PGTO = pgto.TIPO_PGTO,
                VALOR = pgto.VALOR,
                VENCIMENTO = pgto.VENCIMENTO,
                NUMERO_TITULO = pgto.NUMERO_TITULO,
                MOEDA = pgto.MOEDA,
                VALOR_MOEDA = pgto.VALOR_MOEDA,
                NUMERO_APROVACAO_CARTAO = pgto.NUMERO_APROVACAO_CARTAO,
                PARCELAS_CARTAO = pgto.PARCELAS_CARTAO,
                VALOR_CANCELADO = pgto.VALOR_CANCELADO,
                COTACAO = pgto.COTACAO,
                TROCO = pgto.TROCO,
                CHEQUE_CARTAO = pgto.CHEQUE_CARTAO,
                VALOR_TAC = pgto.VALOR_TAC
            }).ToList();
        }
    }
}
