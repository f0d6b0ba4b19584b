/*
 * Drives a document job through the upload steps against the test gateway, one ContinueJobAsync
 * call per step, and checks the job and part states each step leaves behind. The signed-job helper
 * runs the first two steps with the metadata signed or left unsigned. The status helper reads the
 * gateway's status for a reference number into a SentDocument. One test follows a good upload to a
 * processed status that survives a reload of the history file. The other checks that a refused
 * step faults the job where it stopped, and that a resume sends only the parts not yet uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Messages;
using Jpk.Desktop.Models;
using Jpk.Desktop.Repositories;
using Xunit;

namespace Jpk.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one at a time, so these tests take turns at the
    /// gateway.
    /// </summary>
    [Collection("gateway")]
    public class SendTests
    {
        /// <summary>
        /// Imports the test JPK file and runs the first step, whose MetadataPath is then used to
        /// set SignedMetadataPath before the second step. With sign false the unsigned metadata is
        /// passed on as if it were signed, and the job still reaches MetadataSigned, so the refusal
        /// comes later from the gateway.
        /// </summary>
        private static async Task<DocumentJob> SignedJob(Core core, TestFiles files, bool sign = true)
        {
            var job = core.Jobs.CreateJob(core.ImportJpk(files));
            await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
            job.SignedMetadataPath = sign ? XmlSigning.Enveloped(job.MetadataPath) : job.MetadataPath;
            await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
            Assert.Equal(DocumentJobState.MetadataSigned, job.State);
            return job;
        }

        private static SentDocumentStatus Refresh(Core core, SentDocument document)
        {
            // As the sent-documents page refreshes a status.
            var result = core.StorageApi.GetStatusAsync(document.ReferenceNumber).Result.Content;
            // The gateway's timestamp is turned into local time, and the returned status is the
            // same object the document now holds.
            document.Status = new SentDocumentStatus { Code = result.Code, Description = result.Description, Details = result.Details, Date = result.Timestamp.ToLocalTime(), Upo = result.Upo };
            return document.Status;
        }

        [Fact]
        public async Task SignedJob_IsSentStepByStepAndProcessed()
        {
            using (var files = new TestFiles())
            {
                var core = new Core();
                // The history file of earlier runs (test.runsettings keeps it out of the user's folder).
                core.Storage.DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JPK Data", "DocumentHistory.json"));
                var job = await SignedJob(core, files);

                // The third step initiates the upload: the job gets a reference number and every
                // part gets its upload information.
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.UploadInitiated, job.State);
                Assert.False(string.IsNullOrEmpty(job.ReferenceNumber));
                Assert.All(job.Parts, x => Assert.NotNull(x.UploadInfo));

                // The document goes into the repository here, so the history file holds it when a
                // fresh repository reads it below.
                var document = new SentDocument { JobId = job.Id, ReferenceNumber = job.ReferenceNumber };
                core.Repository.AddDocument(document);
                // Before any file is sent, the gateway already reports code 100 for the new
                // reference, and that code does not count as processed.
                Assert.Equal(100, Refresh(core, document).Code);
                Assert.False(document.IsProcessed);

                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.FilesUploaded, job.State);
                Assert.All(job.Parts, x => Assert.Equal(DocumentPartState.Uploaded, x.State));
                // The local files of uploaded parts are deleted, and the second test relies on
                // this when it resumes.
                Assert.All(job.Parts, x => Assert.False(File.Exists(x.Path)));

                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.UploadFinished, job.State);
                Assert.False(job.IsFaulted);

                // The history reloads from its file, and the refresh moves the document to processed.
                var history = new SentDocumentRepository(core.Storage, core.Json);
                var stored = history.LoadDocuments().Single();
                Assert.Equal(job.ReferenceNumber, stored.ReferenceNumber);
                Assert.False(stored.IsProcessed);

                var status = Refresh(core, stored);
                // Refresh changed only the stored instance. The fresh repository below confirms
                // that the new status reached the file through this save.
                history.SaveDocuments(history.LoadDocuments());
                Assert.Equal(200, status.Code);
                // The Upo text returned with code 200 must contain both the reference number and
                // the first document's hash from the metadata.
                Assert.Contains(job.ReferenceNumber, status.Upo);
                Assert.Contains(job.Metadata.DocumentList[0].HashValue.Hash, status.Upo);
                var processed = new SentDocumentRepository(core.Storage, core.Json).LoadDocuments().Single();
                Assert.True(processed.IsProcessed);
                Assert.Equal(status.Upo, processed.Status.Upo);
            }
        }

        [Fact]
        public async Task RefusedSteps_FaultTheJobAndResumeSendsTheRest()
        {
            using (var files = new TestFiles())
            {
                // A 400-byte part limit splits the test file into several parts, as checked below,
                // so one part can fail while the others succeed.
                var core = new Core(maxPartSizeInBytes: 400);
                var errors = new List<DocumentJobStepErrorMessage>();
                // Step errors arrive through the messenger rather than as exceptions, and each one
                // is collected here.
                core.Messenger.Register<DocumentJobStepErrorMessage>(this, errors.Add);

                var unsigned = await SignedJob(core, files, sign: false);
                // Without a signature the gateway answers 400 with error code 120, and the job
                // stays faulted at InitiatingUpload instead of moving on.
                await core.Jobs.ContinueJobAsync(unsigned, CancellationToken.None);
                Assert.True(unsigned.IsFaulted);
                Assert.Equal(DocumentJobState.InitiatingUpload, unsigned.State);
                var initError = errors.Single();
                Assert.Equal(HttpStatusCode.BadRequest, initError.StatusCode);
                Assert.Equal(120, initError.ErrorInfo.Code);
                Assert.Equal(unsigned.Id, initError.JobId);

                var job = await SignedJob(core, files);
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.True(job.Parts.Count > 1);
                var last = job.Parts.Last();
                var original = File.ReadAllBytes(last.Path);
                // Reversing the last part's bytes keeps its length but changes its content, and
                // the upload refuses it with Md5Mismatch.
                File.WriteAllBytes(last.Path, original.Reverse().ToArray());

                // Cleared so that Single below sees only this step's error.
                errors.Clear();
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.True(job.IsFaulted);
                Assert.Equal(DocumentJobState.UploadingFiles, job.State);
                Assert.Equal("Md5Mismatch", errors.Single().CloudErrorInfo.Code);
                // The parts before the bad one were uploaded in the same step, while the bad one
                // stays Encrypted, so the resume has exactly one part left.
                Assert.All(job.Parts.Take(job.Parts.Count - 1), x => Assert.Equal(DocumentPartState.Uploaded, x.State));
                Assert.Equal(DocumentPartState.Encrypted, last.State);

                // The uploaded parts' files are gone, so a resume that resent them would fail.
                File.WriteAllBytes(last.Path, original);
                // The fault flag is cleared before resuming, and the next call is expected to go
                // on from UploadingFiles.
                job.IsFaulted = false;
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.FilesUploaded, job.State);
                await core.Jobs.ContinueJobAsync(job, CancellationToken.None);
                Assert.Equal(DocumentJobState.UploadFinished, job.State);
                Assert.Equal(200, (await core.StorageApi.GetStatusAsync(job.ReferenceNumber)).Content.Code);

                // A reference number the gateway does not know gets code 300.
                var unknown = new SentDocument { ReferenceNumber = "nieznany" };
                Assert.Equal(300, Refresh(core, unknown).Code);
                Assert.True(unknown.IsProcessed);
                // On the same document, changing only Status.Code flips IsProcessed: across both
                // tests, 100 and 400 are not processed, while 200, 300 and 415 are.
                unknown.Status.Code = 400;
                Assert.False(unknown.IsProcessed);
                unknown.Status.Code = 415;
                Assert.True(unknown.IsProcessed);
            }
        }
    }
}
