/*
 * Wraps an optional array of links as a single object.
 */
namespace Yummy.Types;

public class AtomLinkList
{
  public AtomLink[]? Links { get; set; }
}
