/*
 * Moves a document submission job through a state machine, running one step per ContinueJobAsync
 * call. The steps in order are: generate and verify metadata from the JPK file, mark the metadata
 * signed, post the signed metadata to initiate the upload, upload each encrypted part to the
 * cloud, and finish the upload. Each step sets an in-progress state before doing work, so a job
 * resumed in that state redoes the step and first clears partial results where needed. Failures
 * set IsFaulted and then either rethrow or send an error message through the messenger.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Messages;
using Jpk.Desktop.Models;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Rest;
using Jpk.Verification;

namespace Jpk.Desktop.Services
{
    public class DocumentJobService : IDocumentJobService
    {
        private readonly IMessenger messenger;
        private readonly IMetadataService metadataService;
        private readonly IStorageApiService storageApiService;
        private readonly IStorageService storageService;
        private readonly ICloudService cloudService;
        private readonly IFileVerificationService verificationService;

        public DocumentJobService(
            IMetadataService metadataService,
            IStorageApiService storageApiService,
            IStorageService storageService,
            ICloudService cloudService,
            IMessenger messenger,
            IFileVerificationService verificationService)
        {
            this.messenger = messenger;
            this.metadataService = metadataService;
            this.storageApiService = storageApiService;
            this.storageService = storageService;
            this.cloudService = cloudService;
            this.verificationService = verificationService;
        }

        /// <summary>
        /// A new job starts in Created with a fresh Id and no metadata or parts.
        /// </summary>
        public DocumentJob CreateJob(string jpkFilePath)
        {
            return new DocumentJob
            {
                Id = Guid.NewGuid(),
                JpkFilePath = jpkFilePath,
                State = DocumentJobState.Created
            };
        }

        public async Task ContinueJobAsync(DocumentJob job, CancellationToken cancellationToken)
        {
            if (job.State == DocumentJobState.Created)
            {
                GenerateMetadata(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.GeneratingMetadata) // continue in case of crash
            {
                // Partial results are discarded before generation is repeated; without
                // Parts.Clear, a rerun would add each file signature as a duplicate part.
                job.Metadata = null;
                job.MetadataPath = null;
                job.Parts.Clear();
                GenerateMetadata(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.MetadataGenerated)
            {
                // This step only advances the state; the signed metadata file named by
                // job.SignedMetadataPath is first read by InitiateUploadAsync.
                CheckSignedMetadata(job);
            }
            else if (job.State == DocumentJobState.MetadataSigned)
            {
                await InitiateUploadAsync(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.InitiatingUpload) // continue in case of crash
            {
                // A restarted initiation drops the reference number and every part's upload info,
                // so the new server response supplies all of them.
                job.ReferenceNumber = null;
                job.Parts.ForEach(x => x.UploadInfo = null);
                await InitiateUploadAsync(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.UploadInitiated)
            {
                await UploadPartsAsync(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.UploadingFiles) // continue in case of crash
            {
                // Resuming is safe here because UploadPartsAsync skips parts already marked
                // Uploaded.
                await UploadPartsAsync(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.FilesUploaded)
            {
                await FinishUploadAsync(job, cancellationToken);
            }
            else if (job.State == DocumentJobState.FinishingUpload) // continue in case of crash
            {
                await FinishUploadAsync(job, cancellationToken);
            }
            else
            {
                // UploadFinished also reaches this branch, so continuing a finished job throws.
                throw new NotSupportedException($"Cannot continue job in {job.State} state.");
            }
            
            // This message is sent after every step that returns without throwing, including steps
            // that stopped early and sent an error message.
            messenger.Send(new DocumentJobStepCompletedMessage(job.Id));
        }

        private void GenerateMetadata(DocumentJob job, CancellationToken cancellationToken)
        {
            // The state is set before any work, so an interrupted call leaves GeneratingMetadata
            // and the next call regenerates from scratch.
            job.State = DocumentJobState.GeneratingMetadata;

            try
            {
                job.Metadata = metadataService.GenerateMetadata(job.JpkFilePath, cancellationToken);
                job.MetadataPath = metadataService.SaveMetadata(job.Metadata, job.JpkFilePath, cancellationToken);

                // Verification reads the saved metadata file, so SaveMetadata must run first; a
                // failed check throws MetadataVerificationException out through the catch below.
                VerifyMetadata(job, cancellationToken);

                job.State = DocumentJobState.MetadataGenerated;

                // Each file signature of the first document becomes one part starting in
                // Encrypted; its FileName is later matched against the upload info the server
                // returns.
                foreach (var item in job.Metadata.DocumentList[0].FileSignatureList.FileSignatures)
                {
                    var part = new DocumentPart
                    {
                        Name = item.FileName,
                        Path = item.FilePath,
                        State = DocumentPartState.Encrypted
                    };
                    job.Parts.Add(part);
                }
            }
            catch
            {
                // Any failure marks the job faulted and rethrows to the caller.
                job.IsFaulted = true;
                throw;
            }
        }

        private void VerifyMetadata(DocumentJob job, CancellationToken cancellationToken)
        {
            var verificationResult = verificationService.VerifyMetadata(job.MetadataPath);

            if (!verificationResult.IsValid)
            {
                job.IsFaulted = true;
                throw new MetadataVerificationException(verificationResult);
            }
        }

        private void CheckSignedMetadata(DocumentJob job)
        {
            job.State = DocumentJobState.MetadataSigned;
        }

        private async Task InitiateUploadAsync(DocumentJob job, CancellationToken cancellationToken)
        {
            // The state is set first, so an interrupted call resumes through the InitiatingUpload
            // branch, which resets the reference number and upload info.
            job.State = DocumentJobState.InitiatingUpload;

            try
            {
                var metadataContent = storageService.GetFileText(job.SignedMetadataPath);
                // A non-200 response does not throw; it is reported through the error message in
                // the else branch below.
                RestResponse<InitUploadResult> responseResult = await storageApiService.InitUploadAsync(metadataContent, cancellationToken);

                if (responseResult.StatusCode == HttpStatusCode.OK)
                {
                    var result = responseResult.Content;

                    job.ReferenceNumber = result.ReferenceNumber;

                    foreach (var uploadInfo in result.RequestToUploadFileList)
                    {
                        // First throws if the server names a file with no matching part, and the
                        // catch below then marks the job faulted.
                        var part = job.Parts.First(x => x.Name == uploadInfo.FileName);
                        part.UploadInfo = uploadInfo;
                    }

                    // Only a 200 response advances the state; on an error status the job stays in
                    // InitiatingUpload with IsFaulted set.
                    job.State = DocumentJobState.UploadInitiated;
                }
                else
                {
                    var errorMessage = new DocumentJobStepErrorMessage(job.Id)
                    {
                        StatusCode = responseResult.StatusCode,
                        ErrorInfo = responseResult.ErrorContent
                    };

                    job.IsFaulted = true;

                    messenger.Send(errorMessage);
                }
            }
            catch
            {
                job.IsFaulted = true;

                throw;
            }
        }

        private async Task UploadPartsAsync(DocumentJob job, CancellationToken cancellationToken)
        {
            job.State = DocumentJobState.UploadingFiles;

            try
            {
                // Only parts not yet Uploaded are sent, so a call after a crash or a cloud error
                // skips files already accepted.
                foreach (var part in job.Parts.Where(x => x.State != DocumentPartState.Uploaded))
                {
                    try
                    {
                        await cloudService.UploadFileAsync(part.Path, part.UploadInfo, cancellationToken);

                        // The part is marked Uploaded before its local file is deleted, so if
                        // deletion throws, a later call does not send that part again.
                        part.State = DocumentPartState.Uploaded;

                        storageService.DeleteFile(part.Path);
                    }
                    catch (CloudException ex)
                    {
                        // A CloudException is reported as a message instead of being thrown, and
                        // the break stops the loop so the remaining parts wait for a later call.
                        var errorMessage = new DocumentJobStepErrorMessage(job.Id)
                        {
                            CloudErrorInfo = ex.ErrorInfo
                        };

                        job.IsFaulted = true;

                        messenger.Send(errorMessage);

                        break;
                    }
                }

                // FilesUploaded is set only when every part is Uploaded; after a break the state
                // stays UploadingFiles, so the next call resumes the uploads.
                if (job.Parts.All(x => x.State == DocumentPartState.Uploaded))
                {
                    job.State = DocumentJobState.FilesUploaded;
                }
            }
            catch
            {
                job.IsFaulted = true;

                throw;
            }
        }

        private async Task FinishUploadAsync(DocumentJob job, CancellationToken cancellationToken)
        {
            try
            {
                job.State = DocumentJobState.FinishingUpload;

                // Every part's blob name is sent, so each part must already hold UploadInfo from
                // the initiation step.
                var responseResult = await storageApiService.FinishUploadAsync(job.ReferenceNumber, job.Parts.Select(x => x.UploadInfo.BlobName), cancellationToken);

                if (responseResult.StatusCode == HttpStatusCode.OK)
                {
                    job.State = DocumentJobState.UploadFinished; // Completed
                }
                else
                {
                    // A non-200 response leaves the state at FinishingUpload and only sends an
                    // error message, so the next call repeats FinishUploadAsync.
                    var errorMessage = new DocumentJobStepErrorMessage(job.Id)
                    {
                        StatusCode = responseResult.StatusCode,
                        ErrorInfo = responseResult.ErrorContent
                    };

                    messenger.Send(errorMessage);
                }
            }
            catch
            {
                job.IsFaulted = true;

                throw;
            }
        }
    }
}
