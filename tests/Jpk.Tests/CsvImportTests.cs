/*
 * Tests CSV import through FileConversionService. Each test imports the sample
 * JPK_VAT_2016-10.csv, or a CSV it writes, inside a TestFiles using block and then reads the
 * result in one of three ways: it loads the written JPK XML with LINQ to XML, it checks the
 * failure reason and details of the returned ConversionResult, or it expects an exception. Several
 * tests edit the sample line by line, so they depend on its layout: the column names on the first
 * line and the sale control row at index 5.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jpk.Conversion.Csv;
using Jpk.Desktop.Models;
using Jpk.Desktop.Services;
using Xunit;

namespace Jpk.Tests
{
    public class CsvImportTests
    {
        /// <summary>
        /// JPK elements sit in the Jpk namespace, while the children of IdentyfikatorPodmiotu and
        /// AdresPodmiotu are looked up in Etd. A lookup in the wrong namespace returns null, so the
        /// chained Element calls would throw a NullReferenceException instead of failing an
        /// assertion.
        /// </summary>
        private static readonly XNamespace Jpk = "http://jpk.mf.gov.pl/wzor/2016/03/09/03094/";
        private static readonly XNamespace Etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/";

        /// <summary>
        /// A new FileConversionService over a new StorageService is built for each import, so no
        /// service state carries over between imports in one test.
        /// </summary>
        private static ConversionResult Import(string csvPath) => new FileConversionService(new StorageService()).ImportCsv(csvPath);

        /// <summary>
        /// Every input in a test is written under the one name input.csv.
        /// </summary>
        private static string Csv(TestFiles files, string content) => files.Write("input.csv", content);

        [Fact]
        public void ImportCsv_WritesJpkBesideTheCsv()
        {
            using (var files = new TestFiles())
            {
                var csvPath = files.CopyData("JPK_VAT_2016-10.csv");

                var result = Import(csvPath);

                Assert.True(result.Success);
                // The output goes next to the input with only the extension changed, so the JPK
                // for .../JPK_VAT_2016-10.csv is .../JPK_VAT_2016-10.jpk.
                Assert.Equal(Path.ChangeExtension(csvPath, "jpk"), result.OutputFilePath);
                var root = XDocument.Load(result.OutputFilePath).Root;
                Assert.Equal(Jpk + "JPK", root.Name);
                var code = root.Element(Jpk + "Naglowek").Element(Jpk + "KodFormularza");
                // kodSystemowy and wersjaSchemy are attributes of KodFormularza, while the form
                // code is its text.
                Assert.Equal("JPK_VAT (1)", code.Attribute("kodSystemowy").Value);
                Assert.Equal("1-0", code.Attribute("wersjaSchemy").Value);
                Assert.Equal("JPK_VAT", code.Value);
                Assert.Equal("1471", root.Element(Jpk + "Naglowek").Element(Jpk + "KodUrzedu").Value);

                var subject = root.Element(Jpk + "Podmiot1");
                Assert.Equal("5261040828", subject.Element(Jpk + "IdentyfikatorPodmiotu").Element(Etd + "NIP").Value);
                Assert.Equal("Warszawa", subject.Element(Jpk + "AdresPodmiotu").Element(Etd + "Miejscowosc").Value);

                // Single fails unless the sample produces exactly one sale row.
                var sale = root.Elements(Jpk + "SprzedazWiersz").Single();
                Assert.Equal("G", sale.Attribute("typ").Value);
                Assert.Equal("ul. Krótka 3, Kraków", sale.Element(Jpk + "AdresNabywcy").Value);
                // The CSV writes amounts with a decimal comma (see the ";1;230,00;" pattern
                // below), while the XML must hold a point and two decimals.
                Assert.Equal("1000.00", sale.Element(Jpk + "K_19").Value);
                Assert.Null(sale.Element(Jpk + "K_10"));
                Assert.Equal("230.00", root.Element(Jpk + "SprzedazCtrl").Element(Jpk + "PodatekNalezny").Value);

                var purchase = root.Elements(Jpk + "ZakupWiersz").Single();
                Assert.Equal("2016-10-07", purchase.Element(Jpk + "DataWplywuFaktury").Value);
                Assert.Equal("115.00", purchase.Element(Jpk + "K_46").Value);
                // The purchase control count of 1 matches the single ZakupWiersz, and
                // PodatekNaliczony equals that row's K_46 of 115.00.
                Assert.Equal("1", root.Element(Jpk + "ZakupCtrl").Element(Jpk + "LiczbaWierszyZakupow").Value);
                Assert.Equal("115.00", root.Element(Jpk + "ZakupCtrl").Element(Jpk + "PodatekNaliczony").Value);
            }
        }

        [Fact]
        public void ImportCsv_WithoutSaleRows_KeepsThePurchaseRows()
        {
            using (var files = new TestFiles())
            {
                var lines = File.ReadAllLines(files.CopyData("JPK_VAT_2016-10.csv"));
                var saleControl = lines[5];

                // The first purchase row follows the address row, or a sale control row of no rows.
                var noSales = lines.Take(4).Concat(lines.Skip(6));
                // If the sale control line does not contain ";1;230,00;" exactly, Replace leaves
                // it unchanged and this input no longer describes zero sales.
                var zeroSales = lines.Take(4).Concat(new[] { saleControl.Replace(";1;230,00;", ";0;0,00;") }).Concat(lines.Skip(6));

                foreach (var content in new[] { noSales, zeroSales })
                {
                    var root = XDocument.Load(Import(Csv(files, string.Join("\r\n", content))).OutputFilePath).Root;
                    Assert.Empty(root.Elements(Jpk + "SprzedazWiersz"));
                    Assert.Null(root.Element(Jpk + "SprzedazCtrl"));
                    Assert.Equal("FZ/7/2016", root.Elements(Jpk + "ZakupWiersz").Single().Element(Jpk + "NrFaktury").Value);
                    Assert.Equal("1", root.Element(Jpk + "ZakupCtrl").Element(Jpk + "LiczbaWierszyZakupow").Value);
                }
            }
        }

        [Fact]
        public void ImportCsv_FailsWithReasonsForBadHeaders()
        {
            using (var files = new TestFiles())
            {
                var empty = Import(Csv(files, ""));
                Assert.False(empty.Success);
                Assert.Equal(ConversionFailureReason.None, empty.FailureReason);

                var headerOnly = Import(Csv(files, "kodSystemowy;wersjaSchemy\r\n"));
                Assert.False(headerOnly.Success);
                Assert.Equal(ConversionFailureReason.None, headerOnly.FailureReason);

                var noCode = Import(Csv(files, "wersjaSchemy;KodFormularza\r\n1-0;JPK_VAT\r\n"));
                Assert.Equal(ConversionFailureReason.InvalidCsvHeader, noCode.FailureReason);
                Assert.Contains("kodSystemowy", noCode.Details);
                // ConversionErrorInfo turns the failed result into the message shown to the user;
                // only its opening words are checked.
                Assert.StartsWith("Nieprawidłowy plik CSV", new ConversionErrorInfo(noCode).GetDescription());

                var emptyVersion = Import(Csv(files, "kodSystemowy;wersjaSchemy\r\nJPK_VAT (1);\r\n"));
                Assert.Equal(ConversionFailureReason.InvalidCsvHeader, emptyVersion.FailureReason);

                var unknown = Import(Csv(files, "kodSystemowy;wersjaSchemy\r\nJPK_FA (1);1-0\r\n"));
                Assert.False(unknown.Success);
                Assert.Equal(ConversionFailureReason.MissingTransform, unknown.FailureReason);
                Assert.Equal("Kod: JPK_FA (1), wersja: 1-0", unknown.Details);
                Assert.StartsWith("Nieobsługiwany rodzaj pliku JPK", new ConversionErrorInfo(unknown).GetDescription());
            }
        }

        [Fact]
        public void ImportCsv_ThrowsForDuplicatedOrMissingColumns()
        {
            using (var files = new TestFiles())
            {
                var lines = File.ReadAllLines(files.CopyData("JPK_VAT_2016-10.csv"));

                var duplicated = lines.Select((line, i) => i == 0 ? line.Replace("PelnaNazwa", "NIP") : line);
                var duplicatedPath = files.Write("duplicated.csv", string.Join("\r\n", duplicated));
                var duplicatedError = Assert.Throws<DuplicatedColumnException>(() => Import(duplicatedPath));
                Assert.Contains("'NIP'", duplicatedError.Message);

                var missing = lines.Select((line, i) => i == 0 ? line.Replace("KodUrzedu", "Urzad") : line);
                var missingPath = files.Write("missing.csv", string.Join("\r\n", missing));
                var missingError = Assert.Throws<MissingColumnException>(() => Import(missingPath));
                Assert.Contains("'KodUrzedu'", missingError.Message);
            }
        }
    }
}
