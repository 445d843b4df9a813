/*
 * Converts YummyYear for Newtonsoft.Json: it writes the value's ToString text, and on read it
 * deserializes the token as a string and returns whatever YummyYear.TryParse placed in item.
 * JsonYummySerializer registers it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Yummy.Types;

namespace Yummy.Serialisation
{
    public class YummyYearJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue
          , JsonSerializer serializer)
        {
            var rawData = serializer.Deserialize<string>(reader);
            YummyYear? item = null;
            YummyYear.TryParse(rawData, out item);
            return item;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(YummyYear).Equals(objectType);
        }

        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
