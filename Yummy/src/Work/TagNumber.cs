/*
 * Holds one tag number with its holder and region, applies assignment events to it, and picks the
 * tags that belong to a region.
 */
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Work
{
    public class TagNumber
    {
        public TagNumber(int id, int number, int employeeId, string region)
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

        /// <summary>
        /// The change happens only when the event names this tag's number. Only the holder is
        /// updated; the id and region stay the same.
        /// </summary>
        public void Apply(TagAssignedEvent msg)
        {
            if (Number == msg.TagNumber)
            {
                EmployeeId = msg.EmployeeId;
            }
        }

        public const string RegionUnspecified = "Default";

        /// <summary>
        /// Null, empty and "Default" select tags whose region is null, empty or exactly "Default".
        /// Other names compare case-insensitively, so "North" matches "north", and tags with a null
        /// region are left out.
        /// </summary>
        public static IEnumerable<TagNumber> GetForRegion(IEnumerable<TagNumber> allTags, string region)
        {
            if(string.IsNullOrEmpty(region) || region == RegionUnspecified)
            {
                return allTags.Where(a => string.IsNullOrEmpty(a.Region) || a.Region == RegionUnspecified);
            }

            return allTags.Where(t => t.Region?.ToLower() == region.ToLower()).ToList();
        }
    }
}
