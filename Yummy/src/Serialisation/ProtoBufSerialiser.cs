/*
 * Serializes with protobuf-net. Plain byte calls write a bare message, and string calls wrap those
 * bytes in Base64. Stream calls write and read a 4-byte big-endian length prefix, so records can
 * be placed one after another in a file and read back in turn. A static constructor routes
 * DateTimeOffset through a string surrogate before any serialization.
 */
using ProtoBuf;
using System.IO;
using Yummy.Types;

namespace Yummy.Serialisation
{
    public class ProtobufSerializer : IYummySerializer
    {
        public SerializationMethod SerializationMethod
        {
            get
            {
                return SerializationMethod.Protobuf;
            }
        }

        static ProtobufSerializer()
        {
            // Runs once, before the first use of the type; registering the surrogate on the
            // default model makes every DateTimeOffset member go through DateTimeOffsetSurrogate.
            ProtoBuf.Meta.RuntimeTypeModel.Default
                         .Add(typeof(DateTimeOffset), false)
                         .SetSurrogate(typeof(DateTimeOffsetSurrogate));

            Serializer.PrepareSerializer<DateTimeOffset>();
        }

        public string SerializeToString<T>(T item)
        {
            var b = Serialize<T>(item);
            return Convert.ToBase64String(b);
        }

        public byte[] Serialize<T>(T item)
        {
            using (var ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize<T>(ms, item);
                return ms.ToArray();
            }
        }


        public void Serialize<T>(Stream stream, T item)
        {
            // Output from here cannot be read by Deserialize<T>(byte[]), nor the reverse, because
            // only the stream pair uses the length prefix.
            Serializer.SerializeWithLengthPrefix<T>(stream, item, PrefixStyle.Fixed32BigEndian);
        }

        public object Deserialize(string data, Type t)
        {
            var buffer = Convert.FromBase64String(data);
            return Deserialize(buffer, t);
        }

        public T Deserialize<T>(string data)
        {
            var buffer = Convert.FromBase64String(data);
            return Deserialize<T>(buffer);
        }

        public T Deserialize<T>(byte[] buffer)
        {
            using (var ms = new MemoryStream(buffer))
            {
                ms.Position = 0;
                return ProtoBuf.Serializer.Deserialize<T>(ms);
            }
        }

        public object Deserialize(byte[] buffer, Type t)
        {
            using (var ms = new MemoryStream(buffer))
            {
                ms.Position = 0;
                return ProtoBuf.Serializer.Deserialize(t, ms);
            }
        }

        public T Deserialize<T>(Stream stream)
        {
            return Serializer.DeserializeWithLengthPrefix<T>(stream, PrefixStyle.Fixed32BigEndian);
        }
    }

    /// <summary>
    /// Stores a DateTimeOffset as its round-trip "o" string, which keeps the offset and full tick
    /// precision, and parses it back on read.
    /// </summary>
    [ProtoContract()]
    public class DateTimeOffsetSurrogate
    {
        [ProtoMember(1)]
        public string DateTimeString { get; set; }

        public static implicit operator DateTimeOffsetSurrogate(DateTimeOffset value)
        {
            return new DateTimeOffsetSurrogate
            {
                DateTimeString = value.ToString("o")
            };
        }

        public static implicit operator DateTimeOffset(DateTimeOffsetSurrogate value)
        {
            return DateTimeOffset.Parse(value.DateTimeString);
        }

    }


}
