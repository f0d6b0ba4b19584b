/*
 * Builds the program's core services for tests. The leaf services come from field initializers,
 * and the constructor then builds each remaining service from ones made earlier, so its
 * assignments must keep their order. ImportJpk works in a TestFiles folder: it converts the
 * bundled CSV and moves the output to a fixed JPK file name. The nested PartSize class can replace
 * the configured part size, and NoTelemetry ignores every telemetry call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Messaging;
using Jpk.Desktop.Repositories;
using Jpk.Desktop.Services;

namespace Jpk.Tests
{
    /// <summary>
    /// The core services wired as the client's DependencyResolver wires them, configuration loaded.
    /// </summary>
    public class Core
    {
        public readonly StorageService Storage = new StorageService();
        public readonly CryptographyService Cryptography = new CryptographyService();
        public readonly ConfigurationService Configuration = new ConfigurationService();
        public readonly XmlSerializationService Xml = new XmlSerializationService();
        public readonly JsonSerializationService Json = new JsonSerializationService();
        public readonly Messenger Messenger = new Messenger();
        public readonly FileVerificationService Verification = new FileVerificationService();
        public readonly SignatureVerificationService Signatures = new SignatureVerificationService();
        public readonly FilePreparationService FilePreparation;
        public readonly MetadataService Metadata;
        public readonly StorageApiService StorageApi;
        public readonly CloudService Cloud;
        public readonly SentDocumentRepository Repository;
        public readonly DocumentJobService Jobs;

        /// <summary>
        /// A part size other than the configured 60 MB lets a small file be sent in several parts.
        /// </summary>
        public Core(int maxPartSizeInBytes = 0)
        {
            // Configuration is loaded before Metadata takes it, since MaxPartSizeInBytes reads
            // zero until LoadConfiguration has run.
            Configuration.LoadConfiguration();
            FilePreparation = new FilePreparationService(Cryptography, new CompressionService(Storage), Storage);
            // Only a positive argument swaps in PartSize; zero or a negative value keeps the
            // loaded configuration. For example, Core(1000) gives Metadata 1000 as
            // MaxPartSizeInBytes. The cast gives both branches of the conditional the same type.
            Metadata = new MetadataService(Cryptography, FilePreparation, Xml, Storage,
                maxPartSizeInBytes > 0 ? new PartSize(maxPartSizeInBytes) : (IConfigurationService)Configuration);
            StorageApi = new StorageApiService(Json, new NoTelemetry());
            Cloud = new CloudService(Xml);
            Repository = new SentDocumentRepository(Storage, Json);
            // Jobs comes last because it takes Metadata and StorageApi, which the constructor only
            // assigns above.
            Jobs = new DocumentJobService(Metadata, StorageApi, Storage, Cloud, Messenger, Verification);
        }

        /// <summary>
        /// Converts the test CSV and saves the JPK file under the name the send page accepts.
        /// </summary>
        public string ImportJpk(TestFiles files, string fileName = "JPK_VAT_2016-10.xml")
        {
            // The CSV is first copied from Data into the test's own folder, so the conversion
            // never touches the shared original.
            var result = new FileConversionService(Storage).ImportCsv(files.CopyData("JPK_VAT_2016-10.csv"));
            var path = Path.Combine(files.Directory, fileName);
            Storage.MoveFile(result.OutputFilePath, path);
            return path;
        }

        /// <summary>
        /// LoadConfiguration is empty here, so the size given to the constructor is what
        /// MaxPartSizeInBytes always returns.
        /// </summary>
        private class PartSize : IConfigurationService
        {
            public PartSize(int bytes) { MaxPartSizeInBytes = bytes; }
            public int MaxPartSizeInBytes { get; }
            public void LoadConfiguration() { }
        }

        /// <summary>
        /// The client registers no telemetry provider, so its TelemetryService does nothing.
        /// </summary>
        private class NoTelemetry : ITelemetryService
        {
            public void Initialize() { }
            public void TrackNavigation(string pageName) { }
            public void TrackException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties) { }
            public void TrackUnhandledException(Exception exception, IEnumerable<KeyValuePair<string, string>> properties) { }
        }
    }
}
