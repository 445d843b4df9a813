/*
 * Implements ICacheStore by keeping each key as one file in a folder, named after the key with an
 * extension chosen from the serializer's method. Single values are serialized and deserialized as
 * whole byte arrays, while lists are written as consecutive serialized items and read back in
 * batches through Serialisation.Utils.ProcessFile. Writes create the folder first. Reads of a
 * missing file yield default or an empty list, so a key can be read before anything was stored.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Serialisation;

namespace Yummy.App
{
    public class FileCacheStore : ICacheStore
    {
        string folder;
        IYummySerializer serializer;
        public FileCacheStore(string folder, IYummySerializer serializer)
        {
            this.folder = folder;
            this.serializer = serializer;
        }

        void ensurePath()
        {
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        }
        /// <summary>
        /// For key "season1" with a JSON serializer and folder "cache" this gives
        /// "cache/season1.json" with the platform's separator; the key is used as given, so it must
        /// be valid as a file name.
        /// </summary>
        string getFileName(string key)
        {
            return Path.Combine(folder, key + "." + getFileExt(serializer.SerializationMethod));
        }

        /// <summary>
        /// Only Protobuf and JSON map to an extension; any other method throws
        /// NotImplementedException, and every public operation hits this because each one builds a
        /// file name.
        /// </summary>
        static string getFileExt(SerializationMethod method)
        {
            switch (method)
            {
                case SerializationMethod.Protobuf: return "proto";
                case SerializationMethod.JSON: return "json";
            }
            throw new NotImplementedException();
        }
        public async Task<bool> Exists(string key)
        {
            return File.Exists(getFileName(key));
        }

        /// <summary>
        /// Keys are checked one at a time in order; KeysFound is true only when none are missing,
        /// so an empty key list yields true with an empty Missing list.
        /// </summary>
        public async Task<(bool KeysFound, IEnumerable<string> Missing)> Exists(IEnumerable<string> keys)
        {
            var missing = new List<string>();
            foreach (var key in keys)
            {
                bool KeysFound = await Exists(key);
                if (!KeysFound)
                {
                    missing.Add(key);
                }
            }
            return (missing.Count == 0, missing);
        }

        /// <summary>
        /// The type parameter is not used; any exception from the delete, such as a missing folder,
        /// is discarded, so clearing a key that was never stored does nothing.
        /// </summary>
        public async Task ClearAsync<T>(string key)
        {
            try
            {
                File.Delete(getFileName(key));
            }
            catch
            {
            }
        }

        public async Task<T?> GetAsync<T>(string key)
        {
            string fname = getFileName(key);

            if (!File.Exists(fname)) return default(T);

            using var file = File.OpenRead(fname);
            using var ms = new MemoryStream();

            await file.CopyToAsync(ms);
            var bytes = ms.ToArray();

            return serializer.Deserialize<T>(bytes);
        }

        public async Task<IEnumerable<T>> GetManyAsync<T>(string key)
        {
            var list = new List<T>();
            var fname = getFileName(key);
            if (!File.Exists(fname)) return list;

            Func<IEnumerable<T>, Task> batchHandler = (batch) =>
            {
                list.AddRange(batch);
                return Task.CompletedTask;
            };

            var cts = new CancellationTokenSource();
            // Reads with the serializer's own method, so this pairs with SetManyAsync.
            await Serialisation.Utils.ProcessFile<T>(fname, serializer.SerializationMethod, batchHandler, cts.Token);

            return list;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so each call replaces the whole previous
        /// value for the key.
        /// </summary>
        public async Task SetAsync<T>(string key, T value)
        {
            ensurePath();
            var fname = getFileName(key);

            using (var stream = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var data = serializer.Serialize(value);
                await stream.WriteAsync(data, 0, data.Length);
            }
        }

        public async Task SetManyAsync<T>(string key, IEnumerable<T> list)
        {
            ensurePath();
            var fname = getFileName(key);

            using (var mstream = new MemoryStream())
            {
                using (var stream = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    foreach (var item in list)
                    {
                        serializer.Serialize(mstream, item);
                    }

                    // Rewinds the buffer after all items are written so CopyToAsync starts at the
                    // first item; left at the end, nothing would be copied and the file would be
                    // empty.
                    mstream.Position = 0;
                    await mstream.CopyToAsync(stream);
                }

            }
            
        }
    }

}
