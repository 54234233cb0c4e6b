using VelviTix.Core.ViewModels.DAV;
using WelroFen.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository.SmartSales
{
    public partial class OrderRepository
    {
        private LOJA_PEDIDO FindLojaPedidoByOrderId(int pedido)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.LOJA_PEDIDO.FirstOrDefault(x => x.PEDIDO == pedido);
            }
        }

        private CLIENTES_VAREJO FindClienteByCodCliente(string codigoCliente)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.CLIENTES_VAREJO.FirstOrDefault(x => x.CODIGO_CLIENTE == codigoCliente);
            }
        }

        private LOJA_PEDIDO_VENDA FindLojaPedidoVendaByPedido(int pedido, string codFilial)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.LOJA_PEDIDO_VENDA.FirstOrDefault(x => x.PEDIDO == pedido && x.CODIGO_FILIAL_ORIGEM == codFilial);
            }
        }

        private List<LOJA_PEDIDO_ENTREGA> ListLojaPedidoEntrega(int pedido) => GetJsonFulfillment(pedido);

        private decimal? SomaPrecoLiquidoTotalItem(int pedido, byte seqEntrega)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.LOJA_PEDIDO_PRODUTO.Where(x => x.PEDIDO == pedido && x.SEQ_ENTREGA == seqEntrega).Sum(x => x.PRECO_LIQUIDO * x.QTDE);
            }
        }

        private PRODUTOS findProdutoByPedido(string produto)
        {
            using (var db = new WelroFenDBEntities())
            {
                return db.PRODUTOS.FirstOrDefault(x => x.PRODUTO == produto);
            }
        }

        private ExecuteUpdateHash UpdateLxHash(LOJA_PEDIDO pedido)
        {
            return new ExecuteUpdateHash
            {
                UpdateLjTabelaPafLojaPedido = "SELECT 1",
                UpdateLjTabelaPafLojaPedidoProduto = "SELECT 1",
                UpdateLojaPedidoHash = "SELECT 1",
                UpdateLojaPedidoProdutoHash = "SELECT 1"
            };
        }
    }
}
