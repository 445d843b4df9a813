/*
 * Turns arbitrary objects into rows that hold their JSON text, a type name and an optional Guid or
 * int key, and Rehydrate turns a row back into an object. Every factory serialises with the same
 * shared Newtonsoft settings that Rehydrate deserialises with, so a stored object reads back when
 * the matching type is given.
 */
using System;
using System.Collections.Generic;
using Yummy.Central;

namespace GalviVan.DataStore
{
    public class SqliteLocalRecord
    {
        /// <summary>
        /// None of these factories set this value, so new records carry 0.
        /// </summary>
        public int Id { get; set; }
        public string RecordType { get; set; }
        public Guid? RecordGuid { get; set; }
        public int? RecordId { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Keys the record by both the pallet's Guid and its CentralNumber, and records the
        /// pallet's runtime type name.
        /// </summary>
        public static SqliteLocalRecord FromPallet(Yummy.Packing.Pallet p)
        {
            var val = Newtonsoft.Json.JsonConvert.SerializeObject(p, Yummy.Serialisation.Utils.JsonSettings);
            return new SqliteLocalRecord { RecordGuid = p.PalletGuid, RecordId = p.CentralNumber, RecordType = p.GetType().FullName, Data = val };
        }


        /// <summary>
        /// Builds the whole list eagerly, so the source and the selector run once per item during
        /// this call. RecordType comes from typeof(T), the static element type: for a sequence
        /// typed as a base class, every item records the base class name. The From overloads
        /// instead use each object's runtime type.
        /// </summary>
        public static IEnumerable<SqliteLocalRecord> FromMany<T>(IEnumerable<T> os, Func<T, Guid> guidSelector)
        {
            var result = new List<SqliteLocalRecord>();

            foreach (var o in os)
            {
                var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
                var rec = new SqliteLocalRecord { RecordGuid = guidSelector(o), RecordId = null, RecordType = typeof(T).FullName, Data = val };
                result.Add(rec);
            }

            return result;
        }

        public static IEnumerable<SqliteLocalRecord> FromMany<T>(IEnumerable<T> os, Func<T, int> idSelector)
        {
            var result = new List<SqliteLocalRecord>();

            foreach (var o in os)
            {
                var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
                var rec = new SqliteLocalRecord { RecordGuid = null, RecordId = idSelector(o), RecordType = typeof(T).FullName, Data = val };
                result.Add(rec);
            }

            return result;
        }

        public static IEnumerable<SqliteLocalRecord> FromMany<T>(IEnumerable<T> os, Func<T, Guid?> guidSelector, Func<T, int?> intSelector)
        {
            var result = new List<SqliteLocalRecord>();

            foreach (var o in os)
            {
                var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
                var rec = new SqliteLocalRecord { RecordGuid = guidSelector(o), RecordId = intSelector(o), RecordType = typeof(T).FullName, Data = val };
                result.Add(rec);
            }

            return result;
        }


        /// <summary>
        /// A null object serialises without error but then throws from GetType.
        /// </summary>
        public static SqliteLocalRecord From<T>(T o)
        {
            var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
            return new SqliteLocalRecord { RecordGuid = null, RecordId = null, RecordType = o.GetType().FullName, Data = val };
        }
        public static SqliteLocalRecord From<T>(T o, Guid primaryKey)
        {
            var gKey = new Guid?(primaryKey);
            int? key = null;

            var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
            return new SqliteLocalRecord { RecordGuid = gKey, RecordId = key, RecordType = o.GetType().FullName, Data = val };
        }
        public static SqliteLocalRecord From<T>(T o, int primaryKey)
        {
            Guid? gKey = null;
            var key = new int?(primaryKey);

            var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
            return new SqliteLocalRecord { RecordGuid = gKey, RecordId = key, RecordType = o.GetType().FullName, Data = val };
        }

        public static SqliteLocalRecord From<T>(T o, Guid? pkGuid, int? pkInt)
        {
            Guid? gKey = pkGuid;
            int? key = pkInt;

            var val = Newtonsoft.Json.JsonConvert.SerializeObject(o, Yummy.Serialisation.Utils.JsonSettings);
            return new SqliteLocalRecord { RecordGuid = gKey, RecordId = key, RecordType = o.GetType().FullName, Data = val };
        }


        /// <summary>
        /// RecordType is not consulted: the caller's T decides the target type, and Data that
        /// cannot be mapped to T throws from Newtonsoft.
        /// </summary>
        public static T Rehydrate<T>(SqliteLocalRecord record)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(record.Data, Yummy.Serialisation.Utils.JsonSettings);
        }
    }
}
