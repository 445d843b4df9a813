/*
 * Holds records for a picked box in two forms that differ only in whether the fill factor parts
 * are int or byte, plus a picker time record that can be corrected after it is built. Each box
 * gives its fill factor as numerator over denominator. The time record gives the raw span from
 * start to finish and lets the clock-off and the lunch be changed.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    /// <summary>
    /// Every property has a private setter and no method sets one after construction, so a PickBox
    /// does not change once built.
    /// </summary>
    public class PickBox
    {
        public PickBox(
            Guid pickBoxGuid,
            int? pickBoxId,
            int employeeId,
            int? sequenceNumber,
            DateTimeOffset pickedAt,
            int trayNumber,
            int fillFactorNumerator,
            int fillFactorDenominator,
            float netWeight,
            float emptyWeight,
            int fieldNumber,
            string stationName,
            int? batchUnitNumber,
            int? payslipId)
        {
            PickBoxGuid = pickBoxGuid;
            PickBoxId = pickBoxId;
            EmployeeId = employeeId;
            SequenceNumber = sequenceNumber;
            PickedAt = pickedAt;
            TrayNumber = trayNumber;
            FillFactorNumerator = fillFactorNumerator;
            FillFactorDenominator = fillFactorDenominator;
            NetWeight = netWeight;
            EmptyWeight = emptyWeight;
            FieldNumber = fieldNumber;
            StationName = stationName;
            BatchUnitNumber = batchUnitNumber;
            PayslipId = payslipId;

        }

        public Guid PickBoxGuid { get; private set; }

        public int? PickBoxId { get; private set; }

        public int EmployeeId { get; private set; }

        public int? SequenceNumber { get; private set; }

        public DateTimeOffset PickedAt { get; private set; }

        public int TrayNumber { get; private set; }

        public int FillFactorNumerator { get; private set; }

        public int FillFactorDenominator { get; private set; }

        public float NetWeight { get; private set; }

        public float EmptyWeight { get; private set; }

        public int FieldNumber { get; private set; }

        public string StationName { get; private set; }

        public int? BatchUnitNumber { get; private set; }

        public int? PayslipId { get; private set; }

        /// <summary>
        /// Divides in float, so 3 over 4 gives 0.75 instead of the 0 that integer division would
        /// give. A zero denominator gives infinity or NaN rather than an exception.
        /// </summary>
        public float GetFillFactor()
        {
            return (float)FillFactorNumerator / (float)FillFactorDenominator;
        }
    }

    /// <summary>
    /// Same shape as PickBox except that the fill factor parts are bytes, which limits each to 0
    /// through 255.
    /// </summary>
    public class PickBoxOld
    {
        public PickBoxOld(
            Guid pickBoxGuid,
            int? pickBoxId,
            int employeeId,
            int? sequenceNumber,
            DateTimeOffset pickedAt,
            int trayNumber,
            byte fillFactorNumerator,
            byte fillFactorDenominator,
            float netWeight,
            float emptyWeight,
            int fieldNumber,
            string stationName,
            int? batchUnitNumber,
            int? payslipId)
        {
            PickBoxGuid = pickBoxGuid;
            PickBoxId = pickBoxId;
            EmployeeId = employeeId;
            SequenceNumber = sequenceNumber;
            PickedAt = pickedAt;
            TrayNumber = trayNumber;
            FillFactorNumerator = fillFactorNumerator;
            FillFactorDenominator = fillFactorDenominator;
            NetWeight = netWeight;
            EmptyWeight = emptyWeight;
            FieldNumber = fieldNumber;
            StationName = stationName;
            BatchUnitNumber = batchUnitNumber;
            PayslipId = payslipId;

        }

        public Guid PickBoxGuid { get; private set; }

        public int? PickBoxId { get; private set; }

        public int EmployeeId { get; private set; }

        public int? SequenceNumber { get; private set; }

        public DateTimeOffset PickedAt { get; private set; }

        public int TrayNumber { get; private set; }

        public byte FillFactorNumerator { get; private set; }

        public byte FillFactorDenominator { get; private set; }

        public float NetWeight { get; private set; }

        public float EmptyWeight { get; private set; }

        public int FieldNumber { get; private set; }

        public string StationName { get; private set; }

        public int? BatchUnitNumber { get; private set; }

        public int? PayslipId { get; private set; }

        /// <summary>
        /// The bytes are widened to float before dividing, with the same zero-denominator result as
        /// PickBox.
        /// </summary>
        public float GetFillFactor()
        {
            return (float)FillFactorNumerator / (float)FillFactorDenominator;
        }
    }

    /// <summary>
    /// Unlike the box records, FinishedAt and LunchTime can change after construction through
    /// SetClockOff and SetLunch.
    /// </summary>
    public class PickerTime
    {
        public PickerTime(int employeeId, DateTime startedAt, DateTime finishedAt, decimal lunchTime, int? timesheetConsolidatedId, string divisionCode, int? locationId)
        {
            EmployeeId = employeeId;
            StartedAt = startedAt;
            FinishedAt = finishedAt;
            LunchTime = lunchTime;
            TimesheetConsolidatedId = timesheetConsolidatedId;
            DivisionCode = divisionCode;
            LocationId = locationId;
        }

        public int EmployeeId { get; private set; }

        public DateTime StartedAt { get; private set; }

        public DateTime FinishedAt { get; private set; }

        /// <summary>
        /// Held as decimal, whereas the lunch command in this namespace carries a float.
        /// </summary>
        public decimal LunchTime { get; private set; }

        public int? TimesheetConsolidatedId { get; private set; }

        public string DivisionCode { get; private set; }

        public int? LocationId { get; private set; }

        /// <summary>
        /// This is finish minus start. LunchTime is not taken off, so a record from 08:00 to 16:30
        /// gives 8.5 hours whatever the lunch.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            return FinishedAt - StartedAt;
        }

        /// <summary>
        /// Replaces the finish time, which changes what GetTimeSpan returns from then on.
        /// </summary>
        public void SetClockOff(DateTime clockOff)
        {
            this.FinishedAt = clockOff;
        }

        /// <summary>
        /// Only stores the value and does not check it against the worked span.
        /// </summary>
        public void SetLunch(decimal lunchTime)
        {
            this.LunchTime = lunchTime;
        }
    }
}
