/*
 * Combines, looks up and rescales cost records. AddBasicCosts adds two BasicCost lists position by
 * position. findDivLocCost and findDivLocExpense read the first cost whose location id and
 * division code match. SpreadCost shares a new total across cost groups in proportion to their
 * current totals. ToExpenseCosts and ReduceToExpenseCosts turn payroll and location costs into
 * expense amounts. The nested sealed classes are the function objects these methods hand to the F#
 * list, seq and array modules, and the stateless ones are shared through a static Instance.
 * DivLocCombo is a division-and-location record with value equality and ordering.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using OptimizedClosures = Microsoft.FSharp.Core.OptimizedClosures;
using Yummy.Financial;
using Yummy.Payroll;

namespace Yummy.Alg;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class FsBasicCosts
{
    /// <summary>
    /// Pairs the lists element by element through MapIndexed2, so both lists should hold the same
    /// cost lines in the same order; F# throws when their lengths differ. Each result keeps the
    /// label, cost type, location and division of the element from a and adds the two Cost values,
    /// e.g. a = [rent 10], b = [rent 5] gives [rent 15].
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpList<BasicCost> AddBasicCosts(FSharpList<BasicCost> a, FSharpList<BasicCost> b)
    {
        // MapIndexed2 supplies the position as the first argument, and AddIndexedBasicCosts
        // ignores it.
        FSharpFunc<int, FSharpFunc<BasicCost, FSharpFunc<BasicCost, BasicCost>>> funcOfIndex = AddIndexedBasicCosts.Instance;
        return ListModule.MapIndexed2<BasicCost, BasicCost, BasicCost>(funcOfIndex, a, b);
    }

    /// <summary>
    /// Returns the Cost of the first entry whose LocationId equals i and whose DivisionCode equals
    /// div, or 0 when no entry matches, so a missing line reads the same as a zero cost.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static decimal findDivLocCost(int i, string div, FSharpList<BasicCost> costs)
    {
        FSharpFunc<BasicCost, bool> predicate = new DivLocCostMatch(i, div);
        FSharpOption<BasicCost> fSharpOption = ListModule.TryFind(predicate, costs);
        // F# represents None as null, so this test is how a failed TryFind is detected.
        if (fSharpOption == null)
            return 0m;
        return fSharpOption.Value.Cost;
    }

    /// <summary>
    /// Same search as findDivLocCost through DivLocExpenseMatch, which matches the same entries,
    /// but returns the entry's Label, or an empty string when nothing matches.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static string findDivLocExpense(int i, string div, FSharpList<BasicCost> costs)
    {
        FSharpFunc<BasicCost, bool> predicate = new DivLocExpenseMatch(i, div);
        FSharpOption<BasicCost> fSharpOption = ListModule.TryFind(predicate, costs);
        if (fSharpOption == null)
            return "";
        return fSharpOption.Value.Label;
    }

    /// <summary>
    /// Rescales every cost to total * Cost / grandTotal, keeping each cost's share of the sum of
    /// group totals; e.g. groups with totals 30 and 10 and total = 80 give grandTotal 40, so a cost
    /// of 30 becomes 80 * 30 / 40 = 60 and a cost of 10 becomes 20.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static BasicCostGroup[] SpreadCost(BasicCostGroup[] costs, decimal total)
    {
        if (costs is null)
        {
            throw new ArgumentNullException("array");
        }

        // The sum of each group's Total is the one denominator used for every cost in every group.
        decimal grandTotal = 0m;
        for (int i = 0; i < costs.Length; i++)
        {
            grandTotal += costs[i].Total;
        }

        // When the totals sum to zero, including an empty input array, an empty array comes back
        // instead of one group per input, and no division by zero is attempted.
        if (grandTotal == 0)
        {
            return Array.Empty<BasicCostGroup>();
        }

        BasicCostGroup[] spreadGroups = new BasicCostGroup[costs.Length];
        for (int i = 0; i < spreadGroups.Length; i++)
        {
            BasicCostGroup basicCostGroup = costs[i];
            string label = basicCostGroup.Label;
            BasicCost[] groupCosts = basicCostGroup.Costs;
            BasicCost[] spreadCosts = new BasicCost[groupCosts.Length];
            int j = 0;
            while (j < spreadCosts.Length)
            {
                BasicCost basicCost = groupCosts[j];
                // Only Cost changes; label, cost type, location and division code are copied, e.g.
                // Cost 5 with total 100 and grandTotal 50 becomes 100 * 5 / 50 = 10.
                spreadCosts[j] = new BasicCost(basicCost.Label, basicCost.CostTypeId, basicCost.LocationId, basicCost.DivisionCode, total * basicCost.Cost / grandTotal);
                j++;
            }

            // Each output group keeps its input group's label, position and number of costs.
            spreadGroups[i] = new BasicCostGroup(label, spreadCosts);
        }

        return spreadGroups;
    }

    /// <summary>
    /// Converts each PayrollCost to an ExpenseCost holding its Expense and Total; Seq.map is lazy,
    /// so the conversion runs each time the result is enumerated.
    /// </summary>
    public static IEnumerable<ExpenseCost> ToExpenseCosts(IEnumerable<PayrollCost> a)
    {
        return SeqModule.Map((FSharpFunc<PayrollCost, ExpenseCost>)FsBasicCosts.PayrollCostToExpenseCost.Instance, a);
    }

    /// <summary>
    /// Groups location costs by their Expense string, with groups in order of first appearance,
    /// then sums each group's Cost into one ExpenseCost and drops the location; e.g. (wages, 1,
    /// 10), (rent, 1, 4), (wages, 2, 6) gives (wages, 16), (rent, 4).
    /// </summary>
    public static FSharpList<ExpenseCost> ReduceToExpenseCosts(FSharpList<LocationCost> locCosts)
    {
        return ListModule.Map((FSharpFunc<Tuple<string, FSharpList<LocationCost>>, ExpenseCost>)FsBasicCosts.ExpenseCostOfGroup.Instance, ListModule.GroupBy((FSharpFunc<LocationCost, string>)FsBasicCosts.ExpenseOfCost.Instance, locCosts));
    }

    /// <summary>
    /// Immutable record of a division code and a location id; equality, hashing and ordering all
    /// use both fields, so equal records hash alike.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DivLocCombo : IEquatable<DivLocCombo>, IStructuralEquatable, IComparable<DivLocCombo>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string divisionCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int locationId;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string DivisionCode
        {
            [DebuggerNonUserCode]
            get
            {
                return divisionCode;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int LocationId
        {
            [DebuggerNonUserCode]
            get
            {
                return locationId;
            }
        }

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DivLocCombo))]
        public DivLocCombo(string divisionCode, int locationId)
        {
            this.divisionCode = divisionCode;
            this.locationId = locationId;
        }

        /// <summary>
        /// Formats with the F# "%+A" structured printer, which shows the record's field names and
        /// values.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DivLocCombo, string>>(new PrintfFormat<FSharpFunc<DivLocCombo, string>, Unit, string, string, DivLocCombo>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders first by divisionCode with ordinal comparison, then by locationId; a null
        /// argument sorts before any instance. The division step can return any negative or
        /// positive number, so callers should read only the sign.
        /// </summary>
        public int CompareTo(DivLocCombo obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num = 0;
                    num = string.CompareOrdinal(divisionCode, obj.divisionCode);
                    if (num < 0)
                    {
                        return num;
                    }

                    if (num > 0)
                    {
                        return num;
                    }

                    int otherLocationId = obj.locationId;
                    // Subtracting the two flags gives -1, 0 or 1 without subtracting the ids
                    // themselves; e.g. 3 against 7 gives 0 - 1 = -1.
                    return ((locationId > otherLocationId) ? 1 : 0) - ((locationId < otherLocationId) ? 1 : 0);
                }

                return 1;
            }

            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of another type; null casts through
        /// and compares as greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((DivLocCombo)obj);
        }

        /// <summary>
        /// The comparer argument is not consulted; the order is the same as the typed CompareTo.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            DivLocCombo divLocCombo = (DivLocCombo)obj;
            if (this != null)
            {
                if (divLocCombo != null)
                {
                    int num = string.CompareOrdinal(divisionCode, divLocCombo.divisionCode);
                    if (num < 0)
                    {
                        return num;
                    }

                    if (num > 0)
                    {
                        return num;
                    }

                    int otherLocationId = divLocCombo.locationId;
                    return ((locationId > otherLocationId) ? 1 : 0) - ((locationId < otherLocationId) ? 1 : 0);
                }

                return 1;
            }

            if (divLocCombo != null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Mixes locationId and then the division code's hash into the running value using a fixed
        /// constant and shifts; a null code adds 0, and the comparer argument is not used.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + (locationId + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((divisionCode?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                return num;
            }

            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Equal only when the division codes are equal as strings and the location ids are equal;
        /// the comparer argument is not used.
        /// </summary>
        public bool Equals(DivLocCombo obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(divisionCode, obj.divisionCode))
                    {
                        return locationId == obj.locationId;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Objects of any other type, and null, are never equal to a DivLocCombo.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            DivLocCombo divLocCombo = this;
            if (obj is DivLocCombo divLocCombo2)
            {
                return divLocCombo.Equals(divLocCombo2, comp);
            }

            return false;
        }

        public bool Equals(DivLocCombo obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(divisionCode, obj.divisionCode))
                    {
                        return locationId == obj.locationId;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Delegates to the typed Equals for DivLocCombo arguments and returns false for anything
        /// else.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is DivLocCombo obj2)
            {
                return Equals(obj2);
            }

            return false;
        }
    }

    /// <summary>
    /// Three-argument form used by AddBasicCosts; deriving from the optimized closure base lets
    /// MapIndexed2 pass all three arguments in one call.
    /// </summary>
    [Serializable]
    internal sealed class AddIndexedBasicCosts : OptimizedClosures.FSharpFunc<int, BasicCost, BasicCost, BasicCost>
    {
        [DebuggerNonUserCode]
        internal AddIndexedBasicCosts()
        {
        }

        public override BasicCost Invoke(int i, BasicCost x, BasicCost y)
        {
            // Metadata comes from x only; y adds nothing but its Cost.
            return new BasicCost(x.Label, x.CostTypeId, x.LocationId, x.DivisionCode, x.Cost + y.Cost);
        }

        internal static readonly AddIndexedBasicCosts Instance = new AddIndexedBasicCosts();
    }

    /// <summary>
    /// Predicate for findDivLocCost holding the location id i and division code div to match.
    /// </summary>
    [Serializable]
    internal sealed class DivLocCostMatch : FSharpFunc<BasicCost, bool>
    {
        public int i;

        public string div;

        [DebuggerNonUserCode]
        internal DivLocCostMatch(int i, string div)
        {
            this.i = i;
            this.div = div;
        }

        public override bool Invoke(BasicCost a)
        {
            // The static string.Equals also treats two null division codes as a match.
            return a.LocationId == i && string.Equals(a.DivisionCode, div);
        }
    }

    /// <summary>
    /// Predicate for findDivLocExpense with the same captured location id and division code.
    /// </summary>
    [Serializable]
    internal sealed class DivLocExpenseMatch : FSharpFunc<BasicCost, bool>
    {
        public int i;

        public string div;

        [DebuggerNonUserCode]
        internal DivLocExpenseMatch(int i, string div)
        {
            this.i = i;
            this.div = div;
        }

        public override bool Invoke(BasicCost a)
        {
            int locationId = a.LocationId;
            // locationOrder is -1, 0 or 1 and is 0 exactly when the ids are equal, so this keeps
            // the same entries as DivLocCostMatch.
            int locationOrder = ((locationId < i) ? (-1) : 0) + ((locationId > i) ? 1 : 0);
            if (locationOrder == 0)
            {
                return string.Equals(a.DivisionCode, div);
            }

            return false;
        }
    }

    /// <summary>
    /// Two-argument form of the same addition as AddIndexedBasicCosts: the metadata of x with the
    /// summed Cost.
    /// </summary>
    [Serializable]
    internal sealed class AddBasicCost : OptimizedClosures.FSharpFunc<BasicCost, BasicCost, BasicCost>
    {
        [DebuggerNonUserCode]
        internal AddBasicCost()
        {
        }

        public override BasicCost Invoke(BasicCost x, BasicCost y)
        {
            return new BasicCost(x.Label, x.CostTypeId, x.LocationId, x.DivisionCode, x.Cost + y.Cost);
        }

        internal static readonly AddBasicCost Instance = new AddBasicCost();
    }

    [Serializable]
    internal sealed partial class AddBasicCostGroups : OptimizedClosures.FSharpFunc<BasicCostGroup, BasicCostGroup, BasicCostGroup>
    {
        /// <summary>
        /// Curried function applied to the costs at each position; F# Map2 throws when the two
        /// groups' Costs arrays differ in length.
        /// </summary>
        public FSharpFunc<BasicCost, FSharpFunc<BasicCost, BasicCost>> fun1;

        [DebuggerNonUserCode]
        internal AddBasicCostGroups(FSharpFunc<BasicCost, FSharpFunc<BasicCost, BasicCost>> fun1)
        {
            this.fun1 = fun1;
        }

        /// <summary>
        /// Adds two groups cost by cost, by position; the label comes from the first group.
        /// </summary>
        public override BasicCostGroup Invoke(BasicCostGroup a, BasicCostGroup b)
        {
            return new BasicCostGroup(a.Label, ArrayModule.Map2(fun1, a.Costs, b.Costs));
        }
    }

    /// <summary>
    /// Keeps the payroll cost's Expense and Total and nothing else.
    /// </summary>
    [Serializable]
    internal sealed class PayrollCostToExpenseCost : FSharpFunc<PayrollCost, ExpenseCost>
    {
        [DebuggerNonUserCode]
        internal PayrollCostToExpenseCost()
        {
        }

        public override ExpenseCost Invoke(PayrollCost x)
        {
            return new ExpenseCost(x.Expense, x.Total);
        }

        internal static readonly PayrollCostToExpenseCost Instance = new PayrollCostToExpenseCost();
    }

    [Serializable]
    internal sealed partial class ExpenseCostOfGroup : FSharpFunc<Tuple<string, FSharpList<LocationCost>>, ExpenseCost>
    {
        [DebuggerNonUserCode]
        internal ExpenseCostOfGroup()
        {
        }

        /// <summary>
        /// Item1 is the expense key and Item2 the costs sharing it; GroupBy never yields an empty
        /// group, so each sum covers at least one cost.
        /// </summary>
        public override ExpenseCost Invoke(Tuple<string, FSharpList<LocationCost>> g)
        {
            return new ExpenseCost(g.Item1, SeqModule.SumBy<LocationCost, decimal>(FuncConvert.FromFunc((LocationCost x) => x.Cost), g.Item2));
        }

        internal static readonly ExpenseCostOfGroup Instance = new ExpenseCostOfGroup();
    }

    /// <summary>
    /// Key selector for ReduceToExpenseCosts, so expense names that differ in any character,
    /// including case, form separate groups.
    /// </summary>
    [Serializable]
    internal sealed class ExpenseOfCost : FSharpFunc<LocationCost, string>
    {
        [DebuggerNonUserCode]
        internal ExpenseOfCost()
        {
        }

        public override string Invoke(LocationCost x)
        {
            return x.Expense;
        }

        internal static readonly ExpenseOfCost Instance = new ExpenseOfCost();
    }
}
