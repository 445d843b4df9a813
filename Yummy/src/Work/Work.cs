/*
 * Holds tag number data grouped by region, with a lookup from tag number to employee. Also holds a
 * plain tag DTO and a helper that parses comma-separated ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;

namespace Yummy.Work
{
    public class TagNumberRegion
    {
        Dictionary<int, int> tagEmployeeMap;

        public TagNumberRegion(string region, IEnumerable<Yummy.List.Location> locations, IEnumerable<TagNumber> tags)
        {
            Region = region;
            RegionDisplayName = GetDisplayName(region);
            Locations = new System.Collections.ObjectModel.ObservableCollection<Yummy.List.Location>(locations);
            Tags = new System.Collections.ObjectModel.ObservableCollection<TagNumber>(tags.OrderBy(a => a.Number));
            // The lookup is filled once here, so later changes to the Tags collection do not
            // affect GetEmployeeId. When tag numbers repeat, TryAdd keeps the first one in input
            // order.
            tagEmployeeMap = new Dictionary<int, int>();

            foreach (var tag in tags)
            {
                tagEmployeeMap.TryAdd(tag.Number, tag.EmployeeId);
            }
        }

        public string Region { get; private set; }
        public string RegionDisplayName { get; private set; }
        public System.Collections.ObjectModel.ObservableCollection<TagNumber> Tags { get; private set; }
        public System.Collections.ObjectModel.ObservableCollection<Yummy.List.Location> Locations { get; private set; }

        public bool IsOrphaned => Locations.Count == 0;

        /// <summary>
        /// Returns null for a tag number that was not seen at construction.
        /// </summary>
        public int? GetEmployeeId(int tag)
        {
            if (tagEmployeeMap.TryGetValue(tag, out int empId))
                return empId;

            return null;
        }

        /// <summary>
        /// Null or empty regions display as "Default"; any other value is shown unchanged.
        /// </summary>
        public static string GetDisplayName(string region)
        {
            if (string.IsNullOrEmpty(region))
                return "Default";
            else
                return region;
        }
    }

    public class TagNumberDto
    {
        public TagNumberDto(int id, int number, int employeeId, string region)
        {
            Id = id;
            Number = number;
            EmployeeId = employeeId;
            Region = region;
        }

        public int Id { get; private set; }
        public int Number { get; private set; }
        public int EmployeeId { get; private set; }
        public string Region { get; private set; }

        public TagNumber ToTagNumber()
        {
            return new TagNumber(Id, Number, EmployeeId, Region);
        }

        /// <summary>
        /// Splits on commas and silently skips pieces that do not parse, so "1, 2,x,,3" yields 1, 2
        /// and 3. Null or empty input yields nothing. Results are produced lazily as the caller
        /// enumerates.
        /// </summary>
        public static IEnumerable<int> StringToIntList(string str)
        {
            if (string.IsNullOrEmpty(str))
                yield break;

            foreach (var s in str.Split(','))
            {
                if (int.TryParse(s, out int ss))
                    yield return ss;
            }
        }
    }
}
