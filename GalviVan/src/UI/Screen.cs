using System;
using System.ComponentModel;

namespace GalviVan.UI
{
    /// <summary>Represents a screen in the application</summary>
    public class Screen : Yummy.Types.BindableBase, GalviVan.UI.IScreen
    {
        #region FIELDS
        readonly int order;
        readonly string code;
        readonly string category;
        readonly string title;
        readonly string iconId;
        readonly string permission;
        bool isSelected;
        /// <summary>
        /// Lazy so that the view model is built only when ScreenViewModel is first read, not when
        /// the screen list is set up.
        /// </summary>
        readonly Lazy<INavigationAware> lazyScreenViewModel;
        #endregion FIELDS

        #region PROPERTIES
        /// <summary>Order of the screen within the category</summary>
        public int Order { get { return order; } }
        /// <summary>Code/Key identifying the screen</summary>
        public string Code { get { return code; } }
        /// <summary>Category of the screen</summary>
        public string Category { get { return category; } }
        /// <summary>Title of the screen</summary>
        public string Title { get { return title; } }
        /// <summary>Icon used by the screen</summary>
        public string IconId { get { return iconId; } }
        /// <summary> Permission that is required to use screen</summary>
        public string Permission { get { return permission; } }
        /// <summary>View model of the screen</summary>
        public INavigationAware ScreenViewModel { get { return lazyScreenViewModel.Value; } }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                // Raised on every assignment, even when the value is unchanged, so bound views
                // always refresh.
                this.OnPropertyChanged("IsSelected");
            }
        }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        public Screen(int order, string code, string category, string title, string iconId, string permission, Lazy<INavigationAware> lazyScreenViewModel)
        {
            this.order = order;
            this.code = code;
            this.category = category;
            this.title = title;
            this.iconId = iconId;
            this.permission = permission;
            // Only the view model factory is checked; the string fields may be null.
            if (lazyScreenViewModel == null)
            {
                throw new ArgumentNullException("lazyScreenViewModel");
            }
            this.lazyScreenViewModel = lazyScreenViewModel;
        }
        #endregion CONSTRUCTOR
    }
}
