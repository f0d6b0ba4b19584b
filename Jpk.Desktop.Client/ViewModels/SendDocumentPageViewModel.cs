/*
 * Runs the sending of a JPK XML file through a document job. Picking a file verifies it, creates a
 * job and runs it up to metadata generation. The user then signs the metadata outside the app and
 * selects the signed file, and the job runs on through upload. Job progress comes back as
 * messenger messages: OnJobStepCompleted starts the next step until the chain pauses or ends, and
 * OnJobStepError reports a failure and moves to Cancelled. All steps share one
 * CancellationTokenSource, which is cancelled when the user leaves the page. A separate command
 * converts a CSV file into a JPK XML file and saves it where the user chooses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using FirstFloor.ModernUI.Windows.Navigation;
using Jpk.Conversion.Csv;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Messages;
using Jpk.Desktop.Models;
using Jpk.Verification;

namespace Jpk.Desktop.Client.ViewModels
{
    public class SendDocumentPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Together with InitializingStateName and ReadyStateName, these name the visual states the
        /// view switches between. OnNavigatingFrom treats every state other than Initializing,
        /// Ready and Success as a send in progress.
        /// </summary>
        private const string WaitingForSignatureStateName = "WaitingForSignature";
        private const string SuccessStateName = "Success";
        private const string CancelledStateName = "Cancelled";
        private readonly Jpk.Desktop.Contracts.ILauncherService launcherService;
        private readonly IStorageService storageService;
        private readonly IDocumentJobService documentJobService;
        private readonly ISentDocumentRepository sentDocumentRepository;
        private readonly ISignatureVerificationService signatureVerificationService;
        private readonly IFileVerificationService fileVerificationService;
        private readonly IFileConversionService fileConversionService;
        private readonly IClipboardService clipboardService;
        /// <summary>
        /// Shared by every ContinueJobAsync call of the current job, so one Cancel stops whichever
        /// step is running. A cancelled source stays cancelled, so the code replaces it after a
        /// cancellation, on restart and when a new file is picked.
        /// </summary>
        private CancellationTokenSource jobCancellationTokenSource;
        /// <summary>
        /// Null until a file is picked, and null again after OnRestart.
        /// </summary>
        private DocumentJob documentJob;
        private string metadataFileName;
        private string referenceNumber;
        /// <summary>
        /// Both hold form type codes joined with ", ", so two supported forms with codes A and B
        /// give "A, B". They are filled on each navigation to the page.
        /// </summary>
        private string supportedJpkTypes;
        private string supportedCsvTypes;

        public DocumentJob DocumentJob
        {
            get => documentJob;
            set => SetProperty(ref documentJob, value);
        }

        public string MetadataFileName
        {
            get => metadataFileName;
            set => SetProperty(ref metadataFileName, value);
        }

        public string ReferenceNumber
        {
            get => referenceNumber;
            set => SetProperty(ref referenceNumber, value);
        }

        public string SupportedJpkTypes
        {
            get => supportedJpkTypes;
            set => SetProperty(ref supportedJpkTypes, value);
        }

		public string SupportedCsvTypes
		{
			get => supportedCsvTypes;
			set => SetProperty(ref supportedCsvTypes, value);
		}

		public RelayCommand SelectFileCommand { get; }
        public RelayCommand ShowMetadataFileCommand { get; }
        public RelayCommand SelectSignedFileCommand { get; }
        public RelayCommand CopyReferenceNumberCommand { get; }
		public RelayCommand ImportFileCommand { get; }
        public RelayCommand ResumeCommand { get; }
        public RelayCommand RestartCommand { get; }

        /// <summary>
        /// Only stores the services and wires each command to its handler; no work starts until
        /// OnNavigatedTo.
        /// </summary>
        public SendDocumentPageViewModel(IDependencyResolver resolver,
            Jpk.Desktop.Contracts.ILauncherService launcherService,
            IStorageService storageService,
            IDocumentJobService documentJobService,
            ISentDocumentRepository sentDocumentRepository,
            ISignatureVerificationService signatureVerificationService,
            IFileVerificationService fileVerificationService,
            IFileConversionService fileConversionService,
            IClipboardService clipboardService) : base(resolver)
        {
            this.launcherService = launcherService;
            this.storageService = storageService;
            this.documentJobService = documentJobService;
            this.sentDocumentRepository = sentDocumentRepository;
            this.signatureVerificationService = signatureVerificationService;
            this.fileVerificationService = fileVerificationService;
            this.fileConversionService = fileConversionService;
            this.clipboardService = clipboardService;
            SelectFileCommand = new RelayCommand(OnSelectFile);
            ShowMetadataFileCommand = new RelayCommand(OnShowMetadataFile);
            SelectSignedFileCommand = new RelayCommand(OnSelectSignedFile);
            CopyReferenceNumberCommand = new RelayCommand(OnCopyReferenceNumber);
            ImportFileCommand = new RelayCommand(OnImportFile);
            ResumeCommand = new RelayCommand(OnResume);
            RestartCommand = new RelayCommand(OnRestart);
        }

        /// <summary>
        /// The handlers are registered on every arrival and unregistered in OnNavigatedFrom, so the
        /// two calls pair up. The page shows Initializing while the supported types load and
        /// switches to Ready afterwards.
        /// </summary>
        public override void OnNavigatedTo(NavigationType navigationType, string parameter)
        {
            GoToState(InitializingStateName, true);
            messenger.Register<DocumentJobStepCompletedMessage>(this, OnJobStepCompleted);
            messenger.Register<DocumentJobStepErrorMessage>(this, OnJobStepError);
            base.OnNavigatedTo(navigationType, parameter);
            SupportedJpkTypes = string.Join(", ", fileVerificationService.GetSupportedFormTypes().Select(x => x.Code));
            SupportedCsvTypes = string.Join(", ", fileConversionService.GetSupportedFormTypes().Select(x => x.Code));
            GoToState(ReadyStateName, true);
        }

		/// <summary>
		/// Verification and the first job step run inside Task.Run, and dialogs go through the
		/// dispatcher. If the job is not faulted once the first ContinueJobAsync returns, the page
		/// moves to WaitingForSignature. The later steps up to MetadataGenerated are started by
		/// OnJobStepCompleted.
		/// </summary>
		private async void OnSelectFile()
		{
			// A fresh source ensures that a new job does not start with a token cancelled earlier.
			jobCancellationTokenSource = new CancellationTokenSource();
			var jpkFilePath = dialogService.ShowFileOpenDialog("Pliki JPK|*.xml");
			// A null or empty path, as from a cancelled dialog, leaves the page unchanged.
			if (!string.IsNullOrEmpty(jpkFilePath))
			{
				await Task.Run(async () =>
				{
					 if (VerifyFile(jpkFilePath))
					 {
						 DocumentJob = documentJobService.CreateJob(jpkFilePath);
						 await ContinueJobAsync(DocumentJob, jobCancellationTokenSource.Token);
						 if (!DocumentJob.IsFaulted)
						 {
							 GoToState(WaitingForSignatureStateName, true);
						 }
					 }
				});
			}
		}

		/// <summary>
		/// The dialog opens in the JPK file's directory. The fault flag is cleared before
		/// continuing because OnJobStepCompleted ignores faulted jobs, and the chain would stop
		/// after one step otherwise.
		/// </summary>
		private async void OnSelectSignedFile()
        {
            jobCancellationTokenSource = new CancellationTokenSource();
            var filePath = dialogService.ShowFileOpenDialog("Podpisane pliki metadanych (*.xml;*.xades)|*.xml;*.xades", storageService.GetDirectoryName(DocumentJob.JpkFilePath));
            if (!string.IsNullOrEmpty(filePath))
            {
                await Task.Run(async () =>
                {
                    if (VerifySignedFile(filePath))
                    {
                        DocumentJob.IsFaulted = false;
                        DocumentJob.SignedMetadataPath = filePath;
                        await ContinueJobAsync(DocumentJob, jobCancellationTokenSource.Token);
                    }
                });
            }
        }

        /// <summary>
        /// Runs two checks in order: the file must carry a signature, then its signed content must
        /// match the current job's metadata. Each failure shows a message through the dispatcher
        /// and returns false. The final catch takes every other exception, so nothing escapes to
        /// the caller.
        /// </summary>
        private bool VerifySignedFile(string filePath)
        {
            try
            {
                if (!signatureVerificationService.IsSigned(filePath))
                {
                    dispatcher.Run(() => dialogService.ShowMessage("Plik nie jest podpisany",
                        @"Wybrany plik nie został podpisany. Wybierz poprawny plik i spróbuj ponownie."));
                    return false;
                }

                if (!signatureVerificationService.SignedContentMatches(filePath, DocumentJob.Metadata))
                {
                    dispatcher.Run(() => dialogService.ShowMessage("Plik nie jest prawidłowy",
                        @"Wybrany plik dotyczy innego dokumentu JPK. Podpisz i wybierz właściwy plik i spróbuj ponownie."));
                    return false;
                }

                return true;
            }
            catch (XmlException e)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                dispatcher.Run(() => dialogService.ShowMessage("Podpisany plik nie jest prawidłowy", e.Message));
                return false;
            }
			catch (ExternalSignatureException e)
			{
				logger.LogException(e);
				telemetry.TrackException(e);
				dispatcher.Run(() => dialogService.ShowCustomError(e, "Podpisany plik nie jest prawidłowy"));
				return false;
			}
			catch (Exception e)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                // This branch treats any other failure as the user having signed the wrong file,
                // which is why the message names the metadata file.
                dispatcher.Run(() => dialogService.ShowMessage("Podpisany plik nie jest prawidłowy",
                    $"Upewnij się, że podpisano plik {storageService.GetFileName(DocumentJob.MetadataPath)} utworzony przez aplikację,\na nie plik JPK który chcesz wysłać i spróbuj ponownie."));
                return false;
            }
        }

        /// <summary>
        /// The cheap file name check runs first, without a progress indicator; the full
        /// verification follows under one. An invalid result shows the verification errors and
        /// returns false.
        /// </summary>
        private bool VerifyFile(string filePath)
        {
            try
            {
                if (!fileVerificationService.VerifyFileName(filePath))
                {
                    // The 47-character limit appears only in this text; the rule itself is applied
                    // by VerifyFileName.
                    dispatcher.Run(() => dialogService.ShowMessage("Nazwa pliku jest nieprawidłowa",
                        "Nazwa pliku (łącznie z rozszerzeniem .xml) powinna mieć maksymalnie 47 znaków\ni zawierać jedynie litery, cyfry oraz znaki _ (podkreślenie), - (myślnik) lub . (kropka)."));
                    return false;
                }
                progressIndicator.ShowProgress("Weryfikowanie pliku...");
                var result = fileVerificationService.Verify(filePath);
                // The indicator is cleared before the result is checked, so it is already gone
                // when an error dialog opens.
                progressIndicator.ClearProgress();
                if (!result.IsValid)
                {
                    dispatcher.Run(() =>
                        dialogService.ShowError("Plik jest nieprawidłowy", new VerificationErrorInfo(result)));
                    return false;
                }
                return true;
            }
            catch (XmlSchemaValidationException e)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                progressIndicator.ClearProgress();
                if (!connectivity.IsConnected)
                {
                    dispatcher.Run(() => dialogService.ShowMessage("Weryfikacja nie powiodła się",
                        "Upewnij się że masz połączenie z internetem i spróbuj ponownie."));
                    return false;
                }
                throw;
            }
        }

        private async void OnJobStepCompleted(DocumentJobStepCompletedMessage message)
        {
            // Messages carrying any other job id are ignored.
            if (message.JobId != DocumentJob.Id)
            {
                return;
            }

            // A faulted job stops the chain here. OnResume and OnSelectSignedFile clear the flag
            // and continue it.
            if (documentJob.IsFaulted)
            {
                return;
            }
            
            // MetadataGenerated pauses the chain so the user can sign the metadata file.
            // UploadInitiated stores the reference number and then keeps going. UploadFinished ends
            // the chain.
            if (documentJob.State == DocumentJobState.MetadataGenerated)
            {
                MetadataFileName = storageService.GetFileName(DocumentJob.MetadataPath);
            }
            else if (documentJob.State == DocumentJobState.UploadInitiated)
            {
                ReferenceNumber = documentJob.ReferenceNumber;
                // The number is kept both for display and, through SaveDocumentInfo, in the sent
                // document repository.
                SaveDocumentInfo(documentJob);
            }
            else if (documentJob.State == DocumentJobState.UploadFinished)
            {
                GoToState(SuccessStateName, true);
            }

            // Every other state moves the job on by one more step. When that step completes, this
            // handler runs again, so the steps follow each other until MetadataGenerated or
            // UploadFinished.
            if (DocumentJob.State != DocumentJobState.MetadataGenerated && DocumentJob.State != DocumentJobState.UploadFinished)
            {
                await ContinueJobAsync(DocumentJob, jobCancellationTokenSource.Token);
            }
            else
            {
                progressIndicator.ClearProgress();
            }
        }

        /// <summary>
        /// The reference number is stored as soon as the UploadInitiated state is reached, before
        /// the job reaches UploadFinished.
        /// </summary>
        private void SaveDocumentInfo(DocumentJob documentJob)
        {
            var document = new SentDocument
            {
                JobId = documentJob.Id,
                ReferenceNumber = documentJob.ReferenceNumber
            };
            sentDocumentRepository.AddDocument(document);
        }

        /// <summary>
        /// Runs one step of the job through the service, with a cancellable progress message chosen
        /// from the state before the step. A storage error or a cancellation ends in Cancelled. A
        /// metadata verification error only shows its details and leaves the state unchanged. Any
        /// other error shows the error indicator, whose retry action calls OnResume.
        /// </summary>
        private async Task ContinueJobAsync(DocumentJob documentJob, CancellationToken cancellationToken)
        {
            try
            {
                // For example, a job in Created shows the metadata message, while one in
                // UploadInitiated shows the sending message.
                progressIndicator.ShowProgress(GetProgressMessage(documentJob.State), jobCancellationTokenSource);
                await documentJobService.ContinueJobAsync(documentJob, cancellationToken);
                progressIndicator.ClearProgress();
            }
            catch (StorageException e)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                progressIndicator.ClearProgress();
                dispatcher.Run(() => dialogService.ShowMessage("Wysyłanie dokumentu nie powiodło się", e.Message));
                GoToState(CancelledStateName, true);
            }
            catch (OperationCanceledException)
            {
                progressIndicator.ClearProgress();
                // The new source lets Resume or the next command run the job again after a
                // cancellation.
                jobCancellationTokenSource = new CancellationTokenSource();
                GoToState(CancelledStateName, true);
            }
			catch (MetadataVerificationException e)
			{
				logger.LogException(e);
				telemetry.TrackException(e);
				progressIndicator.ClearProgress();
				dispatcher.Run(() =>
				{
					var errorInfo = new VerificationErrorInfo(e.VerificationResult);
					dialogService.ShowError("Generowanie metadanych nie powiodło się", errorInfo);
				});
			}
			catch (Exception e) when (!connectivity.IsConnected)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                progressIndicator.ClearProgress();
                errorIndicator.ShowError("Wysyłanie dokumentu nie powiodło się", () =>
                {
                    errorIndicator.ClearError();
                    OnResume();
                }, null,
                    details: e.ToString(),
                    content: "Upewnij się że masz połączenie z internetem i spróbuj ponownie.");
            }
            catch (Exception e)
            {
                logger.LogException(e);
                telemetry.TrackException(e);
                progressIndicator.ClearProgress();
                errorIndicator.ShowError("Wysyłanie dokumentu nie powiodło się", () =>
                {
                    errorIndicator.ClearError();
                    OnResume();
                }, null,
                    details: e.ToString(),
                    content: e.Message);
            }
        }

        private string GetProgressMessage(DocumentJobState state)
        {
            // States up to and including MetadataGenerated belong to metadata generation. Every
            // later state is part of sending.
            if (new []{DocumentJobState.Created, DocumentJobState.GeneratingMetadata, DocumentJobState.MetadataGenerated}.Contains(state))
            {
                return "Generowanie metadanych...";
            }
            return "Wysyłanie dokumentu...";
        }

        /// <summary>
        /// The whole handler runs through the dispatcher. ErrorInfo is shown if present, then
        /// CloudErrorInfo; the bare status code is the fallback. In every case the page ends in
        /// Cancelled.
        /// </summary>
        private void OnJobStepError(DocumentJobStepErrorMessage message)
        {
            var title = "Wysyłanie dokumentu nie powiodło się";
            dispatcher.Run(() =>
            {
                progressIndicator.ClearProgress();
                if (message.ErrorInfo != null)
                {
                    dialogService.ShowError(title, message.ErrorInfo);
                }
                else if (message.CloudErrorInfo != null)
                {
                    dialogService.ShowError(title, message.CloudErrorInfo);
                }
                else
                {
                    dialogService.ShowError(title, message.StatusCode);
                }
                GoToState(CancelledStateName, true);
            });
        }

        /// <summary>
        /// Serves both the Resume command and the retry action of the error indicator. It clears
        /// the fault flag and reruns the current step with the current token source.
        /// </summary>
        private async void OnResume()
        {
            documentJob.IsFaulted = false;
            await ContinueJobAsync(documentJob, jobCancellationTokenSource.Token);
        }

        /// <summary>
        /// Returns to Ready and drops the job and the values shown for it. The new source means the
        /// next job does not inherit a cancelled token.
        /// </summary>
        private void OnRestart()
        {
            GoToState(ReadyStateName, true);
            DocumentJob = null;
            ReferenceNumber = null;
            MetadataFileName = null;
            jobCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels any running step before the base handler runs, then unregisters the message
        /// handlers that OnNavigatedTo registered.
        /// </summary>
        public override void OnNavigatedFrom(NavigationType navigationType)
        {
            jobCancellationTokenSource?.Cancel();
            base.OnNavigatedFrom(navigationType);
            messenger.Unregister(this);
        }

        /// <summary>
        /// Opens the folder with the generated metadata file selected, so the user can find the
        /// file to sign.
        /// </summary>
        private void OnShowMetadataFile()
        {
            launcherService.LaunchDirectoryWithFileSelected(DocumentJob.MetadataPath);
        }

        private void OnCopyReferenceNumber()
        {
            clipboardService.SetText(DocumentJob.ReferenceNumber);
        }

		/// <summary>
		/// Conversion runs off the UI thread. On success the save dialog suggests the CSV name with
		/// an .xml extension in the CSV's folder, so "dane.csv" becomes "dane.xml". The converted
		/// output is then moved from OutputFilePath to the chosen path. Cancelling the save leaves
		/// the output where the conversion put it.
		/// </summary>
		private async void OnImportFile()
		{
			var csvFilePath = dialogService.ShowFileOpenDialog("Pliki CSV|*.csv");
			if (!string.IsNullOrEmpty(csvFilePath))
			{
				await Task.Run(() =>
				{
					var result = ImportFile(csvFilePath);
					if (result.Success)
					{
						var jpkFileName = storageService.GetFileNameWithoutExtension(csvFilePath) + ".xml";
						// The save dialog needs the UI thread; Run waits until it has closed.
						string savePath = null;
						dispatcher.Run(() => savePath = dialogService.ShowFileSaveDialog(jpkFileName, "Pliki JPK|*.xml", storageService.GetDirectoryName(csvFilePath)));
						if (!string.IsNullOrEmpty(savePath))
						{
							storageService.MoveFile(result.OutputFilePath, savePath);
						}
					}
				});
			}
		}

		/// <summary>
		/// Never throws to its caller. A result that is not a success shows the conversion errors.
		/// Exceptions are logged and reported, and a newly constructed ConversionResult is returned
		/// in their place.
		/// </summary>
		private ConversionResult ImportFile(string filePath)
		{
			try
			{
				progressIndicator.ShowProgress("Importowanie pliku...");
				var result = fileConversionService.ImportCsv(filePath);
				progressIndicator.ClearProgress();
				if (!result.Success)
				{
					dispatcher.Run(() => dialogService.ShowError("Plik jest nieprawidłowy", new ConversionErrorInfo(result)));
				}
				return result;
			}
			catch (StorageException e)
			{
				logger.LogException(e);
				telemetry.TrackException(e);
				progressIndicator.ClearProgress();
				dispatcher.Run(() => dialogService.ShowMessage("Import nie powiódł się", e.Message));
				return new ConversionResult();
			}
			catch (Exception e)
			{
				logger.LogException(e);
				telemetry.TrackException(e);
				progressIndicator.ClearProgress();
				// Missing and duplicated columns get a dedicated CSV error. Other errors go to the
				// error indicator, whose action only dismisses it.
				if (e is MissingColumnException || e is DuplicatedColumnException)
				{
					dispatcher.Run(() => dialogService.ShowCustomError(e, "Plik CSV jest nieprawidłowy"));
				}
				else
				{
					errorIndicator.ShowError(e, "Importowanie pliku nie powiodło się", () => { errorIndicator.ClearError(); }, null, null, "Plik CSV prawdopodobnie zawiera błędy.");
				}
				return new ConversionResult();
			}
		}

		/// <summary>
		/// Returning true lets the navigation proceed. While a send is in progress, the user must
		/// confirm; only a true answer cancels the running step and allows leaving, and any other
		/// answer keeps the page.
		/// </summary>
		public override bool OnNavigatingFrom(NavigationType navigationType)
        {
            if (VisualState != InitializingStateName && VisualState != ReadyStateName && VisualState != SuccessStateName)
            {
                var result = dialogService.ShowOkCancelQuestion("Przerwanie wysyłania", "Jeśli opuścisz teraz ten ekran, wysyłanie dokumentu zostanie przerwanie.", "przerwij", "zostań");
                if (result == true)
                {
                    jobCancellationTokenSource?.Cancel();
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
