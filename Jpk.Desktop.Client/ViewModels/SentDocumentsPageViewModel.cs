/*
 * Backs the page that lists sent documents in one of two modes, active (still being processed) or
 * processed, chosen from the navigation parameter. On each navigation it sets the title, the panel
 * visibilities and the UPO export command for the mode, then loads the documents. Loading reads
 * the stored documents on a background thread. In active mode, or when forced, it asks the storage
 * API for fresh statuses and saves them back. It then sorts, filters and publishes the list on the
 * dispatcher and switches the page to its ready or no-data state. Failures are reported with a
 * retry that repeats the same load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Models;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Models;
using Jpk.Desktop.Models.Dto;

namespace Jpk.Desktop.Client.ViewModels
{
    public class SentDocumentsPageViewModel : PageViewModelBase
    {
        private const string LoadingDataStateName = "LoadingData";
        private const string NoDataStateName = "NoData";

        private readonly ISentDocumentRepository sentDocumentRepository;
        private readonly IStorageApiService storageApiService;
        private readonly IStorageService storageService;
        private readonly IClipboardService clipboardService;

        /// <summary>
        /// Set only when the navigation parameter names a mode; otherwise it keeps whatever value
        /// an earlier navigation left.
        /// </summary>
        private SentDocumentsListMode mode;

        private List<SentDocument> documents;
        public List<SentDocument> Documents
        {
            get { return documents; }
            set { SetProperty(ref documents, value); }
        }

        private SentDocument selectedDocument;
        public SentDocument SelectedDocument
        {
            get { return selectedDocument; }
            set
            {
                SetProperty(ref selectedDocument, value);
                // The command is null after an active-mode navigation, so the null check is
                // needed. Raising the event makes bound buttons re-run the UPO predicate for the
                // new selection.
                ExportUpoCommand?.RaiseCanExecuteChanged();
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        private Visibility activeModeVisibility;
        public Visibility ActiveModeVisibility
        {
            get { return activeModeVisibility; }
            set { SetProperty(ref activeModeVisibility, value); }
        }

        private Visibility processedModeVisibility;
        public Visibility ProcessedModeVisibility
        {
            get { return processedModeVisibility; }
            set { SetProperty(ref processedModeVisibility, value); }
        }

        public RelayCommand<SentDocument> CopyReferenceNumberCommand { get; }
        public RelayCommand RefreshCommand { get; }

        private RelayCommand exportUpoCommand;
        public RelayCommand ExportUpoCommand
        {
            get { return exportUpoCommand; }
            // Raises a change notification so the view rebinds when navigation replaces the
            // command or sets it to null.
            private set { SetProperty(ref exportUpoCommand, value); }
        }

        public SentDocumentsPageViewModel(IDependencyResolver resolver,
                                          ISentDocumentRepository sentDocumentRepository,
                                          IStorageApiService storageApiService,
                                          IStorageService storageService,
                                          IClipboardService clipboardService)
            : base(resolver)
        {
            this.sentDocumentRepository = sentDocumentRepository;
            this.storageApiService = storageApiService;
            this.storageService = storageService;
            this.clipboardService = clipboardService;

            // Enabled only while the selected document has a status whose UPO text is non-empty.
            ExportUpoCommand = new RelayCommand(OnExportUpo, () => !string.IsNullOrEmpty(SelectedDocument?.Status?.Upo));
            CopyReferenceNumberCommand = new RelayCommand<SentDocument>(OnCopyReferenceNumber);
            RefreshCommand = new RelayCommand(OnRefresh);
        }

        public override async void OnNavigatedTo(FirstFloor.ModernUI.Windows.Navigation.NavigationType navigationType, string parameter)
        {
            GoToState(InitializingStateName, true);
            base.OnNavigatedTo(navigationType, parameter);

            // This is a plain substring test. If neither mode appears, the mode, title and command
            // from the previous navigation stay in place.
            if (parameter.Contains("mode=active"))
            {
                mode = SentDocumentsListMode.Active;
                Title = "Dokumenty w trakcie przetwarzania";
                ExportUpoCommand = null;
            }
            else if (parameter.Contains("mode=processed"))
            {
                mode = SentDocumentsListMode.Processed;
                Title = "Dokumenty przetworzone";
                // Made again here, because an earlier navigation in active mode removed it.
                ExportUpoCommand = new RelayCommand(OnExportUpo, () => !string.IsNullOrEmpty(SelectedDocument?.Status?.Upo));
            }

            ActiveModeVisibility = mode == SentDocumentsListMode.Active ? Visibility.Visible : Visibility.Collapsed;
            ProcessedModeVisibility = mode == SentDocumentsListMode.Processed ? Visibility.Visible : Visibility.Collapsed;

            // Any load failure is caught inside LoadDataAsync and shown through the error
            // indicator.
            await LoadDataAsync();
        }

        private async Task LoadDataAsync(bool force = false)
        {
            GoToState(LoadingDataStateName, true);

            // Its token is handed to every status request started by this load.
            var cts = new CancellationTokenSource();

            try
            {
                progressIndicator.ShowProgress();

                // Repository access and status requests run on the thread pool. Property and state
                // changes are posted back through the dispatcher.
                await Task.Run(async () =>
                {
                    var documents = LoadDocuments();

                    // Force adds a status refresh in processed mode and, further down, includes
                    // documents already processed.
                    if (mode == SentDocumentsListMode.Active || force)
                    {
                        await RefreshDocumentsStatusAsync(documents, cts.Token, force);
                    }

                    dispatcher.Run(() =>
                    {
                        // Newest status date comes first. The list is then narrowed by
                        // IsProcessed: of three documents with two processed, processed mode shows
                        // two and active mode shows one.
                        Documents = documents.OrderByDescending(x => x.Status.Date).ToList();

                        if (mode == SentDocumentsListMode.Processed)
                        {
                            Documents = Documents.Where(x => x.IsProcessed).ToList();
                        }
                        else
                        {
                            Documents = Documents.Where(x => !x.IsProcessed).ToList();
                        }

                        // An empty filtered list selects the no-data state instead of the ready
                        // state.
                        if (Documents.Any())
                        {
                            GoToState(ReadyStateName, true);
                        }
                        else
                        {
                            GoToState(NoDataStateName, true);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                telemetry.TrackException(e);

                // The retry clears the error and repeats the load with the same force flag.
                errorIndicator.ShowError(e, "Nie udało się pobrać danych", async () =>
                {
                    errorIndicator.ClearError();
                    await LoadDataAsync(force);
                });
            }
            finally
            {
                // Runs on success and failure alike, so the progress indicator never stays on
                // after a load.
                progressIndicator.ClearProgress();
            }
        }

        private async Task RefreshDocumentsStatusAsync(IEnumerable<SentDocument> documents, CancellationToken cancellationToken, bool force)
        {
            // Requests run concurrently, and WhenAll completes only after every selected document
            // has been updated or one request has failed.
            await Task.WhenAll(documents
                .Where(x => !x.IsProcessed || force)
                .Select(x => RefreshDocumentStatusAsync(x, cancellationToken)));

            // Saves the whole sequence, changed or not, and only after every request finished
            // without a fault.
            sentDocumentRepository.SaveDocuments(documents);
        }

        private Task RefreshDocumentStatusAsync(SentDocument document, CancellationToken cancellationToken)
        {
            return storageApiService.GetStatusAsync(document.ReferenceNumber, cancellationToken)
                .ContinueWith(x =>
                {
                    // If the request faulted, reading Result throws. The continuation then faults,
                    // which fails WhenAll and reaches the catch in LoadDataAsync.
                    var response = x.Result;

                    // Any other status code leaves the document's existing status untouched.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        StatusResult result = response.Content;

                        // Replaces the status object wholesale. The timestamp is converted to
                        // local time, which is also the value the list is sorted by.
                        document.Status = new SentDocumentStatus()
                        {
                            Code = result.Code,
                            Description = result.Description,
                            Details = result.Details,
                            Date = (result.Timestamp.ToLocalTime()),
                            Upo = result.Upo
                        };
                    }
                });
        }

        /// <summary>
        /// Returns the repository's list as is; exceptions of any type propagate to LoadDataAsync.
        /// </summary>
        private List<SentDocument> LoadDocuments()
        {
            try
            {
                return sentDocumentRepository.LoadDocuments();
            }
            catch (StorageException)
            {
                // Rethrown for the error indicator: an empty list in its place would be saved over
                // the stored documents by the status refresh.
                throw;
            }
        }

        private void OnExportUpo()
        {
            // Suggests a file name built from the reference number plus ".upo.xml", offering XML
            // files only.
            var path = dialogService.ShowFileSaveDialog($"{SelectedDocument.ReferenceNumber}.upo.xml", "Pliki XML|*.xml");

            // A null or empty path means the dialog was dismissed, so nothing is written.
            if (!string.IsNullOrEmpty(path))
            {
                storageService.WriteFile(path, SelectedDocument.Status.Upo);
            }
        }

        private void OnRefresh()
        {
            // Loads without force, so in processed mode the stored statuses are shown without
            // querying the API.
            LoadDataAsync();
        }

        private void OnCopyReferenceNumber(SentDocument document)
        {
            // Copies the reference number of the document passed as the command parameter, which
            // need not be the selected one.
            clipboardService.SetText(document.ReferenceNumber);
        }

        public override void OnNavigatedFrom(FirstFloor.ModernUI.Windows.Navigation.NavigationType navigationType)
        {
            // Unregisters from the messenger before the base class handles leaving the page.
            messenger.Unregister(this);
            base.OnNavigatedFrom(navigationType);
        }
    }
}
