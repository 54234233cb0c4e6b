using System;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoEntregaConector
    {
        public string CODIGO_FILIAL_ORIGEM { get; set; }
        public Guid GUID_PEDIDO { get; set; }
        public byte SEQ_ENTREGA { get; set; }
        public string ITEM_ENDERECO { get; set; }
        public byte[] LX_HASH { get; set; }
        public string LX_HASH1 { get; set; }
    }
}
