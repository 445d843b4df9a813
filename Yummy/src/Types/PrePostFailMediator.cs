/*
 * Message stream that runs each send through four separate Mediator instances in stages.
 * Pre-processors run first, then the main handlers, then either post-processors or failure
 * handlers. Which of the last two runs depends on the main result. Subscriptions are routed to the
 * stage named by the method, and all four mediators share the constructor's org, user and station
 * values.
 */
using System.Threading.Tasks;
using Yummy.Logging;

namespace Yummy.Types;

public class PrePostFailMediator: IMessageStream
{
    readonly Mediator preMediator;
    readonly Mediator mediator;
    readonly Mediator postMediator;
    readonly Mediator failMediator;
    readonly string orgCode;
    readonly string username;
    readonly string stationName;
    readonly ILoggerFacade logger;
    
    public PrePostFailMediator(string orgCode, string username, string stationName, ILoggerFacade logger = null)
    {
        this.orgCode = orgCode;
        this.username = username;
        this.stationName = stationName;
        this.logger = logger;
        preMediator = new Mediator(orgCode, username, stationName, logger);
        mediator = new Mediator(orgCode, username, stationName, logger);
        postMediator = new Mediator(orgCode, username, stationName, logger);
        failMediator = new Mediator(orgCode, username, stationName, logger);
    }
    
    public Task<ResultMessage> SendAsync<T>(T command) where T : IMessage
    {
        var env = command.Envelop(orgCode, username, stationName);
        return SendAsync((IEnvelope<T>)env);
    }

    /// <summary>
    /// The pre stage's result is ignored. The main result alone chooses the next branch, and the
    /// caller always gets that main result, whatever the post or fail stage returns.
    /// </summary>
    public async Task<ResultMessage> SendAsync<T>(IEnvelope<T> command) where T : IMessage
    {
        await preMediator.SendAsync(command);
        var result = await mediator.SendAsync(command);
        if (result.Success)
        {
            await postMediator.SendAsync(command);
        }
        else
        {
            // On failure the fail stage first gets a CrashMessage that describes the envelope and
            // holds the main error text. It then gets the original command, so fail subscribers
            // can listen for either one.
            var crash = new CrashMessage($"msg:{command.BodyType}, org:{command.OrgCode}, station:{command.StationName}, user:{command.Username}", result.Message);
            await failMediator.SendAsync(crash);
            await failMediator.SendAsync(command);
        }
        return  result;
    }

    public void SubscribePreProcessor<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        preMediator.Subscribe(consumer);
    }
    
    public void SubscribePreProcessor<T>(System.Func<IEnvelope<T>, Task> consumer) where T : IMessage
    {
        preMediator.Subscribe(consumer);
    }

    public void SubscribePostProcessor<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        postMediator.Subscribe(consumer);
    }
    
    public void SubscribePostProcessor<T>(System.Func<IEnvelope<T>, Task> consumer) where T : IMessage
    {
        postMediator.Subscribe(consumer);
    }

    public void SubscribeFail<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        failMediator.Subscribe(consumer);
    }
    
    public void SubscribeCrashMessage(System.Func<IEnvelope<CrashMessage>, Task> consumer)
    {
        failMediator.Subscribe<CrashMessage>(consumer);
    }

    public void Subscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        mediator.Subscribe(consumer);
    }
    
    public void Subscribe<T>(System.Func<IEnvelope<T>, Task> consumer) where T : IMessage
    {
        mediator.Subscribe(consumer);
    }
    
    /// <summary>
    /// Synchronous actions can only be attached to the main stage.
    /// </summary>
    public void Subscribe<T>(System.Action<IEnvelope<T>> consumer) where T : IMessage
    {
        mediator.Subscribe(consumer);
    }

    /// <summary>
    /// Unsubscribe affects only main-stage consumer objects. Pre, post and fail subscriptions stay
    /// registered.
    /// </summary>
    public void Unsubscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage
    {
        mediator.Unsubscribe(consumer);
    }
}
