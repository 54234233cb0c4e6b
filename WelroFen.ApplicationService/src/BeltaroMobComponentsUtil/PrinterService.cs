/*
 * Prints receipt text on a named Windows printer through System.Drawing.Printing, and turns
 * receipt XML into line lists for a POS device. PrintNonFiscalReceipt splits the input into a
 * header and coupons, formats each coupon, stores header plus coupon in TextToPrint and calls
 * InternalPrint. InternalPrint runs PrintDocument on a worker thread limited by TimeOut, and
 * PrintDocument_PrintPage then draws and consumes TextToPrint page by page. TextToPrint is shared
 * mutable state, so it must be set before InternalPrint runs. The XML methods turn the document
 * into ASCII bytes and hand them to PrintedReceiptParseService; for cancellations from "POS" they
 * first unpack base64 GZip input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class PrinterService
    {
        /// <summary>
        /// Shared by all instances; printing failures are logged here rather than rethrown to
        /// callers.
        /// </summary>
        public static ILog Log = LogManager.GetLogger(typeof(PrinterService));
        /// <summary>
        /// Texto a ser impresso.
        /// </summary>
        public string TextToPrint { get; set; }

        /// <summary>
        /// Nome da Impressora Base.
        /// </summary>
        public string BasePrinter { get; set; }

        /// <summary>
        /// Timeout limite.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Indica se a impressão será encaminhada para arquivo.
        /// </summary>
        public bool PrintToFile { get; set; }

        /// <summary>
        /// Nome do arquivo para o qual a impressão será encaminhada.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Código de barras
        /// </summary>
        public Bitmap Barcode { get; set; }

        /// <summary>
        /// Inicialização da classe.
        /// </summary>
        public PrinterService()
        {
            Barcode = null;

            // A new instance always has TimeOut zero at this point, so the wait for the print
            // thread starts at 60 seconds; callers can change it afterwards through the property.
            if (TimeOut == 0)
                TimeOut = 60;

            PrintToFile = false;
            TextToPrint = string.Empty;
        }

        #region [ Impressão ]

        public void PrintNonFiscalReceipt()
        {
            try
            {
                // Everything before <CABECALHO> is a header repeated above each coupon, and the
                // rest is cut into coupons at <CUT>. For "H<CABECALHO>A<CUT>B" the printer
                // receives "HA" and then "HB". Input without <CABECALHO> makes index 1 throw,
                // which the outer catch logs, so nothing is printed.
                string[] vetorPedido = Regex.Split(TextToPrint, "<CABECALHO>");
                string[] vetorComandos = Regex.Split(vetorPedido[1], "<CUT>");

                // Caso possua mais de um cupom na impressão 
                foreach (var comandos in vetorComandos)
                {
                    // The check below skips segments with no ASCII letter, such as the whitespace
                    // left after a trailing <CUT>, so they print nothing.
                    string command = comandos;

                    // Caso possua texto a ser impresso que não seja.. ex:<CUT>
                    if (Regex.Matches(command, @"[a-zA-Z]").Count > 0)
                    {
                        // Reseta o código de barras para manter apenas a da última impressão.
                        this.Barcode = null;

                        // Formata Texto para a impressão.
                        command = BuildStringFormat(command);

                        // Retira as quebras de linha do texto. Adicionado somente para ajustar imagem do ECommerce
                        if (command.Contains("PEDIDO PARA E-COMMERCE"))
                            command = command.Replace("\r", "\n");

                        //remove a marcação de codigo de barras do texto
                        if (command.Contains("[BARCODE:"))
                        {
                            {
                                // The marker runs from "[BARCODE:" to the first "]" after it. For
                                // "x[BARCODE:789]y", barcodeInfo is "[BARCODE:789]", chave is
                                // "789" and the command becomes "xy", so the marker never reaches
                                // paper.
                                int stringStart = command.IndexOf("[BARCODE:");
                                string barcodeString = command.Substring(stringStart);
                                string barcodeInfo = barcodeString.Substring(0, barcodeString.IndexOf("]") + 1);

                                string chave = barcodeInfo.Split(':')[1].Replace("]", string.Empty);

                                command = command.Replace(barcodeInfo, string.Empty);
                            }
                        }

                        //Pega o texto de anexo e guarda para imprimir no formato correto.
                        TextToPrint = vetorPedido[0] + command.ToString();
                        // TextToPrint, set just above, is what InternalPrint prints and PrintPage
                        // consumes, so it must hold this coupon before the call. The identifier is
                        // the first word after the label: " 4521 A" trims to "4521 A" and yields
                        // "4521". A value with no space makes Substring get -1 and throw into the
                        // outer catch, which stops the remaining coupons.
                        string[] id = Regex.Split(command, "IDENTIFICADOR DO TICKET");
                        if (id.Length > 1)
                        {
                            string identificador = id[1].Trim().Substring(0, id[1].Trim().IndexOf(" "));
                        }

                        // A false result only adds a log line, and the loop goes on with the next
                        // coupon.
                        if (!InternalPrint())
                            Log.Error("Erro interno de Impressão");
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("Erro impressão.", exception);
            }
        }

        /// <summary>
        /// Imprime texto no BasePrinter.
        /// </summary>
        private bool InternalPrint()
        {
            bool impresso = false;
            try
            {
                // StandardPrintController sends pages to the spooler without showing the
                // print-progress dialog, so printing needs no user interaction.
                var pd = new PrintDocument { PrintController = new StandardPrintController() };

                pd.PrintPage += PrintDocument_PrintPage;
                // Names are compared trimmed and upper-cased, so " caixa01 " matches "CAIXA01". A
                // printer that is not installed throws into the catch below, and the method
                // returns false without printing.
                if (!(from string name in PrinterSettings.InstalledPrinters where BasePrinter.ToUpper().Trim() == name.ToUpper().Trim() select name.ToUpper().Trim()).Any())
                    throw new Exception("A impressora " + BasePrinter + " não foi localizada no servidor. Verifique se a impressora foi instalada e configurada corretamente.");
                if (!string.IsNullOrEmpty(BasePrinter))
                    pd.PrinterSettings.PrinterName = BasePrinter ?? string.Empty;
                pd.PrinterSettings.PrintToFile = PrintToFile;
                // Without a FileName, the output file is named from the current time as day,
                // month, year, hour, minute and second digits plus ".pdf". The name only matters
                // when PrintToFile is true.
                pd.PrinterSettings.PrintFileName = string.IsNullOrEmpty(FileName) ? DateTime.Now.ToString("ddMMyyyyHHmmss") + ".pdf" : FileName;

                // Seta as margins do texto como 0 para evitar problemas de formatação no texto.
                var defaultmargins = new Margins(0, 0, 0, 0);
                pd.DefaultPageSettings.Margins = defaultmargins;

                // pd.Print runs on its own thread, so a printer that never answers cannot hold the
                // caller past TimeOut seconds. Join returns false once the limit passes, for
                // example after 60 seconds with the default.
                var printThread = new Thread(pd.Print);
                printThread.Start();

                // Verifica se o timeout excedeu (para não travar indeterminadamente
                if (!printThread.Join(TimeSpan.FromSeconds(TimeOut)))
                {
                    printThread.Abort();
                    // The timeout becomes an exception so that it is logged with the printer name
                    // and the method returns false.
                    throw new Exception("Tempo excedido aguardando resposta da impressora (" + BasePrinter + ").\r\nVerifique se a impressora está ligada, pronta para comunicação e possui papel.");
                }
                // Reached only when the thread finished within TimeOut and no check above threw.
                impresso = true;
            }
            catch (Exception exception)
            {
                Log.Error("Erro ao enviar impressão.", exception);
            }
            return impresso;
        }

        /// <summary>
        /// Prints the given text as one job, without the header and &lt;CUT&gt; splitting or the
        /// "--" formatting of PrintNonFiscalReceipt. The flag returned by InternalPrint is dropped,
        /// so failures show only in the log.
        /// </summary>
        public void ImprimeNfce(string nfe)
        {
            this.TextToPrint = nfe;
            this.InternalPrint();
        }

        /// <summary>
        /// Padroniza o texto a ser impresso.
        /// </summary>
        /// <param name="textToFormat"></param>
        /// <returns></returns>
        private string BuildStringFormat(string textToFormat)
        {
            // Each "--" becomes a line break, and every piece, the last one included, is followed
            // by Environment.NewLine, so "A--B" gives "A\r\nB\r\nWe" on Windows. E-commerce orders
            // and text without "--" come back unchanged.
            var builder = new System.Text.StringBuilder();

            string[] delimiter = new string[] { "--" };
            if (textToFormat.Contains("--") && !textToFormat.Contains("PEDIDO PARA E-COMMERCE"))
            {
                foreach (string i in textToFormat.Split(delimiter, StringSplitOptions.None))
                {
                    builder.Append(i.ToString() + Environment.NewLine);
                }
            }
            else
                builder = builder.Append(textToFormat);

            return builder.ToString();
        }

        /// <summary>
        /// Realiza a impressão do texto.
        /// </summary>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // PrintDocument calls this once per page. Each call draws all of TextToPrint from the
            // margin corner in bold 8-point Courier New, then drops the characters that
            // MeasureString reports as fitting the margin area.
            var font = new Font("Courier New", 8, FontStyle.Bold);

            var leftMargin = e.MarginBounds.Left;
            var topMargin = e.MarginBounds.Top;

            int charactersOnPage;
            int linesPerPage;
            // charactersOnPage counts the characters that fit in MarginBounds, and linesPerPage
            // counts the lines they fill. With the zero margins set in InternalPrint, that area is
            // the whole page.
            e.Graphics.MeasureString(TextToPrint, font, e.MarginBounds.Size, StringFormat.GenericTypographic,
                                     out charactersOnPage, out linesPerPage);
            e.Graphics.DrawString(TextToPrint, font, Brushes.Black, leftMargin,
                                    topMargin, StringFormat.GenericTypographic);

            // Calcula a altura da linha
            var lineHeight = font.GetHeight(e.Graphics);

            // Incrementa a margem superior pela altura da linha
            topMargin = (int)(topMargin + lineHeight);

            // If a 1200-character text has 800 that fit, the next page starts at character 800
            // with 400 left, and HasMorePages makes PrintDocument call this handler again.
            TextToPrint = TextToPrint.Substring(charactersOnPage);

            // Verifica quantidade de caracteres restantes para impressão.
            e.HasMorePages = TextToPrint.Length > 0;

            // The barcode is drawn 40 units from the left, just below the measured lines. With
            // linesPerPage 50 and a 10-unit line height, it lands at y = 50 × 10.5 = 525.
            if (Barcode != null)
                e.Graphics.DrawImage(Barcode, 40, linesPerPage * (lineHeight * 1.05f));
        }
        #endregion

        #region [ XML ]

        public byte[] ObtemByteNfce(string xmlNfce)
        {
            // Encoding.ASCII turns every non-ASCII character, such as an accented letter, into
            // '?', so the parser sees only 7-bit bytes.
            return System.Text.Encoding.ASCII.GetBytes(xmlNfce);
        }

        public List<ImpressaoSmartPos> FormataParaImpressao(string xml, byte tipoDoc, string urlDanfe = "", string tipoSmart = "")
        {
            // tipoDoc 1 takes the NFC-e parser; any other value takes the SAT parser, which is the
            // only one that uses urlDanfe.
            var linhas = new List<ImpressaoSmartPos>();
            byte[] receiptData;

            //Cupom de NFC
            if (tipoDoc == 1)
            {
                Log.Debug("Gerando formatação para nfce \r\n " + xml);
                // Encoding to base64 and decoding again yields the same bytes that ObtemByteNfce
                // returned, so the parser gets the ASCII form of the XML.
                receiptData = System.Convert.FromBase64String(System.Convert.ToBase64String(ObtemByteNfce(xml)));

                var parseServico = new PrintedReceiptParseService();
                // The code after this call reads linhas[3], so the parser must return at least
                // four lines; otherwise an ArgumentOutOfRangeException leaves this method, which
                // has no catch. In that line "QRCode?=" is rewritten to "QRCode?p=".
                linhas = parseServico.ParseReceipt(receiptData, tipoSmart);

                //tratamento especifico para o QRCodeParser
                //Linha do QRCode NFCE
                linhas[3].ConteudoImpressao = linhas[3].ConteudoImpressao.Replace("QRCode?=", "QRCode?p=");

                //Caso tenha resumo de tributos da nota - linha RESUMO DOS TRIBUTOS
                if (linhas.Count > 7)
                {
                    // Applied only when the list has at least eight lines.
                    linhas[7].ConteudoImpressao = linhas[7].ConteudoImpressao.Replace("QRCode?=", "QRCode?p=");
                }

                return linhas;
            }
            else
            {
                Log.Debug("Gerando formatação para sat \r\n " + xml);
                receiptData = System.Convert.FromBase64String(System.Convert.ToBase64String(ObtemByteNfce(xml)));
                var parseServico = new PrintedReceiptParseService();
                linhas = parseServico.ParseReceiptSat(receiptData, urlDanfe, tipoSmart);

                return linhas;
            }
            

        }

        public List<ImpressaoSmartPos> FormataParaCancelamento(string xml, List<string> qrCodes = null, string ambiente = "")
        {
            // "POS" input arrives as base64 GZip and is unpacked, while "MV" input is used as
            // plain XML. Any other ambiente, including the default "", leaves xmlResult empty, and
            // the parser receives zero bytes.
            string xmlResult = string.Empty;

            if (ambiente == "POS")
            {
                xmlResult = DecodeFromGZip(xml);
            }

            if (ambiente == "MV")
            {
                xmlResult = xml;
            }

            byte[] receiptData;
            var type = ObtemByteNfce(xmlResult);
            receiptData = System.Convert.FromBase64String(Convert.ToBase64String(type));

            var resul = new PrintedReceiptParseService();
            // qrCodes is passed through to PreparaParaCancelamento, and is null when the caller
            // omits it.
            var objAux = resul.PreparaParaCancelamento(receiptData, qrCodes);

            return objAux;
        }


        public static string DecodeFromGZip(string binario)
        {
            // Undoes base64 and then GZip. Bad base64 raises FormatException, and a stream that is
            // not GZip raises InvalidDataException. The StreamReader decodes as UTF-8 unless a
            // byte-order mark says otherwise, and disposing it also closes the GZip and memory
            // streams.
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(binario)))
            {
                using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    using (StreamReader streamReader = new StreamReader(gzip))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }
        #endregion

    }
}
