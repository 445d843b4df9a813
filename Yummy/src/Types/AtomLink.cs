/*
 * Holds one link's relation and target, both optional.
 */
namespace Yummy.Types;

public class AtomLink
{
  public string? Rel { get; set; }
  public string? Href { get; set; }
}
