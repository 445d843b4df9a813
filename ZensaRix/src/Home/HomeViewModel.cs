/*
 * Drives the home page's news panel and remembers in local config whether the user hid it. Hiding
 * is honoured only if it happened after the fixed date of the latest news item, so adding a newer
 * item shows the panel again. ShowNewsCommand takes "1" to show and any other argument to hide.
 * The ShowNews setter notifies bindings and then saves the choice.
 */
using System;
using Yummy.App;
using GalviVan.UI;
using Prism.Commands;

namespace ZensaRix.Home
{
    public class HomeViewModel : NavigationViewModelBase
    {
        private const string HideNewsKey = "HideNewsKey";

        private readonly FarmAppSettings farmApp;
        private readonly IAppConfig localConfig;
        private readonly DateTime lastNewsItemDate;
        private bool showNews;

        /// <summary>
        /// This constructor sets no config and no command, so news starts shown and ShowNewsCommand
        /// stays null.
        /// </summary>
        public HomeViewModel()
        {
            lastNewsItemDate = new DateTime(2022, 5, 8);
            showNews = true;
        }

        public HomeViewModel(FarmAppSettings farmApp, IAppConfig localConfig)
        {
            // Determine which news we're going to show
            lastNewsItemDate = new DateTime(2022, 5, 8);


            this.farmApp = farmApp;
            this.localConfig = localConfig;

            ShowNewsCommand = new DelegateCommand<string>(ExecuteShowNews);

            // The field is set directly instead of through ShowNews, so building the view model
            // does not write to config.
            showNews = !isNewsHidden();
        }

        private void ExecuteShowNews(string arg)
        {
            if (arg == "1")
            {
                this.ShowNews = true;
            }
            else
            {
                this.ShowNews = false;
            }
        }

        private bool isNewsHidden()
        {
            var lastDate = localConfig.GetDateTime(HideNewsKey);
            if (lastDate.HasValue)
            {
                // A hide time strictly later than lastNewsItemDate keeps the panel hidden. A hide
                // time equal to or earlier than it returns false, so the news shows again.
                if (lastDate.Value > lastNewsItemDate) return true;
                else return false;
            }
            return false;
        }
        private void storeNewsVisibility(bool hidden)
        {
            if (hidden)
            {
                // Hiding stores the current time, which isNewsHidden later compares with
                // lastNewsItemDate. Showing stores null, which makes isNewsHidden return false.
                localConfig.Set(HideNewsKey, DateTime.Now);
            }
            else
            {
                localConfig.Set(HideNewsKey, null);
            }
        }

        public NewsViewModel News
        {
            get
            {
                // NewsViewModel could cache the NewsView
                // but this stops window from being garbage collected (event handlers)
                return new NewsViewModel();
            }
        }

        public bool ShowNews
        {
            get { return showNews; }
            set
            {
                showNews = value;
                RaisePropertyChanged("ShowNews");
                // Every assignment is saved, even when the value is unchanged. Hiding again
                // therefore refreshes the stored time.
                storeNewsVisibility(!value);
            }
        }

        public DelegateCommand<string> ShowNewsCommand { get; private set; }
    }
}
