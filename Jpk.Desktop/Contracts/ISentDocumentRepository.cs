/*
 * Keeps the history of sent documents: load it, save it whole, or add one document.
 */
using System.Collections.Generic;
using Jpk.Desktop.Models;

namespace Jpk.Desktop.Contracts
{
    public interface ISentDocumentRepository
    {
        List<SentDocument> LoadDocuments();
        void SaveDocuments(IEnumerable<SentDocument> documents);
        void AddDocument(SentDocument document);
    }
}
