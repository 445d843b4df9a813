/*
 * Maps serialization methods to and from content-type strings and hands out one shared instance of
 * each of the three serializers. ProcessFile and ProcessStream read length-prefixed records with
 * the chosen serializer, group them into batches and pass each batch to an async callback. Read
 * errors, cancellation and callback errors come back as a ResultMessage instead of an exception.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.Serialisation
{
    public struct ContentType
    {
        public const string Json = "application/json";
        public const string Protobuf = "application/protobuf";
        public const string SystemTextJson = "application/systemtextjson";

        /// <summary>
        /// A method value not listed here gets a fallback string that GetSerializer(string) does
        /// not recognize, so it maps back to JSON there.
        /// </summary>
        public static string GetFromSerializationMethod(SerializationMethod method)
        {
            if (method == SerializationMethod.JSON)
            {
                return Json;
            }
            else if (method == SerializationMethod.Protobuf)
            {
                return Protobuf;
            }
            else if (method == SerializationMethod.SystemTextJson)
            {
                return SystemTextJson;
            }
            return "pile of crap";
        }
    }

    public class Utils
    {
        /// <summary>
        /// Created on first use by GetSerializer and then shared by all callers, so serializer
        /// instances must not hold per-call state.
        /// </summary>
        static IYummySerializer[]? serializers;

        public static JsonSerializerSettings JsonSettings
        {
            get
            {
                return JsonYummySerializer.JsonSettings;
            }
        }

        static IYummySerializer[] createSerializers()
        {
            var protobufserializer = new ProtobufSerializer();
            var jsonserializer = new JsonYummySerializer();
            var systemJsonserializer = new JsonSystemTextSerializer();
            return [protobufserializer, jsonserializer, systemJsonserializer];
        }

        public static Yummy.Serialisation.IYummySerializer GetSerializer(string contentType)
        {
            // Any content type not listed below, including null, maps to JSON.
            var method = SerializationMethod.JSON;
            if (contentType == "application/protobuf")
            {
                method = SerializationMethod.Protobuf;
            }
            else if (contentType == "application/json")
            {
                method = SerializationMethod.JSON;
            }
            else if (contentType == "application/systemtextjson")
            {
                method = SerializationMethod.SystemTextJson;
            }

            return GetSerializer(method);
        }

        public static Yummy.Serialisation.IYummySerializer GetSerializer(SerializationMethod method)
        {
            if (serializers == null)
            {
                serializers = createSerializers();
            }
            // Throws only for a method value that none of the three instances reports.
            var item = serializers.FirstOrDefault(a => a.SerializationMethod == method);
            if (item == null)
            {
                throw new Exception(string.Format("Serializer not found: {0}"
                    , Enum.GetName(typeof(SerializationMethod), method)));
            }

            return item;
        }

        public static async Task<ResultMessage> ProcessFile<T>(string path, SerializationMethod method
                                                            , Func<IEnumerable<T>,
                                                                Task> processor, CancellationToken token, IProgress<double>? progress = null, int batchSize = 10)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return await Yummy.Serialisation.Utils.ProcessStream<T>(stream, method, processor, token, progress, batchSize);
            }
        }

        public static async Task<ResultMessage> ProcessStream<T>(Stream stream, SerializationMethod method
                                                            , Func<IEnumerable<T>
                                                            , Task> processor, CancellationToken token, IProgress<double>? progress = null, int batchSize = 10)
        {
            var sz = GetSerializer(method);
            // A one-based record counter used in error messages; it advances even for records that
            // failed to read.
            int itemCount = 1;
            string message = "OK";
            try
            {
                // The same list is cleared and reused after each callback returns, so a processor
                // that keeps the enumerable must copy it first.
                var batch = new List<T>();
                while (stream.Position < stream.Length - 1)
                {
                    token.ThrowIfCancellationRequested();
                    var itemPos = stream.Position;

                    try
                    {
                        // Only protobuf implements stream reads; with the JSON serializers every
                        // call throws and the first record is reported as failed.
                        var item = sz.Deserialize<T>(stream);
                        batch.Add(item);
                    }
                    catch (Exception)
                    {
                        // Only the last read error is kept in message. Any error makes the final
                        // result Fail, though later records are still read and processed.
                        message = string.Format("sz error for {0} item {1} position {2}"
                        , typeof(T).Name
                        , itemCount, itemPos);
                        // A read that consumed nothing cannot make progress, so reading stops.
                        if (stream.Position == itemPos)
                        {
                            break;
                        }
                    }
                    // With batchSize 10 and 25 records, the processor gets 10, 10 and then 5
                    // items. A batchSize of zero or less never matches, so every record goes in
                    // the final call.
                    if (batch.Count == batchSize)
                    {
                        await processor(batch);
                        batch.Clear();
                    }
                    itemCount++;
                }

                // Always called, even with an empty list when the record count is a multiple of
                // batchSize.
                await processor(batch);
            }
            catch (Exception ex)
            {
                // Cancellation arrives here as an OperationCanceledException and, like any
                // processor error, is returned as a failed result rather than thrown.
                return ResultMessage.Fail(ex.Message);
            }


            if (message == "OK")
            {
                return ResultMessage.Succeed(message);
            }

            return ResultMessage.Fail(message);
        }
    }
}
