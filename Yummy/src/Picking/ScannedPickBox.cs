namespace Yummy.Picking;

using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Work;
using Yummy.Agronomy;
using Yummy.List;

/// <summary>
/// Represents a pick box plus the fruit inside it.
/// </summary>
public class ScannedPickBox
{
    private List<string> warnings;

    public ScannedPickBox(Guid pickBoxGuid, int employeeId, int? sequenceNumber, int trayNumber, int fillFactorNumerator, int fillFactorDenominator, float netWeight, float emptyWeight, int fieldNumber, IEnumerable<string> warnings)
    {
        this.PickBoxGuid = pickBoxGuid;
        this.EmployeeId = employeeId;
        this.SequenceNumber = sequenceNumber;
        this.TrayNumber = trayNumber;
        this.FillFactorNumerator = fillFactorNumerator;
        this.FillFactorDenominator = fillFactorDenominator;
        this.NetWeight = netWeight;
        this.EmptyWeight = emptyWeight;
        this.FieldNumber = fieldNumber;
        // Copies the warnings so later AddWarning calls do not change the caller's collection;
        // null starts an empty list.
        this.warnings = warnings == null ? new List<string>() : new List<string>(warnings);
    }

    /// <summary>
    /// Gets the unique identifier of the pick box.
    /// </summary>
    public Guid PickBoxGuid { get; private set; }

    /// <summary>
    /// Gets the employee who scanned/created this tray.
    /// </summary>
    public int EmployeeId { get; private set; }

    /// <summary>
    /// Gets the sequence number of the scan, if any.
    /// </summary>
    public int? SequenceNumber { get; private set; }

    /// <summary>
    /// The tray number of the picking tray that was scanned.
    /// </summary>
    public int TrayNumber { get; private set; }

    /// <summary>
    /// The fill factor numerator of the picking tray that was scanned.
    /// </summary>
    public int FillFactorNumerator { get; private set; }

    /// <summary>
    /// The fill factor denominator of the picking tray that was scanned.
    /// </summary>
    public int FillFactorDenominator { get; private set; }

    /// <summary>
    /// Net weight of fruit in this tray.
    /// </summary>
    public float NetWeight { get; private set; }

    /// <summary>
    /// Empty weight of the tray itself.
    /// </summary>
    public float EmptyWeight { get; private set; }

    /// <summary>
    /// Gets the field number the fruit was picked from.
    /// </summary>
    public int FieldNumber { get; private set; }

    /// <summary>
    /// Warnings that apply to this pick box.
    /// </summary>
    public IEnumerable<string> Warnings => this.warnings;

    /// <summary>
    /// Assigns fill numerator/denominator values and recalculates the net weight.
    /// </summary>
    /// <param name="fillFactorNumerator">The scanned fill factor numerator.</param>
    /// <param name="fillFactorDenominator">The scanned fill factor denominator.</param>
    /// <param name="fullFruitWeight">The full fruit weight for the tray.</param>
    public void SetFill(int fillFactorNumerator, int fillFactorDenominator, float fullFruitWeight)
    {
        // Both parts are stored before the net weight is recomputed from them; for example 3/4 of
        // a 20 kg full tray gives a net of 15.
        this.FillFactorNumerator = fillFactorNumerator;
        this.FillFactorDenominator = fillFactorDenominator;
        this.NetWeight = this.GetFillFactor() * fullFruitWeight;
    }

    /// <summary>
    /// Gets the fill factor of the tray, where 1.0 means the tray is fully
    /// filled with fruit, and 0.5 means it is half full.
    /// </summary>
    /// <returns>Float value representing fill factor.</returns>
    public float GetFillFactor() => (float)this.FillFactorNumerator / (float)this.FillFactorDenominator;

    /// <summary>
    /// Changes the net weight of fruit in this tray to a new value.
    /// </summary>
    /// <param name="newNet">The new net weight to set.</param>
    public void SetNet(float newNet)
    {
        this.NetWeight = newNet;
    }

    /// <summary>
    /// Changes the net weight of fruit in this tray from a given gross weight value.
    /// </summary>
    /// <param name="newGross">The new gross weight to set.</param>
    public void SetGross(float newGross)
    {
        // Gross minus the tray's own empty weight, so a gross of 12 on a 1.5 tray sets a net of
        // 10.5.
        this.NetWeight = newGross - this.EmptyWeight;
    }

    /// <summary>
    /// Gets the calculated gross weight of the tray, including its empty
    /// weight.
    /// </summary>
    /// <returns>Float value representing gross weight.</returns>
    public float GetGross()
    {
        // The inverse of SetGross, so setting a gross and reading it back returns the same value.
        return this.NetWeight + this.EmptyWeight;
    }

    /// <summary>
    /// Adds a new warning to the list.
    /// </summary>
    public void AddWarning(string warning) => this.warnings.Add(warning);

    /// <summary>
    /// Wraps a <see cref="WorkerTag"/> as a provisional <see cref="ScannedPickBox"/>.
    /// </summary>
    /// <param name="tag">The worker tag scanned from the boxes.</param>
    /// <param name="trayDef">The definition of the picking tray.</param>
    /// <param name="fieldNumber">The field number from which the fruit was picked.</param>
    /// <returns>A new ScannedPickBox object.</returns>
    public static ScannedPickBox FromWorkerTag(WorkerTag tag, TrayDefinition trayDef, int fieldNumber)
    {
        // A new box starts fully filled at 100/100, numbered with the first number of the
        // definition's range; a definition with no fruit weight gives a net of 0.
        return new ScannedPickBox(
            Guid.NewGuid(),
            tag.EmployeeId,
            tag.Sequence,
            trayDef.RangeStart,
            100,
            100,
            (float)(trayDef.FruitWeight ?? 0),
            trayDef.EmptyWeight,
            fieldNumber,
            Array.Empty<string>());
    }

    /// <summary>
    /// Distributes the weighed batch's net fruit weight (gross minus cage weight and the trays' empty weights)
    /// over the trays: evenly when no tray has a net weight yet, otherwise in proportion to each tray's
    /// full fruit weight times its fill factor.
    /// </summary>
    public static void SetWeights(IEnumerable<ScannedPickBox> trays, double grossBatchWeight, double cageWeight,
                                  IEnumerable<TrayDefinition> trayDefs, string divisionCode)
    {
        // Sums are taken in double before anything is changed, so all trays are scaled from the
        // same totals.
        double sumOfNetWeights = trays.Sum(static t => (double)t.NetWeight);
        double sumOfEmptyWeights = trays.Sum(static t => (double)t.EmptyWeight);

        // Batch fruit weight; for example 250 gross minus 50 cage minus ten 2 kg trays leaves 180.
        double netSubsidiaryWeight = grossBatchWeight - cageWeight - sumOfEmptyWeights;

        // With every net at zero the weight is shared evenly, for example 180 over 10 trays gives
        // 18 each; an empty tray list divides by zero.
        if (sumOfNetWeights == 0)
        {
            // no fruit weights available yet, so distribute evenly across trays
            float equalNetWeightPerTray = (float)(netSubsidiaryWeight / trays.Count());
            foreach (var t in trays)
                t.SetNet(equalNetWeightPerTray);
        }
        else
        {
            // apportion by the fruit weights of the tray definitions
            double netConversionFactor = netSubsidiaryWeight / sumOfNetWeights;

            foreach (var t in trays)
            {
                var tDef = TrayDefinition.FromTrayNumber(t.TrayNumber, trayDefs, divisionCode);
                // Each tray is scaled from its definition's fruit weight times its fill factor,
                // not from its current net; a tray number with no definition gets 0.
                t.SetNet((float)((float)(tDef?.FruitWeight ?? 0) * t.GetFillFactor() * netConversionFactor));
            }
        }
    }

    /// <summary>
    /// Converts a ScannedPickBox into a pure PickBox object.
    /// </summary>
    /// <param name="msg">The PickBoxesRecordedEvent containing picked time, station name, and batch unit number used for conversion.</param>
    /// <returns>A new PickBox object.</returns>
    public PickBox ToPure(PickBoxesRecordedEvent msg)
    {
        // Time, station and batch number come from the event, so boxes from one event share them.
        return new PickBox(this.PickBoxGuid, null, this.EmployeeId, this.SequenceNumber, msg.PickedAt, this.TrayNumber,
                           this.FillFactorNumerator, this.FillFactorDenominator, this.NetWeight, this.EmptyWeight, this.FieldNumber,
                           msg.StationName, msg.BatchUnitNumber, null);
    }
}
