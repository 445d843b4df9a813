// Stand-in for Prism's Prism.Events (Prism.Core is not served by NuGet here): only the members this code
// calls. The code hands an event aggregator around but never asks it for an event.
namespace Prism.Events
{
    public interface IEventAggregator { }

    public class EventAggregator : IEventAggregator { }
}
