/*
 * Turns fiscal receipt XML into an ordered list of ImpressaoSmartPos print instructions: text
 * blocks, QR codes, barcodes and a closing line feed. Each public entry point decodes the bytes as
 * UTF-8, strips namespace declarations and parses the result into the shared _xmlResponse field.
 * Every section builder then queries that field with unqualified XPath paths and renders
 * fixed-width lines through MaskUtil and StringUtil. ParseReceipt reads NFC-e documents under an
 * nfeProc root, ParseReceiptSat reads CFe documents and PreparaParaCancelamento reads CFeCanc
 * documents. Builders work only after the matching load, and absent required elements raise
 * exceptions from First, the XElement casts or attribute access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace WelroFen.ApplicationService.BeltaroMobComponentsUtil
{
    public class PrintedReceiptParseService
    {
        /// <summary>
        /// Shared by every builder. One of the three load methods sets it, and it is read until the
        /// next load replaces it, so each public parse method loads before calling any builder.
        /// </summary>
        private XDocument _xmlResponse = null;
        String tipoDispositivo = String.Empty;
        /// <summary>
        /// Fixed Brazilian culture for amounts: the "F" format then gives a comma decimal separator
        /// and two decimals with no grouping, so 1234.5 becomes "1234,50".
        /// </summary>
        private CultureInfo _culture = CultureInfo.CreateSpecificCulture("pt-BR");

        /// <summary>
        /// Receipt width in characters, used for the dashed separator lines; the product column
        /// header string is also exactly 38 characters long.
        /// </summary>
        private int colunas = 38;
        /// <summary>
        /// Two-column rows pad the label right to 25 and the value left to 13, filling the 38
        /// columns. Padding never truncates, so a longer label or value makes the row wider than
        /// the receipt.
        /// </summary>
        private int padRight = 25;
        private int padLeft = 13;

        /// <summary>
        /// Método responsavel por carregar xml da NFCE
        /// </summary>
        /// <param name="content"></param>
        private void LoadNFCE(byte[] content)
        {
            // The bytes are read as UTF-8 whatever encoding the XML declaration names.
            var xml = System.Text.Encoding.UTF8.GetString(content);
            // A bare NFe is wrapped so that every NFC-e XPath can start at nfeProc. The test is a
            // plain substring search, so any occurrence of the text nfeProc anywhere in the
            // content skips the wrapper.
            if (!xml.Contains("nfeProc"))
            {
                xml = "<nfeProc>" + xml + "</nfeProc>";
            }
            // All backslashes are removed from the text before parsing, including any inside
            // element values or attributes.
            xml = xml.Replace("\\", "");
            // Matches xmlns="..." and prefixed xmlns:p="..." declarations in double quotes.
            // Removing them lets the XPath queries use unqualified element names without a
            // namespace manager.
            string xmlnsPattern = "(xmlns:?[^=]*=[\"][^\"]*[\"])";
            // XDocument.Parse throws if the text left after these edits is not well-formed XML.
            _xmlResponse = XDocument.Parse(Regex.Replace(xml, xmlnsPattern,"", RegexOptions.IgnoreCase | RegexOptions.Multiline));
        }

        /// <summary>
        /// Metodo responsavel por carregar xml do Sat
        /// </summary>
        /// <param name="conteudo"></param>
        private void LoadSat(byte[] conteudo)
        {
            string xml = System.Text.Encoding.UTF8.GetString(conteudo);
            // Same clean-up as the NFC-e loader but with no root wrapping, so SAT paths start at
            // the CFe element itself.
            xml = xml.Replace("\\", "");
            string xmlnsPattern = "(xmlns:?[^=]*=[\"][^\"]*[\"])";

            _xmlResponse = XDocument.Parse(Regex.Replace(xml, xmlnsPattern, "", RegexOptions.IgnoreCase | RegexOptions.Multiline));
        }

        /// <summary>
        /// Metodo responsavel por carregar xml do Cancelamento do Sat
        /// </summary>
        /// <param name="conteudo"></param>
        private void LoadSatCancelamento(byte[] conteudo)
        {
            // Unlike the other two loaders, backslashes are kept here; only namespace declarations
            // are stripped before the CFeCanc document is parsed.
            string xml = System.Text.Encoding.UTF8.GetString(conteudo);
            string xmlnsPattern = "(xmlns:?[^=]*=[\"][^\"]*[\"])";

            _xmlResponse = XDocument.Parse(Regex.Replace(xml, xmlnsPattern, "", RegexOptions.IgnoreCase | RegexOptions.Multiline));
        }

        /// <summary>
        /// Builds the top of the cancellation receipt as a list. It holds issuer identity and
        /// address, the extract number, fixed cancellation banners, a consumer block when a dest
        /// element exists, and the total, with one SetLine call per printed line.
        /// </summary>
        private List<String> GetHeaderCancSat()
        {

            List<string> linhas = new List<string>();

            var dest = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/dest")
                        select new
                        {
                            // Only the CPF goes through a mask here; the CNPJ is printed as
                            // stored.
                            cpfDest = MaskUtil.CPF((string)x.XPathSelectElement("CPF")),
                            cnpjDest = (string)x.XPathSelectElement("CNPJ"),
                            name = (string)x.XPathSelectElement("xNome")
                        }).FirstOrDefault();

            var sat = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/ide")
                       select new
                       {
                           // The value printed after "Extrato" comes from nCFe, not from the
                           // nserieSAT element used elsewhere.
                           numSerieSat = (string)x.XPathSelectElement("nCFe")
                       }).FirstOrDefault();

            // FirstOrDefault on a decimal sequence yields 0 when there is no total element. If
            // total exists but has no vCFe, the decimal cast throws.
            var cupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/total")
                         select (decimal)x.XPathSelectElement("vCFe")).FirstOrDefault();

            // First throws InvalidOperationException when the document has no emit element.
            var totalDados = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/emit")
                              select new
                              {
                                  Name = (string)x.XPathSelectElement("xNome"),
                                  CNPJ = "CNPJ: " + MaskUtil.CNPJ((string)x.XPathSelectElement("CNPJ")),
                                  NomeFantasia = (string)x.XPathSelectElement("xFant"),
                                  InscricaoEstudal = (string)x.XPathSelectElement("IE")
                              }).First();

            var totalDadosEnd = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/emit/enderEmit")
                                 select new
                                 {
                                     Logradouro = (string)x.XPathSelectElement("xLgr"),
                                     Numero = (string)x.XPathSelectElement("nro"),
                                     Bairro = (string)x.XPathSelectElement("xBairro"),
                                     Municio = (string)x.XPathSelectElement("xMun"),
                                     Cep = (string)x.XPathSelectElement("CEP")
                                 }).FirstOrDefault();

            MaskUtil.SetLine(linhas, totalDados.Name, false);
            MaskUtil.SetLine(linhas, totalDados.NomeFantasia, false);
            // The street line joins xLgr and nro with a bare comma and no space.
            MaskUtil.SetLine(linhas, totalDadosEnd.Logradouro + "," + totalDadosEnd.Numero, false);
            MaskUtil.SetLine(linhas, totalDadosEnd.Municio, false);
            MaskUtil.SetLine(linhas, totalDados.CNPJ, false);
            MaskUtil.SetLine(linhas, "IE: " + totalDados.InscricaoEstudal, false);
            MaskUtil.SetLine(linhas, "--------------------------------", false);
            MaskUtil.SetLine(linhas, " ", false);
            MaskUtil.SetLine(linhas, "Extrato " + sat.numSerieSat, false);
            MaskUtil.SetLine(linhas, "CUPOM FISCAL ELETRÔNICO - SAT", false);
            MaskUtil.SetLine(linhas, "CANCELAMENTO", false);
            MaskUtil.SetLine(linhas, " ", false);
            MaskUtil.SetLine(linhas, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>", false);
            MaskUtil.SetLine(linhas, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>", false);
            MaskUtil.SetLine(linhas, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>", false);
            MaskUtil.SetLine(linhas, "--------------------------------", false);
            MaskUtil.SetLine(linhas, "DADOS DO CUPOM FISCAL ELETRONICO", false);
            MaskUtil.SetLine(linhas, "           CANCELADO            ", false);
            // The consumer block is printed only when a dest element exists. Its two lines are
            // then printed even if CPF, CNPJ and name are all empty.
            if (dest != null)
            {
                // A non-empty CPF wins. Otherwise the unmasked CNPJ is used, which may be null and
                // then leaves only the label.
                MaskUtil.SetLine(linhas, "CPF/CNPJ DO CONSUMIDOR: " + (!string.IsNullOrEmpty(dest.cpfDest) ? dest.cpfDest : dest.cnpjDest), false);
                MaskUtil.SetLine(linhas, "Razao Social/Nome: " + dest.name, false);
            }
            MaskUtil.SetLine(linhas, " ", false);
            // string.Format without a culture renders the total in the thread's current culture,
            // not in _culture, and with no fixed decimal count.
            MaskUtil.SetLine(linhas, string.Format("TOTAL R$ {0} ", cupom), false);

            return linhas;

        }
        /// <summary>
        /// Builds the cancellation section: the SAT serial, a date and the chCanc key. It reads
        /// dEmi and hEmi at two levels; the date it prints is the one taken directly under infCFe.
        /// </summary>
        private List<string> GetBodyCanSat()
        {
            List<string> linhas = new List<string>();


            // dEmi and hEmi are looked up as direct children of infCFe. If either is absent, the
            // joined string is too short and GetDataSat throws.
            var bodyByEmit = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                              select new
                              {
                                  dataEmissao = (string)x.XPathSelectElement("dEmi"),
                                  horaEmissao = (string)x.XPathSelectElement("hEmi"),
                              }).FirstOrDefault();

            // The ide child supplies the second date pair and the nserieSAT value printed after
            // "SAT No.".
            var bodyByEmitCan = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/ide")
                                 select new
                                 {
                                     dataEmissaoCan = (string)x.XPathSelectElement("dEmi"),
                                     horaEmissaoCan = (string)x.XPathSelectElement("hEmi"),
                                     numSerieSat = (string)x.XPathSelectElement("nserieSAT")
                                 }).FirstOrDefault();

            // Remove(0, 3) drops the first three characters of the Id attribute. A missing
            // attribute makes .Value throw, and an Id shorter than three characters throws
            // ArgumentOutOfRangeException.
            var idCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                           select x.Attribute("Id").Value.Remove(0, 3)).First();

            // chCanc is read the same way. FirstOrDefault returns null only when there is no
            // infCFe element at all.
            var cancelamentoCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                                     select x.Attribute("chCanc").Value.Remove(0, 3)).FirstOrDefault();

            // Joining a yyyyMMdd date and an HHmmss time gives the 14-character string that
            // GetDataSat slices by position.
            string dataEmi = bodyByEmit.dataEmissao + bodyByEmit.horaEmissao;
            string dataEmiCanc = bodyByEmitCan.dataEmissaoCan + bodyByEmitCan.horaEmissaoCan;

            DateTimeOffset utcEmissaoDate = GetDataSat(dataEmi);
            DateTimeOffset utcEmissaoDateCan = GetDataSat(dataEmiCanc);

            var dateStringCan = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDateCan);
            var dateString = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDate);

            MaskUtil.SetLine(linhas, "-------------------------------", false);
            MaskUtil.SetLine(linhas, "SAT No. " + bodyByEmitCan.numSerieSat, false);
            MaskUtil.SetLine(linhas, dateString, false);
            // The chCanc key is passed with 4 to StringUtil.WriteSpaceByMultiple, and SetLine gets
            // true for this line only.
            MaskUtil.SetLine(linhas, StringUtil.WriteSpaceByMultiple(cancelamentoCupom, 4), true);

            return linhas;
        }

        /// <summary>
        /// Builds the second half of the cancellation receipt with the same queries as
        /// GetBodyCanSat. It prints the ide date with the Id key, where GetBodyCanSat prints the
        /// other date with chCanc.
        /// </summary>
        private List<string> GetFooterCanSat()
        {


            List<string> linhas = new List<string>();

            var bodyByEmit = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                              select new
                              {
                                  dataEmissao = (string)x.XPathSelectElement("dEmi"),
                                  horaEmissao = (string)x.XPathSelectElement("hEmi"),
                              }).FirstOrDefault();

            var bodyByEmitCan = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/ide")
                                 select new
                                 {
                                     dataEmissaoCan = (string)x.XPathSelectElement("dEmi"),
                                     horaEmissaoCan = (string)x.XPathSelectElement("hEmi"),
                                     numSerieSat = (string)x.XPathSelectElement("nserieSAT")
                                 }).FirstOrDefault();

            var idCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                           select x.Attribute("Id").Value.Remove(0, 3)).First();

            var cancelamentoCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                                     select x.Attribute("chCanc").Value.Remove(0, 3)).FirstOrDefault();

            string dataEmi = bodyByEmit.dataEmissao + bodyByEmit.horaEmissao;
            string dataEmiCanc = bodyByEmitCan.dataEmissaoCan + bodyByEmitCan.horaEmissaoCan;

            DateTimeOffset utcEmissaoDate = GetDataSat(dataEmi);
            DateTimeOffset utcEmissaoDateCan = GetDataSat(dataEmiCanc);

            var dateStringCan = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDateCan);
            var dateString = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDate);

            MaskUtil.SetLine(linhas, "-------------------------------", false);
            MaskUtil.SetLine(linhas, "DADOS DO CUPOM FISCAL ELETRONICO", false);
            MaskUtil.SetLine(linhas, "          CANCELAMENTO          ", false);
            MaskUtil.SetLine(linhas, "SAT No. " + bodyByEmitCan.numSerieSat, false);
            // Prints the date built from ide/dEmi and ide/hEmi.
            MaskUtil.SetLine(linhas, dateStringCan, false);
            // This Id key matches the barcode at index 1 of GetCodigoBarraCancelamento, which
            // PreparaParaCancelamento places right after this footer.
            MaskUtil.SetLine(linhas, StringUtil.WriteSpaceByMultiple(idCupom, 4), true);

            return linhas;
        }

        /// <summary>
        /// Entry point for NFC-e. It returns instructions numbered 0 to 5 for the receipt, 7 to 12
        /// for the second copy printed in contingency, and then a line feed.
        /// </summary>
        public List<ImpressaoSmartPos> ParseReceipt(byte[] content, String tipoDispositivo = "")
        {
            this.tipoDispositivo = tipoDispositivo;
            List<ImpressaoSmartPos> impressoesSmartpos = new List<ImpressaoSmartPos>();
            // The load must come first: GetHeader, GetBody, GetFooter and IsContingency all read
            // the document loaded here.
            LoadNFCE(content);

            var qtdLinhas = new List<string>();

            var header = GetHeader();
            qtdLinhas.AddRange(header);
            // Each section's lines are joined with CRLF into one text instruction.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 0, string.Join("\r\n", header)));

            var body = GetBody();
            qtdLinhas.Add(body);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 1, string.Join("\r\n", body)));

            var footer = GetFooter();
            qtdLinhas.Add(footer);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 2, string.Join("\r\n", footer)));

            // The QR instruction is added even when GetQrCodeNfce finds no infNFeSupl and returns
            // an empty string.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.QRCode, 3, GetQrCodeNfce()));
            string infFiscal = string.Join("\r\n", GetInfFiscal());
            // Orders 4 and 5 are skipped when the additional-information text or the protNFe
            // message is empty, so the order numbers can have gaps.
            if (!String.IsNullOrEmpty(infFiscal))
            {
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 4, infFiscal));
            }

            string msgDeInteresse = string.Join("\r\n", GetMsgInteresse());
            if (!String.IsNullOrEmpty(msgDeInteresse))
            {
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 5, msgDeInteresse));
            }

            // In contingency a second copy follows. It reuses the same header list, builds a fresh
            // body, and builds the footer with segundaVia true, so it reads "Via Consumidor" where
            // the first copy reads "Via Estabelecimento".
            if (IsContingency())
            {
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 7, string.Join("\r\n", header)));

                var bodyContingency = GetBody();
                qtdLinhas.Add(bodyContingency);
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 8, string.Join("\r\n", bodyContingency)));

                var footerContingency = GetFooter(true);
                qtdLinhas.Add(footerContingency);
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 9, string.Join("\r\n", footerContingency)));

                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.QRCode, 10, GetQrCodeNfce()));
                // Unlike order 4, order 11 is added even when infFiscal is empty.
                impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 11, infFiscal));
                if (!String.IsNullOrEmpty(msgDeInteresse))
                {
                    impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 12, msgDeInteresse));
                }
            }

            // The closing line feed carries order 5, the same number as the optional message
            // block, and its content is the text "5".
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.LineFeed, 5, "5"));
            return impressoesSmartpos;
        }

        /// <summary>
        /// Wraps one print instruction, storing the TipoImpressao enum as its integer value.
        /// </summary>
        private ImpressaoSmartPos RetornaObjetoPreenchido(TipoImpressao tipoImpressao, int ordemImpressao, string conteudo)
        {
            return new ImpressaoSmartPos()
            {
                ConteudoImpressao = conteudo,
                OrdemImpressao = ordemImpressao,
                TipoImpressao = (int)tipoImpressao
            };
        }

        /// <summary>
        /// Entry point for SAT coupons. It returns header, body and footer text at orders 0 to 2,
        /// the coupon key as a barcode at 3, a QR code from urlDanfe at 4, the fixed QR message at
        /// 5 and a line feed at 6.
        /// </summary>
        public List<ImpressaoSmartPos> ParseReceiptSat(byte[] content, string urlDanfe = "", string tipoDispositivo = "")
        {
            this.tipoDispositivo = tipoDispositivo;
            List<ImpressaoSmartPos> impressoesSmartpos = new List<ImpressaoSmartPos>();
            LoadSat(content);

            var qtdLinhas = new List<string>();

            var header = GetHeaderSat();
            qtdLinhas.Add(header);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 0, string.Join("\r\n", header)));

            var body = GetBodySat();
            qtdLinhas.Add(body);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 1, string.Join("\r\n", body)));

            var footer = GetFooterSat();
            qtdLinhas.AddRange(footer);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 2, string.Join("\r\n", footer)));
            // The barcode content is the CFe/infCFe Id attribute without its first three
            // characters.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.CodigoBarra, 3, GetCodigoBarraSat()));
            // The QR content is not read from the XML; an empty urlDanfe gives an empty QR
            // instruction.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.QRCode, 4, urlDanfe));

            var msgDaQR = GetMsgQR();
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 5, string.Join("\r\n", msgDaQR)));

            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.LineFeed, 6, "5"));


            return impressoesSmartpos;
        }

        /// <summary>
        /// First throws when there is no CFe/infCFe element, and .Value throws when that element
        /// has no Id attribute.
        /// </summary>
        private string GetCodigoBarraSat()
        {
            return (from x in _xmlResponse.XPathSelectElements("CFe/infCFe")
                    select x.Attribute("Id").Value.Remove(0, 3)).First();
        }



        /// <summary>
        /// listaQrCodes must hold at least two entries: index 0 is used for the cancellation
        /// section and index 1 for the original coupon section. A null list prints empty QR
        /// codes, and a shorter one throws. The line feed uses order 5, which repeats the footer's order.
        /// </summary>
        public List<ImpressaoSmartPos> PreparaParaCancelamento(byte[] content, List<string> listaQrCodes = null)
        {
            List<ImpressaoSmartPos> impressoesSmartpos = new List<ImpressaoSmartPos>();
            List<string> qtdLinhas = new List<string>();
            LoadSatCancelamento(content);
            listaQrCodes = listaQrCodes ?? new List<string> { string.Empty, string.Empty };

            var header = GetHeaderCancSat();
            qtdLinhas.AddRange(header);
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 0, string.Join("\r\n", header)));

            var body = GetBodyCanSat();
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 1, string.Join("\r\n", body)));

            // GetCodigoBarraCancelamento is queried once for each barcode. Index 0 is the chCanc
            // key, matching the key printed by GetBodyCanSat just above.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.CodigoBarra, 2, GetCodigoBarraCancelamento()[0]));

            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.QRCode, 3, listaQrCodes[0]));

            // The same message lines are reused after both QR codes, at orders 4 and 8.
            var msgDaQR = GetMsgQR();
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 4, string.Join("\r\n", msgDaQR)));

            var footer = GetFooterCanSat();
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 5, string.Join("\r\n", footer)));
            // Index 1 is the Id key, matching the one printed by GetFooterCanSat at order 5.
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.CodigoBarra, 6, GetCodigoBarraCancelamento()[1]));
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.QRCode, 7, listaQrCodes[1]));
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.Texto, 8, string.Join("\r\n", msgDaQR)));
            impressoesSmartpos.Add(RetornaObjetoPreenchido(TipoImpressao.LineFeed, 5, "5"));

            var msgDaQrBaixo = GetBodyCanSat();
            qtdLinhas.AddRange(msgDaQrBaixo);



            return impressoesSmartpos;
        }

        /// <summary>
        /// Returns the fixed consumer message printed beneath each SAT QR code, passed to SetLine
        /// as a single entry.
        /// </summary>
        private List<string> GetMsgQR()
        {
            var lines = new List<string>();
            MaskUtil.SetLine(lines, "Consulte o QR Code pelo aplicativo DeOlhoNaNota disponível na AppStore(Apple) e PlayStore (Android)", false);
            return lines;
        }

        /// <summary>
        /// Returns exactly two entries: the chCanc key, then the Id key of CFeCanc/infCFe, each
        /// without its first three characters. Both entries are null when there is no infCFe
        /// element.
        /// </summary>
        private List<string> GetCodigoBarraCancelamento()
        {
            List<string> listaCodigoBarras = new List<string>();
            var cancelamentoCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                                     select x.Attribute("chCanc").Value.Remove(0, 3)).FirstOrDefault();

            var idCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                           select x.Attribute("Id").Value.Remove(0, 3)).FirstOrDefault();

            // Inserting at 0 and then at 1 on an empty list works like two Adds and fixes the
            // index order.
            listaCodigoBarras.Insert(0, cancelamentoCupom);
            listaCodigoBarras.Insert(1, idCupom);

            return listaCodigoBarras;
        }

        /// <summary>
        /// Builds the SAT header as one string. It holds issuer name, trade name, street and
        /// number, city, CNPJ, state registration and extract number, plus a consumer block when
        /// any identification is present.
        /// </summary>
        private string GetHeaderSat()
        {
            var header = new StringBuilder();
            var dest = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/dest")
                        select new
                        {
                            // Both consumer identifiers are masked here, unlike the cancellation
                            // header, which leaves the CNPJ unmasked.
                            cpfDest = MaskUtil.CPF((string)x.XPathSelectElement("CPF")),
                            cnpjDest = MaskUtil.CNPJ((string)x.XPathSelectElement("CNPJ")),
                            name = (string)x.XPathSelectElement("xNome")
                        }).FirstOrDefault();

            var sat = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/ide")
                       select new
                       {
                           numSerieSat = (string)x.XPathSelectElement("nCFe")
                       }).FirstOrDefault();

            // First throws when the CFe has no emit element.
            var totalDados = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/emit")
                              select new
                              {
                                  Name = (string)x.XPathSelectElement("xNome"),
                                  CNPJ = "CNPJ: " + MaskUtil.CNPJ((string)x.XPathSelectElement("CNPJ")),
                                  NomeFantasia = (string)x.XPathSelectElement("xFant"),
                                  InscricaoEstudal = (string)x.XPathSelectElement("IE")
                              }).First();

            var totalDadosEnd = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/emit/enderEmit")
                                 select new
                                 {
                                     Logradouro = (string)x.XPathSelectElement("xLgr"),
                                     Numero = (string)x.XPathSelectElement("nro"),
                                     Bairro = (string)x.XPathSelectElement("xBairro"),
                                     Municio = (string)x.XPathSelectElement("xMun"),
                                     Cep = (string)x.XPathSelectElement("CEP")
                                 }).FirstOrDefault();

            MaskUtil.SetLine(header, totalDados.Name);
            MaskUtil.SetLine(header, totalDados.NomeFantasia);
            MaskUtil.SetLine(header, totalDadosEnd.Logradouro + "," + totalDadosEnd.Numero);
            MaskUtil.SetLine(header, totalDadosEnd.Municio);
            MaskUtil.SetLine(header, totalDados.CNPJ);
            // The leading empty string adds nothing; the line reads "IE " followed by the
            // registration.
            MaskUtil.SetLine(header, "" + "IE " + totalDados.InscricaoEstudal);
            // Separator lines are exactly colunas characters: 38 dashes.
            MaskUtil.SetLine(header, new String('-', colunas));
            MaskUtil.SetLine(header, "Extrato " + sat.numSerieSat);
            MaskUtil.SetLine(header, "CUPOM FISCAL ELETRÔNICO - SAT");
            MaskUtil.SetLine(header, new String('-', colunas));

            // dest comes from FirstOrDefault but is dereferenced here without a null check, so a
            // CFe with no dest element throws. The consumer block prints only if at least one of
            // CPF, CNPJ or name is non-empty.
            if (!string.IsNullOrEmpty(dest.cpfDest) || !string.IsNullOrEmpty(dest.name) || !string.IsNullOrEmpty(dest.cnpjDest))
            {

                // CPF wins when present, then CNPJ, then an empty string.
                string identificacao = string.IsNullOrEmpty(dest.cpfDest) ? dest.cnpjDest ?? "" : dest.cpfDest;


                MaskUtil.SetLine(header, "CPF/CNPJ DO CONSUMIDOR: " + identificacao);
                MaskUtil.SetLine(header, "Razao Social/Nome: " + dest.name);
                MaskUtil.SetLine(header, new String('-', colunas));
            }
            return header.ToString();

        }
        /// <summary>
        /// Joins the product table and the payment summary; AppendLine adds a line break after each
        /// block.
        /// </summary>
        private string GetBodySat()
        {
            var body = new StringBuilder();

            var products = GetProductSat();
            body.AppendLine(products);

            var summary = GetBodySummarySat();
            body.AppendLine(summary);

            return body.ToString();
        }


        /// <summary>
        /// Renders payment rows, change, the first obsFisco entry and the taxpayer information
        /// block as fixed-width lines.
        /// </summary>
        private string GetBodySummarySat()
        {
            var body = new StringBuilder();
            //---------Formas de Pagamento---------//

            var paymentSummary = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/pgto/MP")
                                  select new
                                  {
                                      // The non-nullable casts throw when an MP entry has no vMP
                                      // or cMP. The cMP number is turned into text before the
                                      // description lookup.
                                      Value = (decimal)x.XPathSelectElement("vMP"),
                                      Type = EnumUtil.GetEnumDescription(((int)x.XPathSelectElement("cMP")).ToString())
                                  }).ToList();

            // In the header row, "Forma Pgto" padded to 25 plus "Valor Pago" padded left to 13
            // makes 38 characters.
            MaskUtil.SetLine(body, string.Format("{0}{1}", "Forma Pgto".PadRight(padRight, ' '), "Valor Pago".PadLeft(padLeft, ' ')));

            foreach (var detPag in paymentSummary)
            {
                // For example, a description of 8 characters gets 17 trailing spaces, and 50
                // becomes "50,00" after 8 spaces, so the row is 38 wide.
                var type = string.Format("{0}", detPag.Type.Trim()).PadRight(padRight, ' ');
                var value = string.Format("{0}", detPag.Value.ToString("F", _culture)).Trim().PadLeft(padLeft, ' ');

                MaskUtil.SetLine(body, string.Format("{0}{1}", type, value));
            }

            // The change comes from the first pgto element through a non-nullable cast, so a pgto
            // without vTroco throws.
            var valorTroco = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/pgto")
                              select new
                              {
                                  ValorTroco = (decimal)x.XPathSelectElement("vTroco"),
                              }).FirstOrDefault();

            // Zero change prints no row.
            if (valorTroco.ValorTroco > 0)
            {

                MaskUtil.SetLine(body, string.Format("{0}{1}", "Troco".PadRight(padRight, ' '), valorTroco.ValorTroco.ToString("F", _culture).Trim().PadLeft(padLeft, ' ')));
            }

            // Only the first obsFisco element is printed: its xCampo attribute, a hyphen, then its
            // xTexto child.
            var informacoesFiscaisObsFisco = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/obsFisco")
                                              select new
                                              {
                                                  campo = (string)x.Attribute("xCampo"),
                                                  texto = (string)x.XPathSelectElement("xTexto")
                                              }).FirstOrDefault();

            if (informacoesFiscaisObsFisco != null)
            {
                MaskUtil.SetLine(body, informacoesFiscaisObsFisco.campo + "-" + informacoesFiscaisObsFisco.texto);

            }
            MaskUtil.SetLine(body, new String('-', colunas));

            var infomacoesFiscaisInfAdc = GetFiscalSat();

            // The taxpayer block needs more than five characters of infCpl text. Shorter or
            // missing text prints neither the heading nor the closing separator.
            if (!string.IsNullOrEmpty(infomacoesFiscaisInfAdc) && infomacoesFiscaisInfAdc.Length > 5)
            {
                MaskUtil.SetLine(body, "INFORMAÇÕES DO CONTRIBUINTE");

                // The text is split on double hyphens and empty pieces are dropped, so "a--b----c"
                // gives the lines a, b and c. Single hyphens stay inside a line.
                foreach (string item in infomacoesFiscaisInfAdc.Split(new string[1] { "--" }, StringSplitOptions.RemoveEmptyEntries))
                {

                    MaskUtil.SetLine(body, item);
                }

                MaskUtil.SetLine(body, new String('-', colunas));
            }

            return body.ToString();
        }

        /// <summary>
        /// Builds the SAT product table: a 38-character column header, a separator, then the lines
        /// StringUtil.FormataCabecalhoProdutos returns for each det/prod. Totals follow, plus
        /// discount or increase lines when those exist.
        /// </summary>
        private string GetProductSat()
        {

            string lbl = string.Empty;
            lbl = "COD      DESC  QTD  VL UNIT   VL TOTAL";

            // The argument is only an initial capacity; the builder grows as lines are added.
            StringBuilder prodBuilder = new StringBuilder(2);

            //---------Produtos---------//
            var prod = from x in _xmlResponse.XPathSelectElements("CFe/infCFe/det/prod")
                       select new
                       {
                           // qCom, vUnCom and vProd are cast to non-nullable decimal and throw
                           // when absent. vDesc and vOutro are optional and become null when
                           // missing.
                           Unit = (string)x.XPathSelectElement("uCom"),
                           Code = (string)x.XPathSelectElement("cProd"),
                           Quantity = (decimal)x.XPathSelectElement("qCom"),
                           Description = (string)x.XPathSelectElement("xProd"),
                           UnitTotal = (decimal)x.XPathSelectElement("vUnCom"),
                           TotalAmount = (decimal)x.XPathSelectElement("vProd"),
                           Discount = (decimal?)x.XPathSelectElement("vDesc"),
                           Increase = (decimal?)x.XPathSelectElement("vOutro")
                       };

            MaskUtil.SetLine(prodBuilder, lbl);
            MaskUtil.SetLine(prodBuilder, new String('-', colunas));

            // prod is a deferred query, so this loop and each Sum and Any below run the XPath
            // selection and casts again.
            foreach (var p in prod)
            {
                // Whole quantities print without decimals and fractional ones with two: 3.000
                // gives "3" and 1.5 gives "1,50".
                var qty = p.Quantity % 1 == 0 ? ((int)p.Quantity).ToString() : p.Quantity.ToString("F", _culture);

                var linhas = StringUtil.FormataCabecalhoProdutos(p.Code, p.Description, qty, p.UnitTotal.ToString("F", _culture), p.TotalAmount.ToString("F", _culture), p.Discount.GetValueOrDefault().ToString("F", _culture), p.Increase.GetValueOrDefault().ToString("F", _culture));

                foreach (var item in linhas)
                {
                    MaskUtil.SetLine(prodBuilder, item, true);
                }

            }
            // Total sums vProd over all items and Qtd sums their quantities. For example, items of
            // 2 and 1.5 print a total quantity of "3,50".
            var Total = prod.Sum(x => x.TotalAmount);
            var Qtd = prod.Sum(x => x.Quantity);

            MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Qtde total de itens".PadRight(padRight, ' '), (Qtd % 1 == 0 ? ((int)Qtd).ToString() : Qtd.ToString("F", _culture)).PadLeft(padLeft, ' ')));

            MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Valor Total      R$".PadRight(padRight, ' '), (Total).ToString("F", _culture).PadLeft(padLeft, ' ')));


            decimal? totalDesconto = 0;
            decimal? totalAcrescimo = 0;

            // Sum over decimal? skips nulls, so items without vDesc count as zero. With no vDesc
            // anywhere, the total stays 0.
            if (prod.Any(x => x.Discount != null))
            {
                totalDesconto = prod.Sum(x => x.Discount != null ? x.Discount : 0);
            }

            if (prod.Any(x => x.Increase != null))
            {
                totalAcrescimo = prod.Sum(x => x.Increase != null ? x.Increase : 0);
            }

            // Adjustment lines appear only when discounts or increases exist. Only the larger of
            // the two is printed, and "Valor a pagar" shows the total minus discounts plus
            // increases when that differs from the total. Total 100, discounts 10 and increases 3
            // print Descontos 10,00 and Valor a pagar 93,00; equal amounts of 5 print nothing.
            if (totalDesconto > 0 || totalAcrescimo > 0)
            {
                var valorTotal = (decimal)Total;
                var subTotal = (valorTotal - totalDesconto + totalAcrescimo);
                if (totalAcrescimo > totalDesconto)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Acréscimos       R$".PadRight(padRight, ' '), ((decimal)totalAcrescimo).ToString("F", _culture).PadLeft(padLeft, ' ')));

                if (totalDesconto > totalAcrescimo)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Descontos        R$".PadRight(padRight, ' '), ((decimal)totalDesconto).ToString("F", _culture).PadLeft(padLeft, ' ')));

                if (subTotal != valorTotal)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Valor a pagar    R$".PadRight(padRight, ' '), subTotal.Value.ToString("F", _culture).PadLeft(padLeft, ' ')));

            }


            return prodBuilder.ToString();
        }

        /// <summary>
        /// True when the first ide under nfeProc/NFe/infNFe has a non-empty xJust. First throws
        /// when that element is missing, so this applies only to documents under the nfeProc root.
        /// Each caller evaluates it again; the result is not cached.
        /// </summary>
        public bool IsContingency()
        {
            return !string.IsNullOrEmpty((from infNFe in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/ide")
                                          select (string)infNFe.XPathSelectElement("xJust")).First());
        }

        /// <summary>
        /// Returns the NFC-e header lines: CNPJ, issuer name, one address line, the fixed document
        /// title and, in contingency, a dashed banner.
        /// </summary>
        private List<string> GetHeader()
        {
            List<string> header = new List<string>();
            var total = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/emit")
                         select new
                         {
                             Name = (string)x.XPathSelectElement("xNome"),
                             CNPJ = "CNPJ " + MaskUtil.CNPJ(((string)x.XPathSelectElement("CNPJ"))),
                         }).First();

            var totalDadosEnd = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/emit/enderEmit")
                                 select new
                                 {
                                     State = (string)x.XPathSelectElement("UF"),
                                     City = (string)x.XPathSelectElement("xMun"),
                                     Number = (string)x.XPathSelectElement("nro"),
                                     Street = (string)x.XPathSelectElement("xLgr"),
                                     Neighborhood = (string)x.XPathSelectElement("xBairro")
                                 }).First();

            MaskUtil.SetLine(header, total.CNPJ);
            MaskUtil.SetLine(header, total.Name);
            // Address parts are joined as street, number, neighbourhood, city, then state. Absent
            // parts leave their separators in place, such as ", , ".
            MaskUtil.SetLine(header, " " + totalDadosEnd.Street + ", " + totalDadosEnd.Number + ", " + totalDadosEnd.Neighborhood + ", " + totalDadosEnd.City + " " + totalDadosEnd.State);
            MaskUtil.SetLine(header, "Documento Auxiliar da Nota Fiscal de Consumidor Eletronica");

            // The banner is two fixed text lines between dash lines of colunas width.
            if (IsContingency())
            {
                MaskUtil.SetLine(header, new String('-', colunas));
                MaskUtil.SetLine(header, "-----EMITIDA EM CONTIGENCIA-----");
                MaskUtil.SetLine(header, "----pendente de autorizacao-----");
                MaskUtil.SetLine(header, new String('-', colunas));
            }
            return header;
        }

        /// <summary>
        /// Builds the NFC-e product table the same way as GetProductSat. No separator follows the
        /// column header, and the item count replaces the summed quantity.
        /// </summary>
        private String GetBodyProducts()
        {
            string lbl = string.Empty;
            lbl = "COD      DESC  QTD  VL UNIT   VL TOTAL";

            StringBuilder prodBuilder = new StringBuilder();
            MaskUtil.SetLine(prodBuilder, lbl);

            // ToList runs the query once, so the loop and the totals below reuse the same values.
            var productNf = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/det/prod")
                             select new
                             {
                                 Unit = (string)x.XPathSelectElement("uCom"),
                                 Code = (string)x.XPathSelectElement("cProd"),
                                 Quantity = (decimal)x.XPathSelectElement("qCom"),
                                 Description = (string)x.XPathSelectElement("xProd"),
                                 UnitTotal = (decimal)x.XPathSelectElement("vUnCom"),
                                 TotalAmount = (decimal)x.XPathSelectElement("vProd"),
                                 Discount = (decimal?)x.XPathSelectElement("vDesc"),
                                 Increase = (decimal?)x.XPathSelectElement("vOutro")
                             }).ToList();

            foreach (var prod in productNf)
            {
                string text = prod.Code + " " + prod.Description;

                var qty = prod.Quantity % 1 == 0 ? ((int)prod.Quantity).ToString() : prod.Quantity.ToString("F", _culture);

                var linhas = StringUtil.FormataCabecalhoProdutos(prod.Code, prod.Description, qty, prod.UnitTotal.ToString("F", _culture), prod.TotalAmount.ToString("F", _culture), prod.Discount.GetValueOrDefault().ToString("F", _culture), prod.Increase.GetValueOrDefault().ToString("F", _culture));

                foreach (var item in linhas)
                {
                    MaskUtil.SetLine(prodBuilder, item, true);
                }
            }

            var Total = productNf.Sum(x => x.TotalAmount);
            // Count() gives the number of det/prod entries as an int, so the modulo test below
            // always takes the integer branch. Three items of any quantities print 3.
            var Qtd = productNf.Count();

            MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Qtd. total de itens".PadRight(padRight, ' '), (Qtd % 1 == 0 ? ((int)Qtd).ToString() : Qtd.ToString("F", _culture)).PadLeft(padLeft, ' ')));

            MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Valor Total      R$".PadRight(padRight, ' '), (Total).ToString("F", _culture).PadLeft(padLeft, ' ')));


            decimal? totalDesconto = 0;
            decimal? totalAcrescimo = 0;

            if (productNf.Any(x => x.Discount != null))
            {
                totalDesconto = productNf.Sum(x => x.Discount != null ? x.Discount : 0);
            }

            if (productNf.Any(x => x.Increase != null))
            {
                totalAcrescimo = productNf.Sum(x => x.Increase != null ? x.Increase : 0);
            }

            // Same adjustment rules as the SAT table: only the larger of discounts and increases
            // is shown, and the amount to pay only when it differs from the total.
            if (totalDesconto > 0 || totalAcrescimo > 0)
            {
                var valorTotal = (decimal)Total;
                var subTotal = (valorTotal - totalDesconto + totalAcrescimo);

                if (totalAcrescimo > totalDesconto)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Acréscimos       R$".PadRight(padRight, ' '), ((decimal)totalAcrescimo).ToString("F", _culture).PadLeft(padLeft, ' ')));

                if (totalDesconto > totalAcrescimo)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Descontos        R$".PadRight(padRight, ' '), ((decimal)totalDesconto).ToString("F", _culture).PadLeft(padLeft, ' ')));

                if (subTotal != valorTotal)
                    MaskUtil.SetLine(prodBuilder, string.Format("{0}{1}", "Valor a pagar    R$".PadRight(padRight, ' '), subTotal.Value.ToString("F", _culture).PadLeft(padLeft, ' ')));
            }

            return prodBuilder.ToString();
        }

        /// <summary>
        /// Renders the NFC-e payment rows and, when positive, the change, as two-column lines.
        /// </summary>
        private string GetBodySummary()
        {
            var body = new StringBuilder();
            //---------Formas de Pagamento---------//
            var statusNfe = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/pag/detPag")
                             select new
                             {
                                 // The non-nullable casts require vPag and tPag. The tPag number
                                 // is passed as text to the description lookup.
                                 Value = (decimal)x.XPathSelectElement("vPag"),
                                 Type = EnumUtil.GetEnumDescription(((int)x.XPathSelectElement("tPag")).ToString())
                             }).ToList();

            var valorTroco = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/pag")
                              select new
                              {
                                  // The nullable cast turns a missing vTroco into null, and null
                                  // compares false against zero below.
                                  ValorTroco = (decimal?)x.XPathSelectElement("vTroco"),
                              }).FirstOrDefault();



            // The label already ends in spaces before it is padded to 25. The type descriptions
            // below are not trimmed, unlike the SAT version.
            MaskUtil.SetLine(body, string.Format("{0}{1}", "Forma Pgto         ".PadRight(padRight, ' '), "Valor Pago".PadLeft(padLeft, ' ')));
            foreach (var detPag in statusNfe)
            {
                var type = detPag.Type.PadRight(padRight, ' ');
                var value = (decimal)detPag.Value;
                var valor = value.ToString("F", _culture).PadLeft(padLeft, ' ');

                MaskUtil.SetLine(body, string.Format("{0}{1}", type, valor));
            }

            if (valorTroco != null)
            {
                // The change uses decimal.ToString() with no culture or format. Its separator
                // follows the server culture, and its decimal places follow the XML text, unlike
                // the "F" pt-BR payment amounts.
                if (valorTroco.ValorTroco > 0)
                    MaskUtil.SetLine(body, string.Format("{0}{1}", "Troco".PadRight(padRight, ' '), valorTroco.ValorTroco.ToString().PadLeft(padLeft, ' ')));
            }


            return body.ToString();
        }

        /// <summary>
        /// NFC-e body: products, then payments, each followed by a line break.
        /// </summary>
        private string GetBody()
        {
            var body = new StringBuilder();

            var products = GetBodyProducts();
            body.AppendLine(products);

            var summary = GetBodySummary();
            body.AppendLine(summary);

            return body.ToString();
        }

        /// <summary>
        /// Builds the NFC-e footer: access-key text, environment notice, consumer identification,
        /// number and issue time. It then adds the copy label in contingency, or the authorization
        /// protocol otherwise; segundaVia matters only in contingency.
        /// </summary>
        private string GetFooter(bool segundaVia = false)
        {
            var footer = new StringBuilder();
            var totalDados = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe")
                              select new
                              {
                                  Cpf = MaskUtil.CPF((string)x.XPathSelectElement("dest/CPF")),
                                  Cnpj = MaskUtil.CNPJ((string)x.XPathSelectElement("dest/CNPJ")),
                              }).First();

            var ide = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/ide")
                       select new
                       {
                           Serie = (string)x.XPathSelectElement("serie"),
                           NfNumber = (string)x.XPathSelectElement("nNF"),
                           IssueDate = ((DateTime)x.XPathSelectElement("dhEmi")).ToLocalTime(),
                           TipoAmbiente = ((int)x.XPathSelectElement("tpAmb"))
                       }).First();

            // urlChave is printed as text under the prompt; GetQrCodeNfce reads the separate
            // qrCode element.
            var qrCode = (from infNFeSupl in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFeSupl")
                          select (string)infNFeSupl.XPathSelectElement("urlChave")).FirstOrDefault();

            // The access key is the infNFe Id without its first three characters. First throws
            // when there is no infNFe.
            var keyNumber = (from infNFe in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe")
                             select infNFe.Attribute("Id").Value.Remove(0, 3)).First();

            MaskUtil.SetLine(footer, "Consulte pela Chave de Acesso em");

            if (qrCode != null) { MaskUtil.SetLine(footer, qrCode); }

            // The key is passed through StringUtil.WriteSpaceByMultiple with 4 and printed with
            // the SetLine flags false and true.
            MaskUtil.SetLine(footer, StringUtil.WriteSpaceByMultiple(keyNumber, 4), false, true);

            // tpAmb 2 adds the notice that the note was issued in the homologation environment
            // with no fiscal value.
            if (ide.TipoAmbiente == 2)
            {
                MaskUtil.SetLine(footer, "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL");
            }


            // CPF is preferred, then CNPJ. With neither, the consumer is printed as not
            // identified.
            if (!string.IsNullOrEmpty(totalDados.Cpf))
            {
                MaskUtil.SetLine(footer, "CONSUMIDOR - CPF " + totalDados.Cpf);
            }
            else if (!string.IsNullOrEmpty(totalDados.Cnpj))
            {
                MaskUtil.SetLine(footer, "CONSUMIDOR - CNPJ " + totalDados.Cnpj);
            }
            else
            {
                MaskUtil.SetLine(footer, "CONSUMIDOR NAO IDENTIFICADO");
            }

            MaskUtil.SetLine(footer, "NFC-e No. " + ide.NfNumber + " Serie " + ide.Serie + " " + ide.IssueDate.ToString("dd/MM/yyyy HH:mm:ss"));

            // Contingency copies get a copy label instead of protocol data. The first copy passes
            // segundaVia false and prints "Via Estabelecimento"; the second passes true.
            if (IsContingency())
            {
                if (segundaVia)
                {
                    MaskUtil.SetLine(footer, "Via Consumidor");
                }
                else
                {
                    MaskUtil.SetLine(footer, "Via Estabelecimento");
                }
            }
            else
            {
                // Outside contingency, the first protNFe/infProt supplies the protocol number and
                // receipt time. With no infProt nothing is printed, but an infProt without
                // dhRecbto throws on the DateTime cast.
                var protNfe = (from x in _xmlResponse.XPathSelectElements("nfeProc/protNFe/infProt")
                               select new
                               {
                                   proNumber = (string)x.XPathSelectElement("chNFe"),
                                   protocolNumber = (string)x.XPathSelectElement("nProt"),
                                   AuthorizationDate = ((DateTime)x.XPathSelectElement("dhRecbto")).ToLocalTime(),
                               }
                              ).FirstOrDefault();

                if (protNfe != null)
                {
                    // MaskUtil.Custom applies the "000 0000000000 00" pattern to the protocol
                    // number.
                    MaskUtil.SetLine(footer, "Protocolo de Autorizacao: " + MaskUtil.Custom("000 0000000000 00", protNfe.protocolNumber));

                    MaskUtil.SetLine(footer, "Data de autorizacao " + protNfe.AuthorizationDate.ToString("dd/MM/yyyy HH:mm:ss"));
                }
            }


            return footer.ToString();
        }

        /// <summary>
        /// Returns the NFC-e taxpayer information lines. The list is empty when infCpl is missing
        /// or five characters or shorter, and ParseReceipt then skips order 4.
        /// </summary>
        private List<string> GetInfFiscal()
        {
            List<string> listaInfFiscais = new List<string>();

            var infFiscais = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFe/infAdic")
                              select (string)x.XPathSelectElement("infCpl")).FirstOrDefault();

            if (!string.IsNullOrEmpty(infFiscais) && infFiscais.Length > 5)
            {
                // The whole text is lowercased before it is split.
                infFiscais = infFiscais.ToLower();
                MaskUtil.SetLine(listaInfFiscais, "Informação dos tributos Totais Incidentes (Lei Federal 12.741/2012).");
                // Splits on double hyphens and drops empty pieces, like the SAT taxpayer block.
                foreach (string item in infFiscais.Split(new string[1] { "--" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MaskUtil.SetLine(listaInfFiscais, item);
                }

                // A single-space line closes the block.
                MaskUtil.SetLine(listaInfFiscais, " ");
            }
            return listaInfFiscais;
        }

        /// <summary>
        /// Returns centered message lines from protNFe/infProt when its cMsg is 200 and xMsg has
        /// text; otherwise returns an empty list.
        /// </summary>
        private List<string> GetMsgInteresse()
        {
            List<string> msgInteresse = new List<string>();

            var codRetorno = (from x in _xmlResponse.XPathSelectElements("nfeProc/protNFe/infProt")
                              select new
                              {
                                  Status = (int?)x.XPathSelectElement("cMsg"),
                                  xMsg = (string)x.XPathSelectElement("xMsg")
                              }).FirstOrDefault();

            if (codRetorno != null)
            {
                // Equals on the nullable cMsg is true only when it holds the value 200; a missing
                // cMsg gives false.
                if (codRetorno.Status.Equals(200) && !string.IsNullOrEmpty(codRetorno.xMsg))
                {
                    // xMsg is split on '|' and empty pieces are dropped, so "a||b" gives two
                    // lines, printed after one blank line.
                    string[] msgs = codRetorno.xMsg.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    MaskUtil.SetLine(msgInteresse, " ");

                    foreach (var msg in msgs)
                    {
                        // Each piece is centered in 40 characters, two more than colunas, and a
                        // space is appended.
                        MaskUtil.SetLine(msgInteresse, string.Format("{0}{1}", StringUtil.Center(msg, 40), " "));
                    }
                }
            }

            return msgInteresse;
        }

        /// <summary>
        /// Builds the SAT footer: serial, issue date and time, a blank line and the coupon key.
        /// </summary>
        private List<string> GetFooterSat()
        {
            List<string> linhas = new List<string>();

            var remetentes = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/ide")
                              select new
                              {
                                  numSerieSat = (string)x.XPathSelectElement("nserieSAT"),
                                  dataEmissao = (string)x.XPathSelectElement("dEmi"),
                                  horaEmissao = (string)x.XPathSelectElement("hEmi")
                              }).FirstOrDefault();

            var idCupom = (from x in _xmlResponse.XPathSelectElements("CFe/infCFe")
                           select x.Attribute("Id").Value.Remove(0, 3)).First();

            // dEmi and hEmi are joined into the 14-character yyyyMMddHHmmss form. Missing parts
            // make the Substring calls below throw.
            string dataEmi = remetentes.dataEmissao + remetentes.horaEmissao;
            // Same positional parse as GetDataSat, with a zero offset, so the values print exactly
            // as stored.
            DateTimeOffset utcEmissaoDate = new DateTimeOffset(Convert.ToInt16(dataEmi.Substring(0, 4)), Convert.ToInt16(dataEmi.Substring(4, 2)), Convert.ToInt16(dataEmi.Substring(6, 2)), Convert.ToInt16(dataEmi.Substring(8, 2)),
        Convert.ToInt16(dataEmi.Substring(10, 2)), Convert.ToInt16(dataEmi.Substring(12, 2)), TimeSpan.Zero);
            // H prints the hour without a leading zero, so a stored time of 093005 prints as
            // 9:30:05. The slashes follow the current culture's date separator.
            var dateString = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDate);

            MaskUtil.SetLine(linhas, "SAT No. " + remetentes.numSerieSat);
            MaskUtil.SetLine(linhas, dateString);
            MaskUtil.SetLine(linhas, " ");
            MaskUtil.SetLine(linhas, StringUtil.WriteSpaceByMultiple(idCupom, 4), true);

            return linhas;
        }

        /// <summary>
        /// Parses a yyyyMMddHHmmss string by fixed positions into a DateTimeOffset with zero
        /// offset. Shorter input throws ArgumentOutOfRangeException, non-digits throw
        /// FormatException, and out-of-range parts throw from the constructor.
        /// </summary>
        private DateTimeOffset GetDataSat(string dataHoraString)
        {
            // Characters 0 to 3 are the year, 4 to 5 the month, 6 to 7 the day, 8 to 9 the hour,
            // 10 to 11 the minute and 12 to 13 the second. Anything after position 13 is ignored.
            return new DateTimeOffset(Convert.ToInt16(dataHoraString.Substring(0, 4)), Convert.ToInt16(dataHoraString.Substring(4, 2)), Convert.ToInt16(dataHoraString.Substring(6, 2)), Convert.ToInt16(dataHoraString.Substring(8, 2)),
            Convert.ToInt16(dataHoraString.Substring(10, 2)), Convert.ToInt16(dataHoraString.Substring(12, 2)), TimeSpan.Zero);
        }

        /// <summary>
        /// Returns the NFC-e qrCode text, or an empty string when there is no infNFeSupl element.
        /// </summary>
        private string GetQrCodeNfce()
        {
            string qrCode = string.Empty;

            // Wrapping the text in a Uri throws when qrCode is missing or is not a valid absolute
            // URI.
            var qrCodeText = (from x in _xmlResponse.XPathSelectElements("nfeProc/NFe/infNFeSupl")
                              select new Uri((string)x.XPathSelectElement("qrCode"))).FirstOrDefault();

            if (qrCodeText != null)
            {
                // OriginalString returns the text exactly as it was passed to the Uri.
                qrCode = qrCodeText.OriginalString;
            }

            return qrCode;
        }

        /// <summary>
        /// Returns the infCpl text of the first CFe infAdic, or null when there is no infAdic
        /// element.
        /// </summary>
        private string GetFiscalSat()
        {
            return (from x in _xmlResponse.XPathSelectElements("CFe/infCFe/infAdic")
                    select (string)x.XPathSelectElement("infCpl")).FirstOrDefault();
        }

        /// <summary>
        /// Builds cancellation info lines: the ide serial after "SAT N:", the date from the
        /// infCFe-level dEmi and hEmi, a blank line and the Id key.
        /// </summary>
        private List<string> GetInfSatCan()
        {
            List<string> linhas = new List<string>();

            var remetentes = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                              select new
                              {
                                  dataEmissao = (string)x.XPathSelectElement("dEmi"),
                                  horaEmissao = (string)x.XPathSelectElement("hEmi"),
                              }).FirstOrDefault();

            var idCupom = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe")
                           select x.Attribute("Id").Value.Remove(0, 3)).First();

            var remetentesCanc = (from x in _xmlResponse.XPathSelectElements("CFeCanc/infCFe/ide")
                                  select new
                                  {
                                      dataEmissaoCan = (string)x.XPathSelectElement("dEmi"),
                                      horaEmissaoCan = (string)x.XPathSelectElement("hEmi"),
                                      numSerieSat = (string)x.XPathSelectElement("nserieSAT")
                                  }).FirstOrDefault();

            string dataEmi = remetentes.dataEmissao + remetentes.horaEmissao;
            string dataEmiCanc = remetentesCanc.dataEmissaoCan + remetentesCanc.horaEmissaoCan;

            DateTimeOffset utcEmissaoDate = GetDataSat(dataEmi);
            DateTimeOffset utcEmissaoDateCan = GetDataSat(dataEmiCanc);

            var dateStringCan = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDateCan);
            var dateString = string.Format("{0:dd/MM/yyyy H:mm:ss}", utcEmissaoDate);

            MaskUtil.SetLine(linhas, "SAT N: " + remetentesCanc.numSerieSat);
            MaskUtil.SetLine(linhas, dateString);
            MaskUtil.SetLine(linhas, " ");
            MaskUtil.SetLine(linhas, StringUtil.WriteSpaceByMultiple(idCupom, 4), true);

            return linhas;
        }
    }
}
