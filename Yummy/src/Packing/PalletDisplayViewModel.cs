/*
 * Builds a flat, bindable summary of one Pallet for display. Its trays become PalletTrayViewModel
 * rows, and its sale and shipping state is reduced to short text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Yummy.Central;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PalletDisplayViewModel : BindableBase
    {
        public DateTimeOffset PackedAt { get; set; }
        public string Creator { get; set; }
        public string DisplayNumber { get; set; }
        
        public DateTime EstimatedDeliveryDate { get; set; }
        public ObservableCollection<PalletTrayViewModel> Trays { get; private set; }
        /// <summary>
        /// Recomputed on every read by summing the tray rows, counting a row with no tray count as
        /// zero; for example, rows of 3, null and 5 give 8.
        /// </summary>
        public int TrayCount
        {
            get => this.Trays.Sum(a => a.TrayCount ?? 0);
        }
        
        public string SaleDescription { get; private set; }
        public string StationName { get; private set; }
        public string ShippedStatus { get; private set; }
        public DateTimeOffset? DateShipped { get; private set; }
        public bool IsShipped { get; private set; }
        public bool IsFake { get; private set; }
        public string GrowerCode { get; private set; }
        public string GrowerShortCode { get; private set; }


        /// <summary>
        /// Grower codes come from the supplied organisation, not from the pallet. The tray rows use
        /// the same punnet and cultivar lists to look up their descriptions.
        /// </summary>
        public static PalletDisplayViewModel FromPallet(Pallet p,
            Organisation org, IEnumerable<PunnetType> punnets, IEnumerable<Cultivar> cultivars)
        {
            // ShippedStatus is "Shipped" whenever a ship date exists. Otherwise a pallet with a
            // central number is "In Stock", and one without is labelled as MS Access generated.
            // SaleDescription is the sale id as text, or "Unallocated".
            var r = new PalletDisplayViewModel()
            {
                PackedAt = p.PackedAt,
                Creator = p.Creator,
                DisplayNumber = p.DisplayNumber,
                EstimatedDeliveryDate = p.EstimatedDeliveryDate,
                Trays = new ObservableCollection<PalletTrayViewModel>(p.Trays.Select(t => PalletTrayViewModel.FromPalletTray(p, t, punnets, cultivars))),
                SaleDescription = p.SaleId == null ? "Unallocated" : $"{p.SaleId}",
                StationName = p.StationName,
                ShippedStatus = p.DateShipped == null ? (p.CentralNumber != null ? "In Stock" : "MS Access generated pallet") : "Shipped",
                DateShipped = p.DateShipped == null ? null : p.DateShipped,
                IsShipped = p.DateShipped != null,
                GrowerCode = org.Code,
                GrowerShortCode = org.ShortCode,
            };

            return r;

        }
        
        //entityframework
        public PalletDisplayViewModel()
        {
            
        }
    }
