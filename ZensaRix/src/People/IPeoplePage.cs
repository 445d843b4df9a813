using System.Threading.Tasks;

using GalviVan.UI;

namespace ZensaRix.People
{
    public interface IPeoplePage : INavigationAware
    {
        /// <summary>
        /// Gathers all of the records for the primes.
        /// </summary>
        Task LoadAsync();
    }

    /// <summary>
    /// Starts at zero, so an unset IdCardStyle defaults to HardPortrait.
    /// </summary>
    public enum IdCardStyle
    {
        HardPortrait = 0,
        HardPassport = 1,
        Landscape = 2,
        SquareFold = 3,
        PortraitFold = 4,
        LandscapeFold = 5
    }
}
