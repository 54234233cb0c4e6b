using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using WelroFen.ApplicationService.BeltaroMobComponentsUtil;
using Xunit;

namespace WelroFen.Tests
{
    internal static class Receipts
    {
        public const string Chave = "43240111222333000181650010000012341000012345";
        public const string ChaveSat = "35240111222333000181590009000010000123456789";
        public const string ChaveSatCanc = "35240111222333000181590009000010000123456790";

        public const string Emit = "<emit><CNPJ>11222333000181</CNPJ><xNome>LOJA MODELO LTDA</xNome><xFant>LOJA MODELO</xFant>"
            + "<enderEmit><xLgr>RUA DAS FLORES</xLgr><nro>100</nro><xBairro>CENTRO</xBairro><xMun>PORTO ALEGRE</xMun><UF>RS</UF><CEP>90010000</CEP></enderEmit><IE>0960000000</IE></emit>";

        public static string NfceInfNFe(string ide, string infAdic) =>
            "<infNFe Id=\"NFe" + Chave + "\" versao=\"4.00\"><ide><serie>1</serie><nNF>1234</nNF><dhEmi>2024-01-15T10:30:00-03:00</dhEmi><tpAmb>1</tpAmb>" + ide + "</ide>"
            + Emit + "<dest><CPF>12345678909</CPF></dest>"
            + "<det nItem=\"1\"><prod><cProd>000123</cProd><xProd>CAMISETA BASICA</xProd><uCom>UN</uCom><qCom>2.0000</qCom><vUnCom>50.00</vUnCom><vProd>100.00</vProd><vDesc>10.00</vDesc></prod></det>"
            + "<pag><detPag><tPag>03</tPag><vPag>90.00</vPag></detPag></pag>" + infAdic + "</infNFe>"
            + "<infNFeSupl><qrCode>http://www.sefaz.rs.gov.br/nfce/QRCode?=" + Chave + "|2|1|1|9F8E</qrCode><urlChave>www.sefaz.rs.gov.br/nfce/consulta</urlChave></infNFeSupl>";

        public static readonly string NfceAutorizada = "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">"
            + NfceInfNFe("", "<infAdic><infCpl>Tributos aprox R$ 12,34--Federal 5,00</infCpl></infAdic>") + "</NFe>"
            + "<protNFe versao=\"4.00\"><infProt><chNFe>" + Chave + "</chNFe><dhRecbto>2024-01-15T10:30:05-03:00</dhRecbto><nProt>143240000012345</nProt><cMsg>200</cMsg><xMsg>Obrigado|Volte sempre</xMsg></infProt></protNFe></nfeProc>";

        public static readonly string NfceContingencia = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">"
            + NfceInfNFe("<xJust>SEM COMUNICACAO COM A SEFAZ</xJust>", "") + "</NFe>";

        public static readonly string Sat = "<CFe><infCFe Id=\"CFe" + ChaveSat + "\" versao=\"0.08\">"
            + "<ide><nCFe>000123</nCFe><dEmi>20240115</dEmi><hEmi>103000</hEmi><nserieSAT>900001234</nserieSAT></ide>"
            + Emit + "<dest><CPF>12345678909</CPF><xNome>MARIA SILVA</xNome></dest>"
            + "<det nItem=\"1\"><prod><cProd>000123</cProd><xProd>CAMISETA BASICA</xProd><uCom>UN</uCom><qCom>1.5000</qCom><vUnCom>40.00</vUnCom><vProd>60.00</vProd><vOutro>2.00</vOutro></prod></det>"
            + "<total><vCFe>62.00</vCFe></total><pgto><MP><cMP>01</cMP><vMP>100.00</vMP></MP><vTroco>38.00</vTroco></pgto>"
            + "<infAdic><infCpl>Trib aprox R$ 9,00--Lei 12.741/2012</infCpl></infAdic></infCFe></CFe>";

        public static readonly string SatCancelamento = "<CFeCanc><infCFe Id=\"CFe" + ChaveSatCanc + "\" chCanc=\"CFe" + ChaveSat + "\" versao=\"0.08\">"
            + "<dEmi>20240115</dEmi><hEmi>103000</hEmi>"
            + "<ide><nCFe>000124</nCFe><dEmi>20240115</dEmi><hEmi>104500</hEmi><nserieSAT>900001234</nserieSAT></ide>"
            + Emit + "<dest><CPF>12345678909</CPF></dest><total><vCFe>62.00</vCFe></total></infCFe></CFeCanc>";

        public static byte[] Bytes(string xml) => Encoding.UTF8.GetBytes(xml);

        public static string GZip(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Layout(List<ImpressaoSmartPos> linhas) =>
            string.Join(",", linhas.Select(x => x.TipoImpressao + ":" + x.OrdemImpressao));
    }

    public class PrintedReceiptParseServiceTests
    {
        [Fact]
        public void ParseReceipt_AuthorizedNfce_PrintsHeaderBodyFooterQrTaxesAndMessage()
        {
            var linhas = new PrintedReceiptParseService().ParseReceipt(Receipts.Bytes(Receipts.NfceAutorizada));

            Assert.Equal("2:0,2:1,2:2,5:3,2:4,2:5,1:5", Receipts.Layout(linhas));
            Assert.Contains("CNPJ 11.222.333/0001-81", linhas[0].ConteudoImpressao);
            Assert.DoesNotContain("CONTIGENCIA", linhas[0].ConteudoImpressao);
            Assert.Contains("000123   CAMISETA BASICA", linhas[1].ConteudoImpressao);
            Assert.Contains("desconto  -R$ 10,00", linhas[1].ConteudoImpressao);
            Assert.Contains("Valor a pagar    R$".PadRight(25) + "90,00".PadLeft(13), linhas[1].ConteudoImpressao);
            Assert.Contains("Cartao de Credito".PadRight(25) + "90,00".PadLeft(13), linhas[1].ConteudoImpressao);
            Assert.Contains("CONSUMIDOR - CPF 123.456.789-09", linhas[2].ConteudoImpressao);
            Assert.Contains("Protocolo de Autorizacao: 143 2400000123 45", linhas[2].ConteudoImpressao);
            Assert.Contains("4324 0111 2223 3300 0181", linhas[2].ConteudoImpressao);
            Assert.Equal("http://www.sefaz.rs.gov.br/nfce/QRCode?=" + Receipts.Chave + "|2|1|1|9F8E", linhas[3].ConteudoImpressao);
            Assert.Contains("federal 5,00", linhas[4].ConteudoImpressao);
            Assert.Contains("Volte sempre", linhas[5].ConteudoImpressao);
            Assert.Equal("5", linhas[6].ConteudoImpressao);
        }

        [Fact]
        public void ParseReceipt_ContingencyNfceWithoutNfeProc_PrintsEstablishmentAndConsumerCopies()
        {
            var linhas = new PrintedReceiptParseService().ParseReceipt(Receipts.Bytes(Receipts.NfceContingencia));

            Assert.Equal("2:0,2:1,2:2,5:3,2:7,2:8,2:9,5:10,2:11,1:5", Receipts.Layout(linhas));
            Assert.Contains("-----EMITIDA EM CONTIGENCIA-----", linhas[0].ConteudoImpressao);
            Assert.Contains("Via Estabelecimento", linhas[2].ConteudoImpressao);
            Assert.Contains("Via Consumidor", linhas[6].ConteudoImpressao);
            Assert.DoesNotContain("Protocolo", linhas[2].ConteudoImpressao);
            Assert.Equal(string.Empty, linhas[8].ConteudoImpressao);
        }

        [Fact]
        public void ParseReceiptSat_Coupon_PrintsConsumerPaymentChangeKeyBarcodeAndGivenQr()
        {
            var linhas = new PrintedReceiptParseService().ParseReceiptSat(Receipts.Bytes(Receipts.Sat), "https://satsp.fazenda.sp.gov.br/qr");

            Assert.Equal("2:0,2:1,2:2,6:3,5:4,2:5,1:6", Receipts.Layout(linhas));
            Assert.Contains("Extrato 000123", linhas[0].ConteudoImpressao);
            Assert.Contains("CPF/CNPJ DO CONSUMIDOR: 123.456.789-09", linhas[0].ConteudoImpressao);
            Assert.Contains("Acrescimos       R$".PadRight(25) + "2,00".PadLeft(13), linhas[1].ConteudoImpressao);
            Assert.Contains("Qtde total de itens".PadRight(25) + "1,50".PadLeft(13), linhas[1].ConteudoImpressao);
            Assert.Contains("Troco".PadRight(25) + "38,00".PadLeft(13), linhas[1].ConteudoImpressao);
            Assert.Contains("Lei 12.741/2012", linhas[1].ConteudoImpressao);
            Assert.Contains("SAT No. 900001234", linhas[2].ConteudoImpressao);
            Assert.Equal(Receipts.ChaveSat, linhas[3].ConteudoImpressao);
            Assert.Equal("https://satsp.fazenda.sp.gov.br/qr", linhas[4].ConteudoImpressao);
        }

        [Fact]
        public void PreparaParaCancelamento_SatCancellation_PrintsCancelledKeyThenCancellationId()
        {
            var linhas = new PrintedReceiptParseService().PreparaParaCancelamento(Receipts.Bytes(Receipts.SatCancelamento), new List<string> { "qr-cancelamento", "qr-venda" });

            Assert.Equal("2:0,2:1,6:2,5:3,2:4,2:5,6:6,5:7,2:8,1:5", Receipts.Layout(linhas));
            Assert.Contains("CANCELAMENTO", linhas[0].ConteudoImpressao);
            Assert.Contains("TOTAL R$ 62", linhas[0].ConteudoImpressao);
            Assert.Equal(Receipts.ChaveSat, linhas[2].ConteudoImpressao);
            Assert.Equal("qr-cancelamento", linhas[3].ConteudoImpressao);
            Assert.Equal(Receipts.ChaveSatCanc, linhas[6].ConteudoImpressao);
            Assert.Equal("qr-venda", linhas[7].ConteudoImpressao);

            // Without the optional QR list the same receipt prints with empty QR codes.
            var semQrCodes = new PrintedReceiptParseService().PreparaParaCancelamento(Receipts.Bytes(Receipts.SatCancelamento));
            Assert.Equal(Receipts.Layout(linhas), Receipts.Layout(semQrCodes));
            Assert.Equal("", semQrCodes[3].ConteudoImpressao);
            Assert.Equal("", semQrCodes[7].ConteudoImpressao);
        }
    }

    public class PrinterServiceTests
    {
        [Fact]
        public void FormataParaImpressao_Nfce_FixesQrCodeOfBothContingencyCopies()
        {
            var linhas = new PrinterService().FormataParaImpressao(Receipts.NfceContingencia, 1);

            Assert.StartsWith("http://www.sefaz.rs.gov.br/nfce/QRCode?p=" + Receipts.Chave, linhas[3].ConteudoImpressao);
            Assert.StartsWith("http://www.sefaz.rs.gov.br/nfce/QRCode?p=" + Receipts.Chave, linhas[7].ConteudoImpressao);
        }

        [Fact]
        public void FormataParaImpressao_Sat_ParsesSatWithUrlDanfe()
        {
            var linhas = new PrinterService().FormataParaImpressao(Receipts.Sat, 2, "https://satsp.fazenda.sp.gov.br/qr");

            Assert.Equal(Receipts.ChaveSat, linhas[3].ConteudoImpressao);
            Assert.Equal("https://satsp.fazenda.sp.gov.br/qr", linhas[4].ConteudoImpressao);
        }

        [Fact]
        public void FormataParaCancelamento_Pos_UnzipsTheCompressedXml()
        {
            var linhas = new PrinterService().FormataParaCancelamento(Receipts.GZip(Receipts.SatCancelamento), new List<string> { "a", "b" }, "POS");

            Assert.Equal(Receipts.ChaveSat, linhas[2].ConteudoImpressao);
        }

        [Fact]
        public void FormataParaCancelamento_Mv_TakesThePlainXml()
        {
            var linhas = new PrinterService().FormataParaCancelamento(Receipts.SatCancelamento, new List<string> { "a", "b" }, "MV");

            Assert.Equal(Receipts.ChaveSatCanc, linhas[6].ConteudoImpressao);
        }

        [Fact]
        public void FormataParaCancelamento_OtherEnvironment_HasNoXmlToParse()
        {
            Assert.ThrowsAny<System.Xml.XmlException>(() => new PrinterService().FormataParaCancelamento(Receipts.SatCancelamento, new List<string> { "a", "b" }, "WEB"));
        }

        [Fact]
        public void DecodeFromZIP_Base64Gzip_ReturnsText()
        {
            Assert.Equal("<CFe>ção</CFe>", PrinterService.DecodeFromGZip(Receipts.GZip("<CFe>ção</CFe>")));
        }

        [Fact]
        public void DecodeFromZIP_NotBase64_Throws()
        {
            Assert.Throws<FormatException>(() => PrinterService.DecodeFromGZip("não é base64"));
        }
    }

    public class MaskUtilTests
    {
        [Fact]
        public void SetLine_List_RemovesBreaksAndAccentsAndCentersIn38Columns()
        {
            var linhas = new List<string>().SetLine("Cartão\r\nCrédito");

            Assert.Equal(new string(' ', 12) + "CartaoCredito" + new string(' ', 13), Assert.Single(linhas));
        }

        [Fact]
        public void SetLine_List_DescItemKeepsTextUncentered()
        {
            Assert.Equal("000123   CAMISETA", Assert.Single(new List<string>().SetLine("000123   CAMISETA", descItem: true)));
        }

        [Fact]
        public void SetLine_List_ChaveWrapsAt44AndCentersEachPiece()
        {
            var linhas = new List<string>().SetLine(StringUtil.WriteSpaceByMultiple(Receipts.Chave, 4), true);

            Assert.Equal(new[] { "4324 0111 2223 3300 0181 6500 1000 0012", new string(' ', 12) + "3410 0001 2345" + new string(' ', 12) }, linhas);
        }

        [Fact]
        public void SetLine_StringBuilder_TakesDescItemBeforeChave()
        {
            var texto = new StringBuilder().SetLine("LINHA", true).ToString();

            Assert.Equal("LINHA" + Environment.NewLine, texto);
        }

        [Fact]
        public void CPF_MasksAndRestoresLeadingZero()
        {
            Assert.Equal("012.345.678-90", MaskUtil.CPF("1234567890"));
            Assert.Equal(string.Empty, MaskUtil.CPF(null));
        }

        [Fact]
        public void CNPJ_Masks()
        {
            Assert.Equal("11.222.333/0001-81", MaskUtil.CNPJ("11222333000181"));
        }

        [Fact]
        public void Custom_GroupsProtocolNumber()
        {
            Assert.Equal("143 2400000123 45", MaskUtil.Custom("000 0000000000 00", "143240000012345"));
        }

        [Fact]
        public void Custom_NonDigits_Throws()
        {
            Assert.Throws<FormatException>(() => MaskUtil.Custom("000", "12a"));
        }
    }

    public class StringUtilTests
    {
        [Fact]
        public void WriteSpaceByMultiple_GroupsKeyInFours()
        {
            Assert.Equal("3524 0111 2223", StringUtil.WriteSpaceByMultiple("352401112223", 4));
        }

        [Fact]
        public void WriteSpaceByMultiple_LengthNotMultiple_Throws()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => StringUtil.WriteSpaceByMultiple("35240", 4));
        }

        [Fact]
        public void Center_PutsTheOddSpaceOnTheRight()
        {
            Assert.Equal("  AB   ", StringUtil.Center("AB", 7));
        }

        [Fact]
        public void Wrap_SeveralWords_BreaksBeforeMax()
        {
            Assert.Equal(new[] { "CAMISETA MANGA", "LONGA AZUL" }, "CAMISETA MANGA LONGA AZUL".Wrap(20));
        }

        [Fact]
        public void Wrap_SingleWord_CutsIn30CharacterPieces()
        {
            Assert.Equal(new[] { new string('A', 30), "AAAAA" }, new string('A', 35).Wrap(10));
        }

        [Fact]
        public void FormataCabecalhoProdutos_WithDiscount_AddsDiscountLine()
        {
            var linhas = StringUtil.FormataCabecalhoProdutos("000123 ", "CAMISETA BASICA", "2", "50,00", "100,00", "10,00", "0,00");

            Assert.Equal(new[] { "000123   CAMISETA BASICA", "2".PadLeft(18) + "50,00".PadLeft(10) + "100,00".PadLeft(10), "desconto  -R$ 10,00" }, linhas);
        }

        [Fact]
        public void FormataCabecalhoProdutos_ZeroDiscount_HasNoDiscountLine()
        {
            Assert.Equal(2, StringUtil.FormataCabecalhoProdutos("1", "MEIA", "1", "9,90", "9,90", "0,00", "0,00").Count);
        }

        [Fact]
        public void Formata32_CutsIn30AndKeepsRest()
        {
            Assert.Equal(new[] { 30, 30, 5 }, StringUtil.Formata32(new string('x', 65)).Select(x => x.Length));
        }

        [Fact]
        public void Centralizar_WiderThanColumns_IsNotPadded()
        {
            Assert.Equal("  AB  ", StringUtil.Centralizar("AB", 6));
            Assert.Equal("ABCDEFG", StringUtil.Centralizar("ABCDEFG", 4));
        }
    }
}
