/*
 * Holds two Newtonsoft converters with the same behavior for SemVersion. Each writes the value's
 * ToString form as a JSON string, and on read takes the token as a string and parses it with
 * SemVersion.TryParse. JsonYummySerializer registers the first one.
 */
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Serialisation
{
    public class SemVersionJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue
          , JsonSerializer serializer)
        {
            var rawData = serializer.Deserialize<string>(reader);
            SemVersion? sv = null;
            // The result is whatever TryParse placed in sv; the returned success flag plays no
            // part.
            SemVersion.TryParse(rawData, out sv);
            return sv;
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches the exact SemVersion type only; the serializer asks this for each member
            // type it meets.
            return typeof(SemVersion).Equals(objectType);
        }

        public override bool CanWrite
        {
            get { return true; }
        }
    }

    public class SemVersionJsonConverterNewton : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object? ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var rawData = serializer.Deserialize<string>(reader);
            SemVersion? sv = null;
            SemVersion.TryParse(rawData, out sv);
            return sv;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(SemVersion).Equals(objectType);
        }

        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
