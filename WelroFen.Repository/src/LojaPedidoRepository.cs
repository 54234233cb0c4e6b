using VelviTix.Core.ViewModels.Conector;
using VelviTix.Core.ViewModels.Order;
using Fulfillment = WelroFen.Core.ViewModels.Order.Fulfillment;
using WelroFen.DataAccess;
using WelroFen.Repository.Utils;
using System;
using System.Linq;

namespace WelroFen.Repository
{
    public class LojaPedidoRepository : SmartSales.LojaPedidoRepository
    {
        public LojaPedidoRepository()
        {
        }

        public LojaPedidoRepository(string connectionString) : base(connectionString)
        {
        }

        public LOJA_PEDIDO CreateObjectLojaPedido(Fulfillment fulfillment, CLIENTES_VAREJO cliente, decimal valorTotal, decimal outrasDespesas, decimal desconto)
        {
            Util util = new Util();
            Filial filial = util.GetCodigoNomeFilial();
            DateTime agora = util.getDateDb();

            LOJA_PEDIDO lojaPedido = new LOJA_PEDIDO
            {
                CODIGO_FILIAL_ORIGEM = filial.COD_FILIAL,
                CODIGO_FILIAL_RETIRADA = filial.COD_FILIAL.Trim(),
                DATA = agora,
                TIPO_PEDIDO = 1,
                VENDEDOR = util.DbGetFxParametroLojaValue("VENDEDOR_PADRAO", filial.COD_FILIAL, "")?.Trim(),
                CODIGO_CLIENTE = cliente.CODIGO_CLIENTE,
                QTDE_TOTAL = fulfillment.ItemsT.Sum(x => x.Quantity),
                VALOR_TOTAL = valorTotal,
                DESCONTO = desconto,
                OPERACAO_VENDA = util.DbGetFxParametroLojaValue("OPERACAO_VENDA", filial.COD_FILIAL, "").Trim(),
                COD_FORMA_PGTO = "##",
                CODIGO_TAB_PRECO = util.DbGetFxParametroLojaValue("CODIGO_TAB_PRECO", filial.COD_FILIAL, "").Trim(),
                CANCELADO = false,
                ENTREGUE = false,
                PREVISAO_RETORNO = agora,
                DIGITACAO_ENCERRADA = false,
                LX_TIPO_PRE_VENDA = 2,
                SEQUENCIAL_PRE_VENDA = string.Empty,
                CPF_CGC_ECF = cliente.CPF_CGC.Trim(),
                PF_PJ_ECF = util.IsCPF(cliente.CPF_CGC.Trim()),
                NAO_GRAVA_CPF_ECF = false,
                FRETE = fulfillment.ShippingAmount,
                IDENTIFICACAO_CLIENTE = cliente.CLIENTE_VAREJO,
                LX_STATUS_PEDIDO = 1,
                DAV_IMPRESSO = false,
                CNPJ_ESTABELECIMENTO = util.GetCnpj(filial.FILIAL).CGC_CPF.Trim(),
                TIPO_ECF = "",
                TITULO_DAV = "ORCAMENTO",
                // 4 is the OMS origin that billing, PreparaVenda, RetornarPedidoParaPendente and the
                // upload read; 6 is the Smart Sales one.
                LX_PEDIDO_ORIGEM = 4,
                ID_PEDIDO_ORIGEM = fulfillment.Order.Id,
                ID_ENTREGA_ORIGEM = fulfillment.Id,
                SITUACAO_OMS = 1,
                TIPO_ENTREGA = GetTipoEntrega(fulfillment.Type.Trim()),
                CHANNEL_ID = fulfillment.Order.ChannelId,
                OUTRAS_DESPESAS_ITENS = outrasDespesas
            };

            // The same checks the Smart Sales builder runs: the first rule that fails logs and throws.
            ValidLojaPedido(lojaPedido, fulfillment.Order);
            return lojaPedido;
        }

        public LOJA_PEDIDO CreateObjectLojaPedidoShipFrom(Fulfillment fulfillment, CLIENTES_VAREJO cliente, decimal valorTotal, decimal outrasDespesas, decimal desconto)
        {
            LOJA_PEDIDO lojaPedido = CreateObjectLojaPedido(fulfillment, cliente, valorTotal, outrasDespesas, desconto);
            lojaPedido.TIPO_PEDIDO = 3;
            lojaPedido.TIPO_ENTREGA = 3;
            return lojaPedido;
        }

        public LOJA_PEDIDO CreateObjectLojaPedidoConector(PedidoCabecalhoConector cabecalho)
        {
            return new LOJA_PEDIDO
            {
                CODIGO_FILIAL_ORIGEM = cabecalho.CODIGO_FILIAL_ORIGEM,
                CODIGO_FILIAL_RETIRADA = cabecalho.CODIGO_FILIAL_RETIRADA,
                DATA = cabecalho.DATA,
                TIPO_PEDIDO = cabecalho.TIPO_PEDIDO,
                VENDEDOR = cabecalho.VENDEDOR,
                CODIGO_CLIENTE = cabecalho.CODIGO_CLIENTE,
                QTDE_TOTAL = cabecalho.QTDE_TOTAL,
                VALOR_TOTAL = cabecalho.VALOR_TOTAL,
                DESCONTO = cabecalho.DESCONTO,
                OPERACAO_VENDA = cabecalho.OPERACAO_VENDA,
                COD_FORMA_PGTO = cabecalho.COD_FORMA_PGTO,
                CODIGO_TAB_PRECO = cabecalho.CODIGO_TAB_PRECO,
                CANCELADO = cabecalho.CANCELADO,
                ENTREGUE = cabecalho.ENTREGUE,
                PREVISAO_RETORNO = cabecalho.PREVISAO_RETORNO,
                DIGITACAO_ENCERRADA = false,
                LX_TIPO_PRE_VENDA = 2,
                SEQUENCIAL_PRE_VENDA = string.Empty,
                CPF_CGC_ECF = cabecalho.CPF_CGC_ECF,
                PF_PJ_ECF = cabecalho.PF_PJ_ECF,
                NAO_GRAVA_CPF_ECF = cabecalho.NAO_GRAVA_CPF_ECF,
                FRETE = cabecalho.FRETE,
                IDENTIFICACAO_CLIENTE = cabecalho.IDENTIFICACAO_CLIENTE,
                LX_STATUS_PEDIDO = cabecalho.LX_STATUS_PEDIDO,
                CNPJ_ESTABELECIMENTO = cabecalho.CNPJ_ESTABELECIMENTO,
                TITULO_DAV = "ORCAMENTO",
                MARCA = cabecalho.MARCA,
                CHANNEL_ID = cabecalho.CHANNEL_ID,
                LX_PEDIDO_ORIGEM = cabecalho.LX_PEDIDO_ORIGEM,
                ID_ENTREGA_ORIGEM = cabecalho.ID_ENTREGA_ORIGEM,
                ID_PEDIDO_ORIGEM = cabecalho.ID_PEDIDO_ORIGEM,
                SITUACAO_OMS = cabecalho.SITUACAO_OMS,
                TIPO_ENTREGA = cabecalho.TIPO_ENTREGA,
                TRANSPORTADORA = cabecalho.TRANSPORTADORA,
                OUTRAS_DESPESAS_ITENS = cabecalho.OUTRAS_DESPESAS_ITENS,
                CNPJ_INTERMEDIADOR_TRANSACAO = cabecalho.CNPJ_INTERMEDIADOR_TRANSACAO,
                IDCADINTTRAN_INTERMEDIADOR_TRANSACAO = cabecalho.IDCADINTTRAN_INTERMEDIADOR_TRANSACAO
            };
        }

        public void NotifyingFailure(int status, string locationId, string orderId, string fulfillmentId, int codigo, string mensagem, DateTime dataInicio, DateTime dataFim, string channelId)
        {
            if (status == 3)
            {
                new LojaOmsLogRepository().Delete(orderId);
                return;
            }

            // LOJA_OMS_LOG has no column for the OMS locationId (CODIGO_FILIAL_ORIGEM is the store's
            // code), the channelId or an end time: DATA_HORA takes the start, and the callers pass
            // the same time for both.
            using (var db = new WelroFenDBEntities())
            {
                db.LOJA_OMS_LOG.Add(new LOJA_OMS_LOG { CODIGO_FILIAL_ORIGEM = new Util().GetCodigoNomeFilial().COD_FILIAL, ID_PEDIDO_ORIGEM = orderId, ID_ENTREGA_ORIGEM = fulfillmentId, DESCR_ERRO = codigo + " - " + mensagem, DATA_HORA = dataInicio });
                db.SaveChanges();
            }
        }

        public bool VerificaStatusFail(string orderId)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.LOJA_OMS_LOG.Any(x => x.ID_PEDIDO_ORIGEM == orderId);
            }
        }

        /// <summary>
        /// The Smart Sales read of W_OMS_PEDIDO, plus the invoice columns that the OMS upload sends
        /// (invoice type, sale DF-e, sale CF and donation NF-e), matched to each order by PEDIDO and
        /// fulfillment id. Errors are logged under 1052, as in the Smart Sales read.
        /// </summary>
        public new System.Collections.Generic.List<VelviTix.Core.ViewModels.DAV.DAV> GetOmsPedido(string codigoFilial, long changeVersion)
        {
            var lstDav = base.GetOmsPedido(codigoFilial, changeVersion);

            try
            {
                if (lstDav == null || lstDav.Count == 0)
                {
                    return lstDav;
                }

                System.Collections.Generic.List<W_OMS_PEDIDO> lstOmsPedido;
                using (WelroFenDBEntities db = new WelroFenDBEntities())
                {
                    lstOmsPedido = db.W_OMS_PEDIDO.Where(p => p.CODIGO_FILIAL == codigoFilial && p.SYS_CHANGE_VERSION <= changeVersion).ToList();
                }

                foreach (var dav in lstDav)
                {
                    W_OMS_PEDIDO pedido = lstOmsPedido.FirstOrDefault(p => p.PEDIDO == dav.PEDIDO && (p.id == null ? "" : p.id.Trim()) == dav.Id);
                    if (pedido == null)
                    {
                        continue;
                    }

                    dav.Invoice.Type = pedido.INVOICE_TYPE;
                    dav.InvoiceDFEVenda = new VelviTix.Core.ViewModels.DAV.Invoice { Id = pedido.DFE_VENDA_ID, Number = pedido.DFE_VENDA_NUMBER, IssueaAt = pedido.DFE_VENDA_ISSUEDAT };
                    dav.DFEVenda = new VelviTix.Core.ViewModels.DAV.NFE { SerialNumber = pedido.DFE_VENDA_SERIALNUMBER, Operation = pedido.DFE_VENDA_OPERATION, Eletronickey = pedido.DFE_VENDA_ELETRONICKEY, AutorizationProtocol = pedido.DFE_VENDA_AUTORIZATION_PROTOCOL, Observation = pedido.DFE_VENDA_OBSERVATION, Xml = pedido.DFE_VENDA_INVOICE_XML };
                    dav.InvoiceCFVenda = new VelviTix.Core.ViewModels.DAV.Invoice { Id = pedido.CF_VENDA_ID, Number = pedido.CF_VENDA_NUMBER, IssueaAt = pedido.CF_VENDA_ISSUEDAT };
                    dav.CFVenda = new VelviTix.Core.ViewModels.DAV.NFE { SerialNumber = pedido.CF_VENDA_SERIALNUMBER, Operation = pedido.CF_VENDA_OPERATION, Eletronickey = pedido.CF_VENDA_ELETRONICKEY, AutorizationProtocol = pedido.CF_VENDA_AUTORIZATION_PROTOCOL, Observation = pedido.CF_VENDA_OBSERVATION, Xml = pedido.CF_VENDA_INVOICE_XML };
                    dav.InvoiceNFEDoacao = new VelviTix.Core.ViewModels.DAV.Invoice { Id = pedido.NFE_DOACAO_ID, Number = pedido.NFE_DOACAO_NUMBER, IssueaAt = pedido.NFE_DOACAO_ISSUEDAT };
                    dav.NFEDoacao = new VelviTix.Core.ViewModels.DAV.NFE { SerialNumber = pedido.NFE_DOACAO_SERIALNUMBER, Operation = pedido.NFE_DOACAO_OPERATION, Eletronickey = pedido.NFE_DOACAO_ELETRONICKEY, AutorizationProtocol = pedido.NFE_DOACAO_AUTORIZATION_PROTOCOL, Observation = pedido.NFE_DOACAO_OBSERVATION, Xml = pedido.NFE_DOACAO_INVOICE_XML };
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1052, string.Format("GetOmsPedido(Cod Filial={0}, ChangeVersion={1})", codigoFilial, changeVersion.ToString()), 0, Envio.Indefinido, TipoEnvio.DADOS, TipoServico.BANCO, string.Empty, string.Empty, ex.StackTrace, ex.Message, string.Empty, string.Empty);
            }

            return lstDav;
        }
    }
}
