/*
 * Tracks one queued command through its handling lifecycle. FromEnvelope serializes a whole
 * envelope into Data and creates a record with no id and all three flags false. BeginToHandle
 * claims the record, and MarkAsHandled or MarkAsFailed closes it. RecoverFromCrashedHandler
 * releases a claim whose time-out has passed, so the command can be claimed again. ToEnvelope
 * reads Data back with the serializer named by SerializationMethod.
 */
using System;
using System.Text.Json;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.Central
{
    public class CommandRecord
    {
        public CommandRecord(
            int? id,
            Guid messageGuid,
            Guid? aggregateId,
            string commandType,
            string data,
            bool handling,
            bool handled,
            bool failed,
            string? statusMessage,
            string orgCode,
            string username,
            string stationName,
            DateTimeOffset createdAt,
            DateTimeOffset? startedAt,
            DateTimeOffset? finishedAt,
            TimeSpan? timeOut,
            SerializationMethod? serializationMethod = Yummy.Serialisation.SerializationMethod.JSON
        )
        {
            Id = id;
            MessageGuid = messageGuid;
            AggregateId = aggregateId;
            CommandType = commandType;
            Data = data;
            Handling = handling;
            Handled = handled;
            Failed = failed;
            StatusMessage = statusMessage;
            OrgCode = orgCode;
            Username = username;
            StationName = stationName;
            CreatedAt = createdAt;
            StartedAt = startedAt;
            FinishedAt = finishedAt;
            TimeOut = timeOut;
            // The JSON default applies only when the argument is omitted. An explicit null is
            // stored as is, and ToEnvelope then has no method to use.
            SerializationMethod = serializationMethod;
        }

        public int? Id { get; private set; }
        public Guid MessageGuid { get; private set; }
        public Guid? AggregateId { get; private set; }
        public string CommandType { get; private set; }
        public string Data { get; private set; }
        /// <summary>
        /// Handled means finished, whether it succeeded or failed. Failed tells the two apart.
        /// </summary>
        public bool Handling { get; private set; }
        public bool Handled { get; private set; }
        public bool Failed { get; private set; }
        public string? StatusMessage { get; private set; }
        public string OrgCode { get; private set; }
        public string Username { get; private set; }
        public string StationName { get; private set; }
        public DateTimeOffset CreatedAt { get; private set; }
        public DateTimeOffset? StartedAt { get; private set; }
        public DateTimeOffset? FinishedAt { get; private set; }
        public TimeSpan? TimeOut { get; private set; }
        public SerializationMethod? SerializationMethod { get; private set; }

        public void RecoverFromCrashedHandler()
        {
            // Only a claimed, unfinished record can be released. New, handled and failed records
            // are left alone.
            if (!Handling || Handled)
            {
                return;
            }
            // Without both a start time and a time-out no deadline exists, so such a claim is kept
            // indefinitely.
            if (StartedAt != null && TimeOut != null)
            {
                // Example: a start at 10:00 with a 5-minute time-out gives a deadline of 10:05. A
                // check at 10:06 releases the claim, and a check at 10:04 keeps it.
                var timeout = StartedAt.Value.Add(TimeOut.Value);
                if (DateTimeOffset.Now > timeout)
                {
                    // TimeOut and StatusMessage keep their last values until the next
                    // BeginToHandle overwrites them.
                    Handling = false;
                    StartedAt = null;
                    FinishedAt = null;
                }
            }
        }

        public void BeginToHandle(TimeSpan timeOut, string? statusMessage)
        {
            TimeOut = timeOut;
            StartedAt = DateTimeOffset.Now;
            FinishedAt = null;
            Handling = true;
            StatusMessage = statusMessage;
        }

        public void UpdateStatus(string? statusMessage)
        {
            StatusMessage = statusMessage;
        }

        public void MarkAsHandled(string? statusMessage)
        {
            Handled = true;
            Handling = false;
            Failed = false;
            // A command finished without BeginToHandle gets StartedAt equal to now, so both
            // timestamps are set. MarkAsFailed does not do this, so a failed record can have
            // FinishedAt with a null StartedAt.
            if (StartedAt ==  null)
            {
                StartedAt = DateTimeOffset.Now;
            }
            FinishedAt = DateTimeOffset.Now;
            StatusMessage = statusMessage;
        }

        public void MarkAsFailed(string? statusMessage)
        {
            Handled = true;
            Handling = false;
            Failed = true;
            FinishedAt = DateTimeOffset.Now;
            StatusMessage = statusMessage;
        }

        public Envelope<T> ToEnvelope<T>() where T : IYummyCommand
        {
            // The null-forgiving Value throws InvalidOperationException when SerializationMethod
            // is null.
            return Utils.GetSerializer(SerializationMethod!.Value).Deserialize<Envelope<T>>(Data);
        }

        public static CommandRecord FromEnvelope<T>(Envelope<T> env, SerializationMethod serializationMethod) where T: IYummyCommand
        {
            // The whole envelope is serialized, not just its body, so ToEnvelope restores its
            // metadata too. The record starts unsaved, unclaimed and unfinished, with the
            // envelope's time as its creation time.
            var dataJson = Utils.GetSerializer(serializationMethod).SerializeToString(env);
            return new CommandRecord(
                null,
                env.TBody.Id,
                env.AggregateId,
                env.BodyType,
                dataJson,
                false,
                false,
                false,
                null,
                env.OrgCode,
                env.Username,
                env.StationName,
                env.Time,
                null,
                null,
                null,
                serializationMethod
            );
        }

        public static CommandRecord FromEnvelope(IEnvelope env, SerializationMethod serializationMethod)
        {
            // The body type is not known at compile time here. A body that is not an IYummyCommand
            // is rejected before anything is serialized.
            var cmd = env.GetMessage() as IYummyCommand;
            if (cmd == null)
            {
                throw new ArgumentOutOfRangeException(nameof(env), "Envelope body must be an IYummyCommand");
            }

            var dataJson = Utils.GetSerializer(serializationMethod).SerializeToString(env);
            return new CommandRecord(
                null,
                cmd.Id,
                env.AggregateId,
                env.BodyType,
                dataJson,
                false,
                false,
                false,
                null,
                env.OrgCode,
                env.Username,
                env.StationName,
                env.Time,
                null,
                null,
                null,
                serializationMethod
            );
        }
    }
}
