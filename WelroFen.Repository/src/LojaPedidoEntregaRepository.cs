using VelviTix.Core.ViewModels.Conector;
using WelroFen.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace WelroFen.Repository
{
    public class LojaPedidoEntregaRepository : SmartSales.LojaPedidoEntregaRepository
    {
        public List<LOJA_PEDIDO_ENTREGA> CreateLojaPedidoEntregaConector(List<PedidoEntregaConector> entregas)
        {
            return entregas.Select(entrega => new LOJA_PEDIDO_ENTREGA
            {
                CODIGO_FILIAL_ORIGEM = entrega.CODIGO_FILIAL_ORIGEM,
                SEQ_ENTREGA = entrega.SEQ_ENTREGA,
                ITEM_ENDERECO = entrega.ITEM_ENDERECO
            }).ToList();
        }
    }
}
