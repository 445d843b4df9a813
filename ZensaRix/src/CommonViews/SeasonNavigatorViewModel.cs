using System;
using Prism.Commands;
using Yummy.Types;

namespace ZensaRix.CommonViews
{
    /// <summary>
    /// Season picker: starts at the season holding today and steps a season back or forward;
    /// each change of SelectedSeason is raised so its owner can reload. Stepping waits while the
    /// owner is working.
    /// </summary>
    public class SeasonNavigatorViewModel : BindableBase
    {
        private YummySeason selectedSeason;
        private bool isWorking;

        public SeasonNavigatorViewModel(int seasonStartMonth)
        {
            selectedSeason = YummySeason.FromDate(DateTime.Today, seasonStartMonth);
            PreviousCommand = new DelegateCommand(() => SelectedSeason = SelectedSeason.GetLastSeason(), () => !IsWorking);
            NextCommand = new DelegateCommand(() => SelectedSeason = SelectedSeason.GetNextSeason(), () => !IsWorking);
        }

        public DelegateCommand PreviousCommand { get; }
        public DelegateCommand NextCommand { get; }

        public YummySeason SelectedSeason
        {
            get => selectedSeason;
            set { selectedSeason = value; RaisePropertyChanged(nameof(SelectedSeason)); }
        }

        public bool IsWorking
        {
            get => isWorking;
            set
            {
                isWorking = value;
                RaisePropertyChanged(nameof(IsWorking));
                PreviousCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
