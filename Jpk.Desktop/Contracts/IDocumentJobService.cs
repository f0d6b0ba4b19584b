using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Models;

namespace Jpk.Desktop.Contracts
{
    public interface IDocumentJobService
    {
        DocumentJob CreateJob(string jpkFilePath);
        /// <summary>
        /// Runs one step of the job and sends DocumentJobStepCompletedMessage.
        /// </summary>
        Task ContinueJobAsync(DocumentJob job, CancellationToken cancellationToken);
    }
}
