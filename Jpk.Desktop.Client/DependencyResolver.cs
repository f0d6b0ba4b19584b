/*
 * Builds the program's objects by hand. Initialize creates each shared service once, in dependency
 * order, and stores it under its interface type. Resolve hands those out, except the error and
 * progress indicators, which it creates anew on every call. The window and page factories build
 * view models from the services and pass the resolver itself, so a view model can fetch more.
 * Initialize must run once before any Resolve.
 */
using System;
using System.Collections.Generic;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Pages;
using Jpk.Desktop.Client.Services;
using Jpk.Desktop.Client.ViewModels;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Messaging;
using Jpk.Desktop.Repositories;
using Jpk.Desktop.Services;

namespace Jpk.Desktop.Client
{
    /// <summary>
    /// Creates the program's services and view models. Services are made once and shared; each view
    /// model gets its own error and progress indicator.
    /// </summary>
    public class DependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// One process-wide instance; App and MainWindow reach the services through it.
        /// </summary>
        public static IDependencyResolver Instance { get; } = new DependencyResolver();

        /// <summary>
        /// Keyed by the interface type given to Add, not by the object's own class, so Resolve must
        /// ask for the interface.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public IDependencyResolver Initialize()
        {
            // Add returns its argument, so later constructors share that one instance; each
            // service is built before any service that takes it.
            var storage = Add<IStorageService>(new StorageService());
            var cryptography = Add<ICryptographyService>(new CryptographyService());
            var configuration = Add<IConfigurationService>(new ConfigurationService());
            var xml = Add<IXmlSerializationService>(new XmlSerializationService());
            var json = Add<IJsonSerializationService>(new JsonSerializationService());
            var messenger = Add<IMessenger>(new Messenger());
            var launcher = Add<ILauncherService>(new LauncherService());
            var telemetry = Add<ITelemetryService>(new TelemetryService(new ITelemetryProvider[0]));
            var clipboard = Add<IClipboardService>(new ClipboardService());
            Add<IDialogService>(new DialogService(clipboard));
            Add<IDispatcher>(new DispatcherService());
            Add<ILogger>(new Logger());
            Add<IConnectivityService>(new ConnectivityService());
            Add<INavigationService>(new NavigationService());
            Add<IUpdateService>(new SquirrelUpdateService(messenger, launcher));

            var filePreparation = Add<IFilePreparationService>(new FilePreparationService(cryptography, new CompressionService(storage), storage));
            var metadata = Add<IMetadataService>(new MetadataService(cryptography, filePreparation, xml, storage, configuration));
            var storageApi = Add<IStorageApiService>(new StorageApiService(json, telemetry));
            var verification = Add<IFileVerificationService>(new FileVerificationService());
            Add<IFileConversionService>(new FileConversionService(storage));
            Add<ISignatureVerificationService>(new SignatureVerificationService());
            Add<ISentDocumentRepository>(new SentDocumentRepository(storage, json));
            Add<IDocumentJobService>(new DocumentJobService(metadata, storageApi, storage, new CloudService(xml), messenger, verification));

            // Runs after every service exists; until it runs, MaxPartSizeInBytes is zero.
            configuration.LoadConfiguration();

            return this;
        }

        private T Add<T>(T service)
        {
            // The indexer overwrites, so adding the same interface twice keeps the last instance.
            services[typeof(T)] = service;
            return service;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type serviceType)
        {
            // The indicators hold the view model they were initialised with, so they are not shared.
            if (serviceType == typeof(IErrorIndicator))
                return new ErrorIndicator();
            if (serviceType == typeof(IProgressIndicator))
                return new ProgressIndicator();

            // An unregistered type, or any call made before Initialize, throws
            // KeyNotFoundException.
            return services[serviceType];
        }

        /// <summary>
        /// windowType is not read: every call returns a new MainWindowViewModel.
        /// </summary>
        public IWindowViewModel GetWindowViewModel(Type windowType)
        {
            return new MainWindowViewModel(Resolve<IUpdateService>(), Resolve<IMessenger>(), Resolve<IDispatcher>(),
                Resolve<INavigationService>(), Resolve<ILogger>());
        }

        /// <summary>
        /// Pages are matched by exact type, and each call builds a new view model.
        /// </summary>
        public IPageViewModel GetPageViewModel(Type pageType)
        {
            if (pageType == typeof(SendDocumentPage))
            {
                return new SendDocumentPageViewModel(this, Resolve<ILauncherService>(), Resolve<IStorageService>(),
                    Resolve<IDocumentJobService>(), Resolve<ISentDocumentRepository>(), Resolve<ISignatureVerificationService>(),
                    Resolve<IFileVerificationService>(), Resolve<IFileConversionService>(), Resolve<IClipboardService>());
            }

            if (pageType == typeof(SentDocumentsPage))
            {
                return new SentDocumentsPageViewModel(this, Resolve<ISentDocumentRepository>(), Resolve<IStorageApiService>(),
                    Resolve<IStorageService>(), Resolve<IClipboardService>());
            }

            if (pageType == typeof(UpdatePage))
            {
                return new UpdatePageViewModel(this, Resolve<IUpdateService>());
            }

            // Any other page gets the base view model, which has only the common services.
            return new PageViewModelBase(this);
        }
    }
}
