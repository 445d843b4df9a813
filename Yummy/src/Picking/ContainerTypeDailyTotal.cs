/*
 * Rolls weigh-in display rows up into one total per container type, keyed on outer name, inner
 * name, inner-unit flag and denominator. From groups the rows, sums the outer count, inner count
 * and net weight, and carries whole outers out of the summed inner remainder. The private
 * constructor only stores these results, so instances come only from From.
 */
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Picking;

public class ContainerTypeDailyTotal
{
    private ContainerTypeDailyTotal(double totalOuterContainers, int totalInnerContainers, int remainder, double totalNetWeight, string innerDisplayName, string outerDisplayName, bool hasInnerUnit)
    {
        TotalOuterContainers = totalOuterContainers;
        TotalInnerContainers = totalInnerContainers;
        Remainder = remainder;
        TotalNetWeight = totalNetWeight;
        InnerDisplayName = innerDisplayName;
        OuterDisplayName = outerDisplayName;
        HasInnerUnit = hasInnerUnit;
    }

    public double TotalOuterContainers { get; }
    public int TotalInnerContainers { get; }
    public int Remainder { get; }
    public double TotalNetWeight { get; }
    public string InnerDisplayName { get; }
    public string OuterDisplayName { get; }
    public bool HasInnerUnit { get; }
    public bool HasRemainder => Remainder != 0;

    /// <summary>
    /// Both ToArray calls make the result eager, so the input is read once when From runs. Rows
    /// that differ only in Denominator land in separate totals.
    /// </summary>
    public static IEnumerable<ContainerTypeDailyTotal> From(IEnumerable<WeighInDisplayViewModel> collection)
    {
        return collection.GroupBy(a => (a.OuterDisplayName, a.InnerDisplayName, a.HasInnerUnit, a.Denominator)).ToArray().Select(gr =>
        {
            var outerCount = gr.Sum(a => a.FullOuterCount);
            var hasInnerUnit = gr.Key.HasInnerUnit;
            var innerRemainder = hasInnerUnit ? gr.Sum(a => a.InnerRemainder) : 0;
            // Carry example: with Denominator 6 and a summed remainder of 14, outerCount gains 14
            // / 6 = 2 by integer division and the remainder becomes 14 % 6 = 2. A zero Denominator
            // throws here once any remainder is positive.
            if (innerRemainder > 0)
            {
                outerCount += (innerRemainder / gr.Key.Denominator);
                innerRemainder = (innerRemainder) % (gr.Key.Denominator);
            }
            // The inner count is summed on its own and is not changed by the carry above.
            var innerCount = hasInnerUnit ? gr.Sum(a => a.FullInnerCount) : 0;
            var innerDisplayName = gr.Key.InnerDisplayName;
            var outerDisplayName = gr.Key.OuterDisplayName;
            var netWeight = gr.Sum(a => a.NetWeight);
            return new ContainerTypeDailyTotal(outerCount, innerCount, innerRemainder, netWeight, innerDisplayName, outerDisplayName, hasInnerUnit);
        }).ToArray();
    }
}
