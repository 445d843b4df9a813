/*
 * View model that holds the UserControl to preview. It raises PropertyChanged for PreviewContent
 * on every set, even when the same control is assigned again.
 */
using System.Windows.Controls;
using Yummy.Types;

namespace Yummy.WpfShell.Print
{
    public class PrintPreviewVM:BindableBase
    {
        private UserControl previewContent;

        public PrintPreviewVM()
        {
        }

        public UserControl PreviewContent
        {
            get
            {
                return this.previewContent;
            }
            set
            {
                this.previewContent = value;
                OnPropertyChanged("PreviewContent");

            }
        }
    }
}
