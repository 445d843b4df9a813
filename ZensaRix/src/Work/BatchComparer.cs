/*
 * Orders piecework batch view models for a non-generic sort: unapproved batches come before
 * approved ones, and within the same approval state earlier work dates come first.
 */
using System.Collections;

namespace ZensaRix.Work
{
    class BatchComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var px = x as PieceworkBatchVM;
            var py = y as PieceworkBatchVM;

            if (px.IsApproved && !py.IsApproved) { return 1; }
            if (!px.IsApproved && py.IsApproved) { return -1; }

            if (px.IsApproved && py.IsApproved || (!px.IsApproved && !py.IsApproved))
            {
                // Equal dates return 0, so two items with the same date compare as equal.
                if (px.WorkDate == py.WorkDate)
                {
                    return 0;
                }

                // An earlier and a later work date give -1, keeping the earlier one first.
                if (px.WorkDate < py.WorkDate)
                {
                    return -1;
                }

                return 1;
            }

            return 1;
        }
    }
}
