/*
 * Turns stored command and event records back into typed envelopes, and either sends them to a
 * message stream or re-encodes them in another serialisation method. Each public entry point finds
 * the record's message type by its short name, compared without case, among the loaded IMessage
 * types. It then calls its generic counterpart through reflection, because the type is only known
 * at run time. The generic methods do the work through the record's ToEnvelope<T>. The type scan
 * is cached once in a static field, and all lookups share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Serialisation;

namespace Yummy.Types;

public static class EnvelopeUtil
{
    private static ProtobufSerializer protobufSerializer = new();

    private static IEnumerable<Type> iMessageTypes;

    /// <summary>
    /// The type list is built on first access and reused after that, so assemblies loaded later are
    /// never searched.
    /// </summary>
    private static IEnumerable<Type> IMessageTypes
    {
        get
        {
            if (iMessageTypes == null)
            {
                iMessageTypes = getIMessageTypes();
            }

            return iMessageTypes;
        }
    }

    private static IEnumerable<Type> IYummyCommandTypes =>
        IMessageTypes.Where(a => a.GetInterfaces().Contains(typeof(IYummyCommand)));

    private static IEnumerable<Type> IYummyEventTypes =>
        IMessageTypes.Where(a => a.GetInterfaces().Contains(typeof(IYummyEvent)));

    /// <summary>
    /// Scans only assemblies whose full name starts with "Yummy" and keeps every type that
    /// implements IMessage, including CrashMessage.
    /// </summary>
    private static IEnumerable<Type> getIMessageTypes()
    {
        return AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.FullName.StartsWith("Yummy"))
            .ToArray()
            .SelectMany(s => s.GetTypes())
            .Where(a => a.GetInterfaces().Contains(typeof(IMessage)))
            .ToArray();
    }

    public static async Task<ResultMessage> RehydrateCommandEnvelopeAndSendGeneric<T>(CommandRecord record, IMessageStream ms)
        where T : IYummyCommand
    {
        // Exceptions from decoding or sending become a failed ResultMessage that includes the
        // serialisation method and the raw data, so this task does not fault for those errors.
        try
        {
            var env = record.ToEnvelope<T>();
            return await ms.SendAsync(env);
        }
        catch (Exception e)
        {
            return ResultMessage.Fail(
                $"Serialisation error.\r\n{e.Message}\r\nmethod:{record.SerializationMethod}\r\ncommand.Data:\r\n{record.Data}");
        }
    }

    /// <summary>
    /// Returns a failed result instead of throwing when the type name is unknown. The generic
    /// method it invokes is async, so its failures arrive as a failed ResultMessage rather than as
    /// an exception here.
    /// </summary>
    public static Task<ResultMessage> RehydrateCommandEnvelopeAndSend(CommandRecord record, IMessageStream ms)
    {
        try
        {
            // The first type whose short name matches wins, so two message types with the same
            // name in different namespaces cannot be told apart.
            var msgtype =
                IYummyCommandTypes.FirstOrDefault(a => a.Name.ToLower() == record.CommandType.ToLower());
            if (msgtype == null)
            {
                throw new Exception("target type not found:" + record.CommandType);
            }

            // The generic method is found by its name as a string, so renaming it breaks this
            // lookup at run time.
            var result = typeof(EnvelopeUtil)
                    .GetMethod("RehydrateCommandEnvelopeAndSendGeneric")
                    .MakeGenericMethod(msgtype)
                .Invoke(null, new object[] { record, ms });
                return (Task<ResultMessage>)result;
        }
        catch (Exception ex)
        {
            return Task.FromResult(ResultMessage.Fail(ex.Message));
        }
    }

    /// <summary>
    /// Unlike the send path, this throws when the type is unknown. Errors inside the generic method
    /// reach the caller wrapped in a TargetInvocationException by reflection.
    /// </summary>
    public static CommandRecord ReEncode(this CommandRecord record, SerializationMethod targetMethod)
    {
        var msgtype =
            IYummyCommandTypes.FirstOrDefault(a => a.Name.ToLower() == record.CommandType.ToLower());
        if (msgtype == null)
        {
            throw new Exception("target type not found:" + record.CommandType);
        }

        return (CommandRecord)typeof(EnvelopeUtil)
            .GetMethod("ReEncodeCommandGeneric")
            .MakeGenericMethod(msgtype)
            .Invoke(null, new object[] { record, targetMethod });
    }

    public static CommandRecord ReEncodeCommandGeneric<T>(CommandRecord record, SerializationMethod targetMethod)
        where T : IYummyCommand
    {
        // Decodes with the record's current method, then encodes again with targetMethod.
        return CommandRecord.FromEnvelope(record.ToEnvelope<T>(), targetMethod);
    }

    /// <summary>
    /// Unknown event types throw here instead of producing a failed result. Errors raised inside
    /// the invoked method arrive wrapped by reflection.
    /// </summary>
    public static Task<ResultMessage> RehydrateDomainEventEnvelopeAndSend(EventRecord record, IMessageStream ms)
    {
        var msgtype =
            IYummyEventTypes.FirstOrDefault(a => a.Name.ToLower() == record.EventType.ToLower());
        if (msgtype == null)
        {
            throw new Exception("target type not found:" + record.EventType);
        }

        var result = typeof(EnvelopeUtil)
                .GetMethod("RehydrateDomainEventEnvelopeAndSendGeneric")
                .MakeGenericMethod(msgtype)
            .Invoke(null, new object[] { record, ms });
        return (Task<ResultMessage>)result;
    }

    public static Task<ResultMessage> RehydrateDomainEventEnvelopeAndSendGeneric<T>(EventRecord record,
        IMessageStream ms) where T : IYummyEvent
    {
        var env = RehydrateDomainEventEnvelopeGeneric<T>(record);
        return ms.SendAsync(env);
    }

    public static IEnvelope<T> RehydrateDomainEventEnvelopeGeneric<T>(EventRecord record) where T : IYummyEvent
    {
        return record.ToEnvelope<T>();
    }

    public static IEnvelope RehydrateDomainEventEnvelope(EventRecord record)
    {
        var msgtype =
            IYummyEventTypes.FirstOrDefault(a => a.Name.ToLower() == record.EventType.ToLower());
        if (msgtype == null)
        {
            throw new Exception("target type not found:" + record.EventType);
        }

        return (IEnvelope)typeof(EnvelopeUtil)
            .GetMethod("RehydrateDomainEventEnvelopeGeneric")
            .MakeGenericMethod(msgtype)
            .Invoke(null, new object[] { record });
    }

    /// <summary>
    /// Uses the same lookup rules as the command ReEncode, but it calls ReEncodeGeneric.
    /// </summary>
    public static EventRecord ReEncode(this EventRecord record, SerializationMethod targetMethod)
    {
        var msgtype =
            IYummyEventTypes.FirstOrDefault(a => a.Name.ToLower() == record.EventType.ToLower());
        if (msgtype == null)
        {
            throw new Exception("target type not found:" + record.EventType);
        }

        return (EventRecord)typeof(EnvelopeUtil)
            .GetMethod("ReEncodeGeneric")
            .MakeGenericMethod(msgtype)
            .Invoke(null, new object[] { record, targetMethod });
    }

    public static EventRecord ReEncodeGeneric<T>(EventRecord record, SerializationMethod targetMethod)
        where T : IYummyEvent
    {
        return EventRecord.FromEnvelope(record.ToEnvelope<T>(), targetMethod);
    }
}
