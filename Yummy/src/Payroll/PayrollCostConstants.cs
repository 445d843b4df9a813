/*
 * Defines the string labels for pay classifications, deduction lines and base wage types, plus
 * arrays grouping them. Other code matches expense labels against these with exact, case-sensitive
 * comparison, so any spelling change must match the stored data.
 */
namespace Yummy.Payroll;
public class PayrollCostConstants
{
    #region PayeeClassification
    public const string Picking = "Picking";
    public const string Packing = "Packing";
    public const string TrayPacking = "Tray Packing";
    public const string PunnetPacking = "Punnet Packing";
    public const string Trimming = "Trimming";
    public const string Hulling = "Hulling";
    public const string Planting = "Planting";
    public const string Hourly = "Hourly";
    public const string PiecemealOther = "Piecemeal Other";
    public const string HourlyOther = "Hourly Other";
    public const string Other = "Other";
    #endregion
    #region DeductionGeneration
    public const string Tax = "Tax";
    public const string Super = "Super";
    public const string ChildSupport = "Child Support";
    public const string Rent = "Rent";
    public const string Misc = "Misc";
    public const string OwnerWage = "Owner Wage";
    public const string OwnerSuper = "Owner Super";
    #endregion
    #region BaseWageTypes
    public const string ShedHand = "Shed Hand";
    public const string Harvest = "Harvest";
    public const string NonHarvest = "Non Harvest";
    public const string NonPacking = "Non Packing";
    public const string NonPack = "Non Pack";
    #endregion
    /// <summary>
    /// Unlike WageAreasPacking below, this list leaves out the plain Packing label.
    /// </summary>
    public static string[] WageAreas = [Picking, TrayPacking, PunnetPacking, Planting, Trimming, Hulling, Hourly];
    public static string[] WageAreasPacking = [TrayPacking, PunnetPacking, Packing, Hulling];
    public static string[] PickingActivities = [Picking, Harvest];
    public static string[] NonPickingActivities = [NonHarvest];
    public static string[] NonPackingActivities = [NonPacking, NonPack];
    /// <summary>
    /// Deduction and owner labels that PayrollContractorWeeklyCost.GetGross leaves out of gross
    /// pay.
    /// </summary>
    public static string[] NonGrossCosts = [Tax, Super, ChildSupport, Rent, Misc, OwnerWage, OwnerSuper];
    /// <summary>
    /// Static fields are set in the order they appear, so NonGrossCosts must come before this line
    /// for the spread to work. The result is the seven NonGrossCosts labels followed by Hourly and
    /// Other: nine entries.
    /// </summary>
    public static string[] NonPiecemealCosts = [.. NonGrossCosts, Hourly, Other];
}
