/*
 * Classifies payroll payslip items and looks up timesheet activity names for later costing. Each
 * predicate and mapper is a small FSharpFunc subclass: stateless ones expose a shared Instance,
 * and parameterised ones keep their argument in a public field that Invoke reads. Piecework items
 * are tagged with a wage area by prefix-matching their description against an ordered list of area
 * names, and DiscriminatedPayslipItem carries that tag together with the item under structural
 * equality. Other predicates select items by numeric type id, single values or inclusive ranges,
 * by owning employee, or keep location costs above zero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Yummy.Financial;
using Yummy.Payroll;
using Yummy.Work;

namespace Yummy.Alg
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class PayrollCostsPreProcessor
    {
        /// <summary>
        /// Linear membership test using F# generic equality, so elements are compared by value
        /// rather than by reference. For example, x = 3 and array [1, 3] fails at index 0, matches
        /// at index 1 and returns true.
        /// </summary>
        internal static bool ArrayContains<T>(T x, T[] array)
        {
            // A null array is rejected up front rather than failing on the Length read inside the
            // loop.
            if (object.ReferenceEquals(array, null))
            {
                throw new ArgumentNullException("array");
            }

            bool found = false;
            int index = 0;
            T element;
            // The loop ends either by finding a match, which falls through to return true, or by
            // running past the last element.
            while (!found)
            {
                if (index < array.Length)
                {
                    element = array[index];
                    // index is advanced even on the matching pass; that is harmless because the
                    // loop exits as soon as found is true.
                    found = LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(x, element);
                    index = index + 1;
                    continue;
                }

                // Reached when every element has been checked without a match, including at once
                // for an empty array.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Curried form: the value is captured now, and the returned function takes the array later
        /// and answers true when the value is absent from it.
        /// </summary>
        public static FSharpFunc<T[], bool> notIn<T>(T x)
        {
            return new NotInFunc<T>(x);
        }

        /// <summary>
        /// Returns the Description of the first activity whose Id equals id, or "Unknown" when id
        /// is null or nothing matches. A null id never matches (see ActivityHasOptionalId), so for
        /// id = null the result is "Unknown" even if the sequence is empty.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static string FindActivityNameFromId(IEnumerable<TimesheetActivity> activities, int? id)
        {
            FSharpOption<TimesheetActivity> match =
                SeqModule.TryFind<TimesheetActivity>(new ActivityHasOptionalId(id), activities);
            // TryFind gives null for "no match", so a non-null option always holds an activity.
            if (match != null)
            {
                return match.Value.Description;
            }

            return "Unknown";
        }

        /// <summary>
        /// Unlike FindActivityNameFromId there is no fallback: SeqModule.Find throws
        /// KeyNotFoundException when no activity has the given Id.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static string GetActivityNameFromId(IEnumerable<TimesheetActivity> activities, int id)
        {
            return SeqModule.Find<TimesheetActivity>(new ActivityHasId(id), activities).Description;
        }

        /// <summary>
        /// Inclusive range test: lo &lt;= x &lt;= hi.
        /// </summary>
        public static bool op_GreaterEqualsLess(int x, int lo, int hi)
        {
            // When lo exceeds hi no x passes both tests, so the result is false.
            return x >= lo && x <= hi;
        }

        /// <summary>
        /// Sorts a piecework item into the first wage area its description names, or into "Other
        /// Piecemeal" when it names none.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static DiscriminatedPayslipItem processPiecemealItem(string[] wageAreas, PayslipItemPlus item)
        {
            // Areas are tried in array order and the first prefix match wins. With ["Pack",
            // "Packing"] and the description "Packing shed", "Pack" is chosen, so a longer, more
            // specific name must come before any shorter name that is its prefix.
            FSharpOption<string> area = ArrayModule.TryFind<string>(new ItemStringPredicate(item), wageAreas);
            // An empty area list or a null description gives no match, so the item lands in "Other
            // Piecemeal".
            return new DiscriminatedPayslipItem(area != null ? area.Value : "Other Piecemeal", item);
        }

        /// <summary>
        /// Closure returned by notIn, holding the value to look for.
        /// </summary>
        [Serializable]
        internal sealed class NotInFunc<T> : FSharpFunc<T[], bool>
        {
            public T value;

            [DebuggerNonUserCode]
            internal NotInFunc(T value)
            {
                this.value = value;
            }

            /// <summary>
            /// Throws ArgumentNullException through ArrayContains when the array is null.
            /// </summary>
            public override bool Invoke(T[] array)
            {
                return !ArrayContains(value, array);
            }
        }

        /// <summary>
        /// Immutable pair of a cost area name and the payslip item assigned to it, with value
        /// equality over both fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class DiscriminatedPayslipItem :
            IEquatable<DiscriminatedPayslipItem>,
            IStructuralEquatable
        {
            /// <summary>
            /// Backing fields are internal so the predicates here (CostAreaIs, IsOtherPiecemeal)
            /// can read them directly.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string costAreaField;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PayslipItemPlus itemField;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string CostArea
            {
                [DebuggerNonUserCode]
                get
                {
                    return costAreaField;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public PayslipItemPlus Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return itemField;
                }
            }

            /// <summary>
            /// Stores both values without validation; a null cost area is allowed and is handled by
            /// hashing and equality.
            /// </summary>
            [DynamicDependency(
                DynamicallyAccessedMemberTypes.PublicFields |
                DynamicallyAccessedMemberTypes.PublicProperties |
                DynamicallyAccessedMemberTypes.NonPublicFields |
                DynamicallyAccessedMemberTypes.NonPublicProperties,
                typeof(DiscriminatedPayslipItem))]
            public DiscriminatedPayslipItem(
                string costArea,
                PayslipItemPlus item)
            {
                costAreaField = costArea;
                itemField = item;
            }

            /// <summary>
            /// Formats with the F# "%+A" pattern, which prints the record's fields in structured
            /// form.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<
                    FSharpFunc<DiscriminatedPayslipItem, string>>(
                    new PrintfFormat<FSharpFunc<DiscriminatedPayslipItem, string>,
                        Unit, string, string, DiscriminatedPayslipItem>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Combines the item's hash first and the cost area's hash second, each step adding
            /// -1640531527 to the new hash plus a shifted mix of the running value.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    // Since hash starts at 0, both shifts are 0 here, so this step is just
                    // -1640531527 plus the item's hash from the supplied comparer.
                    hash = -1640531527 +
                           (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PayslipItemPlus>(comp, itemField) +
                            ((hash << 6) + (hash >> 2)));
                    int previous = hash;
                    // A null cost area contributes 0; string.GetHashCode is used directly rather
                    // than the comparer, matching the ordinal string.Equals used in Equals.
                    hash = -1640531527 +
                           ((!(costAreaField is null) ? costAreaField.GetHashCode() : 0) +
                            ((previous << 6) + (previous >> 2)));
                    return hash;
                }

                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer so this hash agrees with the structural Equals
            /// overloads.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Cost areas are compared with ordinal, case-sensitive string.Equals, and the item is
            /// compared only when the areas match, using the supplied comparer.
            /// </summary>
            public bool Equals(DiscriminatedPayslipItem obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(costAreaField, obj.costAreaField))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PayslipItemPlus>(comp, itemField, obj.itemField);
                        }

                        return false;
                    }

                    return false;
                }

                // Two null references count as equal.
                return obj is null;
            }

            /// <summary>
            /// Anything that is not a DiscriminatedPayslipItem, including null, is unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (obj is DiscriminatedPayslipItem y)
                {
                    return Equals(y, comp);
                }

                return false;
            }

            /// <summary>
            /// Same field order as the comparer overload, but the item is compared with F# generic
            /// equality and no external comparer.
            /// </summary>
            public bool Equals(DiscriminatedPayslipItem obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(costAreaField, obj.costAreaField))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<PayslipItemPlus>(itemField, obj.itemField);
                        }

                        return false;
                    }

                    return false;
                }

                return obj is null;
            }

            /// <summary>
            /// Routes through the typed Equals; other types and null give false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (obj is DiscriminatedPayslipItem y)
                {
                    return Equals(y);
                }

                return false;
            }
        }

        /// <summary>
        /// Predicate that matches an activity by an optional id; a null id matches nothing.
        /// </summary>
        [Serializable]
        internal sealed class ActivityHasOptionalId : FSharpFunc<TimesheetActivity, bool>
        {
            public int? id;

            [DebuggerNonUserCode]
            internal ActivityHasOptionalId(int? id)
            {
                this.id = id;
            }

            public override bool Invoke(TimesheetActivity activity)
            {
                // With no id there is nothing to compare, so every activity is rejected.
                if (id.HasValue)
                {
                    return activity.Id == id.Value;
                }

                return false;
            }
        }

        /// <summary>
        /// Predicate for GetActivityNameFromId comparing the activity Id with a required id.
        /// </summary>
        [Serializable]
        internal sealed class ActivityHasId : FSharpFunc<TimesheetActivity, bool>
        {
            public int id;

            [DebuggerNonUserCode]
            internal ActivityHasId(int id)
            {
                this.id = id;
            }

            public override bool Invoke(TimesheetActivity activity)
            {
                return activity.Id == id;
            }
        }

        /// <summary>
        /// Tested against each wage area by processPiecemealItem, holding the item whose
        /// description is being classified.
        /// </summary>
        [Serializable]
        internal sealed class ItemStringPredicate : FSharpFunc<string, bool>
        {
            public PayslipItemPlus item;

            [DebuggerNonUserCode]
            internal ItemStringPredicate(PayslipItemPlus item)
            {
                this.item = item;
            }

            /// <summary>
            /// True when the item's description starts with the given cost area name.
            /// </summary>
            public override bool Invoke(string area)
            {
                // Ordinal comparison, so case differs between "pick" and "Pick" and no culture
                // rules apply; a null description never matches.
                return item.Description != null && item.Description.StartsWith(area, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Partially applied processPiecemealItem: the wage areas are fixed up front and each item
        /// is mapped to its tagged form.
        /// </summary>
        [Serializable]
        internal sealed class ProcessPiecemealItemFunc : FSharpFunc<PayslipItemPlus, DiscriminatedPayslipItem>
        {
            public string[] wageAreas;

            [DebuggerNonUserCode]
            internal ProcessPiecemealItemFunc(string[] wageAreas)
            {
                this.wageAreas = wageAreas;
            }

            public override DiscriminatedPayslipItem Invoke(PayslipItemPlus item)
            {
                return processPiecemealItem(wageAreas, item);
            }
        }

        /// <summary>
        /// Keeps tagged items whose cost area equals the captured name, compared ordinally and
        /// case-sensitively.
        /// </summary>
        [Serializable]
        internal sealed class CostAreaIs : FSharpFunc<DiscriminatedPayslipItem, bool>
        {
            public string costArea;

            [DebuggerNonUserCode]
            internal CostAreaIs(string costArea)
            {
                this.costArea = costArea;
            }

            public override bool Invoke(DiscriminatedPayslipItem x)
            {
                return string.Equals(x.costAreaField, costArea);
            }
        }

        [Serializable]
        internal sealed class IsOtherPiecemeal : FSharpFunc<DiscriminatedPayslipItem, bool>
        {
            [DebuggerNonUserCode]
            internal IsOtherPiecemeal()
            {
            }

            public override bool Invoke(DiscriminatedPayslipItem x)
            {
                // Selects the items that processPiecemealItem could not place in any named wage
                // area.
                return string.Equals(x.costAreaField, "Other Piecemeal");
            }

            /// <summary>
            /// The predicate holds no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly IsOtherPiecemeal Instance = new IsOtherPiecemeal();
        }

        /// <summary>
        /// Keeps location costs strictly greater than zero; zero and negative costs are dropped.
        /// </summary>
        [Serializable]
        internal sealed class PositiveLocationCost : FSharpFunc<LocationCost, bool>
        {
            [DebuggerNonUserCode]
            internal PositiveLocationCost()
            {
            }

            public override bool Invoke(LocationCost x)
            {
                return x.Cost > 0m;
            }

            internal static readonly PositiveLocationCost Instance = new PositiveLocationCost();
        }

        /// <summary>
        /// Type-id predicates over PayslipItemPlus each test one exact PayslipItemTypeId or one
        /// inclusive range.
        /// </summary>
        [Serializable]
        internal sealed class IsPayslipItemType1 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType1()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 1;
            }

            internal static readonly IsPayslipItemType1 Instance = new IsPayslipItemType1();
        }

        [Serializable]
        internal sealed class IsPayslipItemType2 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType2()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 2;
            }

            internal static readonly IsPayslipItemType2 Instance = new IsPayslipItemType2();
        }

        /// <summary>
        /// Inclusive on both ends: 3 and 99 match, 2 and 100 do not.
        /// </summary>
        [Serializable]
        internal sealed class IsPayslipItemType3To99 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType3To99()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return op_GreaterEqualsLess(item.PayslipItemTypeId, 3, 99);
            }

            internal static readonly IsPayslipItemType3To99 Instance = new IsPayslipItemType3To99();
        }

        [Serializable]
        internal sealed class IsPayslipItemType100 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType100()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 100;
            }

            internal static readonly IsPayslipItemType100 Instance = new IsPayslipItemType100();
        }

        [Serializable]
        internal sealed class IsPayslipItemType101 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType101()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 101;
            }

            internal static readonly IsPayslipItemType101 Instance = new IsPayslipItemType101();
        }

        [Serializable]
        internal sealed class IsPayslipItemType102 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType102()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 102;
            }

            internal static readonly IsPayslipItemType102 Instance = new IsPayslipItemType102();
        }

        /// <summary>
        /// Matches exactly the ids 200, 201 and 202.
        /// </summary>
        [Serializable]
        internal sealed class IsPayslipItemType200To202 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType200To202()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return op_GreaterEqualsLess(item.PayslipItemTypeId, 200, 202);
            }

            internal static readonly IsPayslipItemType200To202 Instance = new IsPayslipItemType200To202();
        }

        [Serializable]
        internal sealed class IsPayslipItemType299 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal IsPayslipItemType299()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return item.PayslipItemTypeId == 299;
            }

            internal static readonly IsPayslipItemType299 Instance = new IsPayslipItemType299();
        }

        /// <summary>
        /// Matches items owned by one employee whose type id is below 100.
        /// </summary>
        [Serializable]
        internal sealed class IsOwnerItemBelow100 : FSharpFunc<PayslipItemPlus, bool>
        {
            public int ownerId;

            [DebuggerNonUserCode]
            internal IsOwnerItemBelow100(int ownerId)
            {
                this.ownerId = ownerId;
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                // The test is a plain less-than, so ids 0 and negative ids also pass this check.
                if (item.PayslipItemTypeId < 100)
                {
                    // A missing EmployeeId is read as -1, so such items match only when ownerId is
                    // itself -1.
                    return item.EmployeeId.GetValueOrDefault(-1) == ownerId;
                }

                return false;
            }
        }

        /// <summary>
        /// Predicate that rejects every item, whatever its contents.
        /// </summary>
        [Serializable]
        internal sealed class NeverMatchItem : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal NeverMatchItem()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return false;
            }

            internal static readonly NeverMatchItem Instance = new NeverMatchItem();
        }

        /// <summary>
        /// Same owner test as IsOwnerItemBelow100, but limited to type id 101.
        /// </summary>
        [Serializable]
        internal sealed class IsOwnerItemType101 : FSharpFunc<PayslipItemPlus, bool>
        {
            public int ownerId;

            [DebuggerNonUserCode]
            internal IsOwnerItemType101(int ownerId)
            {
                this.ownerId = ownerId;
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                if (item.PayslipItemTypeId == 101)
                {
                    return item.EmployeeId.GetValueOrDefault(-1) == ownerId;
                }

                return false;
            }
        }

        /// <summary>
        /// Like NeverMatchItem, answers false for every item.
        /// </summary>
        [Serializable]
        internal sealed class NeverMatchItem2 : FSharpFunc<PayslipItemPlus, bool>
        {
            [DebuggerNonUserCode]
            internal NeverMatchItem2()
            {
            }

            public override bool Invoke(PayslipItemPlus item)
            {
                return false;
            }

            internal static readonly NeverMatchItem2 Instance = new NeverMatchItem2();
        }

        /// <summary>
        /// Maps a display row to its activity's name by looking up the row's activity id in the
        /// captured activity list.
        /// </summary>
        [Serializable]
        internal sealed class DisplayItemActivityName : FSharpFunc<PayslipItemDisplayViewModel, string>
        {
            public IEnumerable<TimesheetActivity> activities;

            [DebuggerNonUserCode]
            internal DisplayItemActivityName(IEnumerable<TimesheetActivity> activities)
            {
                this.activities = activities;
            }

            public override string Invoke(PayslipItemDisplayViewModel x)
            {
                IEnumerable<TimesheetActivity> source = activities;
                int? none = default;
                // A row without an Activity passes a null id, so FindActivityNameFromId returns
                // "Unknown" for it.
                int? id = ((!(x.Activity == null)) ? new int?(x.Activity.Id) : none);
                return FindActivityNameFromId(source, id);
            }
        }

        /// <summary>
        /// Same positive-cost test as PositiveLocationCost.
        /// </summary>
        [Serializable]
        internal sealed class PositiveLocationCost2 : FSharpFunc<LocationCost, bool>
        {
            [DebuggerNonUserCode]
            internal PositiveLocationCost2()
            {
            }

            public override bool Invoke(LocationCost x)
            {
                return x.Cost > 0m;
            }

            internal static readonly PositiveLocationCost2 Instance = new PositiveLocationCost2();
        }

        /// <summary>
        /// These predicates test ItemType.Id on display view models rather than PayslipItemTypeId
        /// on PayslipItemPlus.
        /// </summary>
        [Serializable]
        internal sealed class IsDisplayItemType1 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType1()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 1;
            }

            internal static readonly IsDisplayItemType1 Instance = new IsDisplayItemType1();
        }

        [Serializable]
        internal sealed class IsDisplayItemType2 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType2()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 2;
            }

            internal static readonly IsDisplayItemType2 Instance = new IsDisplayItemType2();
        }

        [Serializable]
        internal sealed class IsDisplayItemType92 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType92()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 92;
            }

            internal static readonly IsDisplayItemType92 Instance = new IsDisplayItemType92();
        }

        /// <summary>
        /// Matches id 3 and the inclusive range 5 to 90; id 4 is excluded, as are 1, 2 and anything
        /// above 90.
        /// </summary>
        [Serializable]
        internal sealed class IsDisplayItemType3Or5To90 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType3Or5To90()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                // For example, 5 and 90 return here, while 4 fails this range and then fails the
                // id 3 test, giving false.
                if (op_GreaterEqualsLess(item.ItemType.Id, 5, 90))
                {
                    return true;
                }

                return item.ItemType.Id == 3;
            }

            internal static readonly IsDisplayItemType3Or5To90 Instance = new IsDisplayItemType3Or5To90();
        }

        /// <summary>
        /// Inclusive range, so it also covers 92, which IsDisplayItemType92 matches on its own.
        /// </summary>
        [Serializable]
        internal sealed class IsDisplayItemType91To99 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType91To99()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return op_GreaterEqualsLess(item.ItemType.Id, 91, 99);
            }

            internal static readonly IsDisplayItemType91To99 Instance = new IsDisplayItemType91To99();
        }

        [Serializable]
        internal sealed class IsDisplayItemType100 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType100()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 100;
            }

            internal static readonly IsDisplayItemType100 Instance = new IsDisplayItemType100();
        }

        [Serializable]
        internal sealed class IsDisplayItemType120 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType120()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 120;
            }

            internal static readonly IsDisplayItemType120 Instance = new IsDisplayItemType120();
        }

        /// <summary>
        /// Matches only ids 280 and 281.
        /// </summary>
        [Serializable]
        internal sealed class IsDisplayItemType280To281 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType280To281()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return op_GreaterEqualsLess(item.ItemType.Id, 280, 281);
            }

            internal static readonly IsDisplayItemType280To281 Instance = new IsDisplayItemType280To281();
        }

        [Serializable]
        internal sealed class IsDisplayItemType200To202 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType200To202()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return op_GreaterEqualsLess(item.ItemType.Id, 200, 202);
            }

            internal static readonly IsDisplayItemType200To202 Instance = new IsDisplayItemType200To202();
        }

        [Serializable]
        internal sealed class IsDisplayItemType299 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsDisplayItemType299()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return item.ItemType.Id == 299;
            }

            internal static readonly IsDisplayItemType299 Instance = new IsDisplayItemType299();
        }

        /// <summary>
        /// Complement of IsDisplayItemType120: every other id passes.
        /// </summary>
        [Serializable]
        internal sealed class IsNotDisplayItemType120 : FSharpFunc<PayslipItemDisplayViewModel, bool>
        {
            [DebuggerNonUserCode]
            internal IsNotDisplayItemType120()
            {
            }

            public override bool Invoke(PayslipItemDisplayViewModel item)
            {
                return !(item.ItemType.Id == 120);
            }

            internal static readonly IsNotDisplayItemType120 Instance = new IsNotDisplayItemType120();
        }

        /// <summary>
        /// Same positive-cost test as PositiveLocationCost.
        /// </summary>
        [Serializable]
        internal sealed class PositiveLocationCost3 : FSharpFunc<LocationCost, bool>
        {
            [DebuggerNonUserCode]
            internal PositiveLocationCost3()
            {
            }

            public override bool Invoke(LocationCost x)
            {
                return x.Cost > 0m;
            }

            internal static readonly PositiveLocationCost3 Instance = new PositiveLocationCost3();
        }
    }

    /// <summary>
    /// Small conversion helpers shared by the processing code.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class AlgInfrastructure
    {
        /// <summary>
        /// Turns a nullable value type into an F# option, so a present value v becomes Some v.
        /// </summary>
        public static FSharpOption<T> NullableToOption<T>(T? n) where T : struct
        {
            if (n.HasValue)
            {
                return FSharpOption<T>.Some(n.Value);
            }

            // F# represents None as null, so a missing value maps to the empty option.
            return null;
        }
    }
}
