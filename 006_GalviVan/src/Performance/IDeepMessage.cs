using System;

namespace GalviVan.Performance;

/// <summary>
/// Message carrying a unique id.
/// </summary>
public interface IDeepMessage
{
    Guid MessageId { get; }
}
