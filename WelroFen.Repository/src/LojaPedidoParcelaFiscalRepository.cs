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
    public class LojaPedidoParcelaFiscalRepository
    {
        public List<LOJA_PEDIDO_PARCELA_FISCAL> CreateLojaPedidoParcelaFiscal(Fulfillment fulfillment, decimal valorTotal)
        {
            string codigoFilial = new Util().GetCodigoNomeFilial().COD_FILIAL;
            // Each payment is scaled to the product total by its share of the payments' sum. When
            // they sum to 0 there is no share to take, and each keeps its own amount, as a zero
            // rounded total falls back to the raw one in CreateDav.
            decimal valorPagamentos = fulfillment.Order.Payments.Sum(x => x.Amount ?? 0);

            // Only payments with fiscal data become fiscal installments.
            return fulfillment.Order.Payments.Where(payment => payment?.extensionAttributes?.fisco != null).Select((payment, i) => new LOJA_PEDIDO_PARCELA_FISCAL
            {
                ID_ENTREGA_ORIGEM = fulfillment.Id,
                ID_PEDIDO_ORIGEM = fulfillment.Order.Id,
                CODIGO_FILIAL = codigoFilial,
                TERMINAL = payment.extensionAttributes.fisco.CardGroup?.IdTermPag,
                ORDEM_ENVIO = i + 1,
                VALOR = valorPagamentos > 0 ? Math.Round((payment.Amount ?? 0) * valorTotal / valorPagamentos, 2) : payment.Amount ?? 0,
                CNPJ_CREDENCIADORA = payment.extensionAttributes.fisco.CardGroup?.IntermediaryCnpj,
                AUTORIZACAO = payment.extensionAttributes.fisco.CardGroup?.Authorization,
                BANDEIRA = payment.extensionAttributes.fisco.CardGroup?.Brand,
                TIPO_INTEGRA = payment.extensionAttributes.fisco.CardGroup?.IntegrationType,
                TIPO_PAGAMENTO = payment.extensionAttributes.fisco.PaymentType,
                CODIGO_ADMINISTRADORA = payment.extensionAttributes.AdministratorCode,
                DATA_HORA_PGTO = payment.extensionAttributes.TransactionDate,
                CNPJ_BENEF = payment.extensionAttributes.fisco.CardGroup?.BeneficiaryCnpj,
                UF_PAG = payment.extensionAttributes.fisco.PaymentProcessor?.Uf,
                CNPJ_PAG = payment.extensionAttributes.fisco.PaymentProcessor?.Cnpj
            }).ToList();
        }

        public List<LOJA_PEDIDO_PARCELA_FISCAL> CreateLojaPedidoParcelaFiscalConector(List<PedidoParcelaFiscalConector> parcelas)
        {
            return parcelas.Select(parcela => new LOJA_PEDIDO_PARCELA_FISCAL
            {
                ID_ENTREGA_ORIGEM = parcela.ID_ENTREGA_ORIGEM,
                ID_PEDIDO_ORIGEM = parcela.ID_PEDIDO_ORIGEM,
                CODIGO_FILIAL = parcela.CODIGO_FILIAL,
                TERMINAL = parcela.TERMINAL,
                ORDEM_ENVIO = parcela.ORDEM_ENVIO,
                VALOR = parcela.VALOR,
                CNPJ_CREDENCIADORA = parcela.CNPJ_CREDENCIADORA,
                AUTORIZACAO = parcela.AUTORIZACAO,
                BANDEIRA = parcela.BANDEIRA,
                TIPO_INTEGRA = parcela.TIPO_INTEGRA,
                TIPO_PAGAMENTO = parcela.TIPO_PAGAMENTO,
                CODIGO_ADMINISTRADORA = parcela.CODIGO_ADMINISTRADORA,
                DATA_PARA_TRANSFERENCIA = parcela.DATA_PARA_TRANSFERENCIA,
                DATA_HORA_PGTO = parcela.DATA_HORA_PGTO,
                CNPJ_BENEF = parcela.CNPJ_BENEF,
                UF_PAG = parcela.UF_PAG,
                CNPJ_PAG = parcela.CNPJ_PAG,
                TERMINAL_PGTO = parcela.TERMINAL_PGTO
            }).ToList();
        }
    }
}
