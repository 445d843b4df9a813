/*
 * There are two body states, and RankingState, being zero, is the default value.
 */
namespace ZensaRix.Performance
{
    public enum SessionBodyMode
    {
        RankingState,
        BodyFunctionState
    }
}
