/*
 * Holds one named group of screens for the navigation list. Its expand flag starts true and
 * notifies bindings whenever it is set.
 */
using System.Collections.Generic;
using GalviVan.UI;
using Yummy.Types;

namespace Yummy.WpfShell
{
    public class ScreenCategory : BindableBase
    {
        private bool isExpanded = true;


        public ScreenCategory(string categoryName,
                              IEnumerable<IScreen> screens)
        {
            CategoryName = categoryName;
            Screens = screens;
        }

        public string CategoryName { get; private set; }

        /// <summary>
        /// Kept as given, so a lazy sequence is enumerated again on every read.
        /// </summary>
        public IEnumerable<IScreen> Screens { get; private set; }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
    }
}
