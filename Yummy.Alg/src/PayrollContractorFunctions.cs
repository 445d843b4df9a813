/*
 * Turns contractors' weekly costs into business payroll costs. For each weekly cost, the
 * contractor is looked up by id and MapToContractorReport works out the bill. The non-zero gross
 * cost lines then go to FsPayrollCosts.SplitTotal with the bill's subtotal. The lists from all
 * weekly costs are appended, grouped by expense and location, and summed into one line per pair.
 * FsPayrollCosts.MapToPayrollCosts then receives those lines with the sorted distinct location
 * ids. The nested classes are the function objects passed to the F# seq and list modules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using OptimizedClosures = Microsoft.FSharp.Core.OptimizedClosures;
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.Payroll;

namespace Yummy.Alg;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class PayrollContractorFunctions
{
    /// <summary>
    /// Scans from the front and stops at the first element that F# generic equality finds equal to
    /// x; an empty array gives false and a null array throws ArgumentNullException.
    /// </summary>
    internal static bool ArrayContains<T>(T x, T[] array)
    {
        if (array is null)
        {
            throw new ArgumentNullException("array");
        }

        bool found = false;
        int index = 0;
        while (!found && index < array.Length)
        {
            T element = array[index];
            found = LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(x, element);
            index++;
        }

        return found;
    }

    /// <summary>
    /// Curried form of ArrayContains: IsIn(x).Invoke(array) gives the same result as
    /// ArrayContains(x, array).
    /// </summary>
    internal static FSharpFunc<T[], bool> IsIn<T>(T x)
    {
        return new IsInClosure<T>(x);
    }

    /// <summary>
    /// The report is built here only to read its SubTotal, which excludes rent and GST. Costs whose
    /// expense is listed in NonGrossCosts are dropped first, then zero-cost lines, and the rest are
    /// passed with the subtotal to SplitTotal.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static FSharpList<LocationCost> ToRealFullLocationCosts(Contractor contractor, PayrollContractorWeeklyCost cost)
    {
        ContractorPayrollReport contractorPayrollReport = MapToContractorReport(cost, contractor);
        decimal subTotal = contractorPayrollReport.SubTotal;
        decimal gstAmount = contractorPayrollReport.GstAmount;
        return FsPayrollCosts.SplitTotal(SeqModule.ToList(SeqModule.Filter<LocationCost>((FSharpFunc<LocationCost, bool>)PayrollContractorFunctions.NonZeroCost.Instance, SeqModule.Filter<LocationCost>((FSharpFunc<LocationCost, bool>)PayrollContractorFunctions.NonGrossCost.Instance, cost.Costs))), subTotal);
    }

    /// <summary>
    /// Passes the costs together with their distinct location ids, sorted ascending, as an array;
    /// e.g. lines at locations 4, 2, 4 give [2, 4].
    /// </summary>
    internal static FSharpList<PayrollCost> RealFullLocationCostsToBusinessPayrollCosts(FSharpList<LocationCost> combinedCosts)
    {
        return FsPayrollCosts.MapToPayrollCosts(combinedCosts, ListModule.ToArray(ListModule.Sort(ListModule.Distinct(ListModule.Map((FSharpFunc<LocationCost, int>)PayrollContractorFunctions.LocationIdOfCost.Instance, combinedCosts)))));
    }
    /// <summary>
    /// The contractor's bill for the week, worked out from the weekly costs as
    /// ContractorPayrollReport.FromPayslips does from payslips.
    /// </summary>
    internal static ContractorPayrollReport MapToContractorReport(PayrollContractorWeeklyCost cost, Contractor contractor)
    {
        decimal gross = cost.GetGross();
        decimal super = cost.GetSuper();
        // Commission is charged on gross only, while work cover is charged on gross plus super.
        decimal commission = contractor.Commission * gross;
        decimal workCover = contractor.WorkCover * (gross + super);
        decimal rent = cost.GetRent();
        decimal subTotal = gross + super + commission + workCover;
        // GST applies to the subtotal but not to rent; e.g. gross 1000, super 100, commission 0.1,
        // work cover 0.02, rent 50 and GST 0.1 give subtotal 1000 + 100 + 100 + 22 = 1222 and
        // total 1222 + 50 + 122.2 = 1394.2.
        decimal total = subTotal + rent + subTotal * cost.GSTRate;
        return new ContractorPayrollReport(cost.Week.Date, contractor.Id, contractor.BusinessName, contractor.Commission, contractor.WorkCover, cost.GSTRate, gross, super, commission, workCover, 0m, rent, total);
    }

    /// <summary>
    /// Returns the first contractor with the id; Seq.find throws KeyNotFoundException when none has
    /// it, which stops the whole conversion.
    /// </summary>
    internal static Contractor FindContractor(IEnumerable<Contractor> contractors, int id)
    {
        return SeqModule.Find<Contractor>((FSharpFunc<Contractor, bool>)new PayrollContractorFunctions.ContractorHasId(id), contractors);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static IEnumerable<PayrollCost> PayrollContractorWeeklyCostsToBusinessPayrollCosts(IEnumerable<Contractor> contractors, IEnumerable<PayrollContractorWeeklyCost> costs)
    {
        IEnumerable<FSharpList<LocationCost>> enumerable = SeqModule.Map((FSharpFunc<PayrollContractorWeeklyCost, FSharpList<LocationCost>>)new PayrollContractorFunctions.ContractorLocationCosts(contractors), costs);
        // Appending in fold order keeps the weekly costs in input order and each week's lines in
        // their own order.
        FSharpList<LocationCost> acc = SeqModule.Fold((FSharpFunc<FSharpList<LocationCost>, FSharpFunc<FSharpList<LocationCost>, FSharpList<LocationCost>>>)PayrollContractorFunctions.AppendCosts.Instance, FSharpList<LocationCost>.Empty, enumerable);
        FSharpFunc<LocationCost, Tuple<string, int>> funResultOfKeys = PayrollContractorFunctions.ExpenseLocationKey.Instance;
        // Keys are compared structurally, so lines with the same expense and location merge across
        // weeks and contractors; e.g. (wages, 3) at 500 and at 700 become one (wages, 3, 1200).
        FSharpList<Tuple<Tuple<string, int>, FSharpList<LocationCost>>> tuplesOfExpenseAndLocAndCosts = ListModule.GroupBy(funResultOfKeys, acc);
        FSharpList<LocationCost> combinedCosts = ListModule.Map((FSharpFunc<Tuple<Tuple<string, int>, FSharpList<LocationCost>>, LocationCost>)PayrollContractorFunctions.CombineGroupedCosts.Instance, tuplesOfExpenseAndLocAndCosts);
        return RealFullLocationCostsToBusinessPayrollCosts(combinedCosts);
    }

    [Serializable]
    internal sealed partial class IsInClosure<T> : FSharpFunc<T[], bool>
    {
        /// <summary>
        /// The element searched for in each array passed to Invoke.
        /// </summary>
        public T value;

        [DebuggerNonUserCode]
        internal IsInClosure(T value)
        {
            this.value = value;
        }

        public override bool Invoke(T[] array)
        {
            return ArrayContains(value, array);
        }
    }

    /// <summary>
    /// Keeps only lines whose Cost is not exactly zero; negative costs pass.
    /// </summary>
    [Serializable]
    internal sealed class NonZeroCost : FSharpFunc<LocationCost, bool>
    {
        [DebuggerNonUserCode]
        internal NonZeroCost()
        {
        }

        public override bool Invoke(LocationCost x)
        {
            return x.Cost != 0m;
        }

        internal static readonly NonZeroCost Instance = new NonZeroCost();
    }

    [Serializable]
    internal sealed class NonGrossCost : FSharpFunc<LocationCost, bool>
    {
        [DebuggerNonUserCode]
        internal NonGrossCost()
        {
        }

        /// <summary>
        /// Returns true when the expense is not listed in NonGrossCosts, so used as a keep filter
        /// only gross costs survive.
        /// </summary>
        public override bool Invoke(LocationCost x)
        {
            string expense = x.Expense;
            // Membership uses exact string equality, so an expense differing in case from a listed
            // name counts as gross.
            string[] array = PayrollCostConstants.NonGrossCosts;
            return !PayrollContractorFunctions.IsIn(expense).Invoke(array);
        }

        internal static readonly NonGrossCost Instance = new NonGrossCost();
    }

    /// <summary>
    /// Selects the location id used to build the sorted distinct list passed to MapToPayrollCosts.
    /// </summary>
    [Serializable]
    internal sealed class LocationIdOfCost : FSharpFunc<LocationCost, int>
    {
        [DebuggerNonUserCode]
        internal LocationIdOfCost()
        {
        }

        public override int Invoke(LocationCost x)
        {
            return x.LocationId;
        }

        internal static readonly LocationIdOfCost Instance = new LocationIdOfCost();
    }

    [Serializable]
    internal sealed partial class ContractorHasId : FSharpFunc<Contractor, bool>
    {
        /// <summary>
        /// Contractor id that Invoke compares against each contractor's Id.
        /// </summary>
        public int id;

        [DebuggerNonUserCode]
        internal ContractorHasId(int id)
        {
            this.id = id;
        }

        public override bool Invoke(Contractor c)
        {
            return c.Id == id;
        }
    }

    /// <summary>
    /// Holds the contractor sequence and searches it from the start for every weekly cost, so the
    /// sequence is enumerated once per call.
    /// </summary>
    [Serializable]
    internal sealed class ContractorLocationCosts : FSharpFunc<PayrollContractorWeeklyCost, FSharpList<LocationCost>>
    {
        public IEnumerable<Contractor> contractors;

        [DebuggerNonUserCode]
        internal ContractorLocationCosts(IEnumerable<Contractor> contractors)
        {
            this.contractors = contractors;
        }

        public override FSharpList<LocationCost> Invoke(PayrollContractorWeeklyCost x)
        {
            return PayrollContractorFunctions.ToRealFullLocationCosts(PayrollContractorFunctions.FindContractor(contractors, x.ContractorId), x);
        }
    }

    /// <summary>
    /// Fold step that returns the accumulated list followed by the next weekly cost's lines.
    /// </summary>
    [Serializable]
    internal sealed class AppendCosts : OptimizedClosures.FSharpFunc<FSharpList<LocationCost>, FSharpList<LocationCost>, FSharpList<LocationCost>>
    {
        [DebuggerNonUserCode]
        internal AppendCosts()
        {
        }

        public override FSharpList<LocationCost> Invoke(FSharpList<LocationCost> acc, FSharpList<LocationCost> elem)
        {
            return Operators.op_Append(acc, elem);
        }

        internal static readonly AppendCosts Instance = new AppendCosts();
    }

    /// <summary>
    /// Grouping key pairing the expense name with the location id.
    /// </summary>
    [Serializable]
    internal sealed class ExpenseLocationKey : FSharpFunc<LocationCost, Tuple<string, int>>
    {
        [DebuggerNonUserCode]
        internal ExpenseLocationKey()
        {
        }

        public override Tuple<string, int> Invoke(LocationCost x)
        {
            return new Tuple<string, int>(x.Expense, x.LocationId);
        }

        internal static readonly ExpenseLocationKey Instance = new ExpenseLocationKey();
    }

    [Serializable]
    internal sealed partial class CombineGroupedCosts : FSharpFunc<Tuple<Tuple<string, int>, FSharpList<LocationCost>>, LocationCost>
    {
        [DebuggerNonUserCode]
        internal CombineGroupedCosts()
        {
        }

        /// <summary>
        /// One cost line per (expense, location) group, holding the group's summed cost.
        /// </summary>
        public override LocationCost Invoke(Tuple<Tuple<string, int>, FSharpList<LocationCost>> g)
        {
            // The key's two parts become the expense and location of the new line.
            return new LocationCost(g.Item1.Item1, g.Item1.Item2, SeqModule.SumBy<LocationCost, decimal>(FuncConvert.FromFunc((LocationCost x) => x.Cost), g.Item2));
        }

        internal static readonly CombineGroupedCosts Instance = new CombineGroupedCosts();
    }
}
