/*
 * Holds one row of payroll cost for a division, location, activity and cost type, and builds a
 * cost centre code from it. GetCostCentreCode picks a formatter by org code. The three static
 * merges group rows at less and less detail and sum every amount column into new records:
 * MergeHourly folds cost type 3 into 1, MergeHourlyAndPiece folds types up to 3 into 20, and
 * CollapseUp drops activity and cost type. Each merge returns a deferred LINQ query that is sorted
 * for reporting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Yummy.Payroll;

public record BusinessCostAllocation(string DivisionCode, string DivisionName, string DivisionCostCentreCode, string State, string Region, int LocationId, string LocationName, string LocationCostCentreCode, string OrgCode, string Category, string GlCode, string ActivityName, int CostTypeId, string CostTypeName, decimal GrossCost, decimal HoursWorked, decimal Super, decimal Commission, decimal Workcover, decimal PayrollTax, decimal Subtotal, decimal Cost, decimal GstAmount, decimal Total) : ICost
{
    public string GetCostCentreCode(string orgCode)
    {
        // Only "dalrevio" gets its own format; any other org code, null included, falls through to
        // the default formatter.
        switch (orgCode)
        {
            case "dalrevio":
                return GetCostCentreCode_Dalrevio(this);
            default:
                return GetCostCentreCodeDefault(this);
        }
    }

    public static string GetCostCentreCodeDefault(BusinessCostAllocation c)
    {
        // Rows with no location name, or whose cost type id is above MaxGross, get no cost centre
        // and return null.
        if (c.LocationName == null || c.CostTypeId > (int)PayslipItemTypes.MaxGross)
        {
            return null;
        }

        // A category containing "shed" in any letter case gives "S"; any other category, or a null
        // one, gives "F".
        var cat = c.Category?.ToLower().Contains("shed") ?? false ? "S" : "F";
        // Example: State "VIC", no location code, LocationName "Northfield", Category "Packing
        // Shed", no division code, DivisionName "berries" gives "V"+"N"+"S"+"BERR" = "VNSBERR". A
        // null State adds nothing. When the division code is null, DivisionName needs at least
        // four characters or Substring throws.
        return $"{c.State?.Substring(0, 1)}{c.LocationCostCentreCode ?? c.LocationName?.Substring(0, 1)}{cat}{c.DivisionCostCentreCode ?? c.DivisionName?.Substring(0, 4).ToUpper()}";
    }

    public static string GetCostCentreCode_Dalrevio(BusinessCostAllocation c)
    {
        if (c.LocationName == null || c.CostTypeId > (int)PayslipItemTypes.MaxGross)
        {
            return null;
        }

        var cat = c.Category?.ToLower().Contains("shed") ?? false ? "S" : "F";
        // A location name containing "table top", in any letter case, adds a trailing "TT" to the
        // code.
        var ttLocation = c.LocationName != null && c.LocationName.ToLower().Contains("table top") ? "TT" : "";

        var locationCode = c.LocationCostCentreCode;
        // Division "R" keeps only the first character of the location code and appends "K", so
        // "AB" becomes "AK". Unlike the default, a null location code is not replaced by the
        // location name's initial.
        if (c.DivisionCode == "R" && !string.IsNullOrEmpty(c.LocationCostCentreCode))
        {
            locationCode = c.LocationCostCentreCode.Substring(0, 1) + "K";
        }

        return $"{c.State?.Substring(0, 1)}{locationCode}{cat}{c.DivisionCostCentreCode ?? c.DivisionName?.Substring(0, 4).ToUpper()}{ttLocation}";
    }

    public static IEnumerable<BusinessCostAllocation> MergeHourly(IEnumerable<BusinessCostAllocation> costs)
    {
        // The key keeps every descriptive column, so a type 3 row merges only with a type 1 row
        // that matches in all of them. The type 1 row's name must also be exactly "Hourly Wage".
        // For example, 10 hours of type 1 plus 5 hours of type 3 become one type 1 row with 15
        // hours.
        return costs.GroupBy(c => new
            {
                c.DivisionCode,
                c.DivisionName,
                c.DivisionCostCentreCode,
                c.State,
                c.Region,
                c.LocationId,
                c.LocationName,
                c.LocationCostCentreCode,
                c.OrgCode,
                c.Category,
                c.GlCode,
                c.ActivityName,
                CostTypeId = c.CostTypeId == 3 ? 1 : c.CostTypeId,
                CostTypeName = c.CostTypeId == 3 ? "Hourly Wage" : c.CostTypeName
            })
            .OrderBy(g => g.Key.State)
            .ThenBy(g => g.Key.Region)
            .ThenBy(g => g.Key.LocationName)
            .ThenBy(g => g.Key.Category)
            .ThenBy(g => g.Key.ActivityName)
            .Select(g => new BusinessCostAllocation(g.Key.DivisionCode, g.Key.DivisionName, g.Key.DivisionCostCentreCode, g.Key.State, g.Key.Region, g.Key.LocationId, g.Key.LocationName, g.Key.LocationCostCentreCode, g.Key.OrgCode, g.Key.Category, g.Key.GlCode, g.Key.ActivityName, g.Key.CostTypeId, g.Key.CostTypeName, g.Sum(a => a.GrossCost), g.Sum(a => a.HoursWorked), g.Sum(a => a.Super), g.Sum(a => a.Commission), g.Sum(a => a.Workcover), g.Sum(a => a.PayrollTax), g.Sum(a => a.Subtotal), g.Sum(a => a.Cost), g.Sum(a => a.GstAmount), g.Sum(a => a.Total)));
    }

    public static IEnumerable<BusinessCostAllocation> MergeHourlyAndPiece(IEnumerable<BusinessCostAllocation> costs)
    {
        // Every cost type id of 3 or less, including 0 or negatives, becomes 20 "Wage". Higher ids
        // keep their own groups.
        return costs.GroupBy(c => new
            {
                c.DivisionCode,
                c.DivisionName,
                c.DivisionCostCentreCode,
                c.State,
                c.Region,
                c.LocationId,
                c.LocationName,
                c.LocationCostCentreCode,
                c.OrgCode,
                c.Category,
                c.GlCode,
                c.ActivityName,
                CostTypeId = c.CostTypeId <= 3 ? 20 : c.CostTypeId,
                CostTypeName = c.CostTypeId <= 3 ? "Wage" : c.CostTypeName
            })
            .OrderBy(g => g.Key.State)
            .ThenBy(g => g.Key.Region)
            .ThenBy(g => g.Key.LocationName)
            .ThenBy(g => g.Key.Category)
            .ThenBy(g => g.Key.ActivityName)
            .Select(g => new BusinessCostAllocation(g.Key.DivisionCode, g.Key.DivisionName, g.Key.DivisionCostCentreCode, g.Key.State, g.Key.Region, g.Key.LocationId, g.Key.LocationName, g.Key.LocationCostCentreCode, g.Key.OrgCode, g.Key.Category, g.Key.GlCode, g.Key.ActivityName, g.Key.CostTypeId, g.Key.CostTypeName, g.Sum(a => a.GrossCost), g.Sum(a => a.HoursWorked), g.Sum(a => a.Super), g.Sum(a => a.Commission), g.Sum(a => a.Workcover), g.Sum(a => a.PayrollTax), g.Sum(a => a.Subtotal), g.Sum(a => a.Cost), g.Sum(a => a.GstAmount), g.Sum(a => a.Total)));
    }

    public static IEnumerable<BusinessCostAllocation> CollapseUp(IEnumerable<BusinessCostAllocation> costs)
    {
        // ActivityName, CostTypeId and CostTypeName are left out of the key, so all activities and
        // cost types at one GL code merge. The results carry null activity, cost type 0 and null
        // name, and are sorted by org code first.
        return costs.GroupBy(c => new
            {
                c.DivisionCode,
                c.DivisionName,
                c.DivisionCostCentreCode,
                c.State,
                c.Region,
                c.LocationId,
                c.LocationName,
                c.LocationCostCentreCode,
                c.OrgCode,
                c.Category,
                c.GlCode,
            })
            .OrderBy(g => g.Key.OrgCode)
            .ThenBy(g => g.Key.State)
            .ThenBy(g => g.Key.Region)
            .ThenBy(g => g.Key.LocationName)
            .ThenBy(g => g.Key.Category)
            .ThenBy(g => g.Key.GlCode)
            .Select(g => new BusinessCostAllocation(g.Key.DivisionCode, g.Key.DivisionName, g.Key.DivisionCostCentreCode, g.Key.State, g.Key.Region, g.Key.LocationId, g.Key.LocationName, g.Key.LocationCostCentreCode, g.Key.OrgCode, g.Key.Category, g.Key.GlCode, null, 0, null, g.Sum(a => a.GrossCost), g.Sum(a => a.HoursWorked), g.Sum(a => a.Super), g.Sum(a => a.Commission), g.Sum(a => a.Workcover), g.Sum(a => a.PayrollTax), g.Sum(a => a.Subtotal), g.Sum(a => a.Cost), g.Sum(a => a.GstAmount), g.Sum(a => a.Total)));
    }
}
