using System;
using System.Collections.Generic;
using System.Linq;


namespace Yummy.Types;

/// <summary>
/// Helpers for items with an [effective date, expiry date) range and an ID.
/// </summary>
public static class YummyEffectiveDateUtil
{
    /// <summary>
    /// Returns each item paired with its explicit expiry, or else the effective date of the next
    /// item in its group, or null for the last item. With effective dates Jan 1 and Mar 1 and no
    /// explicit expiries, the first expires Mar 1 and the second is open-ended. Result order
    /// follows the sorted groups, not the input.
    /// </summary>
    public static IEnumerable<(T Item, DateTime? ExpiryDate)> MatchExpiryDates<T>(IEnumerable<T> items, Func<T, DateTime> effectiveDateSelector, Func<T, IComparable> identifierSelector = null, Func<T, DateTime?> expiryDateSelector = null)
    {
        // Validate input
        if (items == null) throw new ArgumentNullException(nameof(items));
        if (effectiveDateSelector == null) throw new ArgumentNullException(nameof(effectiveDateSelector));

        // Initialize result list
        var result = new List<(T Item, DateTime? ExpiryDate)>();

        // Return empty list if no items
        if (!items.Any()) return result;

        // Handle grouping by identifier if provided
        if (identifierSelector != null)
        {
            // Group by identifier and order by effective date within each group
            var groupedItems = items
                .GroupBy(identifierSelector)
                .Select(g => g.OrderBy(effectiveDateSelector).ToList())
                .ToList();

            // Process each group
            foreach (var group in groupedItems)
            {
                for (int i = 0; i < group.Count; i++)
                {
                    var item = group[i];
                    // An explicit expiry always wins, even if it falls after the next item's start
                    // and so overlaps it.
                    var expiryDate = expiryDateSelector?.Invoke(item);

                    // If expiry date is explicitly provided, use it
                    if (expiryDate.HasValue)
                    {
                        result.Add((item, expiryDate));
                    }
                    else
                    {
                        // If not the last item in the group, calculate expiry from next item
                        if (i + 1 < group.Count)
                        {
                            var nextItem = group[i + 1];
                            // The next item's effective date is an exclusive end, matching the
                            // half-open range.
                            var calculatedExpiryDate = effectiveDateSelector(nextItem);
                            result.Add((item, calculatedExpiryDate));
                        }
                        else
                        {
                            // Last item has no calculated expiry
                            result.Add((item, null));
                        }
                    }
                }
            }
        }
        else
        {
            // No grouping - sort all items by effective date
            var sortedItems = items.OrderBy(effectiveDateSelector).ToList();

            for (int i = 0; i < sortedItems.Count; i++)
            {
                var item = sortedItems[i];
                var expiryDate = expiryDateSelector?.Invoke(item);

                // If expiry date is explicitly provided, use it
                if (expiryDate.HasValue)
                {
                    result.Add((item, expiryDate));
                }
                else
                {
                    // If not the last item, calculate expiry from next item
                    if (i + 1 < sortedItems.Count)
                    {
                        var nextItem = sortedItems[i + 1];
                        var calculatedExpiryDate = effectiveDateSelector(nextItem);
                        result.Add((item, calculatedExpiryDate));
                    }
                    else
                    {
                        // Last item has no calculated expiry
                        result.Add((item, null));
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns at most one item per identifier, or overall, the earliest that is active on
    /// asOfDate. An item is active from its effective date inclusive up to its expiry exclusive.
    /// </summary>
    public static IEnumerable<T> FindItemsEffectiveOnDate<T>(IEnumerable<T> items, DateTime asOfDate, Func<T, DateTime> effectiveDateSelector, Func<T, IComparable> identifierSelector = null, Func<T, DateTime?> expiryDateSelector = null)
    {
        // Validate input
        if (items == null) throw new ArgumentNullException(nameof(items));
        // Items starting after asOfDate are dropped first, so "last in group" means the last one
        // already started, not the last overall.
        if (effectiveDateSelector == null) throw new ArgumentNullException(nameof(effectiveDateSelector));

        // Filter items that are effective as of the specified date
        var effectiveItems = items.Where(item => effectiveDateSelector(item) <= asOfDate);
        var result = new List<T>();

        // Handle grouping by identifier if provided
        if (identifierSelector != null)
        {
            // Group by identifier and order by effective date within each group
            var groupedItems = effectiveItems
                .GroupBy(identifierSelector)
                .Select(g => g.OrderBy(effectiveDateSelector).ToList())
                .ToList();

            // Process each group
            foreach (var group in groupedItems)
            {
                // Find the item in the group that is effective as of the specified date
                for (int i = 0; i < group.Count; i++)
                {
                    var item = group[i];
                    var expiryDate = expiryDateSelector?.Invoke(item);

                    // Check if this item has an explicit expiry date
                    bool hasExplicitExpiry = expiryDate.HasValue;
                    // The last started item without an explicit expiry is treated as current.
                    bool isNotLastInGroup = i < group.Count - 1;

                    // Skip items that have expired as of the specified date
                    if (hasExplicitExpiry && expiryDate.Value <= asOfDate)
                    {
                        continue;
                    }

                    if (hasExplicitExpiry && expiryDate.Value > asOfDate)
                    {
                        // If explicit expiry is after the date, this item is valid
                    }
                    else if (!hasExplicitExpiry && isNotLastInGroup)
                    {
                        // Check if the next item in the sequence is effective after the specified date
                        var nextItemEffectiveDate = effectiveDateSelector(group[i + 1]);
                        if (nextItemEffectiveDate > asOfDate)
                        {
                            // This item is valid as of the specified date
                        }
                        else
                        {
                            // This item has been superseded by a later item
                            continue;
                        }
                    }
                    else if (!hasExplicitExpiry && !isNotLastInGroup)
                    {
                        // This is the last item in the group without explicit expiry, so it's the current one
                    }

                    result.Add(item);
                    // Only the first valid item in date order is kept, even if a later one is
                    // valid too.
                    break; // Found the correct item for this group
                }
            }
        }
        else
        {
            // No grouping - simpler logic for single items
            var sortedItems = effectiveItems.OrderBy(effectiveDateSelector).ToList();

            for (int i = 0; i < sortedItems.Count; i++)
            {
                var item = sortedItems[i];
                var expiryDate = expiryDateSelector?.Invoke(item);

                // Check if this item has an explicit expiry date
                bool hasExplicitExpiry = expiryDate.HasValue;
                bool isNotLast = i < sortedItems.Count - 1;

                // Skip items that have expired as of the specified date
                if (hasExplicitExpiry && expiryDate.Value <= asOfDate)
                {
                    continue;
                }

                if (hasExplicitExpiry && expiryDate.Value > asOfDate)
                {
                    // This item is valid as of the specified date
                }
                else if (!hasExplicitExpiry && isNotLast)
                {
                    // Check if the next item is effective after the specified date
                    var nextItemEffectiveDate = effectiveDateSelector(sortedItems[i + 1]);
                    if (nextItemEffectiveDate > asOfDate)
                    {
                        // This item is valid as of the specified date
                    }
                    else
                    {
                        // This item has been superseded
                        continue;
                    }
                }
                else if (!hasExplicitExpiry && !isNotLast)
                {
                    // This is the last item without explicit expiry, so it's the current one
                }

                result.Add(item);
                break; // Found the correct item
            }
        }

        return result;
    }


    /// <summary>
    /// Finds items that are effective at any point during the specified period.
    /// An item is included if it was effective for any part of the period [periodStart, periodEnd].
    /// </summary>
    public static IEnumerable<T> FindItemsActiveDuringPeriod<T>(
        IEnumerable<T> items,
        DateTime periodStart,
        DateTime periodEnd,
        Func<T, DateTime> effectiveDateSelector,
        Func<T, IComparable> identifierSelector = null,
        Func<T, DateTime?> expiryDateSelector = null)
    {
        // Overlap is tested as effective date no later than periodEnd and expiry after
        // periodStart, so periodEnd is inclusive and the expiry is exclusive.
        if (items == null) throw new ArgumentNullException(nameof(items));
        if (effectiveDateSelector == null) throw new ArgumentNullException(nameof(effectiveDateSelector));

        // First get all items with their expiry dates calculated
        var itemsWithExpiryDates = MatchExpiryDates(
            items,
            effectiveDateSelector,
            identifierSelector,
            expiryDateSelector).ToList();

        // Filter items that overlap with the specified period
        var result = new List<T>();

        // Unlike FindItemsEffectiveOnDate, every overlapping version is returned, not one per
        // identifier.
        foreach (var (item, expiryDate) in itemsWithExpiryDates)
        {
            var effectiveDate = effectiveDateSelector(item);

            // Skip if the item becomes effective after the period ends
            if (effectiveDate > periodEnd)
                continue;

            // Include if the item either:
            // 1. Has no expiry date (still active)
            // 2. OR has an expiry date that is after the period starts
            if (!expiryDate.HasValue || expiryDate.Value > periodStart)
            {
                result.Add(item);
            }
        }

        return result;
    }


    /// <summary>
    /// Finds items that are effective any time since a given date.
    /// This includes: items effective before the date but not expired, and items effective after the date.
    /// </summary>
    public static IEnumerable<T> FindItemsActiveSince<T>(IEnumerable<T> items, DateTime since, Func<T, DateTime> effectiveDateSelector, Func<T, IComparable> identifierSelector = null, Func<T, DateTime?> expiryDateSelector = null)
    {
        // Get items with their calculated expiry dates
        var itemsWithExpiryDates = MatchExpiryDates(items, effectiveDateSelector, identifierSelector, expiryDateSelector);

        // Filter items that are effective since the specified date (i.e., not expired yet as of that date)
        var result = new List<T>();

        // Effective date is never checked, so items starting after since are always included. Null
        // items or selector fail inside MatchExpiryDates.
        foreach (var (item, expiryDate) in itemsWithExpiryDates)
        {
            // Check if the item is effective any time since the specified date
            // It's included if:
            // 1. Its expiry date is after the specified date, OR
            // 2. It has no expiry date
            if (!expiryDate.HasValue || expiryDate.Value > since)
            {
                result.Add(item);
            }
        }

        return result;
    }
}
