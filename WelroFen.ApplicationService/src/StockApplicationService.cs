/*
 * Application-level wrappers around StockRepository that compute a store's stock, mark items as
 * sent, and push pending stock to the order management service. SendStock drives the flow: it
 * reads rows from GetStockToSend, builds a SKU for each from store parameters, and hands it to
 * OrderApplicationService.PostStock. It then records the row as sent through UpdateStockToSended,
 * the same call SetStockSended wraps. Each method builds its own StockRepository, and exceptions
 * raised inside their try blocks go to LogCustomException with codes 6001 to 6003 instead of
 * propagating.
 */
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using System;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WelroFen.ApplicationService
{
    public class StockApplicationService
    {
        public String ConnectionString { get; set; }

        /// <summary>
        /// Returns the repository's result for the store. A null code returns false without calling
        /// the repository, while an empty string is still passed through. An exception is logged as
        /// 6001 and also yields false.
        /// </summary>
        public bool CalculateStockAppServ(string codigoLoja)
        {
            bool processado = false;
            StockRepository stockRepository = new StockRepository("");

            try
            {
                if (codigoLoja != null)
                {
                    processado = stockRepository.CalculateStock(codigoLoja);
                }

                return processado;
            }
            catch (Exception ex)
            {
                LogCustomException log = new LogCustomException(6001, "CalculateStockAppServ", 0, Envio.Servidor_PDV, TipoEnvio.Envio_Estoque, TipoServico.OMS, string.Empty, string.Empty, ex.StackTrace,
                        ex.Message, "", ""
                        );
            }

            return processado;
        }


        /// <summary>
        /// Marks one product, color and size as sent at dataHoraEnvio. A failure is logged as 6002
        /// and not rethrown, so callers see no difference from success.
        /// </summary>
        public void SetStockSended(string produto, string cor_produto, int tamanho, DateTime dataHoraEnvio)
        {
            StockRepository stockRepository = new StockRepository("");

            try
            {
                stockRepository.UpdateStockToSended(produto, cor_produto, tamanho, dataHoraEnvio);
            }
            catch (Exception ex)
            {
                LogCustomException log = new LogCustomException(6002, "SetStockSended", 0, Envio.Servidor_PDV, TipoEnvio.Envio_Estoque, TipoServico.OMS, string.Empty, string.Empty, ex.StackTrace,
                        ex.Message, "", ""
                        );
            }
        }

        /// <summary>
        /// Processes the pending stock rows in table order, sending one stock post per row that
        /// passes the barcode check.
        /// </summary>
        public void SendStock(string codigoLoja)
        {
            StockRepository stockRepository = new StockRepository("");
            OrderApplicationService orderApplicationService = new OrderApplicationService();
            Util util = new Util();

            DataTable dtEstoque = new DataTable();
            DataTable dtCodBar = new DataTable();
            string sku = "";
            string produto = "";
            string cor_produto = "";
            int tamanho = 0;
            string strTamanho = "";
            int estoque = 0;
            // Taken once before the loop, so every row sent in one call is stamped with the same
            // time.
            DateTime dataHoraEnvio = DateTime.Now;


            // All SKU settings are read from the current branch's parameters; codigoLoja is only
            // passed on to PostStock.
            string strSeparadorSKU  = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
            string strStringBusca   = util.DbGetFxParametroLojaValue("OMS_CONSULTA_SKU", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
            string strSeparadorCor  = util.DbGetFxParametroLojaValue("OMS_SHW_SEPARADOR_SKU_COR", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "");
            string strComposicaoSku = util.DbGetFxParametroLojaValue("OMS_SKU_COMPOSICAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "1");
            // True only when the parameter reads ".T." after trimming and uppercasing; it chooses
            // GetCodBarDefault over GetCodBarPOS.
            bool codigoBarraPadrao  = util.DbGetFxParametroLojaValue("OMS_CODIGO_BARRA_PADRAO", util.GetCodigoNomeFilial().COD_FILIAL.Trim(), "").ToUpper().Trim() == ".T.";
            // Barcode rows are needed only for barcode-based SKUs or compositions "2" and "4",
            // which read the GRADE column; a row with none is left pending.
            bool usaCodigoBarra     = (!string.IsNullOrEmpty(strStringBusca) && strStringBusca.ToUpper().Trim() == ".F.") || (strComposicaoSku.Equals("2") || strComposicaoSku.Equals("4"));

            try
            {
                dtEstoque = stockRepository.GetStockToSend();

                foreach (DataRow drEstoque in dtEstoque.Rows)
                {
                    produto = Convert.ToString(drEstoque["PRODUTO"]);
                    cor_produto = Convert.ToString(drEstoque["COR_PRODUTO"]);
                    // TAMANHO is kept both as an int for the repository calls and as text for the
                    // SKU.
                    tamanho = Convert.ToInt32(drEstoque["TAMANHO"]); 
                    strTamanho = Convert.ToString(drEstoque["TAMANHO"]);
                    estoque = Convert.ToInt32(drEstoque["ESTOQUE"]);


                    if (usaCodigoBarra)
                    {
                        if (codigoBarraPadrao)
                        {
                            dtCodBar = stockRepository.GetCodBarDefault(produto, cor_produto, tamanho, true);
                        }
                        else
                        {
                            dtCodBar = stockRepository.GetCodBarPOS(produto, cor_produto, tamanho);
                        }
                    }


                    // dtCodBar keeps its value across rows. When barcodes are not used it is still
                    // the empty table created above, so drCodBar is null and the SKU rules below
                    // never read it.
                    DataRow drCodBar = dtCodBar.Rows.Count > 0 ? dtCodBar.Rows[0] : null;

                    if (drCodBar == null && usaCodigoBarra)
                    {
                        continue;
                    }

                    // Example: with separator "-", " AZUL ESCURO " becomes "AZUL-ESCURO"; only
                    // inner spaces are replaced, because the value is trimmed first.
                    if (!string.IsNullOrEmpty(strSeparadorCor))
                    {
                        // The color is changed here for the sku only; UpdateStockToSended below
                        // receives the raw column value.
                        cor_produto = cor_produto.Trim().Replace(" ", strSeparadorCor);
                    }

                    // When OMS_CONSULTA_SKU is ".F.", the trimmed barcode from the first barcode
                    // row becomes the SKU and the composition setting is ignored.
                    if (!string.IsNullOrEmpty(strStringBusca) && strStringBusca.ToUpper().Trim() == ".F.")
                    {
                        sku = Convert.ToString(drCodBar["CODIGO_BARRA"]).Trim();

                    }
                    else
                    {
                        // Example with produto "1234", color "01", size "3" and separator "-":
                        // composition "1" gives "1234-01-3" and "3" gives "1234-013". Compositions
                        // "2" and "4" put GRADE where the size would go. Any other value matches
                        // no case, so sku keeps the previous row's value, or the empty string on
                        // the first row.
                        switch (strComposicaoSku)
                        {
                            case "1":
                                sku = produto.Trim() + strSeparadorSKU + cor_produto.Trim() + strSeparadorSKU + strTamanho;
                                break;
                            case "2":
                                
                                // drCodBar cannot be null here, because compositions 2 and 4 turn
                                // on the barcode lookup and rows without a barcode were skipped.
                                sku = produto.Trim() + strSeparadorSKU + cor_produto.Trim() + strSeparadorSKU + Convert.ToString(drCodBar["GRADE"]).Trim();
                                break;
                            case "3":
                                sku = produto.Trim() + strSeparadorSKU + cor_produto.Trim() + strTamanho;
                                break;
                            case "4":
                                sku = produto.Trim() + strSeparadorSKU + cor_produto.Trim() + Convert.ToString(drCodBar["GRADE"]).Trim();
                                break;
                        }
                    }



                    orderApplicationService.PostStock(codigoLoja, sku, estoque);
                    // Marks the row as sent with the call's shared timestamp, right after the post
                    // call.
                    stockRepository.UpdateStockToSended(produto, Convert.ToString(drEstoque["COR_PRODUTO"]), tamanho, dataHoraEnvio);
                }

            }
            catch (Exception ex)
            {
                // An exception on any row stops the loop. Rows handled before it stay marked as
                // sent, and later rows are not processed in this call.
                LogCustomException log = new LogCustomException(6003, "SendStock", 0, Envio.Servidor_PDV, TipoEnvio.Envio_Estoque, TipoServico.OMS, string.Empty, string.Empty, ex.StackTrace,
                        ex.Message, "", ""
                        );
            }
        }
    }
}
