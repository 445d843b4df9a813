/*
 * Carries an occupancy id and the time a key was returned, under a Guid id, and wraps itself in an
 * envelope for sending.
 */
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    public class ReturnKeyAndUnassignFromDongaCommand : IYummyCommand
    {
        public Guid Id { get; private set; }

        public int OccupancyId { get; private set; }
        public System.DateTime KeyReturnedOn { get; private set; }


        public ReturnKeyAndUnassignFromDongaCommand(Guid id, int occupancyId, DateTime keyReturnedOn)
        {
            Id = id;
            OccupancyId = occupancyId;
            KeyReturnedOn = keyReturnedOn;

        }

        /// <summary>
        /// A fresh Guid is passed as a fifth argument to Create, so two calls to Envelop on the
        /// same command give envelopes that differ in that value.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ReturnKeyAndUnassignFromDongaCommand>.Create(this, orgCode, username, stationName, Guid.NewGuid());
        }
    }


}
