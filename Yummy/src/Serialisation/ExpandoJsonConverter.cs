/*
 * Converts ExpandoObject for Newtonsoft.Json. On write it copies the object's members into a
 * dictionary and lets the serializer write that. On read it builds a new expando from the JSON
 * object, upper-casing the first letter of each top-level key.
 */
using Newtonsoft.Json;
using System.Dynamic;
using System.Text;

namespace Yummy.Serialisation
{
    public class ExpandoJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var datum = new Dictionary<string, object>();
            foreach (dynamic kvp in (dynamic)value)
            {
                datum.Add(kvp.Key, kvp.Value);
            }

            serializer.Serialize(writer, datum);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = serializer.Deserialize<Dictionary<string, dynamic>>(reader);
            if (item == null)
            {
                return null;
            }

            dynamic expando = new ExpandoObject();

            // Only top-level keys are renamed, and nested values are added as the serializer
            // produced them. Keys that differ only in first-letter case, such as total and Total,
            // collide, and Add throws.
            foreach (var keyPair in item)
            {
                var key = unCamel(keyPair.Key);
                ((IDictionary<string, dynamic>)expando).Add(key, keyPair.Value);
            }

            return expando;
        }

        string unCamel(string camelString)
        {
            var sb = new StringBuilder();
            // Requires a non-empty key, since it indexes the first character; orderTotal becomes
            // OrderTotal.
            sb.Append(camelString[0].ToString().ToUpper());
            if (camelString.Length > 1)
            {
                sb.Append(camelString.Substring(1));
            }

            return sb.ToString();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ExpandoObject).Equals(objectType);
        }

        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
