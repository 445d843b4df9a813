/*
 * Builds one punnet type's setup row from the type and from the latest of the given rates for that
 * type. Save, delete and cancel run through the base class. The two price commands only publish
 * requests: a punnet price as a new rate effective today, and a tray price as this whole row.
 * ToInstance builds the copy that the base keeps as the backup when editing starts,
 * RecoverFromBackup copies the edited fields back from it on cancel, and ToReal rebuilds a
 * PunnetType from the current fields.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.List;
using Yummy.Packing;

namespace ZensaRix.Setup
{
    /// <summary>
    /// One punnet type row of the packing price setup page: its descriptive fields, the current
    /// punnet pay and penalised punnet pay (the latest rate of this type) and its tray pay, each
    /// price set by its own command.
    /// </summary>
    public class PunnetTypePriceEditViewModel : SetupEditVMBase<PunnetTypePriceEditViewModel>
    {
        /// <summary>
        /// Kept so that ToReal can carry through the fields this row does not edit: display order,
        /// container names and division code.
        /// </summary>
        private readonly PunnetType punnetType;
        /// <summary>
        /// Subjects behind SetPunnetPriceRequested and SetTrayPriceRequested; the page that
        /// subscribes does the actual saving.
        /// </summary>
        private readonly Subject<PunnetPayRate> setPunnetPriceSubject = new();
        private readonly Subject<PunnetTypePriceEditViewModel> setTrayPriceSubject = new();
        private string description, payslipDesc, freshInnerUnitCode, freshOuterUnitCode;
        private int weight, defaultTrayCount;
        private bool isSeconds;
        private bool? archived;
        /// <summary>
        /// PayPer… hold the current prices and New… hold the values typed for the set-price
        /// commands; the constructor starts each pair equal.
        /// </summary>
        private decimal? payPerPunnet, payPerPunnetPenalised, payPerTray, newTrayPay, newPunnetPay, newPunnetPayPenalised;

        public PunnetTypePriceEditViewModel(PunnetType punnetType, IEnumerable<PunnetPayRate> rates, bool isBlank)
            : base(canDelete: true, isBlank)
        {
            this.punnetType = punnetType;
            PunnetTypeId = punnetType.PunnetTypeId;
            Description = punnetType.Description;
            PayslipDesc = punnetType.PayslipDesc;
            Weight = punnetType.Weight;
            DefaultTrayCount = punnetType.DefaultTrayCount;
            IsSeconds = punnetType.IsSeconds;
            Archived = punnetType.Archived;
            FreshInnerUnitCode = punnetType.FreshInnerUnitCode;
            FreshOuterUnitCode = punnetType.FreshOuterUnitCode;
            PayPerTray = NewTrayPay = punnetType.PayPerTray;
            // The latest effective date wins: with rates for this type at 0.20 (earlier) and 0.25
            // (later), both punnet pays come from the 0.25 rate. With no rate for this type, rate
            // is null, so all four punnet pay fields start null.
            var rate = rates.Where(r => r.PunnetTypeId == PunnetTypeId)
                .OrderByDescending(r => r.EffectiveDate).FirstOrDefault();
            PayPerPunnet = NewPunnetPay = rate?.PayPerPunnet;
            PayPerPunnetPenalised = NewPunnetPayPenalised = rate?.PayPerPunnetPenalised;
            // The can-execute check makes the two ! operators hold: the command runs only on a
            // non-blank row with both new pays set. The rate it publishes is dated DateTime.Today.
            SetPunnetPriceCommand = new DelegateCommand(
                () => setPunnetPriceSubject.OnNext(new PunnetPayRate(DateTime.Today, PunnetTypeId, NewPunnetPay!.Value, NewPunnetPayPenalised!.Value)),
                () => !IsBlank && NewPunnetPay.HasValue && NewPunnetPayPenalised.HasValue);
            // Needs only a non-blank row; the subscriber receives the row itself, not a price.
            SetTrayPriceCommand = new DelegateCommand(() => setTrayPriceSubject.OnNext(this), () => !IsBlank);
        }

        public override string EntityTitle => Description;
        public override int EntityIdDisplay => PunnetTypeId;

        public int PunnetTypeId { get; }
        public string Description { get => description; set { SetProperty(ref description, value); SaveCommand.RaiseCanExecuteChanged(); } }
        public string PayslipDesc { get => payslipDesc; set { SetProperty(ref payslipDesc, value); SaveCommand.RaiseCanExecuteChanged(); } }
        public int Weight { get => weight; set => SetProperty(ref weight, value); }
        public int DefaultTrayCount { get => defaultTrayCount; set => SetProperty(ref defaultTrayCount, value); }
        public bool IsSeconds { get => isSeconds; set => SetProperty(ref isSeconds, value); }
        /// <summary>
        /// new hides the base's bool Archived with a nullable one. The base archive commands read
        /// the base field, and they stay disabled here because this row passes no isArchivable.
        /// </summary>
        public new bool? Archived { get => archived; set => SetProperty(ref archived, value); }
        public string FreshInnerUnitCode { get => freshInnerUnitCode; set => SetProperty(ref freshInnerUnitCode, value); }
        public string FreshOuterUnitCode { get => freshOuterUnitCode; set => SetProperty(ref freshOuterUnitCode, value); }
        /// <summary>
        /// Raises SaveCommand because a blank row can only be saved once PayPerPunnet has a value.
        /// </summary>
        public decimal? PayPerPunnet { get => payPerPunnet; set { SetProperty(ref payPerPunnet, value); SaveCommand.RaiseCanExecuteChanged(); } }
        public decimal? PayPerPunnetPenalised { get => payPerPunnetPenalised; set => SetProperty(ref payPerPunnetPenalised, value); }
        public decimal? PayPerTray { get => payPerTray; set => SetProperty(ref payPerTray, value); }
        public decimal? NewTrayPay { get => newTrayPay; set => SetProperty(ref newTrayPay, value); }
        /// <summary>
        /// The ?. is needed because the constructor sets these properties before
        /// SetPunnetPriceCommand is created.
        /// </summary>
        public decimal? NewPunnetPay { get => newPunnetPay; set { SetProperty(ref newPunnetPay, value); SetPunnetPriceCommand?.RaiseCanExecuteChanged(); } }
        public decimal? NewPunnetPayPenalised { get => newPunnetPayPenalised; set { SetProperty(ref newPunnetPayPenalised, value); SetPunnetPriceCommand?.RaiseCanExecuteChanged(); } }

        public DelegateCommand SetPunnetPriceCommand { get; }
        public DelegateCommand SetTrayPriceCommand { get; }

        public IObservable<PunnetPayRate> SetPunnetPriceRequested => setPunnetPriceSubject.AsObservable();
        public IObservable<PunnetTypePriceEditViewModel> SetTrayPriceRequested => setTrayPriceSubject.AsObservable();

        /// <summary>A new type needs its starting punnet pay as well as valid descriptions.</summary>
        protected override bool CanSaveChanges() => base.CanSaveChanges()
            && PunnetType.IsValidDescription(Description) && PunnetType.IsValidPayslipDescription(PayslipDesc)
            && (!IsBlank || PayPerPunnet.HasValue);

        /// <summary>
        /// With PayPerPunnet 0.25 and PayPerPunnetPenalised 0.20, the copy gets one rate dated
        /// today, and its constructor picks that rate as the latest, so both pays come back as 0.25
        /// and 0.20. If either pay is null, the copy gets no rates and both come back null.
        /// </summary>
        public override PunnetTypePriceEditViewModel ToInstance() =>
            new(ToReal(), PayPerPunnet.HasValue && PayPerPunnetPenalised.HasValue ? new[] { new PunnetPayRate(DateTime.Today, PunnetTypeId, PayPerPunnet.Value, PayPerPunnetPenalised.Value) } : Array.Empty<PunnetPayRate>(), IsBlank);

        public PunnetType ToReal() => new(PunnetTypeId, Description, PayslipDesc, Weight, DefaultTrayCount, IsSeconds,
            punnetType.DisplayOrder, PayPerTray, FreshOuterUnitCode, FreshInnerUnitCode, Archived,
            punnetType.InnerContainerName, punnetType.OuterContainerName, punnetType.DivisionCode);

        public override void RecoverFromBackup()
        {
            // The backup is the ToInstance copy taken at Edit. Assigning through the setters
            // raises change notifications and re-evaluates SaveCommand.
            var b = _backupToRecoverFrom;
            Description = b.Description;
            PayslipDesc = b.PayslipDesc;
            Weight = b.Weight;
            DefaultTrayCount = b.DefaultTrayCount;
            IsSeconds = b.IsSeconds;
            Archived = b.Archived;
            FreshInnerUnitCode = b.FreshInnerUnitCode;
            FreshOuterUnitCode = b.FreshOuterUnitCode;
            PayPerPunnet = b.PayPerPunnet;
            PayPerPunnetPenalised = b.PayPerPunnetPenalised;
        }
    }
}
