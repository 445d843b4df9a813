/*
 * Models a farm location that protobuf-net can serialize, with static helpers that format display
 * names and nest locations into host organisations and regions. Name lookups chain the helpers: a
 * field number resolves to a location id, the id to a Location, and that to a display name, with
 * id 1 and "Main Farm" as fallbacks.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.List
{
    [ProtoContract]
    public class Location
    {
        /// <summary>
        /// Id of the "More..." filler item a location picker adds when only some locations show.
        /// </summary>
        public const int LOCATION_ID_FILLER_MORE = -9;

        private Location() { }
        public Location(int id, string locationName, string? timezone, string? region, string? state, string? orgCode, string? costCentreCode, bool isArchived)
        {
            Id = id;
            LocationName = locationName;
            Timezone = timezone;
            Region = region;
            State = state;
            OrgCode = orgCode;
            CostCentreCode = costCentreCode;
            IsArchived = isArchived;
        }

        /// <summary>
        /// Protobuf tag numbers identify each member on the wire, so renumbering or reusing one
        /// breaks reading data written earlier.
        /// </summary>
        [ProtoMember(1)]
        public int Id { get; private set; }
        [ProtoMember(2)]
        public string LocationName { get; private set; }
        [ProtoMember(3)]
        public string? Timezone { get; private set; }
        [ProtoMember(4)]
        public string? Region { get; private set; }
        [ProtoMember(5)]
        public string? State { get; private set; }
        [ProtoMember(6)]
        public string? OrgCode { get; private set; }
        [ProtoMember(7)]
        public string? CostCentreCode { get; private set; }
        [ProtoMember(8)]
        public bool IsArchived { get; private set; }

        public string DisplayName
        {
            get
            {
                return GetDisplayName(LocationName, OrgCode);
            }
        }

        public string ShortDisplayName
        {
            get
            {
                return GetShortDisplayName(LocationName, OrgCode);
            }
        }


        /// <summary>
        /// Region wins when it is not null, so an empty Region string is returned rather than
        /// falling back to State.
        /// </summary>
        public string? GetRegionOrState()
        {
            return Region ?? State;
        }

        /// <summary>
        /// Returns 1 both when no field has the number and when the matched field has no location;
        /// the first matching field wins.
        /// </summary>
        public static int GetLocationId(int fieldNum, IEnumerable<Agronomy.Field> fields)
        {
            var defaultLocationId = 1;
            var field = fields.FirstOrDefault(f => f.FieldNumber == fieldNum);
            if (field == null)
            {
                return defaultLocationId;
            }
            return field.Location.GetValueOrDefault(defaultLocationId);
        }

        public static int GetLocationId(int fieldNum, IEnumerable<Agronomy.FieldSummary> fields)
        {
            var defaultLocationId = 1;
            var field = fields.FirstOrDefault(f => f.FieldNumber == fieldNum);
            if (field == null)
            {
                return defaultLocationId;
            }
            return field.Location.GetValueOrDefault(defaultLocationId);
        }

        public static string GetLocationName(int fieldNum, IEnumerable<Agronomy.Field> fields,
            IEnumerable<Location> locations)
        {
            return GetLocationName(GetLocationId(fieldNum, fields), locations);
        }


        public static string GetLocationName(int fieldNum, IEnumerable<Agronomy.FieldSummary> fields,
    IEnumerable<Location> locations)
        {
            return GetLocationName(GetLocationId(fieldNum, fields), locations);
        }

        public static string GetLocationName(int locationId, IEnumerable<Location> locations)
        {
            // Used for an unknown id and when the display name comes out null, which happens only
            // when both the organisation code and stored name are null.
            var defaultLocationName = "Main Farm";
            var loc = locations.FirstOrDefault(l => l.Id == locationId);
            if (loc == null)
            {
                return defaultLocationName;
            }
            var displayName = GetDisplayName(loc.LocationName, loc.OrgCode);
            return displayName ?? defaultLocationName;
        }

        /// <summary>
        /// With an organisation code, the name is kept if it already contains " - " or starts with
        /// the code ignoring case; otherwise the code is prefixed, so "ABC" and "North" give "ABC -
        /// North" while "abc North" stays as is. locationName must be non-null whenever orgCode is.
        /// </summary>
        public static string? GetDisplayName(string? locationName, string? orgCode)
        {
            return orgCode switch
            {
                not null => locationName.Contains(" - ") ? locationName ?? "" :
                    locationName.ToLower().StartsWith(orgCode.ToLower()) ? locationName ?? "" :
                    $"{orgCode} - {locationName}",
                null => locationName
            };
        }

        /// <summary>
        /// Codes of three or more characters are cut to three and joined with a colon,
        /// two-character codes are used whole, and shorter or missing codes leave the plain name:
        /// "ABCD" with "North" gives "ABC:North".
        /// </summary>
        public static string GetShortDisplayName(string locationName, string? orgCode)
        {
            return orgCode switch
            {
                not null => orgCode.Length >= 3 ? $"{orgCode.Substring(0, 3)}:{locationName}" :
                    orgCode.Length == 2 ? $"{orgCode}:{locationName}" :
                    locationName,
                null => locationName
            };
        }

        public static IEnumerable<Region> GetRegions(IEnumerable<Location> locations, string? defaultRegionName = null)
        {
            // Locations with a null or empty region fall under defaultRegionName; groups keep the
            // order their region first appears, and each region's locations are sorted by name.
            return locations.GroupBy(l => new { RegionName = string.IsNullOrEmpty(l.Region) ? defaultRegionName : l.Region })
                .Select(g => new Region(g.Key.RegionName, g.OrderBy(a => a.LocationName).ToList().AsEnumerable())).ToList();
        }

        public static IEnumerable<HostFarm> GetHostOrgs(IEnumerable<Location> locations, string? defaultOrgName = null, string? defaultRegionName = null)
        {
            // Sorting before grouping orders host groups by their alphabetically first location;
            // empty or null codes fall under defaultOrgName, and each group is split into regions
            // through GetRegions.
            return locations.OrderBy(l => l.LocationName).GroupBy(l =>
                    new { hostCode = string.IsNullOrEmpty(l.OrgCode) ? defaultOrgName : l.OrgCode })
                .Select(g => new HostFarm(g.Key.hostCode, null, GetRegions(g, defaultRegionName))).ToList();
        }

        public static Location Empty(string name)
        {
            return new Location(-1, name, null, null, null, null, null, false);
        }
    }
}
