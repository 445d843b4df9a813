/*
 * Bindable punnet count for display, built from PunnetCount values and punnet type descriptions,
 * and incremented in place with change notification.
 */
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;

namespace Yummy.Packing
{
    public class PunnetCountVM: BindableBase
    {
        public PunnetCountVM(int punnetTypeId, string? punnetDescription, int count)
        {
            PunnetTypeId = punnetTypeId;
            PunnetDescription = punnetDescription;
            Count = count;
        }

        public int PunnetTypeId { get; private set; }
        public string? PunnetDescription { get; private set; }
        public int Count { get; private set; }

        public void Increment()
        {
            Count++;
            // Count has a private setter, so this notification is what tells bound views it
            // changed.
            OnPropertyChanged(nameof(Count));
        }

        public static PunnetCountVM[] From(IEnumerable<PunnetCount> counts, IEnumerable<PunnetType> punnetTypes)
        {
            // The description is the first matching type's PayslipDesc, or null when no type
            // matches. The type list is searched once for each count.
            return counts.Select(a => new PunnetCountVM(a.PunnetTypeId, punnetTypes.FirstOrDefault(p => p.PunnetTypeId == a.PunnetTypeId)?.PayslipDesc, a.Count)).ToArray();
        }
    }
}
