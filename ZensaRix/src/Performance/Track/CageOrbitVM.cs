/*
 * Wraps one CageOrbit with the lookup lists and picks from them the cage type, location and
 * division whose name or code matches the orbit's.
 */
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Picking;
using Yummy.Types;

namespace ZensaRix.Performance.Track
{
    /// <summary>
    /// The selected cage trip: its figures and scans, with the cage type, location, division and
    /// tray type it was matched to from the loaded lists.
    /// </summary>
    public class CageOrbitVM : BindableBase
    {
        public CageOrbitVM(CageOrbit orbit, CageType[] cageTypes, IEnumerable<Location?>? locations,
            IEnumerable<Division?>? divisions, IEnumerable<TrayDefinition?>? trayDefinitions)
        {
            Orbit = orbit;
            CageTypes = cageTypes;
            // Null lists and null entries are dropped, so each list ends up as an array, possibly
            // empty.
            Locations = locations?.Where(a => a != null).ToArray() ?? new Location[0];
            Divisions = divisions?.Where(a => a != null).ToArray() ?? new Division[0];
            TrayDefinitions = trayDefinitions?.Where(a => a != null).ToArray() ?? new TrayDefinition[0];
            // Each match takes the first equal name or code and is null when none matches. The
            // location is matched on the orbit's BestLocation.
            CageType = cageTypes.FirstOrDefault(c => c.CageTypeName == orbit.CageTypeName);
            Location = Locations.FirstOrDefault(l => l.LocationName == orbit.BestLocation);
            Division = Divisions.FirstOrDefault(d => d.DivisionCode == orbit.DivisionCode);
        }

        public CageOrbit Orbit { get; }
        public IEnumerable<ICageScan> Scans => Orbit.Scans;
        public CageType[] CageTypes { get; }
        public Location[] Locations { get; }
        public Division[] Divisions { get; }
        public TrayDefinition[] TrayDefinitions { get; }
        public CageType? CageType { get; }
        public Location? Location { get; }
        public Division? Division { get; }
    }
}
