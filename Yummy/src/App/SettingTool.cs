/*
 * Reads typed settings from a string dictionary supplied by the caller. Writes become string (key,
 * value) pairs that are queued and sent through IMessageStream as one saved-settings event. Reads
 * come only from that dictionary, which the save methods never change. Pause and Unpause bracket
 * batches: while paused, writes are queued but not sent, and Unpause flushes them together.
 * LoadProperties fills an object's properties by reflection, picking a getter from each property's
 * type, with recording and sending switched off while it runs.
 */
using System.Drawing;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.App;

public class SettingTool
{
    private readonly ILoggerFacade logger;
    private readonly IMessageStream mediator;
    /// <summary>
    /// Holds the caller's dictionary itself, not a copy, so entries the caller adds later are
    /// visible to the getters.
    /// </summary>
    private readonly Dictionary<string, string> dic;
    /// <summary>
    /// Pending writes in call order; saving one key twice queues both pairs.
    /// </summary>
    private readonly List<(string, string)> unsaved;
    private bool pauseSave;
    /// <summary>
    /// Starts false, so writes made before Unpause or LoadProperties first sets it are not queued
    /// at all.
    /// </summary>
    private bool recordChanges;
    private readonly bool local;

    public SettingTool(ILoggerFacade logger, IMessageStream mediator, Dictionary<string, string> dic, bool local = false)
    {
        this.logger = logger;
        this.mediator = mediator;
        this.dic = dic;
        this.local = local;
        unsaved = new List<(string, string)>();
    }

    /// <summary>
    /// Passing false also stops queuing, so writes made during the pause are dropped rather than
    /// sent later.
    /// </summary>
    public void Pause(bool recordChanges = true)
    {
        pauseSave = true;
        this.recordChanges = recordChanges;
    }

    /// <summary>
    /// Flushes while pauseSave is still true, then turns on both sending and recording, whatever
    /// flag Pause was given.
    /// </summary>
    public async Task Unpause()
    {
        await FlushChanges();
        pauseSave = false;
        recordChanges = true;
    }

    /// <summary>
    /// The event gets a copy of the queue, so the Clear afterwards does not empty the list it
    /// carries; if SendAsync throws, Clear is skipped and the same pairs go out on the next flush.
    /// </summary>
    public async Task FlushChanges()
    {
        if (unsaved.Count > 0)
        {
            if (local)
            {
                var ev = new LocalSettingsSavedEvent(Guid.NewGuid(), unsaved.ToList());
                await mediator.SendAsync(ev);
            }
            else
            {
                var ev = new SettingsSavedEvent(Guid.NewGuid(), unsaved.ToList(), DateTime.Today);
                await mediator.SendAsync(ev);
            }

            unsaved.Clear();
        }
    }

    /// <summary>
    /// Being async void, it cannot be awaited and its callers cannot catch a failing send; when not
    /// paused, each recorded write is flushed at once as its own event.
    /// </summary>
    public async void SaveSetting(string key, string value)
    {
        if (recordChanges)
        {
            unsaved.Add((key, value));
        }

        if (!pauseSave)
        {
            await FlushChanges();
        }
    }

    /// <summary>
    /// Stored as the signed ARGB integer, so Color.Red becomes "-65536"; GetColor turns it back
    /// into a Color.
    /// </summary>
    public async void SaveSetting(string key, Color value)
    {
        var sValue = value.ToArgb().ToString();
        SaveSetting(key, sValue);
    }

    public async void SaveSetting(string key, int[] value)
    {
        var sValue = string.Join(",", value);
        SaveSetting(key, sValue);
    }

    /// <summary>
    /// Items are joined with commas, so a comma inside an item splits it on read, and
    /// GetStringArray drops empty items: ["a", "", "b"] is stored as "a,,b" and read back as ["a",
    /// "b"].
    /// </summary>
    public async void SaveSetting(string key, string[] value)
    {
        var sValue = string.Join(",", value);
        SaveSetting(key, sValue);
    }

    /// <summary>
    /// Interpolation formats with the current culture and GetDateTime parses with it too, so a
    /// value written under one culture may not parse under another.
    /// </summary>
    public async void SaveSetting(string key, DateTime value)
    {
        SaveSetting(key, $"{value}");
    }

    /// <summary>
    /// Writes "1" or "0" to match GetBoolean, which treats only "1" as true.
    /// </summary>
    public async void SaveSetting(string key, bool value)
    {
        var sValue = value ? "1" : "0";
        SaveSetting(key, sValue);
    }

    /// <summary>
    /// Uses ToString through interpolation; a null value is stored as an empty string.
    /// </summary>
    public async void SaveSetting(string key, object value)
    {
        SaveSetting(key, $"{value}");
    }

    /// <summary>
    /// For a class-typed argument that matches no other overload exactly, this generic overload
    /// wins over object, so the value is protobuf-encoded; if encoding fails, the pair is queued
    /// with a null value.
    /// </summary>
    public async void SaveSetting<T>(string key, T value)
        where T : class
    {
        var sValue = ToProtoString(key, value);
        SaveSetting(key, sValue);
    }

    /// <summary>
    /// Creates a new serializer on each call; an exception is logged with the key and type name and
    /// returned as null.
    /// </summary>
    public string? ToProtoString<T>(string key, T value)
        where T : class
    {
        IYummySerializer serializer = new ProtobufSerializer();
        try
        {
            return serializer.SerializeToString(value);
        }
        catch (Exception ex)
        {
            logger.Error($"set proto {key} as {value.GetType().Name}");
            logger.Error(ex);
            return null;
        }
    }

    public string? Get(string key)
    {
        if (!dic.TryGetValue(key, out string? val))
        {
            return null;
        }

        return val;
    }

    /// <summary>
    /// Any stored value other than "1" reads as false, so "true" gives false; null means the key is
    /// absent.
    /// </summary>
    public bool? GetBoolean(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (val == "1")
        {
            return true;
        }

        return false;
    }

    public int? GetInt32(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (int.TryParse(val, out var i))
        {
            return i;
        }

        return null;
    }

    public long? GetInt64(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (long.TryParse(val, out var i))
        {
            return i;
        }

        return null;
    }

    /// <summary>
    /// Parsing here, as in GetDecimal and GetDateTime, follows the current culture, so a number
    /// written with one decimal separator may read differently under another culture.
    /// </summary>
    public double? GetDouble(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (double.TryParse(val, out var i))
        {
            return i;
        }

        return null;
    }

    public decimal? GetDecimal(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (decimal.TryParse(val, out var i))
        {
            return i;
        }

        return null;
    }


    public DateTime? GetDateTime(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        if (DateTime.TryParse(val, out var i))
        {
            return i;
        }

        return null;
    }

    /// <summary>
    /// Empty entries are skipped, so "1,,2" gives [1, 2]; unlike the other getters, a non-numeric
    /// entry makes int.Parse throw instead of returning null.
    /// </summary>
    public int[]? GetIntArray(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        return val.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(a => int.Parse(a)).ToArray();
    }

    public string[]? GetStringArray(string key)
    {
        if (!dic.TryGetValue(key, out var val))
        {
            return null;
        }

        return val.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
    }

    public Color GetColor(string key, Color defaultColor)
    {
        if (!dic.TryGetValue(key, out var sValue))
        {
            return defaultColor;
        }

        if (int.TryParse(sValue, out var iValue))
        {
            return Color.FromArgb(iValue);
        }

        return defaultColor;
    }

    /// <summary>
    /// Any deserialization failure returns null, which cannot be told apart from a missing key.
    /// </summary>
    public T? GetProto<T>(string key)
        where T : class
    {
        IYummySerializer serializer = new ProtobufSerializer();
        if (dic.TryGetValue(key, out var val))
        {
            try
            {
                return serializer.Deserialize<T>(val);
            }
            catch (Exception)
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Deserializes to a type known only at run time; LoadProperties uses it for property types
    /// with no dedicated getter.
    /// </summary>
    public object? GetObject(string key, Type t)
    {
        IYummySerializer serializer = new ProtobufSerializer();
        if (dic.TryGetValue(key, out var val))
        {
            try
            {
                return serializer.Deserialize(val, t);
            }
            catch (Exception)
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Collects every key that starts with info.Key, including info.Key itself; each k comes from
    /// the dictionary, so the default applies only where the stored value is null.
    /// </summary>
    public Dictionary<string, string> GetPrefixedDicString(AppSettingInfo info)
    {
        var keys = dic.Keys.Where(a => a.StartsWith(info.Key));
        var dict = new Dictionary<string, string>();
        var defaultValue = info.DefaultValue as string;
        foreach (var k in keys)
        {
            dict.Add(k, Get(k) ?? defaultValue);
        }

        return dict;
    }

    public Dictionary<string, bool> GetPrefixedDicBool(AppSettingInfo info)
    {
        var keys = dic.Keys.Where(a => a.StartsWith(info.Key));
        var dict = new Dictionary<string, bool>();
        var defaultValue = info.DefaultValue as bool?;
        foreach (var k in keys)
        {
            dict.Add(k, GetBoolean(k) ?? defaultValue ?? false);
        }

        return dict;
    }

    /// <summary>
    /// The default must be a boxed decimal: a boxed int 5 fails the decimal? cast, so the fallback
    /// becomes zero; unparseable values also take that default.
    /// </summary>
    public Dictionary<string, decimal> GetPrefixedDicDecimal(AppSettingInfo info)
    {
        var keys = dic.Keys.Where(a => a.StartsWith(info.Key));
        var dict = new Dictionary<string, decimal>();
        var defaultValue = (info.DefaultValue as decimal?) ?? decimal.Zero;
        foreach (var k in keys)
        {
            dict.Add(k, GetDecimal(k) ?? defaultValue);
        }

        return dict;
    }

    public Dictionary<string, int> GetPrefixedDicInt(AppSettingInfo info)
    {
        var keys = dic.Keys.Where(a => a.StartsWith(info.Key));
        var dict = new Dictionary<string, int>();
        var defaultValue = (info.DefaultValue as int?) ?? 0;
        foreach (var k in keys)
        {
            dict.Add(k, GetInt32(k) ?? defaultValue);
        }

        return dict;
    }

    private static Dictionary<string, string> CopyDic(Dictionary<string, string> dic)
    {
        Dictionary<string, string> clone = new Dictionary<string, string>();
        foreach (var kvp in dic)
        {
            clone.Add(kvp.Key, kvp.Value);
        }

        return clone;
    }

    /// <summary>
    /// Checks both directions, so a key present on only one side makes the dictionaries unequal.
    /// </summary>
    private static bool EqualDics(Dictionary<string, string> dic1, Dictionary<string, string> dic2)
    {
        foreach (var e in dic1)
        {
            if (!dic2.ContainsKey(e.Key))
            {
                return false;
            }

            if (dic2[e.Key] != e.Value)
            {
                return false;
            }
        }

        foreach (var e in dic2)
        {
            if (!dic1.ContainsKey(e.Key))
            {
                return false;
            }

            if (dic1[e.Key] != e.Value)
            {
                return false;
            }
        }


        return true;
    }

    /// <summary>
    /// Each info.Key must match a public property name of subject exactly, since GetProperty is
    /// case-sensitive; unmatched keys are skipped. The flags are set directly and end up unpaused
    /// and recording, not restored to their earlier values; an exception part-way leaves them
    /// paused.
    /// </summary>
    public static void LoadProperties(object subject, IEnumerable<AppSettingInfo> settingInfos, SettingTool s)
    {
        s.pauseSave = true;
        s.recordChanges = false;
        foreach (var info in settingInfos)
        {
            var prop = subject.GetType().GetProperty(info.Key);
            if (prop == null)
            {
                continue;
            }

            Type primType = prop.PropertyType;
            object? val;
            var isPrefixedDic = false;
            // Nullable types are unwrapped so that, for example, an int? property uses GetInt32.
            if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                primType = prop.PropertyType.GetGenericArguments()[0];
            }
            else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>) && (info.IsPrefix))
            {
                // For a dictionary setting marked IsPrefix, the dictionary's value type picks the
                // getter; its key type is not checked.
                primType = prop.PropertyType.GetGenericArguments()[1];
                isPrefixedDic = true;
            }

            // Dictionary value types other than string, int, bool and decimal set the property to
            // null, and DefaultValue is not applied on this path.
            if (isPrefixedDic)
            {
                switch (primType?.FullName)
                {
                    case var t when t == typeof(string).FullName:
                        val = s.GetPrefixedDicString(info);
                        break;

                    case var t when t == typeof(int).FullName:
                        val = s.GetPrefixedDicInt(info);
                        break;

                    case var t when t == typeof(bool).FullName:
                        val = s.GetPrefixedDicBool(info);
                        break;

                    case var t when t == typeof(decimal).FullName:
                        val = s.GetPrefixedDicDecimal(info);
                        break;

                    default:
                        val = null;
                        break;
                }

                prop.SetValue(subject, val);
            }
            else
            {
                // Types without a dedicated getter fall through to protobuf deserialization of the
                // stored string.
                val = primType?.FullName switch
                {
                    var t when t == typeof(string).FullName => s.Get(info.Key),
                    var t when t == typeof(int).FullName => s.GetInt32(info.Key),
                    var t when t == typeof(long).FullName => s.GetInt64(info.Key),
                    var t when t == typeof(DateTime).FullName => s.GetDateTime(info.Key),
                    var t when t == typeof(bool).FullName => s.GetBoolean(info.Key),
                    var t when t == typeof(decimal).FullName => s.GetDecimal(info.Key),
                    var t when t == typeof(double).FullName => s.GetDouble(info.Key),
                    var t when t == typeof(int[]).FullName => s.GetIntArray(info.Key),
                    var t when t == typeof(string[]).FullName => s.GetStringArray(info.Key),
                    _ => s.GetObject(info.Key, primType),
                };
                // DefaultValue replaces only a null result, so a stored empty string stays empty,
                // while an unparseable number takes the default.
                prop.SetValue(subject, val ?? info.DefaultValue);
            }
        }

        // Pairs queued before the call stay in the list and go out with the next flush.
        s.pauseSave = false;
        s.recordChanges = true;
    }
}
