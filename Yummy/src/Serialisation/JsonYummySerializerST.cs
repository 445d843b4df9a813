/*
 * Serializes with System.Text.Json behind the same interface, using one lazily built options
 * object shared across instances plus two converters that store SemVersion and YummyYear as JSON
 * strings. Byte overloads write and read UTF-8 directly, without an intermediate string, and
 * stream overloads throw NotSupportedException. Unlike the Newtonsoft variant, no ExpandoObject
 * converter is registered.
 */
using Yummy.Types;

namespace Yummy.Serialisation
{
    public class JsonSystemTextSerializer : IYummySerializer
    {
        static System.Text.Json.JsonSerializerOptions jsonSettings = null;

        public SerializationMethod SerializationMethod
        {
            get
            {
                return SerializationMethod.SystemTextJson;
            }
        }

        public static System.Text.Json.JsonSerializerOptions JsonSettings
        {
            get
            {
                // The default options are equivalent to JsonSerializationOptions.Web:
                //  - PropertyNamingPolicy set to JsonNamingPolicy.CamelCase
                //  - NumberHandling set to JsonNumberHandling.AllowReadingFromString
                //  - PropertyNameCaseInsensitive set to true

                if (jsonSettings == null)
                {
                    // Built once on first access; System.Text.Json locks an options instance after
                    // its first use, so converters cannot be added to it later.
                    jsonSettings = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)
                    {
                        Converters = {
                            new SemVersionConverter(),
                            new YummyYearConverter()
                        }
                    };
                }

                return jsonSettings;
            }
        }

        public string SerializeToString<T>(T item)
        {
            return System.Text.Json.JsonSerializer.Serialize<T>(item, JsonSettings);
        }

        public byte[] Serialize<T>(T item)
        {
            return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes<T>(item, JsonSettings);
        }

        public object Deserialize(string data, Type t)
        {
            return System.Text.Json.JsonSerializer.Deserialize(data, t, JsonSettings);
        }

        public T Deserialize<T>(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(data, JsonSettings);
        }

        public T Deserialize<T>(byte[] buffer)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(buffer, JsonSettings);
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

    /// <summary>
    /// Reads and writes SemVersion as a JSON string in its ToString form.
    /// </summary>
    public class SemVersionConverter : System.Text.Json.Serialization.JsonConverter<SemVersion>
    {
        public override SemVersion Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            SemVersion? sv = null;
            // GetString throws InvalidOperationException when the token is neither a string nor
            // null. The result is whatever TryParse wrote to sv, and its success flag plays no
            // part.
            SemVersion.TryParse(reader.GetString(), out sv);
            return sv;
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, SemVersion value, System.Text.Json.JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }

    /// <summary>
    /// Follows the same pattern as SemVersionConverter for YummyYear: it writes the string form and
    /// on read returns the value TryParse leaves in item.
    /// </summary>
    public class YummyYearConverter : System.Text.Json.Serialization.JsonConverter<YummyYear>
    {
        public override YummyYear Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            YummyYear? item = null;
            YummyYear.TryParse(reader.GetString(), out item);
            return item;
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, YummyYear value, System.Text.Json.JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
