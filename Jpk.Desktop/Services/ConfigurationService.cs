/*
 * Holds the maximum part size, which is zero until LoadConfiguration sets it to 60 MiB.
 */
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Services
{
    public class ConfigurationService : IConfigurationService
    {
        public int MaxPartSizeInBytes { get; private set; }

        public void LoadConfiguration()
        {
            MaxPartSizeInBytes = 60 * 1024 * 1024; // 60MB
        }
    }
}
