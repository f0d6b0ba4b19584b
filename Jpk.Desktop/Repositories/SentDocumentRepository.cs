/*
 * Keeps the history of sent documents in a JSON file under the local application data folder,
 * cached in memory after the first access. LoadDocuments reads the file only once. SaveDocuments
 * writes a given collection and then replaces the cache with a copy of it. AddDocument makes sure
 * the cache is loaded, appends to it and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jpk.Desktop.Contracts;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Models;

namespace Jpk.Desktop.Repositories
{
    public class SentDocumentRepository : ISentDocumentRepository
    {
        #region Private fields

        private readonly IStorageService storageService;
        private readonly IJsonSerializationService jsonSerializationService;
        private readonly string filePath;

        /// <summary>
        /// Null until the first load or save. After that, LoadDocuments hands out this same list
        /// instance, so callers share it.
        /// </summary>
        private List<SentDocument> documents;

        #endregion

        public SentDocumentRepository(IStorageService storageService, IJsonSerializationService jsonSerializationService)
        {
            this.storageService = storageService;
            this.jsonSerializationService = jsonSerializationService;

            this.filePath = storageService.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JPK Data\\DocumentHistory.json");
        }

        public List<SentDocument> LoadDocuments()
        {
            if (this.documents == null)
            {
                try
                {
                    var documentsJson = storageService.GetFileText(this.filePath);
                    this.documents = jsonSerializationService.Deserialize<List<SentDocument>>(documentsJson);
                }
                catch (StorageException)
                {
                    // A file that cannot be read, for example on first run, is treated as an empty
                    // history. The empty list is cached but not written to disk.
                    this.documents = new List<SentDocument>();
                }
            }

            return this.documents;
        }

        public void SaveDocuments(IEnumerable<SentDocument> documents)
        {
            var documentsJson = jsonSerializationService.Serialize(documents);
            this.storageService.WriteFile(this.filePath, documentsJson);
            // The cache is replaced only after the write succeeds, so a failed write leaves the
            // previous cache in place.
            this.documents = documents.ToList();
        }

        public void AddDocument(SentDocument document)
        {
            if (this.documents == null)
            {
                this.LoadDocuments();
            }

            this.documents.Add(document);
            this.SaveDocuments(this.documents);
        }
    }
}
