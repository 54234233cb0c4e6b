using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidosConector
    {
        public List<PedidoConector> Pedidos { get; set; }

        public PedidosConector()
        {
            this.Pedidos = new List<PedidoConector>();
        }
    }
}
