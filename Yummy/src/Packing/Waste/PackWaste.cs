using System;
using Yummy.Hardware;
using Yummy.Types;

namespace Yummy.Packing.Waste

{
    /// <summary>
    /// Represents a single waste measurement event in a packing station
    /// </summary>
    public class PackWaste 
    {
        /// <summary>
        /// The system Id of the Waste measurement event
        /// </summary>
        public Guid PackWasteGuid {  get; private set; }
        /// <summary>
        /// Nullable, while PackWasteGuid is always set, so an event can carry a null id.
        /// </summary>
        public int? PackWasteId { get; private set; }
        public int EmployeeId { get; private set; }
        public DateTime WeighedAt { get; private set; }
        public string StationName { get; private set; }
        /// <summary>
        /// The number of waste containers weighed in as part of this event.
        /// Used to divide total weight by to get the units weight to show staff
        /// </summary>
        public int ContainerCount { get; private set; }
        public float NetWeight { get; private set; }
        public float EmptyWeight { get; private set; }
        public string DivisionCode {  get; private set; }
        public int LocationId { get; private set; }

        
        public PackWaste(int? packWasteId, Guid packWasteGuid, int employeeId, DateTime weighedAt, string stationName, int containerCount, float netWeight, float emptyWeight, string divisionCode, int locationId)
        {
            PackWasteGuid = packWasteGuid;
            PackWasteId = packWasteId;
            EmployeeId = employeeId;
            WeighedAt = weighedAt;
            StationName = stationName;
            ContainerCount = containerCount;
            NetWeight = netWeight;
            EmptyWeight = emptyWeight;
            DivisionCode = divisionCode;
            LocationId = locationId;
        }
    }
    /// <summary>
    /// Wraps one PackWaste measurement as an event with its own Id, separate from PackWasteGuid.
    /// </summary>
    public class PackWasteWeighedEvent : IYummyEvent, IMessage
    {
        public Guid Id { get; private set; }
        public PackWaste PackWaste { get; private set; }
        public int EventStream { get; private set; }

        /// <summary>
        /// Unless the caller passes another value, the event goes to stream 50.
        /// </summary>
        public PackWasteWeighedEvent(Guid id, PackWaste packWaste, int eventStream = 50)
        {
            Id = id;
            PackWaste = packWaste;
            EventStream = eventStream;
        }

        /// <summary>
        /// The org code, username and station name go on the envelope, not on the event, so this
        /// station name can differ from PackWaste.StationName.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PackWasteWeighedEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
