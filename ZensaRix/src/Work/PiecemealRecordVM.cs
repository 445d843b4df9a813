using Prism.Commands;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work
{
    /// <summary>
    /// One worker's line of a piecework batch: who, how many units, and the hours and hourly
    /// rate that follow from the batch's times and rate (or the line's own times where it has them).
    /// </summary>
    public class PiecemealRecordVM : BindableBase
    {
        private readonly Subject<bool> dataChanged = new();
        private readonly Subject<CustomPieceworkRecord> deleteRequested = new();
        private int employeeId;
        private string name;
        private string description;
        private decimal quantity;
        private decimal hourlyRate;
        private bool isEditable = true;

        public PiecemealRecordVM()
        {
            DeleteCommand = new DelegateCommand(() => deleteRequested.OnNext(ToPiecemealRecord()), () => !PayslipId.HasValue);
        }

        public PiecemealRecordVM(CustomPieceworkRecord record) : this()
        {
            Id = record.Id;
            BatchId = record.BatchId;
            TimesheetRecordId = record.TimesheetRecordId;
            employeeId = record.EmployeeId;
            description = record.Description;
            quantity = record.Quantity;
            PayslipId = record.PayslipId;
            StartTime = record.StartTime;
            FinishTime = record.FinishTime;
            LunchTime = record.LunchTime;
            isEditable = false;
        }

        public int Id { get; set; }
        public Guid BatchId { get; set; }
        public int? TimesheetRecordId { get; set; }
        public int? PayslipId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? FinishTime { get; set; }
        public float? LunchTime { get; set; }

        public int EmployeeId { get => employeeId; set { employeeId = value; OnPropertyChanged(nameof(EmployeeId)); dataChanged.OnNext(true); } }
        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }
        public string Description { get => description; set { description = value; OnPropertyChanged(nameof(Description)); } }
        public decimal Quantity { get => quantity; set { quantity = value; OnPropertyChanged(nameof(Quantity)); dataChanged.OnNext(true); } }
        public decimal HourlyRate { get => hourlyRate; private set { hourlyRate = value; OnPropertyChanged(nameof(HourlyRate)); } }

        /// <summary>Rows of an approved or saved batch are read-only until the batch is edited.</summary>
        public bool IsEditable { get => isEditable; private set { isEditable = value; OnPropertyChanged(nameof(IsEditable)); } }

        public DelegateCommand DeleteCommand { get; }

        /// <summary>The bool carries no information: some value of the line changed.</summary>
        public IObservable<bool> DataChanged => dataChanged.AsObservable();
        public IObservable<CustomPieceworkRecord> DeleteRequested => deleteRequested.AsObservable();

        public void SwitchEditState(bool editing) => IsEditable = editing && !PayslipId.HasValue;

        /// <summary>Hours between start and finish less lunch; the line's own times win over the batch's.</summary>
        public double CalculateHoursWorked(PieceworkBatchVM batch)
        {
            var start = StartTime ?? batch.StartedAt.DateTime;
            var finish = FinishTime ?? batch.FinishedAt.DateTime;
            var lunchHours = LunchTime.HasValue ? LunchTime.Value : (double)(batch.LunchTimeMinutes / 60m);
            return Math.Max(0, (finish - start).TotalHours - lunchHours);
        }

        public void RecalculateHourlyRate(PieceworkBatchVM batch)
        {
            var hours = (decimal)CalculateHoursWorked(batch);
            HourlyRate = hours == 0m ? 0m : Math.Round(Quantity * batch.Rate / hours, 2);
        }

        public CustomPieceworkRecord ToPiecemealRecord() =>
            new(Id, BatchId, TimesheetRecordId, EmployeeId, Description, Quantity, PayslipId,
                startTime: StartTime, finishTime: FinishTime, lunchTime: LunchTime);
    }
}
