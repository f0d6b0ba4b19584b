namespace Jpk.Desktop.Contracts
{
    public interface IConfigurationService
    {
        /// <summary>
        /// Zero until LoadConfiguration has run.
        /// </summary>
        int MaxPartSizeInBytes { get; }
        void LoadConfiguration();
    }
}
