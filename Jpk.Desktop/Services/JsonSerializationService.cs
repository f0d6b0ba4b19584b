/*
 * Converts objects to and from JSON with Newtonsoft.Json. The shared settings embed type names
 * where needed, and they let deserialization assign properties that have only non-public setters.
 */
using Jpk.Desktop.Client.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace Jpk.Desktop.Services
{
    public class JsonSerializationService : IJsonSerializationService
    {
        private readonly PrivateSetterContractResolver contractResolver;
        private readonly JsonSerializerSettings settings;

        public JsonSerializationService()
        {
            contractResolver = new PrivateSetterContractResolver();
            // The settings must be built after the resolver, because GetSerializerSettings reads
            // the contractResolver field.
            settings = GetSerializerSettings();
        }

        public string Serialize(object value)
        {
            // A null object gives null rather than the JSON text "null".
            if (value == null)
            {
                return null;
            }

            return JsonConvert.SerializeObject(value, settings);
        }

        public T Deserialize<T>(string value)
        {
            // Null, empty or whitespace-only input yields default(T) instead of a parse error.
            if (string.IsNullOrWhiteSpace(value))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(value, settings);
        }

        /// <summary>
        /// See https://github.com/JamesNK/Newtonsoft.Json/issues/862
        /// </summary>
        private JsonSerializerSettings GetSerializerSettings()
        {
            // With TypeNameHandling.Auto, a "$type" entry is written only where the runtime type
            // differs from the declared type. This lets values held as a base type or interface
            // come back as their concrete type.
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ContractResolver = contractResolver,
            };
        }

        /// <summary>
        /// See https://github.com/JamesNK/Newtonsoft.Json/issues/862#issuecomment-287330681
        /// </summary>
        private class PrivateSetterContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// A property Newtonsoft sees as read-only is made writable when it has a setter of any
            /// accessibility. GetSetMethod(true) includes non-public setters, so get-only
            /// properties stay read-only.
            /// </summary>
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var prop = base.CreateProperty(member, memberSerialization);

                if (!prop.Writable)
                {
                    var property = member as PropertyInfo;
                    if (property != null)
                    {
                        var hasPrivateSetter = property.GetSetMethod(true) != null;
                        prop.Writable = hasPrivateSetter;
                    }
                }

                return prop;
            }
        }
    }
}
