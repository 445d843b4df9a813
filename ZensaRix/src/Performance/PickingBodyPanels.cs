/*
 * Three body panels for the picking page, each built from lists passed in and holding no queries
 * of its own. The detective and tray-weight panels only sort, filter and sum the weigh-ins they
 * receive. The manual input panel keeps the entered fields, checks them on save and sends one
 * PickRecordAddedEvent through the message stream, reporting the outcome in Message.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.List;
using Yummy.Picking;
using Yummy.Types;

namespace ZensaRix.Performance
{
    /// <summary>Body panel listing the day's weigh-ins, newest first, to track down odd weights.</summary>
    public class DetectiveViewModel : BindableBase
    {
        public DetectiveViewModel(IEnumerable<PickingWeighInStats> weighIns, IMessageStream messageStream)
        {
            // A null list gives an empty panel, and the order is fixed at construction.
            WeighIns = (weighIns ?? Enumerable.Empty<PickingWeighInStats>()).OrderByDescending(w => w.WeighedAt).ToArray();
        }

        public PickingWeighInStats[] WeighIns { get; }
    }

    /// <summary>Body panel with one unit's weigh-ins and its average net weight per tray.</summary>
    public class PickingTrayWeightsViewModel : BindableBase
    {
        public PickingTrayWeightsViewModel(PickingUnitStatsVM unit, IEnumerable<PickingWeighInStats> weighIns, IMessageStream messageStream)
        {
            Unit = unit;
            // Rubbish weigh-ins are left out of both the list and the average.
            WeighIns = weighIns.Where(w => !w.IsRubbish).OrderBy(w => w.WeighedAt).ToArray();
            var trays = WeighIns.Sum(w => (decimal)w.FullTrayCount);
            // The average is total net weight divided by total full trays, not a mean of each
            // weigh-in's average. For example, 10, 12 and 8 kg over 2, 2 and 1 trays give 30 / 5 =
            // 6 kg. With no trays the average is null.
            AverageTrayWeight = trays == 0 ? null : WeighIns.Sum(w => w.NetWeight) / trays;
        }

        public PickingUnitStatsVM Unit { get; }
        public string UnitName => Unit.UnitName;
        public PickingWeighInStats[] WeighIns { get; }
        public decimal? AverageTrayWeight { get; }
    }

    /// <summary>
    /// Body panel to key in a picker's trays by hand for the day: picker, field, tray type, tray
    /// count and net weight. Save sends them as one PickRecordAddedEvent.
    /// </summary>
    public class ManualInputViewModel : BindableBase
    {
        private readonly IMessageStream messageStream;
        private readonly FarmAppSettings app;
        private DateTime workDate = DateTime.Today;
        private string message;

        public ManualInputViewModel(IMessageStream messageStream, IEnumerable<Location> locations, IEnumerable<Division> divisions,
            IEnumerable<Field> fields, IEnumerable<Cultivar> cultivars, IEnumerable<TrayDefinition> trayDefinitions, FarmAppSettings app)
        {
            this.messageStream = messageStream;
            this.app = app;
            Locations = locations.ToArray();
            Divisions = divisions.ToArray();
            // Fields and cultivars may be null, in which case they become empty arrays; the other
            // lists are copied as given.
            Fields = (fields ?? Enumerable.Empty<Field>()).ToArray();
            Cultivars = (cultivars ?? Enumerable.Empty<Cultivar>()).ToArray();
            TrayDefinitions = trayDefinitions.ToArray();
            SaveCommand = new DelegateCommand(ExecuteSave);
        }

        public Location[] Locations { get; }
        public Division[] Divisions { get; }
        public Field[] Fields { get; }
        public Cultivar[] Cultivars { get; }
        public TrayDefinition[] TrayDefinitions { get; }

        public DateTime WorkDate { get => workDate; private set { workDate = value; OnPropertyChanged(nameof(WorkDate)); } }
        public string PickedAtText { get; set; } = "12:00";
        public int EmployeeId { get; set; }
        public Field Field { get; set; }
        public TrayDefinition TrayDefinition { get; set; }
        public int TrayCount { get; set; }
        public float NetWeight { get; set; }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        public DelegateCommand SaveCommand { get; }

        public void Load(DateTime workDate)
        {
            // Only the date part is kept; the time of day comes from PickedAtText when saving.
            WorkDate = workDate.Date;
            Message = null;
        }

        private async void ExecuteSave()
        {
            // Every entry must be set and positive, and the time text must parse as a TimeSpan
            // such as "12:00" or "6:30". Anything else only sets the prompt, and nothing is sent.
            if (EmployeeId <= 0 || Field == null || TrayDefinition == null || TrayCount <= 0 || NetWeight <= 0
                || !TimeSpan.TryParse(PickedAtText, out var time))
            {
                Message = "Enter picker, field, tray type, trays, weight and time";
                return;
            }
            // The keyed trays become one scanned record, built from the tray definition's
            // RangeStart, the field number, the tray count and the net weight.
            var record = new ScannedPickRecord(Guid.NewGuid(), EmployeeId, (null, Guid.Empty), TrayDefinition.RangeStart,
                1, 1, NetWeight, 0, Field.FieldNumber, null, null, TrayCount, Array.Empty<string>());
            // The event is stamped with the work date plus the parsed time, so "12:00" gives noon
            // of that day. It carries this station's name and the same net weight.
            var e = new PickRecordAddedEvent(Guid.NewGuid(), new DateTimeOffset(WorkDate.Add(time)), null, new[] { record },
                app.StationName, NetWeight, null, 40);
            var result = await messageStream.SendAsync(e);
            // The entries are kept after saving, so pressing Save again sends another event.
            Message = result.Success ? "Saved" : "Saving failed: " + result.Message;
        }
    }
}
