using System;
using System.Collections.Generic;
using Yummy.List;

namespace ZensaRix.Setup
{
    /// <summary>
    /// One cultivar row of the cultivars setup page. The division is picked from the list and only
    /// its code is stored; the cultivar's guid and id never change.
    /// </summary>
    public class CultivarEditVM : SetupEditVMBase<Cultivar>
    {
        private string description, notes, divisionCode, freshProduceCode;

        public CultivarEditVM(Cultivar cultivar, List<Division> divisions, bool isBlank) : base(canDelete: true, isBlank)
        {
            CultivarGuid = cultivar.CultivarGuid;
            CultivarId = cultivar.CultivarId;
            Divisions = divisions;
            Load(cultivar);
        }

        public override string EntityTitle => Description;
        public override int EntityIdDisplay => CultivarId;

        public Guid CultivarGuid { get; }
        public int CultivarId { get; }
        public List<Division> Divisions { get; }
        public string Description
        {
            get => description;
            set { SetProperty(ref description, value); OnPropertyChanged(nameof(EntityTitle)); SaveCommand.RaiseCanExecuteChanged(); }
        }
        public string Notes { get => notes; set => SetProperty(ref notes, value); }
        public string DivisionCode { get => divisionCode; set => SetProperty(ref divisionCode, value); }
        public string FreshProduceCode { get => freshProduceCode; set => SetProperty(ref freshProduceCode, value); }

        /// <summary>The Cultivar constructor throws on a description it finds invalid, so saving waits for a valid one.</summary>
        protected override bool CanSaveChanges() =>
            base.CanSaveChanges() && Description != null && Cultivar.IsValidDescription(Description) && Description != "Fill me";

        public override Cultivar ToInstance() =>
            new(CultivarGuid, CultivarId, Description, Notes, DivisionCode, FreshProduceCode, Archived);

        public override void RecoverFromBackup() => Load(_backupToRecoverFrom);

        private void Load(Cultivar c)
        {
            Description = c.Description;
            Notes = c.Notes;
            DivisionCode = c.DivisionCode;
            FreshProduceCode = c.FreshProduceCode;
            Archived = c.Archived == true;
        }
    }
}
