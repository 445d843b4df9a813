/*
 * Immutable record carrying a location, division code, unit name, activity id, session title, rate
 * and pay-by value, serialized with protobuf-net through its numbered members.
 */
using ProtoBuf;

namespace Yummy.Performance
{
    [ProtoContract]
    public record ClientUnitPayRate
    {
        public ClientUnitPayRate(int locationId, string divisionCode, string unitName, int activityId, string sessionTitle, double rate, int payBy)
        {
            LocationId = locationId;
            DivisionCode = divisionCode;
            UnitName = unitName;
            ActivityId = activityId;
            SessionTitle = sessionTitle;
            Rate = rate;
            PayBy = payBy;
        }

        /// <summary>
        /// protobuf-net can use this parameterless constructor to create an instance during
        /// deserialization, then set the init properties.
        /// </summary>
        private ClientUnitPayRate() { }

        [ProtoMember(1)]
        public int LocationId { get; init; }

        [ProtoMember(2)]
        public string DivisionCode { get; init; }

        /// <summary>
        /// Tag numbers identify fields on the wire, not constructor order: ActivityId is 3 though
        /// fourth in the constructor, so renumbering breaks reading existing data.
        /// </summary>
        [ProtoMember(3)]
        public int ActivityId { get; init; }

        [ProtoMember(4)]
        public string UnitName { get; init; }

        [ProtoMember(5)]
        public string SessionTitle { get; init; }

        [ProtoMember(6)]
        public double Rate { get; init; }

        [ProtoMember(7)]
        public int PayBy { get; init; }
    }
}
