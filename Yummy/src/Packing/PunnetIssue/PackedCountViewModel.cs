/*
 * Holds one punnet type's packed count for binding. The constructor sets the count directly
 * without a change notice, while UpdateCount goes through the Count setter so that SetProperty can
 * notify bound views.
 */
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public class PackedCountViewModel : BindableBase
    {
        private int _count;

        public PackedCountViewModel(int punnetTypeId, string punnetDescription, int count)
        {
            PunnetTypeId = punnetTypeId;
            PunnetDescription = punnetDescription;
            _count = count;
        }

        public int PunnetTypeId { get; private set; }

        public string PunnetDescription { get; private set; }
        public int Count { get => _count; private set { SetProperty(ref _count, value, nameof(Count)); } }

        public void UpdateCount(int newCount)
        {
            Count = newCount;
        }
    }
}
