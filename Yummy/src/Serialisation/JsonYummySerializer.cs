/*
 * Serializes to and from JSON with Newtonsoft.Json, using one lazily built settings object shared
 * by every instance and by Utils.JsonSettings. Text and byte paths both go through a JSON string,
 * and the bytes are its UTF-8 encoding. The stream overloads throw NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Yummy.Types;

namespace Yummy.Serialisation
{
    public class JsonYummySerializer : IYummySerializer
    {
        static JsonSerializerSettings jsonSettings = null;

        public SerializationMethod SerializationMethod
        {
            get
            {
                return SerializationMethod.JSON;
            }
        }

        public static JsonSerializerSettings JsonSettings
        {
            get
            {
                // Built on first read of the property and then reused, so changes made to the
                // returned object affect all later calls.
                if (jsonSettings == null)
                {
                    // Names are camel-cased on write, and no type names are emitted, so the target
                    // type must come from the caller. Dates are written in ISO form and read back
                    // as DateTimeOffset with their kind kept. Nulls are written, and unknown
                    // members are skipped on read. The converters store SemVersion and YummyYear
                    // as strings and handle ExpandoObject.
                    jsonSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateParseHandling = DateParseHandling.DateTimeOffset,
                        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                        NullValueHandling = NullValueHandling.Include,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        Formatting = Formatting.None,
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        Converters = new List<JsonConverter>()
                {
                    new SemVersionJsonConverter(),
                    new ExpandoJsonConverter(),
                    new YummyYearJsonConverter()
                },
                    };
                }

                return jsonSettings;
            }
        }

        public string SerializeToString<T>(T item)
        {
            return JsonConvert.SerializeObject(item, JsonSettings);
        }

        public byte[] Serialize<T>(T item)
        {
            string json = JsonConvert.SerializeObject(item, JsonSettings);
            return System.Text.Encoding.UTF8.GetBytes(json);
        }

        public object Deserialize(string data, Type t)
        {
            return JsonConvert.DeserializeObject(data, t, JsonSettings);
        }

        public T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data, JsonSettings);
        }

        public T Deserialize<T>(byte[] buffer)
        {
            var json = System.Text.Encoding.UTF8.GetString(buffer);
            return JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        public void Serialize<T>(Stream stream, T item)
        {
            throw new NotSupportedException();
        }

        public T Deserialize<T>(Stream stream)
        {
            throw new NotSupportedException();
        }
    }
}
