/*
 * Three mapping rules test an input string after lowering both sides: by prefix, by equality with
 * one of several listed strings, or by substring. On a match, each rule supplies the StandardName
 * the mapper returns.
 */
using System.Linq;

namespace selvalia.Mappings;

public record StartsWithMapping(
    string StartsWith,
    string StandardName) :
    ISelvaLiaMapping
{
    public bool Match(string input) => input.ToLower().StartsWith(StartsWith.ToLower());
}
public record ExactMapping(
    string[] ExactlyOneOfThese,
    string StandardName) :
    ISelvaLiaMapping
{
    /// <summary>
    /// Matches when the lowered input equals any lowered entry, so "ABC" matches an entry "abc";
    /// repeated entries change nothing.
    /// </summary>
    public bool Match(string input) => ExactlyOneOfThese.Select(a => a.ToLower()).Contains(input.ToLower());
}

public record ContainsMapping(
    string containsThis,
    string StandardName) :
    ISelvaLiaMapping
{
    public bool Match(string input) => input.ToLower().Contains(containsThis.ToLower());
}
