/*
 * Members are numbered from zero, so a default value is GotNothingState.
 */
namespace ZensaRix.Performance
{
    public enum ScreenContextMode
    {
        GotNothingState,
        PickSessionState,
        ManualEntryState
    }
}
