/*
 * Ranking view model that adds nothing to PickRankViewModel's behaviour.
 */
using Yummy.Performance;


namespace ZensaRix.Performance
{
    public class PickabillyRankViewModel : PickRankViewModel
    {
        public PickabillyRankViewModel()
        {


        }


    }
}
