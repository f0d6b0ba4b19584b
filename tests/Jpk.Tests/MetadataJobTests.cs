/*
 * Tests the document job pipeline through a Core helper. A job created for an imported JPK moves
 * to MetadataGenerated on the first ContinueJobAsync call and to MetadataSigned once
 * SignedMetadataPath is set. The encrypted parts are checked by replaying the gateway's side with
 * gateway-key.pfx: unwrap the AES key, decrypt, unzip and compare with the JPK. Other tests cover
 * PrepareFile's splitting, a failed step that leaves the job faulted and resumable, and signature
 * detection and matching for enveloped, enveloping and detached signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Gateway;
using Jpk.Desktop.Messages;
using Jpk.Desktop.Models;
using Jpk.Verification;
using Xunit;

namespace Jpk.Tests
{
    public class MetadataJobTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// Core.
        /// </summary>
        private readonly Core core = new Core();

        [Fact]
        public async Task ContinueJob_FromCreated_WritesMetadataAndEncryptedPart()
        {
            using (var files = new TestFiles())
            {
                var jpk = core.ImportJpk(files);
                var completed = new List<Guid>();
                // Records step-completed messages, to check that one ContinueJobAsync call sends
                // exactly one, for this job.
                core.Messenger.Register<DocumentJobStepCompletedMessage>(this, m => completed.Add(m.JobId));

                var job = core.Jobs.CreateJob(jpk);
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);

                Assert.Equal(DocumentJobState.MetadataGenerated, job.State);
                Assert.False(job.IsFaulted);
                Assert.Equal(new[] { job.Id }, completed);
                // The metadata file is written beside the JPK, named after its base name with
                // .upload.xml.
                Assert.Equal(Path.Combine(files.Directory, "JPK_VAT_2016-10.upload.xml"), job.MetadataPath);
                Assert.True(core.Verification.VerifyMetadata(job.MetadataPath).IsValid);

                var signatures = job.Metadata.DocumentList[0].FileSignatureList.FileSignatures;
                // There is one part per FileSignature, in the same order and with the same names;
                // this small sample yields a single unsplit part.
                Assert.Equal(signatures.Select(x => x.FileName), job.Parts.Select(x => x.Name));
                Assert.All(job.Parts, x => Assert.Equal(DocumentPartState.Encrypted, x.State));
                var part = job.Parts.Single();
                Assert.Equal("JPK_VAT_2016-10.xml.zip.aes", part.Name);
                // The metadata holds the Base64 MD5 of the encrypted file, not of the zip.
                // GatewayServer compares this same value with the Content-MD5 header of each PUT.
                Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(File.ReadAllBytes(part.Path))), signatures[0].HashValue.Hash);

                // The gateway's side: unwrap the AES key, decrypt the part and unzip it.
                var key = core.Cryptography.DecryptWithRSA(Convert.FromBase64String(job.Metadata.EncryptionKey.Key), Path.Combine(TestFiles.BaseDirectory, "gateway-key.pfx"), GatewayServer.KeyPassword);
                var iv = Convert.FromBase64String(job.Metadata.DocumentList[0].FileSignatureList.Encryption.AES.IV.Vector);
                // DecryptFileWithAES256 returns the path of the decrypted file, which must be the
                // zip holding the original XML.
                var zipPath = core.Cryptography.DecryptFileWithAES256(part.Path, key, iv);
                using (var zip = ZipFile.OpenRead(zipPath))
                using (var entry = new StreamReader(zip.Entries.Single().Open()))
                {
                    Assert.Equal("JPK_VAT_2016-10.xml", zip.Entries.Single().Name);
                    Assert.Equal(File.ReadAllText(jpk), entry.ReadToEnd());
                }

                // Setting SignedMetadataPath to an enveloped signature of the metadata is what
                // lets the next ContinueJobAsync call advance the job to MetadataSigned.
                job.SignedMetadataPath = XmlSigning.Enveloped(job.MetadataPath);
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.MetadataSigned, job.State);
            }
        }

        [Fact]
        public void PrepareFile_SplitsIntoNumberedParts()
        {
            using (var files = new TestFiles())
            {
                var jpk = core.ImportJpk(files);
                var key = core.Cryptography.GenerateRandom256BitsKey();
                var iv = core.Cryptography.GenerateRandom16BytesIv();

                var signatures = core.FilePreparation.PrepareFile(jpk, 500, key, iv, CancellationToken.None);

                // Passes only if the sample's zip is larger than 500 bytes.
                Assert.True(signatures.Length > 1);
                Assert.Equal(Enumerable.Range(1, signatures.Length), signatures.Select(x => x.OrdinalNumber));
                Assert.Equal(signatures.Select(x => $"JPK_VAT_2016-10.xml.zip.part{x.OrdinalNumber}.aes"), signatures.Select(x => x.FileName));
                Assert.All(signatures, x => Assert.Equal(new FileInfo(x.FilePath).Length, x.ContentLength));
                Assert.False(File.Exists(jpk + ".zip"));

                var joined = new MemoryStream();
                foreach (var signature in signatures)
                {
                    Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(File.ReadAllBytes(signature.FilePath))), signature.HashValue.Hash);
                    var plain = File.ReadAllBytes(core.Cryptography.DecryptFileWithAES256(signature.FilePath, key, iv));
                    Assert.True(signature.OrdinalNumber == signatures.Length ? plain.Length <= 500 : plain.Length == 500);
                    joined.Write(plain, 0, plain.Length);
                }
                // The buffer must be rewound before ZipArchive reads it; joining the pieces in
                // ordinal order must rebuild a valid zip.
                joined.Position = 0;
                using (var zip = new ZipArchive(joined))
                using (var entry = new StreamReader(zip.Entries.Single().Open()))
                {
                    Assert.Equal(File.ReadAllText(jpk), entry.ReadToEnd());
                }
            }
        }

        [Fact]
        public async Task ContinueJob_FailedStepFaultsJobAndResumeStartsClean()
        {
            using (var files = new TestFiles())
            {
                var jpk = Path.Combine(files.Directory, "JPK_VAT_2016-10.xml");
                var job = core.Jobs.CreateJob(jpk);

                await Assert.ThrowsAsync<FileNotFoundException>(() => core.Jobs.ContinueJobAsync(job, CancellationToken.None));
                Assert.True(job.IsFaulted);
                Assert.Equal(DocumentJobState.GeneratingMetadata, job.State);

                core.ImportJpk(files);
                job.IsFaulted = false;
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);

                Assert.Equal(DocumentJobState.MetadataGenerated, job.State);
                Assert.Single(job.Parts);
                Assert.True(File.Exists(job.Parts[0].Path));
            }
        }

        [Fact]
        public async Task SignedFileChecks()
        {
            using (var files = new TestFiles())
            {
                // The second JPK differs from the first only in the office code, 1471 against
                // 1472, so its metadata describes a different document. SignedContentMatches must
                // then reject its signed metadata against the first job's Metadata.
                var job = core.Jobs.CreateJob(core.ImportJpk(files));
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                var otherJpk = core.ImportJpk(files, "JPK_VAT_inny.xml");
                File.WriteAllText(otherJpk, File.ReadAllText(otherJpk).Replace("1471", "1472"));
                var other = core.Jobs.CreateJob(otherJpk);
                await core.Jobs.ContinueJobAsync(other, CancellationToken.None);

                Assert.False(core.Signatures.IsSigned(job.MetadataPath));

                var enveloped = XmlSigning.Enveloped(job.MetadataPath);
                Assert.True(core.Signatures.IsSigned(enveloped));
                Assert.True(core.Signatures.SignedContentMatches(enveloped, job.Metadata));
                Assert.False(core.Signatures.SignedContentMatches(XmlSigning.Enveloped(other.MetadataPath), job.Metadata));

                var enveloping = XmlSigning.EnvelopingBase64(job.MetadataPath);
                Assert.True(core.Signatures.IsSigned(enveloping));
                Assert.True(core.Signatures.SignedContentMatches(enveloping, job.Metadata));

                // A detached signature counts as signed, but its signed content is not inside the
                // file, so matching it against the metadata throws ExternalSignatureException
                // instead of returning false.
                var detached = XmlSigning.Detached(job.MetadataPath);
                Assert.True(core.Signatures.IsSigned(detached));
                Assert.Throws<ExternalSignatureException>(() => core.Signatures.SignedContentMatches(detached, job.Metadata));
            }
        }
    }
}
