/*
 * Describes one scan of team tags for a batch of trays, where each tray is a ScannedTeamBin with
 * its own weights and fill factor. The event gives the field numbers, the summed net weight and
 * the tray count across its trays. Bins are built from a tag and a tray definition, can have their
 * weights adjusted, and become TeamPick records that take their time, station and batch from the
 * event. SetWeights spreads a measured gross batch weight over the trays after the cage and empty
 * tray weights are taken off.
 */
using System;
using System.Collections.Generic;
using Yummy.Types;
using System.Linq;

namespace Yummy.Picking
{
    public class TeamTagScannedEvent : IYummyEvent, IMessage, IBatchUnitNumberSource
    {
        public TeamTagScannedEvent(Guid id, DateTimeOffset pickedAt, int? cage, int? batchUnitNumber, IEnumerable<ScannedTeamBin> trays,
            string stationName, double? grossWeight, double? cageWeight, int eventStream = 40)
        {
            Id = id;
            PickedAt = pickedAt;
            Cage = cage;
            this.BatchUnitNumber = batchUnitNumber;
            this.Trays = trays;
            this.StationName = stationName;
            this.GrossWeight = grossWeight;
            this.CageWeight = cageWeight;
            // The stored stream value is always 40.
            this.EventStream = 40;
        }

        public Guid Id { get; private set; }

        public DateTimeOffset PickedAt { get; private set; }

        public int? Cage { get; private set; }

        public int? BatchUnitNumber { get; private set; }

        public IEnumerable<ScannedTeamBin> Trays { get; private set; }

        public string StationName { get; private set; }

        public double? GrossWeight { get; private set; }

        public double? CageWeight { get; private set; }

        public int EventStream { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Unlike the command classes, this passes the event's own Id as the extra argument.
            return Envelope<TeamTagScannedEvent>.Create(this, orgCode, username, stationName, Id);
        }

        public IEnumerable<int> GetFields()
        {
            // ToArray captures the field numbers at call time, and duplicates are kept, one entry
            // per tray.
            return Trays.Select(a => a.FieldNumber).ToArray();
        }

        public float GetNetWeight()
        {
            // Sums the tray net weights as float; an empty tray list gives 0.
            return Trays.Sum(a => a.NetWeight);
        }

        public int GetTrayCount()
        {
            return Trays.Count();
        }
    }

    public class ScannedTeamBin
    {
        /// <summary>
        /// This is a private copy, so warnings added later do not touch the sequence passed in.
        /// </summary>
        private List<string> warnings;

        public ScannedTeamBin(
            Guid teamPickGuid,
            int teamId,
            int locationId,
            int? sequenceNumber,
            int trayNumber,
            int fillFactorNumerator,
            int fillFactorDenominator,
            float netWeight,
            float emptyWeight,
            int fieldNumber,
            IEnumerable<string> warnings)
        {
            TeamPickGuid = teamPickGuid;
            TeamId = teamId;
            LocationId = locationId;
            SequenceNumber = sequenceNumber;
            TrayNumber = trayNumber;
            FillFactorNumerator = fillFactorNumerator;
            FillFactorDenominator = fillFactorDenominator;
            NetWeight = netWeight;
            EmptyWeight = emptyWeight;
            FieldNumber = fieldNumber;
            this.warnings = warnings == null ? new List<string>() : new List<string>(warnings);
        }

        public Guid TeamPickGuid { get; private set; }

        public int TeamId { get; private set; }

        public int LocationId { get; private set; }

        public int? SequenceNumber { get; private set; }

        public int TrayNumber { get; private set; }

        public int FillFactorNumerator { get; private set; }

        public int FillFactorDenominator { get; private set; }

        public float NetWeight { get; private set; }

        public float EmptyWeight { get; private set; }

        public int FieldNumber { get; private set; }
        
        public IEnumerable<string> Warnings => warnings;

        /// <summary>
        /// Net weight is recomputed from the new fill, so a fill of 3 over 4 with a full fruit
        /// weight of 20 gives 15.
        /// </summary>
        public void SetFill(int fillFactorNumerator, int fillFactorDenominator, float fullFruitWeight)
        {
            FillFactorNumerator = fillFactorNumerator;
            FillFactorDenominator = fillFactorDenominator;
            NetWeight = this.GetFillFactor() * fullFruitWeight;
        }

        public float GetFillFactor()
        {
            return (float)FillFactorNumerator / (float)FillFactorDenominator;
        }

        public void SetNet(float newNet)
        {
            NetWeight = newNet;
        }

        /// <summary>
        /// Stores gross minus the current empty weight, and GetGross reverses this: setting gross
        /// 25 with empty 5 stores net 20, and GetGross then returns 25.
        /// </summary>
        public void SetGross(float newGross)
        {
            NetWeight = newGross - EmptyWeight;
        }

        public float GetGross()
        {
            return NetWeight + EmptyWeight;
        }

        public void AddWarning(string warning)
        {
            this.warnings.Add(warning);
        }

        /// <summary>
        /// Starts a bin at full fill (100 over 100). It uses the definition's range start as the
        /// tray number and its fruit weight as the net weight, or 0 when that weight is null. The
        /// sequence comes from the tag, and the warnings list starts empty.
        /// </summary>
        public static ScannedTeamBin FromTeamTag(TeamTag tag, TrayDefinition trayDef, int fieldNumber)
        {
            return new ScannedTeamBin(Guid.NewGuid(),
                tag.TeamId,
                tag.LocationId,
                tag.Sequence,
                trayDef.RangeStart,
                100,
                100,
                (float?)trayDef.FruitWeight ?? 0.0f,
                trayDef.EmptyWeight,
                fieldNumber,
                new string[0]);
        }

        /// <summary>
        /// Trays is enumerated several times, so it must yield the same objects each time for the
        /// SetNet changes to be kept.
        /// </summary>
        public static void SetWeights(IEnumerable<ScannedPickBox> trays, double grossBatchWeight, double cageWeight, IEnumerable<TrayDefinition> trayDefs, string divisionCode)
        {
            var totalCalculatedWeight = trays.Sum(t => t.NetWeight);
            var totalCalculatedEmptyWeight = trays.Sum(t => t.EmptyWeight);

            // Measured fruit: gross 100, cage 20 and two empties of 5 each give 70.
            var truthFruit = grossBatchWeight - cageWeight - totalCalculatedEmptyWeight;

            // With no calculated weights, the fruit is split evenly, so 70 over two trays gives 35
            // each.
            if (totalCalculatedWeight == 0.0)
            {
                // they weighed without calculated weights. divide evenly
                var eachFruit = (float)(truthFruit / trays.Count());

                foreach (var tray in trays)
                {
                    tray.SetNet(eachFruit);
                }
            }
            else
            {
                // Otherwise each tray gets its definition's full fruit weight times its fill
                // factor, scaled by measured over calculated fruit. With 70 measured against 60
                // calculated, a full tray defined at 20 gets about 23.3. A tray whose definition
                // is not found gets 0.
                var scalarFruit = truthFruit / totalCalculatedWeight;

                foreach (var tray in trays)
                {
                    var def = TrayDefinition.FromTrayNumber(tray.TrayNumber, trayDefs, divisionCode);
                    tray.SetNet((float)((float)(def?.FruitWeight ?? 0m) * tray.GetFillFactor() * scalarFruit));
                }
            }
        }

        /// <summary>
        /// Takes the time, station and batch number from the event, since a bin holds none of them,
        /// and passes null as the second argument.
        /// </summary>
        public TeamPick ToPure(TeamTagScannedEvent msg)
        {
            return new TeamPick(
                this.TeamPickGuid,
                null,
                this.TeamId,
                this.LocationId,
                this.SequenceNumber,
                msg.PickedAt,
                this.TrayNumber,
                this.FillFactorNumerator,
                this.FillFactorDenominator,
                this.NetWeight,
                this.EmptyWeight,
                this.FieldNumber,
                msg.StationName,
                msg.BatchUnitNumber
                );
        }
    }
}
