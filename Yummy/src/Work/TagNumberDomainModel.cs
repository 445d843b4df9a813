using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Yummy.Work
{
    /// <summary>
    /// Live view of tags grouped by region, with a map from location id to region for lookups.
    /// </summary>
    public class TagNumberDomainModel
    {
        public ObservableCollection<TagNumberRegion> TagNumberRegions { get; private set; }
        private Dictionary<int, TagNumberRegion> locRegionMap;

        public TagNumberDomainModel(IEnumerable<TagNumberRegion> tagNumberRegions)
        {
            this.TagNumberRegions = new ObservableCollection<TagNumberRegion>(tagNumberRegions);

            locRegionMap = new Dictionary<int, TagNumberRegion>();

            foreach(var tr in this.TagNumberRegions)
            {
                foreach(var loc in tr.Locations)
                {
                    // Throws if one location id appears in two regions.
                    locRegionMap.Add(loc.Id, tr);
                }
            }
        }

        public static TagNumberDomainModel Create(IEnumerable<Yummy.List.Location> allLocations, IEnumerable<Work.TagNumber> allTags)
        {
            // Locations without a region are grouped under "Default", matching
            // TagNumber.RegionUnspecified.
            var regions = Yummy.List.Location.GetRegions(allLocations, "Default");

            var individuals = regions.Select(a => new TagNumberRegion(a.RegionName, a.Locations, Work.TagNumber.GetForRegion(allTags, a.RegionName)));

            var regionNames = regions.Select(a => a.RegionName);

            // Tags naming a region with no locations still get their own region entry, so they
            // stay visible; tags with no region are already under "Default". This match is
            // case-sensitive, unlike GetForRegion.
            var groups = allTags.Where(t => !regionNames.Contains(t.Region) && !string.IsNullOrEmpty(t.Region))
                .GroupBy(t => t.Region)
                .Select(g => new TagNumberRegion(g.Key, new Yummy.List.Location[] { }, g.AsEnumerable()));

            return new TagNumberDomainModel(individuals.Concat(groups));
        }

        public int? GetEmployeeId(int tagNumber, int locationId)
        {
            // A location outside every region yields null rather than throwing.
            if (locRegionMap.TryGetValue(locationId, out var r))
            {
                return r.GetEmployeeId(tagNumber);
            }
            return null;
        }

        public void Apply(TagAssignedEvent msg)
        {
            // A null or empty region is the Default region. Region match is exact and
            // case-sensitive; an unmatched region leaves reg null and the next line throws.
            var reg = TagNumberRegions.FirstOrDefault(a => a.Region == (string.IsNullOrEmpty(msg.Region) ? Work.TagNumber.RegionUnspecified : msg.Region));

            var tag = reg.Tags.FirstOrDefault(t => t.Number == msg.TagNumber);

            if (tag != null)
            {
                tag.Apply(msg);
            }
            else
            {
                // Inserts at the count of smaller numbers, keeping Tags sorted by number if it
                // already was; e.g. numbers 2,5,9 with new 6 gives index 2.
                var index = reg.Tags.Where(a => a.Number < msg.TagNumber).Count();
                reg.Tags.Insert(index, new Work.TagNumber(msg.TagId, msg.TagNumber, msg.EmployeeId, msg.Region));
            }
        }

        public void Apply(TagUnassignedEvent msg)
        {
            // The same exact match applies; a region that is not in the model (such as Default when
            // every location has a region) holds no tag, so it is a no-op, as a missing tag is.
            var reg = TagNumberRegions.FirstOrDefault(a => a.Region == (string.IsNullOrEmpty(msg.TagNumber.Region) ? Work.TagNumber.RegionUnspecified : msg.TagNumber.Region));
            var tag = reg?.Tags.FirstOrDefault(t => t.Id == msg.TagNumber.Id);
            reg?.Tags.Remove(tag);
        }
    }
}
