/*
 * Maps an input string to one standard name when Match accepts it.
 */
namespace selvalia.Mappings;

public interface ISelvaLiaMapping
{
    string StandardName { get; }
    bool   Match(string input);
}
