/*
 * Composes a performance page from a session selector, header stats, a rate-approval presenter,
 * rankings and two observable lists of session actions.
 */
using System.Collections.ObjectModel;

namespace ZensaRix.Performance
{
    public interface IPerfPage
    {
        IPerfSessions SessionsSelector { get; }

        IPerfSessionHeader HeaderStats { get; }

        IPerfUnitPresenter RateApproval { get; }

        IPerfRanking Rankings { get; }

        ObservableCollection<ISessionAction> SessionActions { get; }

        ObservableCollection<ISessionAction> MiniActions { get; }
    }
}
