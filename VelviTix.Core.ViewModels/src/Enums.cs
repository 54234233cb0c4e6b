namespace VelviTix.Core.ViewModels
{
    public enum LX_PEDIDO_SITUACAO_OMS
    {
        EXCLUIDO = 2,
        CONFIRMADO = 3,
        ENTREGUE = 4
    }

    public enum eTipoPedidoOrigem
    {
        EXCHANGE = 7
    }
}
