/*
 * A Prism bindable view model with no properties, commands or state of its own.
 */
using Prism.Events;
using Prism.Mvvm;

namespace Yummy.WpfShell.Common
{
    public class LoadingViewModel: BindableBase
    {
        public LoadingViewModel()
        {
        }

 
    }
}
