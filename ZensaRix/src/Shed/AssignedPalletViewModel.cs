/*
 * Wraps a Pallet as read-only display properties and holds one PalletTrayViewModel per tray, built
 * from the given punnet types and cultivars.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Yummy.Types;

using Yummy.Packing;
using Yummy.List;

namespace ZensaRix.Shed
{
    public class AssignedPalletViewModel : BindableBase
    {
        private readonly Pallet p;
        private readonly PalletTrayViewModel[] trays;

        public AssignedPalletViewModel(Pallet p, IEnumerable<PunnetType> punnets, IEnumerable<Cultivar> cultivars)
        {
            this.p = p ?? throw new ArgumentNullException();
            // The tray view models are built once here, while TrayCount reads p.Trays again on
            // every get.
            this.trays = p.Trays.Select(a => PalletTrayViewModel.FromPalletTray(p, a, punnets, cultivars)).ToArray();
        }

        public string CentralNumber
        {
            // A missing central number shows as the text "unset" rather than an empty value.
            get => this.p.CentralNumber.HasValue ? this.p.CentralNumber.ToString() : "unset";
        }
        public string? DisplayNumber
        {
            get => this.p.DisplayNumber;
        }
        public Guid PalletGuid
        {
            get => this.p.PalletGuid;
        }
        public int? TrayCount
        {
            // With no trays the sum is 0.
            get => this.p.Trays.Sum(a => a.TrayCount);
        }
        public DateTime EstimatedDeliveryDate
        {
            get => this.p.EstimatedDeliveryDate;
        }

        public DateTimeOffset? DateShipped
        {
            get => this.p.DateShipped;
        }

        public PalletTrayViewModel[] Trays
        {
            get => this.trays;
        }
    }
}
