/*
 * Reads the network state afresh on each access, with no caching.
 */
using System.Net.NetworkInformation;
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client.Services
{
    public class ConnectivityService : IConnectivityService
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
