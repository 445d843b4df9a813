/*
 * Message identified by a Guid.
 */
using System;

namespace Yummy.Types;

public interface IDeepMessage
{
    Guid MessageId { get; }
}
