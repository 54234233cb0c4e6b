using System.Collections.Generic;

namespace VelviTix.Core.ViewModels.Conector
{
    public class PedidoConector
    {
        public PedidoCabecalhoConector Cabecalho { get; set; }
        public List<PedidoProdutoConector> Produtos { get; set; }
        public List<PedidoPgtoConector> Pgtos { get; set; }
        public List<PedidoEntregaConector> Entregas { get; set; }
        public List<PedidoParcelaFiscalConector> ParcelasFiscais { get; set; }

        public PedidoConector(PedidoCabecalhoConector cabecalho, List<PedidoProdutoConector> produtos, List<PedidoPgtoConector> pgtos, List<PedidoEntregaConector> entregas, List<PedidoParcelaFiscalConector> parcelasFiscais)
        {
            this.Cabecalho = cabecalho;
            this.Produtos = produtos;
            this.Pgtos = pgtos;
            this.Entregas = entregas;
            this.ParcelasFiscais = parcelasFiscais;
        }
    }
}
