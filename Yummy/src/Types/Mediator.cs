/*
 * In-process publish and subscribe hub. Subscribers are stored by message type in three separate
 * tables: consumer objects, async lambdas and synchronous actions. A send starts every subscriber
 * whose key type is assignable from the message type, then awaits them all together. It returns
 * one success or failure result. Outgoing messages are enveloped with the org, user and station
 * values given to the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Yummy.Logging;

namespace Yummy.Types;

public class Mediator : IMessageStream
{
    readonly string orgCode;
    readonly string username;
    readonly string stationName;
    readonly ILoggerFacade logger;

    public Mediator(string orgCode, string username, string stationName, ILoggerFacade logger = null)
    {
        this.orgCode = orgCode;
        this.username = username;
        this.stationName = stationName;
        this.logger = logger;
        asyncConsumers = new ConcurrentDictionary<Type, List<object>>();
        asyncLambdaConsumers = new ConcurrentDictionary<Type, List<object>>();
        syncActions = new ConcurrentDictionary<Type, List<object>>();
    }

    /// <summary>
    /// Each table maps a subscribed message type to a list of handlers stored as object. They are
    /// invoked later through dynamic dispatch.
    /// </summary>
    private ConcurrentDictionary<Type, List<object>> asyncConsumers = new();

    private ConcurrentDictionary<Type, List<object>> asyncLambdaConsumers = new();

    private ConcurrentDictionary<Type, List<object>> syncActions = new();

    /// <summary>
    /// The cast needs the envelope returned by Envelop to implement IEnvelope&lt;T&gt;; if it does
    /// not, an InvalidCastException is thrown.
    /// </summary>
    public Task<ResultMessage> SendAsync<T>(T command) where T : IMessage
    {
        var env = command.Envelop(orgCode, username, stationName);
        return SendAsync((IEnvelope<T>)env);
    }

    public async Task<ResultMessage> SendAsync<T>(IEnvelope<T> command) where T : IMessage
    {
        {
            // All three handler groups are started before anything is awaited, so handlers run
            // concurrently and no order among them is kept.
            var asyncMessageConsumers = GetAsyncMessageConsumers(command);
            var consumers = asyncMessageConsumers.Select(a => a.ConsumeAsync(command))
                .Cast<Task>()
                .ToArray();

            var asyncLambdaConsumers = GetAsyncLambdaConsumers(command);
            var lambdasent = asyncLambdaConsumers.Select(a => a(command))
                .Cast<Task>()
                .ToArray();

            var actionMessageConsumers = GetSyncActions(command);
            // Synchronous actions are moved onto the thread pool so they can be awaited alongside
            // the async handlers.
            var actionsent = actionMessageConsumers.Select(a => Task.Run(() => { a(command); }))
                .Cast<Task>()
                .ToArray();

            try
            {
                // When several handlers fail, awaiting WhenAll rethrows only the first exception.
                // The others remain on their own tasks.
                await Task.WhenAll(consumers.Concat(lambdasent).Concat(actionsent));
            }
            catch (Exception e)
            {
                // Only tasks from consumer objects are checked here. Lambda and action failures do
                // not appear in this log line.
                var crashedTasks = consumers.Where(c=>c.Exception != null).Select(a => a.GetType().Name);
                loginfo($"Crashed tasks: " + string.Join(";", crashedTasks)); 
                logerror(e);
                // The message is flattened into one string, adding the inner exception's message
                // when there is one, and returned as a failed result.
                var errorResult = e.InnerException == null ? e.Message : e.Message + "; [INNER] " + e.InnerException.Message;
                return new ResultMessage(false, errorResult);
            }

            return ResultMessage.EmptySuccess;
        }
    }

    /// <summary>
    /// The first subscriber for a type creates a new list, and later subscribers are appended to
    /// it. Subscribing the same consumer twice makes it run twice per message.
    /// </summary>
    public void Subscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        var key = typeof(T);
        var x = new List<object> { consumer };

        asyncConsumers.AddOrUpdate(key,
            x,
            (type, o) =>
            {
                o.Add(consumer);
                return o;
            });
    }
    
    public void Subscribe<T>(Func<IEnvelope<T>, Task> consumer) where T : IMessage
    {
        var key = typeof(T);
        var x = new List<object> { consumer };

        asyncLambdaConsumers.AddOrUpdate(key,
            x,
            (type, o) =>
            {
                o.Add(consumer);
                return o;
            });
    }
    
    public void Subscribe<T>(Action<IEnvelope<T>> consumer) where T : IMessage
    {
        var key = typeof(T);
        var x = new List<object> { consumer };

        syncActions.AddOrUpdate(key,
            x,
            (type, o) =>
            {
                o.Add(consumer);
                return o;
            });
    }

    /// <summary>
    /// Removes one occurrence of the consumer, and only from the consumer-object table. Lambdas and
    /// actions cannot be removed.
    /// </summary>
    public void Unsubscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        var type = typeof(T);

        if (asyncConsumers.ContainsKey(type))
        {
            var value = asyncConsumers[type];
            if (value.Contains(consumer))
            {
                value.Remove(consumer);
            }
        }
    }

    /// <summary>
    /// A key matches when it is assignable from T. For example, a consumer subscribed for IMessage
    /// receives a CrashMessage, as does one subscribed for CrashMessage itself.
    /// </summary>
    private IEnumerable<dynamic> GetAsyncMessageConsumers<T>(IEnvelope<T> env) where T : IMessage
    {
        var t = typeof(T);
        var consumers = asyncConsumers.Keys.Where(key => key.GetTypeInfo().IsAssignableFrom(t.GetTypeInfo()))
            .Select(key => asyncConsumers[key])
            .SelectMany(a => a);

        return consumers;
    }
    
    private IEnumerable<dynamic> GetAsyncLambdaConsumers<T>(IEnvelope<T> env) where T : IMessage
    {
        var t = typeof(T);
        var consumers = asyncLambdaConsumers.Keys.Where(key => key.GetTypeInfo().IsAssignableFrom(t.GetTypeInfo()))
            .Select(key => asyncLambdaConsumers[key])
            .SelectMany(a => a);

        return consumers;
    }

    private IEnumerable<dynamic> GetSyncActions<T>(IEnvelope<T> env) where T : IMessage
    {
        var t = typeof(T);
        return syncActions.Keys.Where(key => key.GetTypeInfo().IsAssignableFrom(t.GetTypeInfo()))
            .Select(key => syncActions[key])
            .SelectMany(a => a);
    }
    
    /// <summary>
    /// Each logging helper does nothing when no logger was given.
    /// </summary>
    private void logdebug(string message)
    {
        if (logger != null)
        {
            logger.Debug(message);
        }
    }
    
    private void loginfo(string message)
    {
        if (logger != null)
        {
            logger.Info(message);
        }
    }
    
    private void logerror(Exception ex)
    {
        if (logger != null)
        {
            logger.LogError(ex);
        }
    }
}
