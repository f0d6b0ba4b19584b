/*
 * Converts objects to JSON text and back, for the repository and the storage API.
 */
namespace Jpk.Desktop.Client.Contracts
{
    public interface IJsonSerializationService
    {
        string Serialize(object value);
        T Deserialize<T>(string value);
    }
}
