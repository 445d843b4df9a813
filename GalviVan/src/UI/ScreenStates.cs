/*
 * Load states of a screen, including needing internet and having got nothing.
 */
namespace GalviVan.UI;

public enum ScreenStates
{
    Loading,
    Ready,
    Done,
    NeedsInternet,
    GotNothing
}
