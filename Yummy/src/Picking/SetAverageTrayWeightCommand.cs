/*
 * Carries a request to set the average net tray weight for a work date, division and location, and
 * turns it into the matching event or a transport envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class SetAverageTrayWeightCommand : IYummyCommand, IMessage
    {
        private readonly Guid id;
        private readonly DateTime workDate;
        private readonly string divisionCode;
        private readonly int locationId;
        private readonly decimal netAvgWeight;
        private readonly string unitName;
        /// <summary>
        /// Passed through to the event unchanged; nothing else in this class reads it.
        /// </summary>
        private readonly bool respect;

        public SetAverageTrayWeightCommand(Guid id, DateTime workDate, string divisionCode, int locationId, decimal netAvgWeight, string unitName, bool respect)
        {
            this.id = id;
            this.workDate = workDate;
            this.divisionCode = divisionCode;
            this.locationId = locationId;
            this.netAvgWeight = netAvgWeight;
            this.unitName = unitName;
            this.respect = respect;
        }

        public AverageTrayWeightSetEvent Accept()
        {
            // The event gets a fresh Guid rather than this command's Id, and its last argument is
            // the fixed value 40.
            return new AverageTrayWeightSetEvent(Guid.NewGuid(), workDate, divisionCode, locationId, netAvgWeight, unitName, respect, 40);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // No extra key argument is passed here, unlike the pick record commands, which pass
            // the record Guid.
            return Envelope<SetAverageTrayWeightCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id => id;

        public DateTime WorkDate => workDate;

        public string DivisionCode => divisionCode;

        public int LocationId => locationId;

        public decimal NetAvgWeight => netAvgWeight;

        public string UnitName => unitName;

        public bool Respect => respect;
    }
}
