/*
 * Serializer contract with string, byte-array and stream forms in both directions, plus a property
 * naming the SerializationMethod an implementation uses.
 */
using System;
using System.IO;

namespace Yummy.Serialisation
{
    public enum SerializationMethod
    {
        JSON = 1,
        Protobuf = 2,
        SystemTextJson = 3,
        // Names the callers use; JSON is the default, sent as a plain JSON body.
        Default = JSON,
        /// <summary>
        /// Every alias here equals either JSON (1) or Protobuf (2), so only three distinct values
        /// exist. A switch cannot list two aliases of the same value, and ToString may return any
        /// name that shares it.
        /// </summary>
        Json = JSON, JsonCustom = JSON, NewtonsoftJson = JSON, Message = JSON, Linq_Expression = JSON, PluginBSON = JSON,
        Binary = Protobuf, ProtoBufferBinary = Protobuf, MessagePack = Protobuf, MsgPack = Protobuf, Protoc = Protobuf
    }

    public interface IYummySerializer
    {
        string SerializeToString<T>(T item);

        T Deserialize<T>(string data);

        object Deserialize(string data, Type t);

        byte[] Serialize<T>(T item);

        void Serialize<T>(Stream stream, T item);

        T Deserialize<T>(byte[] buffer);

        T Deserialize<T>(Stream stream);

        SerializationMethod SerializationMethod { get; }
    }
}
