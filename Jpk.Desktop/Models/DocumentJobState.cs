namespace Jpk.Desktop.Models
{
    /// <summary>
    /// The steps of a job in order; each "-ing" state is set while its step runs, so a stopped step
    /// can be redone.
    /// </summary>
    public enum DocumentJobState
    {
        Created,
        GeneratingMetadata,
        MetadataGenerated,
        MetadataSigned,
        InitiatingUpload,
        UploadInitiated,
        UploadingFiles,
        FilesUploaded,
        FinishingUpload,
        UploadFinished
    }
}
