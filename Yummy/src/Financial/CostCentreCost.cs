/*
 * Turns pay data into cost lines, one per cost centre, location, activity and cost type, with cost
 * and hours summed inside each group. The two From overloads build these lines from payslip view
 * models or from flat pay items. Combine merges lines that already exist by the same key. Basic
 * makes a line that carries only a cost type. Each factory groups on every identifying field,
 * sorts the groups, and returns a materialised list, so the result does not re-run the query when
 * enumerated again.
 */
using Yummy.Payroll;

namespace Yummy.Financial
{
    /// <summary>
    /// Record equality and GetHashCode cover every property, Cost and HoursWorked included, so two
    /// lines with the same key but different amounts are not equal.
    /// </summary>
    public record CostCentreCost : IPayCost
    {
        public string? DivisionCode { get; init; }
        public string? DivisionName { get; init; }
        public string? DivisionCostCentreCode { get; init; }
        public int? LocationId { get; init; }
        public string? State { get; init; }
        public string? Region { get; init; }
        public string? LocationName { get; init; }
        public string? LocationCostCentreCode { get; init; }
        public string? OrgCode { get; init; }
        public string? Category { get; init; }
        public string? GlCode { get; init; }
        public int? ActivityId { get; init; }
        public string? ActivityName { get; init; }
        public int CostTypeId { get; init; }
        public string? CostTypeName { get; init; }
        public decimal HoursWorked { get; init; }

        /// <summary>
        /// Only the constructor and AddToCost can set this, unlike the init-only key fields.
        /// Changing it also changes the record's equality and hash code, so a line held in a
        /// hash-based collection should not be changed while it is there.
        /// </summary>
        public decimal Cost { get; protected set; }

        /// <summary>
        /// Adds in place without checking the sign, so a negative amount lowers the cost.
        /// </summary>
        public void AddToCost(decimal amountToAdd) => this.Cost += amountToAdd;

        /// <summary>
        /// The dollar sign is literal text and Cost uses the default decimal format, so a cost of
        /// 12.50 gives "X at Y: $12.50". Null names show as empty text.
        /// </summary>
        public override string ToString() => $"{this.ActivityName} at {this.LocationName}: ${this.Cost}";

        /// <summary>
        /// Takes Cost before HoursWorked, which is the reverse of the order the properties are
        /// declared in. Callers pass these two arguments by position, so that order matters.
        /// </summary>
        public CostCentreCost(string? DivisionCode,
        string? DivisionName,
        string? DivisionCostCentreCode,
        int? LocationId,
        string? State,
        string? Region,
        string? LocationName,
        string? LocationCostCentreCode,
        string? OrgCode,
        string? Category,
        string? GlCode,
        int? ActivityId,
        string? ActivityName,
        int CostTypeId,
        string? CostTypeName,
        decimal Cost,
        decimal HoursWorked)
        {
            this.DivisionCode = DivisionCode;
            this.DivisionName = DivisionName;
            this.DivisionCostCentreCode = DivisionCostCentreCode;
            this.LocationId = LocationId;
            this.State = State;
            this.Region = Region;
            this.LocationName = LocationName;
            this.LocationCostCentreCode = LocationCostCentreCode;
            this.OrgCode = OrgCode;
            this.Category = Category;
            this.GlCode = GlCode;
            this.ActivityId = ActivityId;
            this.ActivityName = ActivityName;
            this.CostTypeId = CostTypeId;
            this.CostTypeName = CostTypeName;
            this.Cost = Cost;
            this.HoursWorked = HoursWorked;
        }

        /// <summary>
        /// Outputs values in the same order as the constructor, Cost before HoursWorked, so
        /// positional patterns match the constructor's argument order.
        /// </summary>
        public void Deconstruct(out string? DivisionCode,
        out string? DivisionName,
        out string? DivisionCostCentreCode,
        out int? LocationId,
        out string? State,
        out string? Region,
        out string? LocationName,
        out string? LocationCostCentreCode,
        out string? OrgCode,
        out string? Category,
        out string? GlCode,
        out int? ActivityId,
        out string? ActivityName,
        out int CostTypeId,
        out string? CostTypeName,
        out decimal Cost,
        out decimal HoursWorked)
        {
            DivisionCode = this.DivisionCode;
            DivisionName = this.DivisionName;
            DivisionCostCentreCode = this.DivisionCostCentreCode;
            LocationId = this.LocationId;
            State = this.State;
            Region = this.Region;
            LocationName = this.LocationName;
            LocationCostCentreCode = this.LocationCostCentreCode;
            OrgCode = this.OrgCode;
            Category = this.Category;
            GlCode = this.GlCode;
            ActivityId = this.ActivityId;
            ActivityName = this.ActivityName;
            CostTypeId = this.CostTypeId;
            CostTypeName = this.CostTypeName;
            Cost = this.Cost;
            HoursWorked = this.HoursWorked;
        }

        /// <summary>
        /// Groups on all fields except Cost and HoursWorked, which are summed. For example, two
        /// lines with the same key, costs 10 and 5.5 and hours 2 and 1, become one line with cost
        /// 15.5 and 3 hours. Anonymous-type keys compare strings by value and treat two nulls as
        /// equal. Empty input gives an empty list.
        /// </summary>
        public static IEnumerable<CostCentreCost> Combine(IEnumerable<CostCentreCost> costs)
        {
            return costs
                .GroupBy(c => new
                {
                    c.DivisionCode,
                    c.DivisionName,
                    c.DivisionCostCentreCode,
                    c.LocationId,
                    c.State,
                    c.Region,
                    c.LocationName,
                    c.LocationCostCentreCode,
                    c.OrgCode,
                    c.Category,
                    c.GlCode,
                    c.ActivityId,
                    c.ActivityName,
                    c.CostTypeId,
                    c.CostTypeName,
                })
                .OrderBy(g => g.Key.CostTypeId)
                .ThenBy(g => g.Key.State)
                .ThenBy(g => g.Key.Region)
                .ThenBy(g => g.Key.LocationName)
                .ThenBy(g => g.Key.OrgCode)
                .ThenBy(g => g.Key.Category)
                .ThenBy(g => g.Key.GlCode)
                .ThenBy(g => g.Key.ActivityName)
                .Select(g => new CostCentreCost(
                                        g.Key.DivisionCode,
                                        g.Key.DivisionName,
                                        g.Key.DivisionCostCentreCode,
                                        g.Key.LocationId,
                                        g.Key.State,
                                        g.Key.Region,
                                        g.Key.LocationName,
                                        g.Key.LocationCostCentreCode,
                                        g.Key.OrgCode,
                                        g.Key.Category,
                                        g.Key.GlCode,
                                        g.Key.ActivityId,
                                        g.Key.ActivityName,
                                        g.Key.CostTypeId,
                                        g.Key.CostTypeName,
                                        g.Sum(a => a.Cost),
                                        g.Sum(a => a.HoursWorked))
                                        )
                .ToList();
        }


        /// <summary>
        /// Payslips are flattened into their items first, so items from different payslips with the
        /// same key add up into one line. Only ItemType is read without a null check, so every item
        /// must have one.
        /// </summary>
        public static List<CostCentreCost> From(IEnumerable<PayslipDisplayViewModel> payslips)
        {
            return payslips.SelectMany(a => a.PayslipItems).ToList()
                .GroupBy(p => new
                {
                    p.Activity?.DivisionCode,
                    DivisionName = p.Division?.Name,
                    DivisionCostCentreCode = p.Division?.CostCentreCode,
                    LocationId = p.Location is null ? 0 : p.Location.Id,
                    p.Location?.State,
                    p.Location?.Region,
                    p.Location?.LocationName,
                    LocationCostCentreCode = p.Location?.CostCentreCode,
                    p.Location?.OrgCode,
                    p.Activity?.Category,
                    p.Activity?.GLCode,
                    ActivityId = p.Activity?.Id,
                    ActivityName = p.Activity?.Description,
                    CostTypeId = p.ItemType.Id,
                    CostTypeName = p.ItemType.Description
                })
            .OrderBy(g => g.Key.CostTypeId)
            .ThenBy(g => g.Key.State)
            .ThenBy(g => g.Key.Region)
            .ThenBy(g => g.Key.LocationName)
            .ThenBy(g => g.Key.OrgCode)
            .ThenBy(g => g.Key.Category)
            .ThenBy(g => g.Key.GLCode)
            .ThenBy(g => g.Key.ActivityName)
            .Select(g => new CostCentreCost(g.Key.DivisionCode,
                                          g.Key.DivisionName,
                                          g.Key.DivisionCostCentreCode,
                                          g.Key.LocationId,
                                          g.Key.State,
                                          g.Key.Region,
                                          g.Key.LocationName,
                                          g.Key.LocationCostCentreCode,
                                          g.Key.OrgCode,
                                          g.Key.Category,
                                          g.Key.GLCode,
                                          g.Key.ActivityId,
                                          g.Key.ActivityName,
                                          g.Key.CostTypeId,
                                          g.Key.CostTypeName,
                                          g.Sum(a => a.Amount),
                                          g.Sum(a => a.HoursWorked ?? 0)))
            .ToList();
        }

        /// <summary>
        /// Flat items already carry the key fields, so grouping is direct and LocationId keeps any
        /// null rather than becoming 0.
        /// </summary>
        public static List<CostCentreCost> From(IEnumerable<PayItemFlat> payitems)
        {
            return payitems
                .GroupBy(p => new
                {
                    p.DivisionCode,
                    p.DivisionName,
                    p.DivisionCostCentreCode,
                    p.LocationId,
                    p.State,
                    p.Region,
                    p.LocationName,
                    p.LocationCostCentreCode,
                    p.OrgCode,
                    p.Category,
                    p.GlCode,
                    p.ActivityId,
                    p.ActivityName,
                    p.CostTypeId,
                    p.CostTypeName
                })
            .OrderBy(g => g.Key.State)
            .ThenBy(g => g.Key.Region)
            .ThenBy(g => g.Key.LocationName)
            .ThenBy(g => g.Key.OrgCode)
            .ThenBy(g => g.Key.Category)
            .ThenBy(g => g.Key.GlCode)
            .ThenBy(g => g.Key.ActivityName)
            .ThenBy(g => g.Key.CostTypeId)
            .Select(g => new CostCentreCost(g.Key.DivisionCode,
                                          g.Key.DivisionName,
                                          g.Key.DivisionCostCentreCode,
                                          g.Key.LocationId,
                                          g.Key.State,
                                          g.Key.Region,
                                          g.Key.LocationName,
                                          g.Key.LocationCostCentreCode,
                                          g.Key.OrgCode,
                                          g.Key.Category,
                                          g.Key.GlCode,
                                          g.Key.ActivityId,
                                          g.Key.ActivityName,
                                          g.Key.CostTypeId,
                                          g.Key.CostTypeName,
                                          g.Sum(a => a.Cost),
                                          g.Sum(a => a.HoursWorked ?? 0)))
            .ToList();
        }

        /// <summary>
        /// Every division, location and activity field is null and hours are zero. Under Combine,
        /// all Basic lines with the same cost type id and name merge into one line, and that line
        /// sorts first within its cost type because of its null keys.
        /// </summary>
        public static CostCentreCost Basic(int costTypeId, string costTypeName, decimal cost)
        {
            return new CostCentreCost(null, null, null, null, null, null, null, null, null, null, null, null, null,
                costTypeId, costTypeName, cost, 0M);
        }

    }
}
