/*
 * Defines two authentication outcome events, success and failure, each of which wraps itself in an
 * envelope tagged with organization code, username and station name.
 */
using System;

using Yummy.Types;

namespace Yummy.Central;

/// <summary>
/// EventStream defaults to 5, the same default as AuthenticationFailed.
/// </summary>
public record AuthenticationSucceeded(Guid Id, string Username, int EventStream = 5)
    : IYummyEvent
{
    /// <summary>
    /// The final Create argument is left at its default value.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName) 
    => Envelope<AuthenticationSucceeded>.Create(
        this, orgCode, username, stationName, default);
}

/// <summary>
/// Same shape as AuthenticationSucceeded, plus a Message field carrying the failure text.
/// </summary>
public record AuthenticationFailed(Guid Id, string Username, string Message, int EventStream = 5)
    : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) 
    => Envelope<AuthenticationFailed>.Create(
        this, orgCode, username, stationName, default);
}
