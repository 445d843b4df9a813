/*
 * Flattens objects into string-keyed dictionaries by reflecting over their public properties,
 * ready for the reporting service. ToDic recurses into collections of reference-type items. The
 * two CSV helpers turn a typed sequence into a "rows" entry, formatting dates as text and
 * replacing commas in strings with spaces. The methods share no state, and each call builds a
 * fresh dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Yummy.Reporter;

public static class DicTool
{
    public static IDictionary<string, object> ToDic<T>(T obj)
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        // Uses the runtime type of obj, so obj must not be null, and properties declared on a
        // subclass are included.
        PropertyInfo[] properties = obj.GetType().GetProperties();
        foreach (var pty in properties)
        {
            object cellvalue = pty.GetValue(obj, null);
            // Covariance makes this match only sequences of reference types, such as List<string>
            // or arrays of classes; a List<int> or a plain string is stored as the value itself.
            if (cellvalue is IEnumerable<object> items)
            {
                List<object> objs = new List<object>();
                foreach (var d in items)
                {
                    // Null, string and value-type items are kept as they are; any other item
                    // becomes its own nested dictionary under the same rules.
                    if (d == null || d is string || d.GetType().IsValueType)
                        objs.Add(d);
                    else
                        objs.Add(DicTool.ToDic(d));
                }

                dic.Add(pty.Name, objs);
            }
            else
            {
                dic.Add(pty.Name, cellvalue);
            }
        }

        return dic;
    }

    public static IDictionary<string, object> ToTemplatedCsvData<T>(this IEnumerable<T> records)
    {
        // Properties come from T, not from the runtime type, so members found only on subclasses
        // are left out.
        PropertyInfo[] properties = typeof(T).GetProperties();
        // Read once before the loop, so every row gets the same filedate and reference.
        DateTime pdate = DateTime.Today;

        Dictionary<string, object> dic = new Dictionary<string, object>();
        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        foreach (T rec in records)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            foreach (PropertyInfo pty in properties)
            {
                object cellvalue = pty.GetValue(rec, null);
                if (cellvalue is DateTime)
                {
                    DateTime val = (DateTime)cellvalue;
                    row.Add(pty.Name, val.ToString("dd/MM/yyyy"));
                }
                else if (cellvalue is string s)
                {
                    row.Add(pty.Name, s.Replace(',', ' '));
                }
                else
                {
                    row.Add(pty.Name, cellvalue);
                }
            }

            // If T already has a property named filedate or reference, this Add throws, since
            // Dictionary.Add rejects duplicate keys.
            row.Add("filedate", pdate.ToString("dd/MM/yyyy"));
            row.Add("reference", pdate.ToString("ddMMyyyy"));
            rows.Add(row);
        }

        dic["rows"] = rows;
        return dic;
    }

    public static IDictionary<string, object> ToCsvData<T>(IEnumerable<T> records)
    {
        PropertyInfo[] properties = typeof(T).GetProperties();
        Dictionary<string, object> dic = new Dictionary<string, object>();
        // The first row holds the property names as column headers, in the order GetProperties
        // returns them.
        List<object> headers = new List<object>();
        foreach (var pty in properties)
        {
            headers.Add(pty.Name);
        }

        List<object> rows = new List<object>();
        rows.Add(headers);
        foreach (T rec in records)
        {
            List<object> row = new List<object>();
            foreach (PropertyInfo pty in properties)
            {
                object cellvalue = pty.GetValue(rec, null);
                if (cellvalue is DateTime)
                {
                    DateTime val = (DateTime)cellvalue;
                    // A DateTime is written as a date only when its property name ends with Date
                    // or its time is exactly midnight; for example, a StartTime at midnight prints
                    // dd/MM/yyyy, while one at 14:30 falls through to the date-and-time format
                    // below.
                    if (pty.Name.EndsWith("Date") || val == val.Date)
                    {
                        row.Add(val.ToString("dd/MM/yyyy"));
                        continue;
                    }
                }

                if (cellvalue is DateTime)
                {
                    DateTime val = (DateTime)cellvalue;
                    row.Add(val.ToString("dd/MM/yyyy HH:mm:ss"));
                }
                else if (cellvalue is string s)
                {
                    row.Add(s.Replace(',', ' '));
                }
                else
                {
                    // Null and other values are added unchanged.
                    row.Add(cellvalue);
                }
            }

            rows.Add(row);
        }

        dic["rows"] = rows;
        return dic;
    }
}
