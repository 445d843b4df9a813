/*
 * Implements IAppConfig over a dictionary supplied by the caller and kept by reference, so writes
 * made here show up in the caller's dictionary. The typed getters parse the stored string with the
 * framework TryParse methods and return null when parsing fails. Proto values go through a new
 * ProtobufSerializer on each call. LoadAsync and Save only return completed true results.
 */
namespace Yummy.App
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using Yummy.Logging;
    using Yummy.Serialisation;
    using Yummy.Types;

    /// <summary>
    /// This class stores a dictionary of settings as a simple and temporary way to
    /// implement the IAppConfig interface. These strings are meant for testing purposes to
    /// support offline debugging.
    /// </summary>
    public class MemoryAppConfig : IAppConfig
    {
        private readonly Dictionary<string, string> data;
        private Dictionary<string, Tuple<object, Type>> observables;
        private readonly ILoggerFacade logger;

        public MemoryAppConfig(Dictionary<string, string> data, ILoggerFacade logger)
        {
            this.data = data;
            this.logger = logger;
        }

        public bool Delete(string key)
        {
            // Returns true whether or not the key was present.
            this.data.Remove(key);
            return true;
        }

        public string Get(string key)
        {
            // Only this getter checks for a missing key. The typed getters index the dictionary
            // directly, so an absent key makes them throw KeyNotFoundException.
            if (!this.data.ContainsKey(key)) return null;
            return this.data[key];
        }

        public bool? GetBoolean(string key)
        {
            // TryParse accepts True or false in any letter case; other text, such as 1, yields
            // null.
            return bool.TryParse(this.data[key], out var b) ? b : (bool?)null;
        }

        public DateTime? GetDateTime(string key)
        {
            return DateTime.TryParse(this.data[key], out var dateTime) ? dateTime : (DateTime?)null;
        }

        public DateTimeOffset? GetDateTimeOffset(string key)
        {
            return DateTimeOffset.TryParse(this.data[key], out var dateTime) ? dateTime : (DateTimeOffset?)null;
        }

        public decimal? GetDecimal(string key)
        {
            return decimal.TryParse(this.data[key], out var d) ? d : (decimal?)null;
        }

        public double? GetDouble(string key)
        {
            return double.TryParse(this.data[key], out var d) ? d : (double?)null;
        }

        public int? GetInt32(string key)
        {
            return int.TryParse(this.data[key], out var i) ? i : (int?)null;
        }

        public long? GetInt64(string key)
        {
            return long.TryParse(this.data[key], out var l) ? l : (long?)null;
        }

        public int[] GetIntArray(string key)
        {
            string v = this.data[key];

            if (v == null)
            {
                return new int[0];
            }

            // Empty parts are dropped, so 3,,7 gives two numbers, 3 and 7. A part that is not an
            // integer makes int.Parse throw FormatException.
            return v
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => int.Parse(part)).ToArray();
        }

        public Color GetColor(string key, Color defaultColor)
        {
            string v = this.data[key];

            // The string is read as a packed ARGB integer, so -65536 gives opaque red. Anything
            // that does not parse returns the default colour.
            return int.TryParse(v, out var i) 
                ? Color.FromArgb(i)
                : defaultColor;
        }

        public T GetProto<T>(string key)
            where T : class
        {
            IYummySerializer ys = new ProtobufSerializer();
            
            if (this.data.TryGetValue(key, out var configString))
            {
                try
                {
                    // Any deserialisation failure is swallowed and reported as null, the same
                    // result as a missing key.
                    return ys.Deserialize<T>(configString);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        public Task<bool> LoadAsync()
        {
            return Task.FromResult(true);
        }

        // Nothing to save: the data lives only in memory.
        public Task<bool> Save() => Task.FromResult(true);

        public bool Set(string key, object value)
        {
            // Stores the value's ToString text, so Set with true saves True, which GetBoolean
            // reads back as true. A null value throws.
            this.data[key] = value.ToString();
            return true;
        }

        public bool SetProto<T>(string key, T value)
            where T : class
        {
            IYummySerializer ys = new ProtobufSerializer();

            try
            {
                // Serialising before the assignment means a failure leaves any earlier value for
                // the key unchanged.
                var proto = ys.SerializeToString(value);
                this.data[key] = proto;
                return true;
            }
            catch (Exception ex)
            {
                this.logger.Error("set proto " + key + " as " + value.GetType().Name);
                this.logger.Error(ex);
                return false;
            }
        }
    }
}
