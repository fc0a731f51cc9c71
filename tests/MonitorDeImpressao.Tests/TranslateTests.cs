/*
 * Feeds XMLPrinterHelper.Translate small PrinterDoc documents and compares the exact printer
 * strings it returns for PPLA labels and for DR600 and MP-4200-TH markup. It also checks that an
 * unknown driver is refused.
 */
using System;
using MonitorDeImpressao;
using Xunit;

namespace MonitorDeImpressao.Tests
{
    public class TranslateTests
    {
        private const string STX = "\u0002", ESC = "\u001B", GS = "\u001D";

        [Fact]
        public void PplaLabelWithTextAndBarcode()
        {
            string xml = "<PrinterDoc driver=\"PPLA\"><doc><label x=\"1\" y=\"0.5\"><x value=\"0.5\"/><y value=\"0.25\"/>" +
                "<text/>ABC<barcode type=\"EAN 13\" height=\"50\"/>789</label></doc></PrinterDoc>";
            Assert.Equal(STX + "Q\n" + STX + "m\n" + STX + "L\n" + "1011000" + "0075" + "0150" + "ABC\n" +
                "1F31050" + "0075" + "0150" + "789\n" + "E\n" + STX + "Q\n", new XMLPrinterHelper().Translate(xml));
        }

        [Theory]
        [InlineData("DR600", "<b>A</b><e>B</e><cut/>", ESC + "EA" + ESC + "F\u000EB\u0014m")]
        [InlineData("MP-4200-TH", "<b>A</b><barcode type=\"EAN 13\" height=\"100\"/>123",
            STX + GS + "\u00F95\0" + GS + "\u00F97\u0002" + ESC + "EA\n" + ESC + "F" +
            GS + "hd" + GS + "w\u0003" + GS + "H\u0002" + GS + "f\0" + GS + "k\u0002000000000123\0")]
        public void PrinterLanguages(string driver, string corpo, string esperado)
        {
            // For MP-4200-TH the barcode digits 123 come out padded to twelve digits,
            // 000000000123, and ended by a zero byte.
            Assert.Equal(esperado, new XMLPrinterHelper().Translate("<PrinterDoc driver=\"" + driver + "\">" + corpo + "</PrinterDoc>"));
        }

        [Fact]
        public void UnknownDriverIsRefused()
        {
            // The refusal is an ApplicationException naming the driver in angle brackets.
            Assert.Contains("<XYZ>", Assert.Throws<ApplicationException>(() => new XMLPrinterHelper().Translate("<PrinterDoc driver=\"XYZ\"/>")).Message);
        }
    }
}
