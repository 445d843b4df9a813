/*
 * Keeps string key/value settings in memory, backed by the JSON file "name.json" in a storage
 * folder. LoadAsync reads the file into a working dictionary and a snapshot of what is on disk.
 * The typed getters parse the stored strings. Set changes only the working copy and notifies any
 * subscribers for that key. Save writes only when the working copy differs from the snapshot, and
 * it refuses to write if the file could not be read. Getters and Set force a load, waiting up to
 * 500 ms, if LoadAsync has not been run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Yummy.Logging;
using Newtonsoft.Json;
using Yummy.App;

namespace GalviVan.App
{
    public class LocalConfig : IAppConfig
    {
        /// <summary>
        /// These are key-name constants for callers; none of this class's own methods refer to
        /// them.
        /// </summary>
        public const string UserConfigFile = "userConfig";
        public const string UsernameKey = "username";
        public const string TokenKey = "token";
        public const string RememberMeKey = "rememberMe";
        public const string PasswordKey = "password";
        public const string BadInternetKey = "badInternet";
        public const string ConnectionsKey = "ConnectionsKey";
        public const string OrgCodeKey = "OrgCodeKey";
        public const string OrgDisplayNameKey = "OrgDisplayNameKey";
        public const string OrgStartMonthKey = "OrgStartMonthKey";
        public const string VisibleScreensKey = "VisibleScreensKey";
        public const string PalletMasterKey = "palletmaster";
        public const string StationNameKey = "StationNameKey";
        public const string DivisionFilterKey = "DivisionFilterKey";
        public const string PackLocationFilterKey = "PackLocationFilterKey";
        private readonly string storageFolder;
        private readonly string fileName;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// dic is the working copy that Set and Delete change, and dicOnFile is the last known file
        /// content that Save compares against.
        /// </summary>
        private Dictionary<string, string> dic;
        private Dictionary<string, string> dicOnFile;
        private bool loaded;
        /// <summary>
        /// Set when opening or reading the file threw. Save then returns false instead of
        /// overwriting the file with the empty dictionary that Read fell back to.
        /// </summary>
        private bool unreadable;
        /// <summary>
        /// Maps a key to its boxed Subject&lt;T&gt; and to T, so that Set can call OnNext by
        /// reflection without knowing T at compile time.
        /// </summary>
        private Dictionary<string, Tuple<object, Type>> observables;
        private AsyncLock mutex = new AsyncLock();

        public LocalConfig(string storageFolder, string name, ILoggerFacade logger)
        {
            fileName = name + ".json";
            this.storageFolder = storageFolder;
            this.logger = logger;
        }

        /// <summary>
        /// Any unsaved in-memory changes are discarded. The method returns true even when the file
        /// is missing or unparsable, because those cases load as an empty dictionary.
        /// </summary>
        public async Task<bool> LoadAsync()
        {
            dic = await Read();
            dicOnFile = CopyDic(dic);
            loaded = true;
            return true;
        }

        /// <summary>
        /// This does not force a load, so LoadAsync must have run first. It notifies no
        /// subscribers, and the removal reaches disk only on Save.
        /// </summary>
        public bool Delete(string key)
        {
            return dic.Remove(key);
        }

        public async Task<Dictionary<string, string>> Read()
        {
            var folder = new DirectoryInfo(storageFolder);
            var file = new FileInfo(Path.Combine(folder.FullName, fileName));
            // A missing folder or file is treated as an empty config and is not flagged as
            // unreadable.
            if (!folder.Exists || !file.Exists)
            {
                return new Dictionary<string, string>();
            }
            var text = string.Empty;
            try
            {
                // FileShare.ReadWrite lets the read succeed while another handle has the file open
                // for writing.
                using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        text = await reader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn("LocalConfig.Read problem");
                logger.Error(ex);
                unreadable = true;
            }

            if (text != "")
            {
                try
                {
                    // A deserialise failure returns an empty dictionary without setting
                    // unreadable, so a later Save may replace the bad file. JSON "null" yields
                    // null, which becomes an empty dictionary.
                    var dicOnFile = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
                    return dicOnFile ?? new Dictionary<string, string>();
                }
                catch (Exception ex)
                {
                    logger.Warn("LocalConfig.Read deserialise problem");
                    logger.Error(ex);
                }

            }

            return new Dictionary<string, string>();
        }
        public async Task<bool> Write(Dictionary<string, string> config)
        {
            var folder = new DirectoryInfo(storageFolder);
            var file = new FileInfo(Path.Combine(folder.FullName, fileName));
            if (!folder.Exists)
            {
                folder.Create();
            }
            // The dictionary is serialised before the lock is taken; the mutex only serialises
            // file access between Write calls on this instance.
            var text = JsonConvert.SerializeObject(config);
            try
            {
                using (await mutex.LockAsync())
                {
                    // OpenOrCreate keeps the existing bytes instead of truncating the file.
                    using (var stream = new FileStream(file.FullName, FileMode.OpenOrCreate, FileAccess.Write,
                        FileShare.Read))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            await writer.WriteAsync(text);
                            stream.SetLength(stream.Position);
                        }
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn("LocalConfig.Write problem");
                logger.Error(ex);
                // Errors are logged and turned into false; nothing is thrown to the caller.
                return false;
            }
        }

        private void enforceLoaded()
        {
            if (!loaded)
            {
                // Blocks the calling thread for up to 500 ms. If loading has not finished by then,
                // it throws, and the caller must await LoadAsync.
                if (!LoadAsync().Wait(500))
                    throw new InvalidOperationException("load problem. Run LoadAsync first.");
            }

        }

        /// <summary>
        /// Returns the raw stored string, or null when the key is absent.
        /// </summary>
        public string? Get(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            return val;
        }

        /// <summary>
        /// Every typed getter returns null both for a missing key and for a value that fails to
        /// parse, so callers cannot tell the two apart. Set(key, true) stores "True", which
        /// bool.TryParse reads back.
        /// </summary>
        public bool? GetBoolean(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!bool.TryParse(val, out bool ret))
            {
                return null;
            }

            return ret;
        }

        public int? GetInt32(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!int.TryParse(val, out int ret))
            {
                return null;
            }

            return ret;
        }

        public long? GetInt64(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!long.TryParse(val, out long ret))
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// The TryParse overloads used for double, decimal and the date types follow the current
        /// culture, and so does the ToString that Set uses to store values.
        /// </summary>
        public double? GetDouble(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!double.TryParse(val, out double ret))
            {
                return null;
            }

            return ret;
        }

        public decimal? GetDecimal(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!decimal.TryParse(val, out decimal ret))
            {
                return null;
            }

            return ret;
        }

        public DateTime? GetDateTime(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!DateTime.TryParse(val, out DateTime ret))
            {
                return null;
            }

            return ret;
        }

        public DateTimeOffset? GetDateTimeOffset(string key)
        {
            enforceLoaded();
            if (!dic.TryGetValue(key, out string val))
            {
                return null;
            }

            if (!DateTimeOffset.TryParse(val, out DateTimeOffset ret))
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// A null value removes the key, and any other value is stored through ToString. Only
        /// memory changes until Save is called, and the result is always true.
        /// </summary>
        public bool Set(string key, object value)
        {
            enforceLoaded();
            var prevValue = dic.ContainsKey(key) ? dic[key] : null;
            if (value == null)
            {
                dic.Remove(key);
            }
            else
            {
                dic[key] = value.ToString();
            }

            try
            {
                var sub = observables != null && observables.TryGetValue(key, out var entry) ? entry : null;
                if (sub != null)
                {
                    // Changes are detected on the string forms. Setting 5 when "5" is already
                    // stored emits nothing, and setting null on an existing key emits null.
                    if (prevValue != value?.ToString())
                    {
                        // OnNext receives the original object rather than its string. A runtime
                        // type that does not fit the subject's T makes Invoke throw, which is
                        // logged below and not rethrown.
                        var subject = typeof(Subject<>)
                            .MakeGenericType(sub.Item2)
                            .GetMethod("OnNext")
                            .Invoke(sub.Item1, new object[] { value });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn("LocalConfig.Set observable problem");
                logger.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// The snapshot is refreshed only after a successful write, so a failed write is tried
        /// again on the next Save.
        /// </summary>
        public async Task<bool> Save()
        {
            if (unreadable)
            {
                return false;
            }
            if (EqualDics(dic, dicOnFile))
            {
                return true;
            }

            var success = await Write(dic);
            if (success)
            {
                dicOnFile = CopyDic(dic);
            }

            return success;
        }
        /// <summary>
        /// Copies into a separate dictionary, so later Set or Delete calls on dic do not alter the
        /// snapshot.
        /// </summary>
        static Dictionary<string, string> CopyDic(Dictionary<string, string> dic)
        {
            var ret = new Dictionary<string, string>();
            foreach (var kvp in dic)
            {
                ret.Add(kvp.Key, kvp.Value);
            }
            return ret;
        }
        /// <summary>
        /// Checks each direction in turn, so an extra key on either side makes the result false.
        /// Values are compared by ordinal string equality.
        /// </summary>
        static bool EqualDics(Dictionary<string, string> dic1, Dictionary<string, string> dic2)
        {
            foreach (var kvp in dic1)
            {
                if (!dic2.ContainsKey(kvp.Key))
                {
                    return false;
                }
                else
                {
                    if (dic2[kvp.Key] != kvp.Value)
                    {
                        return false;
                    }
                }
            }

            foreach (var kvp in dic2)
            {
                if (!dic1.ContainsKey(kvp.Key))
                {
                    return false;
                }
                else
                {
                    if (dic1[kvp.Key] != kvp.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// One subject exists per key, and the T of the first subscription fixes its type. Values
        /// arrive only from Set, never from LoadAsync. Disposing the returned handle removes just
        /// that subscriber.
        /// </summary>
        public IDisposable Subscribe<T>(string key, Action<T> onNext)
        {
            observables ??= new Dictionary<string, Tuple<object, Type>>();
            if (!observables.ContainsKey(key))
            {
                observables[key] = new Tuple<object, Type>(new Subject<T>(), typeof(T));
            }

            return (observables[key].Item1 as Subject<T>).Subscribe(onNext);
        }
    }
}
