/*
 * Checks the verification service against the converted JPK test file and edited copies of it.
 * Schema-valid content passes, while a removed element or a non-numeric amount fails as content. A
 * wrong root, a missing form code or truncated XML fails as a header. An unknown schema version is
 * reported as a missing schema, with the form code and version in the details, and
 * VerificationErrorInfo is checked to carry errors or details into its description. File-name
 * rules and metadata verification are tested with the same kind of Core, made afresh for each
 * test.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jpk.Desktop.Models;
using Jpk.Verification;
using Xunit;

namespace Jpk.Tests
{
    public class VerificationTests
    {
        /// <summary>
        /// The namespace of the JPK_VAT form, used to find elements when editing the test file.
        /// </summary>
        private static readonly XNamespace Jpk = "http://jpk.mf.gov.pl/wzor/2016/03/09/03094/";
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own Core.
        /// </summary>
        private readonly Core core = new Core();

        /// <summary>
        /// Saves the edited copy beside the original under newName. The original stays unchanged,
        /// so each edit starts from the converted file.
        /// </summary>
        private static string Edit(string path, string newName, System.Action<XDocument> edit)
        {
            var document = XDocument.Load(path);
            edit(document);
            var newPath = Path.Combine(Path.GetDirectoryName(path), newName);
            document.Save(newPath);
            return newPath;
        }

        [Fact]
        public void Verify_AcceptsConvertedFileAndReportsSchemaErrors()
        {
            using (var files = new TestFiles())
            {
                var jpk = core.ImportJpk(files);

                var valid = core.Verification.Verify(jpk);
                Assert.True(valid.IsValid, string.Join("\n", valid.Errors ?? new string[0]));
                // The same form code and version appear in the MissingSchema details further down.
                Assert.Contains(core.Verification.GetSupportedFormTypes(), x => x.Code == "JPK_VAT (1)" && x.Version == "1-0");

                // Removing the start date from the header leaves the header readable, so the
                // failure counts as content, and a schema error names DataOd.
                var noDate = Edit(jpk, "no-date.xml", d => d.Root.Element(Jpk + "Naglowek").Element(Jpk + "DataOd").Remove());
                var invalid = core.Verification.Verify(noDate);
                Assert.False(invalid.IsValid);
                Assert.Equal(VerificationFailureReason.InvalidJpkContent, invalid.FailureReason);
                Assert.Contains(invalid.Errors, x => x.Contains("DataOd"));
                Assert.Contains("DataOd", new VerificationErrorInfo(invalid).GetDescription());

                // A word in place of a number in K_19 also fails the schema as content.
                var badAmount = Edit(jpk, "bad-amount.xml", d => d.Root.Element(Jpk + "SprzedazWiersz").Element(Jpk + "K_19").Value = "tysiąc");
                Assert.Equal(VerificationFailureReason.InvalidJpkContent, core.Verification.Verify(badAmount).FailureReason);
            }
        }

        [Fact]
        public void Verify_FailsOnHeaderAndUnknownForm()
        {
            using (var files = new TestFiles())
            {
                // A well-formed document whose root is not JPK fails on the header, and the
                // details quote the expected root.
                var notJpk = core.Verification.Verify(files.Write("faktura.xml", "<Faktura><Naglowek/></Faktura>"));
                Assert.Equal(VerificationFailureReason.InvalidJpkHeader, notJpk.FailureReason);
                Assert.Contains("'JPK'", notJpk.Details);
                // Header failures have no errors: the dialog's copied text carries the details.
                Assert.Contains(notJpk.Details, new VerificationErrorInfo(notJpk).GetDescription());

                var jpk = core.ImportJpk(files);
                // Without the form code the file counts as a header failure, not as content.
                var noCode = Edit(jpk, "no-code.xml", d => d.Root.Element(Jpk + "Naglowek").Element(Jpk + "KodFormularza").Remove());
                Assert.Equal(VerificationFailureReason.InvalidJpkHeader, core.Verification.Verify(noCode).FailureReason);

                // Truncated XML comes back as a header failure in the result instead of an
                // exception.
                var malformed = core.Verification.Verify(files.Write("urwany.xml", "<JPK><Naglowek>"));
                Assert.Equal(VerificationFailureReason.InvalidJpkHeader, malformed.FailureReason);

                // Version 9-9 matches no loaded schema, so the result is MissingSchema, with
                // details giving the form code and this version.
                var unknown = Edit(jpk, "unknown.xml", d => d.Root.Element(Jpk + "Naglowek").Element(Jpk + "KodFormularza").SetAttributeValue("wersjaSchemy", "9-9"));
                var missing = core.Verification.Verify(unknown);
                Assert.Equal(VerificationFailureReason.MissingSchema, missing.FailureReason);
                Assert.Equal("Kod: JPK_VAT (1), wersja: 9-9", missing.Details);
                Assert.Contains("Nieobsługiwany rodzaj pliku JPK", new VerificationErrorInfo(missing).GetDescription());
            }
        }

        [Fact]
        public void VerifyFileName_AcceptsLettersDigitsAndMarksOnly()
        {
            // Only the file name is judged, so the folder with its colon and backslashes does not
            // fail this check. Refused below are a space, letters with diacritics, an .xm
            // extension, and a 52-letter name (56 characters with .xml).
            Assert.True(core.Verification.VerifyFileName(@"C:\dane\JPK_VAT_2016-10.xml"));
            Assert.False(core.Verification.VerifyFileName("/dane/JPK VAT 2016.xml"));
            Assert.False(core.Verification.VerifyFileName("/dane/plik_żółty.xml"));
            Assert.False(core.Verification.VerifyFileName("/dane/a.xm"));
            Assert.False(core.Verification.VerifyFileName("/dane/" + new string('a', 52) + ".xml"));
        }

        [Fact]
        public void VerifyMetadata_AcceptsGeneratedMetadataAndRefusesBrokenOne()
        {
            using (var files = new TestFiles())
            {
                var jpk = core.ImportJpk(files);
                // Metadata is generated from the JPK file and saved, then verified from the saved
                // path.
                var metadata = core.Metadata.GenerateMetadata(jpk, CancellationToken.None);
                var metadataPath = core.Metadata.SaveMetadata(metadata, jpk, CancellationToken.None);

                var valid = core.Verification.VerifyMetadata(metadataPath);
                Assert.True(valid.IsValid, string.Join("\n", valid.Errors ?? new string[0]));

                XNamespace ns = "http://e-dokumenty.mf.gov.pl";
                // Removing the first HashValue breaks the metadata schema, which gives
                // InvalidMetadataContent with errors listed.
                var broken = Edit(metadataPath, "broken.upload.xml", d => d.Descendants(ns + "HashValue").First().Remove());
                var invalid = core.Verification.VerifyMetadata(broken);
                Assert.Equal(VerificationFailureReason.InvalidMetadataContent, invalid.FailureReason);
                Assert.NotEmpty(invalid.Errors);
            }
        }
    }
}
