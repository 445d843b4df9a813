/*
 * Stores one punnet movement for a packer as a protobuf-serialised record and converts issued,
 * opened and closed event envelopes into it. Two flags encode the kind: IsBalance false is an
 * issue, IsBalance true with IsBalanceOpening true is an opening, and IsBalance true with
 * IsBalanceOpening false is a closing. IsIssue, IsOpening, IsClosing and GetIssueType all follow
 * that same rule. WorkDate files late-night issues under the previous day.
 */
using System;

namespace Yummy.Packing.PunnetIssue
{
    [global::ProtoBuf.ProtoContract]
    public class PackingPunnet
    {
        /// <summary>
        /// Parameterless constructor used by protobuf-net, which fills the private setters when it
        /// deserialises a record.
        /// </summary>
        private PackingPunnet() { }

        public PackingPunnet(Guid packingPunnetsId, int employeeId, DateTime issuedAt, string stationName, int punnetTypeId, int quantity, bool isBalance, bool isBalanceOpening, string? receipt, int? payslipId, int? sequenceId, int? locationId)
        {
            PackingPunnetsId = packingPunnetsId;
            EmployeeId = employeeId;
            IssuedAt = issuedAt;
            StationName = stationName;
            PunnetTypeId = punnetTypeId;
            Quantity = quantity;
            IsBalance = isBalance;
            IsBalanceOpening = isBalanceOpening;
            Receipt = receipt;
            PayslipId = payslipId;
            SequenceId = sequenceId;
            LocationId = locationId;
        }

        /// <summary>
        /// The numbers 1 to 12 are the wire tags, so changing or reusing one breaks reading of data
        /// written with the old numbers.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1)]
        public Guid PackingPunnetsId { get; private set; }
        [global::ProtoBuf.ProtoMember(2)]
        public int EmployeeId { get; private set; }
        [global::ProtoBuf.ProtoMember(3)]
        public DateTime IssuedAt { get; private set; }
        [global::ProtoBuf.ProtoMember(4)]
        public string StationName { get; private set; }
        [global::ProtoBuf.ProtoMember(5)]
        public int PunnetTypeId { get; private set; }
        [global::ProtoBuf.ProtoMember(6)]
        public int Quantity { get; private set; }
        [global::ProtoBuf.ProtoMember(7)]
        public bool IsBalance { get; private set; }
        [global::ProtoBuf.ProtoMember(8)]
        public bool IsBalanceOpening { get; private set; }
        [global::ProtoBuf.ProtoMember(9)]
        public string? Receipt { get; private set; }
        [global::ProtoBuf.ProtoMember(10)]
        public int? PayslipId { get; private set; }
        [global::ProtoBuf.ProtoMember(11)]
        public int? SequenceId { get; private set; }
        [global::ProtoBuf.ProtoMember(12)]
        public int? LocationId { get; private set; }

        /// <summary>
        /// Carries no ProtoMember, so it is never serialised; its value comes from this
        /// initialiser.
        /// </summary>
        int slideHours = 3;

        /// <summary>
        /// Changes the record in place and touches no other field; SwitchPunnetType does the same
        /// for the punnet type.
        /// </summary>
        public void SetQuantity(int newQuantity)
        {
            this.Quantity = newQuantity;
        }

        public void SwitchPunnetType(int targetTypeId)
        {
            this.PunnetTypeId = targetTypeId;
        }

        public bool IsIssue()
        {
            return this.IsBalance == false;
        }

        public bool IsOpening()
        {
            return this.IsBalance == true && this.IsBalanceOpening == true;
        }

        public bool IsClosing()
        {
            return this.IsBalance == true && this.IsBalanceOpening == false;
        }

        /// <summary>
        /// Shifted any events that occurred between midnight and 3am to the previous day in the WorkDate property.
        /// </summary>
        [global::ProtoBuf.ProtoIgnore]
        public DateTime WorkDate
        {
            get
            {
                var issQ = IssuedAt;

                // Openings and closings always keep their calendar date. For an issue, 02:59
                // belongs to the previous day and 03:00 belongs to the same day.
                if (IsBalance == true)
                {
                    return issQ.Date;
                }
                else if (issQ.Hour < slideHours)
                {
                    return issQ.Date.AddDays(-1);
                }
                else
                {
                    return IssuedAt.Date;
                }
            }
        }

        public PunnetIssueType GetIssueType()
        {
            // Any balance that is not an opening counts as a closing, matching IsClosing.
            if (IsIssue()) return PunnetIssueType.Issue;
            else if (!IsOpening()) return PunnetIssueType.Closing;
            else return PunnetIssueType.Opening;
        }

        /// <summary>
        /// Dispatches on the envelope's runtime event type; any other event type throws a plain
        /// Exception.
        /// </summary>
        public static PackingPunnet From(Types.IEnvelope<Types.IYummyEvent> message)
        {
            if (message is Types.IEnvelope<PunnetsIssuedEvent> eve)
            {
                return From(eve);
            }
            else if (message is Types.IEnvelope<PunnetBalanceOpenedEvent> openEv)
            {
                return From(openEv);
            }
            else if (message is Types.IEnvelope<PunnetBalanceClosedEvent> closeEv)
            {
                return From(closeEv);
            }

            throw new Exception();
        }

        public static PackingPunnet From(Types.IEnvelope<PunnetsIssuedEvent> message)
        {
            var issue = message.TBody;
            // .DateTime drops the offset and keeps the clock time as written. Issue records keep
            // their receipt, while balance records get none.
            return new PackingPunnet(issue.Id, issue.EmployeeId, issue.IssuedAt.DateTime, message.StationName, issue.PunnetTypeId, issue.Quantity, false, false, issue.Receipt, null, null, issue.LocationId);
        }

        public static PackingPunnet From(Types.IEnvelope<PunnetBalanceOpenedEvent> message)
        {
            var issue = message.TBody;
            // The flags true, true mark an opening; the closing conversion below uses true, false.
            return new PackingPunnet(issue.Id, issue.EmployeeId, issue.OpenedAt.DateTime, message.StationName, issue.PunnetTypeId, issue.Quantity, true, true, null, null, null, issue.LocationId);
        }

        public static PackingPunnet From(Types.IEnvelope<PunnetBalanceClosedEvent> message)
        {
            var issue = message.TBody;
            return new PackingPunnet(issue.Id, issue.EmployeeId, issue.ClosedAt.DateTime, message.StationName, issue.PunnetTypeId, issue.Quantity, true, false, null, null, null, issue.LocationId);
        }
    }
}
