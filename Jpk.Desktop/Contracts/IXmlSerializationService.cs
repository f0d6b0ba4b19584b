/*
 * Converts objects to XML text and back, for the metadata and cloud services.
 */
namespace Jpk.Desktop.Client.Contracts
{
    public interface IXmlSerializationService
    {
        string Serialize(object value);
        T Deserialize<T>(string value);
    }
}
