/*
 * Reports whether a network is available; ConnectivityService answers it.
 */
namespace Jpk.Desktop.Client.Contracts
{
    public interface IConnectivityService
    {
        bool IsConnected { get; }
    }
}
