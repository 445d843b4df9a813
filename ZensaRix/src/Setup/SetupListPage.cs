using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalviVan.UI;

namespace ZensaRix.Setup
{
    /// <summary>
    /// A setup page that lists the items its query returns; LoadAsync reads them afresh and a
    /// failed read is shown in Message.
    /// </summary>
    public abstract class SetupListPage<T> : NavigationViewModelBase, ISetupPage
    {
        private bool isLoading;
        private string message;
        private T selectedItem;

        /// <summary>The rows' request subscriptions; dropped when the list is read afresh and when the page is left.</summary>
        protected readonly List<IDisposable> subscriptions = new();

        protected SetupListPage(string title) => Title = title;

        public ObservableCollection<T> Items { get; } = new();

        public bool IsLoading { get => isLoading; set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public string Message { get => message; set { message = value; OnPropertyChanged(nameof(Message)); } }

        public T SelectedItem { get => selectedItem; set { selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); } }

        protected abstract Task<IEnumerable<T>> QueryAsync();

        public virtual async Task LoadAsync()
        {
            IsLoading = true;
            Message = null;
            Items.Clear();
            DropSubscriptions();
            try
            {
                foreach (var item in await QueryAsync()) Items.Add(item);
            }
            catch (Exception ex)
            {
                Message = "Fetching data failed: " + ex.Message;
            }
            IsLoading = false;
        }

        public override void OnNavigatedFrom() => DropSubscriptions();

        private void DropSubscriptions()
        {
            foreach (var s in subscriptions) s.Dispose();
            subscriptions.Clear();
        }
    }
}
