/*
 * Keeps one STP submission record: the employer and pay-period details, the JSON payload of the
 * pay event, and a submission status that moves between the string states declared below. The
 * payload string is the stored form, and the parsed IStpPayEvent is cached in stpEvent. The cache
 * is rebuilt by the constructor through GetSTPEvent, after protobuf deserialisation through
 * ParsePayload, and on regeneration or replacement. SetSTPEvent is the path that turns an event
 * back into a payload, choosing the serialiser by the event's concrete type. The Apply overloads
 * move the record through its lifecycle, each first checking the message's StpGuid against Guid,
 * and the Can methods test Status against the state arrays.
 */
using ProtoBuf;
using Newtonsoft.Json;
using Yummy.Contractors;
using Yummy.Payroll.Stp;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.Payroll
{
    /// <summary>
    /// protobuf-net writes every field, including the private employerPeriodW1/W2, and bypasses the
    /// constructor, which is why the ProtoIgnore-marked stpEvent has to be rebuilt after
    /// deserialisation.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class StpHistory
    {
        public const string SubmitStatus_Uninitialised = "Uninitialised";
        public const string SubmitStatus_Initialised = "Initialised";
        public const string SubmitStatus_Sent = "Sent";
        public const string SubmitStatus_Pending = "Pending";
        public const string SubmitStatus_Accepted = "Accepted";
        public const string SubmitStatus_Rejected = "Rejected";
        public const string SubmitStatus_Regenerated = "Regenerated";
        /// <summary>
        /// Status allow-lists: CanSubmit, CanRegenerate, CanPoll and CanReplace test Status against
        /// the first four, and StpRunVM.GetStatus uses SentStates and NotGoodStates. They hold
        /// literal copies of the constants above, so changing a constant's value means changing
        /// these arrays too.
        /// </summary>
        public static string[] SubmitStates = ["Initialised", "Regenerated"];
        public static string[] RegenStates = ["Uninitialised", "Initialised", "Regenerated", "Rejected", "Accepted"];
        public static string[] PollStates = ["Sent", "Pending", "Rejected"];
        public static string[] ReplaceStates = ["Accepted"];
        public static string[] NotSentStates = ["Uninitialised", "Initialised", "Regenerated"];
        public static string[] SentStates = ["Sent", "Pending", "Accepted"];
        public static string[] NotGoodStates = ["Rejected"];
        public static string[] GoodStates = ["Accepted"];

        [ProtoIgnore]
        private IStpPayEvent? stpEvent;
        /// <summary>
        /// Copied from the event whenever one is set or found by the constructor and exposed
        /// read-only; they stay 0 when the constructor finds no parsable payload.
        /// </summary>
        private decimal employerPeriodW1;
        private decimal employerPeriodW2;

        public StpHistory(
        int? id,
        Guid guid,
        DateTime payPeriodStart,
        DateTime payPeriodEnd,
        string abn,
        string employerName,
        string branchId,
        int contractorId,
        string bmsId,
        DateTime eventDate,
        DateTime paymentDate,
        string payrollTrxId,
        string creator,
        string stationName,
        string acceptedBy,
        string payload,
        string status,
        string response,
        DateTimeOffset? sentAt,
        DateTimeOffset? responseReceivedAt,
        string tradingName,
        bool isEOFYFinal,
        bool isReplacement,
        bool isUpdate
        )
        {
            this.Id = id;
            this.Guid = guid;
            this.PayPeriodStart = payPeriodStart;
            this.PayPeriodEnd = payPeriodEnd;
            this.ABN = abn;
            this.TradingName = tradingName;
            this.EmployerName = employerName;
            this.BranchId = branchId;
            this.ContractorId = contractorId;
            this.BmsId = bmsId;
            this.EventDate = eventDate;
            this.PaymentDate = paymentDate;
            this.PayrollTrxId = payrollTrxId;
            this.Creator = creator;
            this.StationName = stationName;
            this.AcceptedBy = acceptedBy;
            this.Payload = payload;
            // Parsed before Status is assigned, so any Uninitialised status that GetSTPEvent sets
            // for an empty or unparsable payload is replaced by the status argument.
            this.stpEvent = GetSTPEvent();
            this.Status = status;
            this.Response = response;
            this.SentAt = sentAt;
            this.ResponseReceivedAt = responseReceivedAt;
            if (stpEvent != null)
            {
                this.employerPeriodW1 = stpEvent.EmployerPeriodW1;
                this.employerPeriodW2 = stpEvent.EmployerPeriodW2;
            }
            else
            {
                this.employerPeriodW1 = 0;
                this.employerPeriodW2 = 0;
            }

            this.IsEOFYFinal = isEOFYFinal;
            this.IsReplacement = isReplacement;
            this.IsUpdate = isUpdate;
        }

        public int? Id { get; private set; }
        public Guid Guid { get; private set; }
        public DateTime PayPeriodStart { get; private set; }
        public DateTime PayPeriodEnd { get; private set; }
        public string ABN { get; private set; }
        public string TradingName { get; private set; }
        public string EmployerName { get; private set; }
        public string BranchId { get; private set; }
        public int ContractorId { get; private set; }
        public string BmsId { get; private set; }
        public DateTime EventDate { get; private set; }
        public DateTime PaymentDate { get; private set; }
        public string PayrollTrxId { get; private set; }
        public string Creator { get; private set; }
        public string StationName { get; private set; }
        public string AcceptedBy { get; private set; }

        public string Payload { get; private set; }

        public string Status { get; private set; }
        public string Response { get; private set; }

        public DateTimeOffset? SentAt { get; private set; }

        public DateTimeOffset? ResponseReceivedAt { get; private set; }

        public decimal EmployerPeriodW1 { get { return this.employerPeriodW1; } }
        public decimal EmployerPeriodW2 { get { return this.employerPeriodW2; } }

        public bool IsEOFYFinal { get; private set; }
        public bool IsReplacement { get; private set; }
        public bool IsUpdate { get; private set; }
        [JsonIgnore]
        public decimal GrossYtd { get { if (stpEvent != null) { return stpEvent.GetGrossPay(); } else { return 0; } } }
        [JsonIgnore]
        public decimal TaxYtd { get { if (stpEvent != null) { return stpEvent.GetTax(); } else { return 0; } } }

        /// <summary>
        /// Returns the cached event if there is one, otherwise parses Payload. It returns null when
        /// Payload is empty or fails to parse, and in both of those cases sets Status to
        /// Uninitialised. It does not assign stpEvent itself; callers store the result.
        /// </summary>
        public IStpPayEvent GetSTPEvent()
        {
            IStpPayEvent? stp = null;
            if (string.IsNullOrEmpty(this.Payload))
            {
                this.Status = StpHistory.SubmitStatus_Uninitialised;
            }
            else
            {
                if (stpEvent != null)
                {
                    stp = stpEvent;
                }
                else
                {
                    stp = ParsePayload(this.Payload);
                }

                if (stp == null)
                {
                    this.Status = StpHistory.SubmitStatus_Uninitialised;
                }

            }

            return stp;
        }

        /// <summary>
        /// protobuf-net skips the constructor, so the event is parsed again from Payload.
        /// </summary>
        [ProtoAfterDeserialization]
        private void afterProtobuf() => stpEvent = ParsePayload(Payload);

        /// <summary>
        /// Reads the JSON twice: first into StpPayEventQuick only to check whether StpVersion is
        /// "2". It then reads into Stp2EventPayer for version 2, or into STPEventViewModel for
        /// anything else, including a failed first read. Every deserialisation error is swallowed,
        /// so the result is null for an empty payload or one that fails to deserialise.
        /// </summary>
        public static IStpPayEvent? ParsePayload(string payload)
        {
            var serializer = Utils.GetSerializer(SerializationMethod.JSON);
            IStpPayEvent? result = null;
            if (!string.IsNullOrEmpty(payload))
            {
                bool isStpV2 = false;
                try
                {
                    var quick = serializer.Deserialize<StpPayEventQuick>(payload);
                    isStpV2 = quick.StpVersion == "2";
                }
                catch
                {
                    isStpV2 = false;
                }

                if (isStpV2)
                {
                    try
                    {
                        result = serializer.Deserialize<Stp2EventPayer>(payload);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        result = serializer.Deserialize<STPEventViewModel>(payload);
                    }
                    catch
                    {
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// A null event clears Payload and the cached event but leaves the employer period amounts
        /// and flags as they were. Otherwise the period amounts, IsEOFYFinal and IsUpdate are
        /// copied from the event before serialising. An unsupported event type therefore throws
        /// ArgumentException after those fields have already changed, while Payload and stpEvent
        /// stay as they were.
        /// </summary>
        public void SetSTPEvent(IStpPayEvent stpEvent)
        {
            if (stpEvent == null)
            {
                Payload = null;
                this.stpEvent = null;
                return;
            }

            this.employerPeriodW1 = stpEvent.EmployerPeriodW1;
            this.employerPeriodW2 = stpEvent.EmployerPeriodW2;

            this.IsEOFYFinal = stpEvent.IsEOFYFinal();
            this.IsUpdate = stpEvent.IsUpdate;
            string p;
            if (stpEvent is Stp2EventPayer)
            {
                var lp = stpEvent as Stp2EventPayer;
                p = JsonConvert.SerializeObject(lp, Utils.JsonSettings);
            }

            else if (stpEvent is STPEventViewModel)
            {
                var lp = stpEvent as STPEventViewModel;
                p = JsonConvert.SerializeObject(lp, Utils.JsonSettings);
            }
            else
            {
                throw new ArgumentException("what are you doing");
            }

            this.Payload = p;
            this.stpEvent = stpEvent;
        }

        /// <summary>
        /// True only when the cached event is the version-1 view model; false for version 2 and
        /// when nothing is cached.
        /// </summary>
        public bool IsStpV1()
        {
            return stpEvent is STPEventViewModel;
        }

        /// <summary>
        /// Marks the record Sent and stores the send-time details; throws when the message carries
        /// another record's Guid.
        /// </summary>
        public void Apply(StpSentEvent msg)
        {
            if (msg.StpGuid != Guid)
            {
                throw new Exception("mismatched Stp Guid");
            }
            this.Status = StpHistory.SubmitStatus_Sent;
            this.SentAt = msg.SentAt;
            this.Response = msg.Response;
            this.AcceptedBy = msg.AcceptedBy;
        }

        /// <summary>
        /// Status is taken straight from the message, so it can become whatever string the response
        /// carries, not only the constants above.
        /// </summary>
        public void Apply(StpResponseReceivedEvent msg)
        {
            if (msg.StpGuid != Guid)
            {
                throw new Exception("mismatched Stp Guid");
            }
            this.Status = msg.Status;
            this.ResponseReceivedAt = msg.ReceivedAt;
            this.Response = msg.Response;
        }

        /// <summary>
        /// stpEvent is cleared first because GetSTPEvent would otherwise return the old cached
        /// event instead of parsing the new payload. An empty or unparsable payload ends with
        /// Status Uninitialised instead of Regenerated. Only the cached event is refreshed;
        /// EmployerPeriodW1/W2 keep their earlier values.
        /// </summary>
        public void Apply(StpRegeneratedEvent msg, string payload)
        {
            if (msg.StpGuid != Guid)
            {
                throw new Exception("mismatched Stp Guid");
            }
            this.Status = StpHistory.SubmitStatus_Regenerated;
            this.Payload = payload;
            this.stpEvent = null;
            this.stpEvent = GetSTPEvent();
            this.EventDate = msg.RegenDate.DateTime;
        }

        /// <summary>
        /// Same steps as the regenerated case, and it also sets IsReplacement to true.
        /// </summary>
        public void Apply(StpReplacedEvent msg, string payload)
        {
            if (msg.StpGuid != Guid)
            {
                throw new Exception("mismatched Stp Guid");
            }
            this.Status = StpHistory.SubmitStatus_Regenerated;
            this.Payload = payload;
            this.stpEvent = null;
            this.stpEvent = GetSTPEvent();
            this.EventDate = msg.RegenDate.DateTime;
            this.IsReplacement = true;
        }

        public bool CanSubmit()
        {
            return Array.Exists(StpHistory.SubmitStates, a => a == Status);
        }

        public bool CanRegenerate()
        {
            return Array.Exists(StpHistory.RegenStates, a => a == Status);
        }

        /// <summary>
        /// Polling is also allowed whenever the stored response text says the submission has
        /// already been lodged, whatever Status is.
        /// </summary>
        public bool CanPoll()
        {
            return Array.Exists(StpHistory.PollStates, a => a == Status) ||
                (Response != null && Response.Contains("has already been lodged"));
        }

        /// <summary>
        /// Only the latest event can be replaced, and only when it is not an update and its Status
        /// is Accepted.
        /// </summary>
        public bool CanReplace(bool isLatestEvent)
        {
            return isLatestEvent && !IsUpdate && Array.Exists(StpHistory.ReplaceStates, a => a == Status);
        }

        /// <summary>
        /// True for a period running 1 July to 30 June whose end equals PaymentDate exactly, time
        /// of day included. For example, an end of 30 June 00:00 with payment on 30 June 00:00
        /// gives true, while payment on 1 July gives false.
        /// </summary>
        public bool LooksMega()
        {
            if (this.PayPeriodStart.Month == 7 && this.PayPeriodStart.Day == 1)
            {
                if (this.PayPeriodEnd.Month == 6 && this.PayPeriodEnd.Day == 30)
                {
                    return this.PayPeriodEnd == this.PaymentDate;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the "_ind_" marker anywhere in PayrollTrxId.
        /// </summary>
        public bool IsIndividual()
        {
            return this.PayrollTrxId.Contains("_ind_");
        }

        /// <summary>
        /// Builds a new record with a fresh Guid, no Id and status Initialised, passing a null
        /// payload so the constructor caches no event. SetSTPEvent then serialises e into Payload.
        /// TradingName comes from the employer's ContractorName, and EmployerName from the event's
        /// OrgName.
        /// </summary>
        public static StpHistory CreateFromPayload(IStpPayEvent e, Contractor employer, string username, string stationName)
        {
            var result = new StpHistory(
            null,
            Guid.NewGuid(),
            e.GetPeriodStart(),
            e.GetPeriodEnd(),
            e.OrgABN,
            e.OrgName,
            e.BranchID,
            employer.Id,
            e.BMSID,
            e.RunDateTimeStamp,
            e.PayUpdateDate,
            e.PayrollTrxID,
            username,
            stationName,
            e.DeclarationAcceptedBy,
            null,
            SubmitStatus_Initialised,
            null,
            null,
            null,
            employer.ContractorName,
            e.IsEOFYFinal(),
            e.IsFullFileReplacement,
            e.IsUpdate);
            result.SetSTPEvent(e);
            return result;
        }

        /// <summary>
        /// Dispatches on the concrete event type to the typed overloads and throws for any other
        /// type. When it does not throw, it returns true.
        /// </summary>
        public static bool UpdateFromPayload(StpHistory s, IStpPayEvent e, string username, string stationName)
        {
            if (e is Stp2EventPayer)
            {
                var payer = e as Stp2EventPayer;
                UpdateFromPayload(s, payer, username, stationName);
            }
            else if (e is STPEventViewModel)
            {
                var eventViewModel = e as STPEventViewModel;
                UpdateFromPayload(s, eventViewModel, username, stationName);
            }
            else
            {
                throw new Exception("bad pay event");
            }

            return true;
        }

        /// <summary>
        /// Overwrites the record from a version-2 event and marks it Regenerated. The period is the
        /// earliest start and latest end over EventRecords, so an empty list or a missing date
        /// throws. Payload is cleared before SetSTPEvent serialises e into it, and SetSTPEvent
        /// re-derives IsEOFYFinal and IsUpdate from the event.
        /// </summary>
        public static bool UpdateFromPayload(StpHistory s, Stp2EventPayer e, string username, string stationName)
        {
            s.PayPeriodStart = e.EventRecords.Min(a => a.PeriodStartDate.Value);
            s.PayPeriodEnd = e.EventRecords.Max(a => a.PeriodEndDate.Value);
            s.ABN = e.OrgABN;
            s.EmployerName = e.OrgName;
            s.BranchId = e.BranchID;
            s.BmsId = e.BMSID;
            s.EventDate = e.RunDateTimeStamp;
            s.PaymentDate = e.PayUpdateDate;
            s.PayrollTrxId = e.PayrollTrxID;
            s.Creator = username;
            s.StationName = stationName;
            s.AcceptedBy = e.DeclarationAcceptedBy;
            s.Payload = null;
            s.Status = SubmitStatus_Regenerated;
            s.IsEOFYFinal = e.EventRecords.Any(a => a.FinalEventIndicator.Value);
            s.IsReplacement = e.IsFullFileReplacement;
            s.IsUpdate = e.IsUpdate;
            s.SetSTPEvent(e);
            return true;
        }

        /// <summary>
        /// Version-1 counterpart of the factory above. The period comes from the earliest and
        /// latest dates in EventRecords, and the event and payment dates come from EventDate and
        /// PaymentDate rather than RunDateTimeStamp and PayUpdateDate.
        /// </summary>
        public static StpHistory CreateFromPayload(STPEventViewModel e, Contractor employer, string username, string stationName)
        {
            var result = new StpHistory(
            null,
            Guid.NewGuid(),
            e.EventRecords.Min(a => a.PeriodStartDate.Value),
            e.EventRecords.Max(a => a.PeriodEndDate.Value),
            e.OrgABN,
            e.OrgName,
            e.BranchID,
            employer.Id,
            e.BMSID,
            e.EventDate,
            e.PaymentDate,
            e.PayrollTrxID,
            username,
            stationName,
            e.DeclarationAcceptedBy,
            null,
            SubmitStatus_Initialised,
            null,
            null,
            null,
            employer.ContractorName,
            e.EventRecords.Any(a => a.FinalEventIndicator.Value),
            e.IsFullFileReplacement,
            e.IsUpdate);
            result.SetSTPEvent(e);
            return result;
        }

        /// <summary>
        /// Same overwrite as the version-2 overload, using the version-1 EventDate and PaymentDate
        /// fields.
        /// </summary>
        public static bool UpdateFromPayload(StpHistory s, STPEventViewModel e, string username, string stationName)
        {
            s.PayPeriodStart = e.EventRecords.Min(a => a.PeriodStartDate.Value);
            s.PayPeriodEnd = e.EventRecords.Max(a => a.PeriodEndDate.Value);
            s.ABN = e.OrgABN;
            s.EmployerName = e.OrgName;
            s.BranchId = e.BranchID;
            s.BmsId = e.BMSID;
            s.EventDate = e.EventDate;
            s.PaymentDate = e.PaymentDate;
            s.PayrollTrxId = e.PayrollTrxID;
            s.Creator = username;
            s.StationName = stationName;
            s.AcceptedBy = e.DeclarationAcceptedBy;
            s.Payload = null;
            s.Status = SubmitStatus_Regenerated;
            s.IsEOFYFinal = e.EventRecords.Any(a => a.FinalEventIndicator.Value);
            s.IsReplacement = e.IsFullFileReplacement;
            s.IsUpdate = e.IsUpdate;
            s.SetSTPEvent(e);
            return true;
        }
    }
}
