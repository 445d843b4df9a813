/*
 * Presents one pallet tray as an editable row. FromPalletTray resolves the punnet and cultivar
 * descriptions from lookup lists and fills in the inner count. The text properties format those
 * values for display, and ToPalletTray turns the row back into a PalletTray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PalletTrayViewModel : BindableBase
    {
        public int? Id { get; set; }
        public Guid Guid { get; set; }
        public string PalletNumber { get; set; }
        private int? trayCount;
        public int? TrayCount
        {
            get => this.trayCount;
            // The change notification passes the property name as a literal string, so renaming
            // TrayCount means changing this string too.
            set
            {
                this.trayCount = value;
                this.OnPropertyChanged("TrayCount");
            }
        }
        public int? PunnetTypeId { get; set; }
        public string PunnetTypeDescription { get; set; }
        public Guid? CultivarId { get; set; }
        public string CultivarDescription { get; set; }
        public string Grade { get; set; }
        public string Size { get; set; }
        public decimal? TrayPrice { get; set; }

        public decimal? InnerCount { get; set; }

        /// <summary>
        /// Skips appending the inner count when the description already ends with it, plain or in
        /// parentheses. For example, "Clam 12" with inner count 12 is returned as is, while "Clam"
        /// becomes "Clam 12". A null description gives a leading space before the count.
        /// </summary>
        public string TrayTypeDisplay //this might include the inner count, parse to get the punnet type, e5
        {
            get
            {
                string t = this.PunnetTypeDescription;
                if (t != null)
                {
                    if (t.EndsWith($"{InnerCount}") || t.EndsWith($"({InnerCount})"))
                    {
                        return this.PunnetTypeDescription;
                    }
                }
                return $"{this.PunnetTypeDescription} {this.InnerCount}";
            }
        }

        /// <summary>
        /// A null size yields the grade, or empty text if there is no grade. An empty size yields
        /// the grade unchanged, which may be null. A size with no grade yields the size alone;
        /// otherwise size and grade are joined by one space.
        /// </summary>
        public string SizeAndGradeText
        {
            //grower sets size "" 1000g. grower sets size size:grade "75g A"
            get
            {
                if (this.Size == null)
                {
                    return string.IsNullOrEmpty(this.Grade) ? "" : this.Grade;
                }
                if (this.Size == String.Empty)
                {
                    return this.Grade;
                }
                if (string.IsNullOrEmpty(this.Grade))
                {
                    return this.Size;
                }
                return this.Size + " " + this.Grade;
                
            }
        }

        /// <summary>
        /// Requires PunnetTypeId, CultivarId and TrayCount to be set; reading Value on any of them
        /// while it is null throws InvalidOperationException.
        /// </summary>
        public PalletTray ToPalletTray()
        {
            return new PalletTray(this.Id, this.Guid, this.PunnetTypeId.Value, this.CultivarId.Value, this.Size, this.Grade, this.TrayCount.Value, this.TrayPrice, this.InnerCount);
        }

        public static PalletTrayViewModel FromPalletTray(Pallet p, PalletTray t, IEnumerable<PunnetType> punnets, IEnumerable<Cultivar> cultivars)
        {
            //1. punnet descriptions dont match in sqlite and database translation needed.
            //2. also they can end in a number   
            var ptd = punnets.Where(a => a.PunnetTypeId == t.PunnetTypeId).Select(b => b.Description).FirstOrDefault();
            // Cuts off a trailing parenthesised part only when " (" starts past index 4. For
            // example, "Clamshell (12)" has it at 9 and becomes "Clamshell"; a null description
            // leaves e at -1.
            int e = ptd?.LastIndexOf(" (") ?? -1;
            if (e > 4)
            {
                ptd = ptd.Substring(0, e);
            }

            // Gives 0 when no punnet type matches, because FirstOrDefault on an int sequence
            // returns 0; this value is the inner count fallback used below.
            int itc = punnets.Where(a => a.PunnetTypeId == t.PunnetTypeId).Select(b => b.DefaultTrayCount).FirstOrDefault();

            string ctd = cultivars.Where(a => a.CultivarGuid == t.CultivarId).Select(b => b.Description).FirstOrDefault();

            return new PalletTrayViewModel()
            {
                Id = t.Id,
                Guid = t.Guid,
                PalletNumber = p.DisplayNumber,
                TrayCount = t.TrayCount,
                PunnetTypeId = t.PunnetTypeId,
                PunnetTypeDescription = ptd,
                CultivarId = t.CultivarId,
                CultivarDescription = ctd,
                Size = t.Size,
                Grade = t.Grade,
                TrayPrice = t.TrayPrice,
                InnerCount = t.InnerCount ?? itc
            };

        }
    }
