using Prism.Commands;
using GalviVan.UI;
using Yummy.Central;
using Yummy.Types;

namespace ZensaRix.Work.PunnetIssue
{
    /// <summary>The punnet issue day view; Done returns to the status view.</summary>
    public class PissuDayViewModel : NavigationViewModelBase
    {
        public PissuDayViewModel(IMessageStream messageStream, Organisation org)
        {
            DoneCommand = new DelegateCommand(() => stateSubject.OnNext(ScreenStates.Done));
        }

        public DelegateCommand DoneCommand { get; }
    }
}
