/*
 * Plain data holders for claimed number blocks: ClaimedNumberRange records which domain, user,
 * station and app hold the RangeStart to RangeEnd block and its loop number, while
 * ClientClaimedNumberRange tracks a station's next number within its range.
 */
using Microsoft.Extensions.Configuration;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.App
{
    public class ClaimedNumberRange
    {
        public string Domain { get; set; }
        public string Username { get; set; }
        public string StationName { get; set; }
        public string AppName { get; set; }
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }
        public int LoopNumber { get; set; }
    }

    // For use on client station
    public class ClientClaimedNumberRange
    {
        public string Domain { get; set; }
        public int NextNumber { get; set; }
        public int RangeEnd { get; set; }
    }
}
