/*
 * Observable session list filled by LoadSessions and emptied by Clear, with SessionSelected
 * streaming the chosen sessions.
 */
using System.Collections.ObjectModel;
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface IPerfSessions
    {
        ObservableCollection<ISessionStats> Sessions { get; }

        IObservable<ISessionStats> SessionSelected { get; }

        void LoadSessions(IEnumerable<ISessionStats> sessions);

        void SelectFirst();

        void Clear();
    }
}
