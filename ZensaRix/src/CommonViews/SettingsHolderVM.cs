using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using GalviVan.UI;
using Yummy.App;

namespace ZensaRix.CommonViews
{
    /// <summary>
    /// Shows one settings view model: loads it from the local config when opened, saves it on OK,
    /// and reports through Closed whether it was saved.
    /// </summary>
    public class SettingsHolderVM : NavigationViewModelBase
    {
        private readonly IAppConfig config;
        private readonly Subject<bool> closed = new Subject<bool>();

        public SettingsHolderVM(ISettingsVM settings, IAppConfig config)
        {
            Settings = settings;
            this.config = config;
            SaveCommand = new DelegateCommand(ExecuteSave);
            CancelCommand = new DelegateCommand(() => closed.OnNext(false));
        }

        public ISettingsVM Settings { get; }
        public IObservable<bool> Closed => closed.AsObservable();
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            await Settings.LoadConfig(config);
        }

        private async void ExecuteSave()
        {
            await Settings.SaveConfig(config);
            closed.OnNext(true);
        }
    }
}
