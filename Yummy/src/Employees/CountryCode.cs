/*
 * Builds the country list once, on first use, from the framework's specific cultures. Parse trims
 * the input and compares it, ignoring case, with each country's two-letter code, three-letter code
 * and English name, and takes the first match. The tuple overload also returns an error message
 * when nothing matches.
 */
using System.Globalization;

namespace Yummy.Employees;

/// <summary>
/// An ISO 3166 country, found by its two- or three-letter code or its English name (the
/// framework's region list).
/// </summary>
public class CountryCode
{
    /// <summary>
    /// Many cultures share one region, so GroupBy keeps only the first region for each two-letter
    /// code.
    /// </summary>
    private static readonly Lazy<CountryCode[]> all = new(() => CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(c => new RegionInfo(c.Name))
        .Where(r => r.TwoLetterISORegionName.Length == 2 && char.IsLetter(r.TwoLetterISORegionName[0]))
        .GroupBy(r => r.TwoLetterISORegionName)
        .Select(g => new CountryCode(g.First()))
        .ToArray());

    private CountryCode(RegionInfo region)
    {
        Alpha2Code = region.TwoLetterISORegionName;
        Alpha3Code = region.ThreeLetterISORegionName;
        Name = region.EnglishName;
    }

    public string Alpha2Code { get; }
    public string Alpha3Code { get; }
    public string Name { get; }

    public static bool Parse(string country, out CountryCode code)
    {
        // Null input is treated as an empty string, so it is looked up like any other text instead
        // of throwing.
        var s = country?.Trim() ?? "";
        code = all.Value.FirstOrDefault(c => s.Equals(c.Alpha2Code, StringComparison.OrdinalIgnoreCase)
            || s.Equals(c.Alpha3Code, StringComparison.OrdinalIgnoreCase) || s.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
        return code != null;
    }

    public static (bool ok, CountryCode code, string error) Parse(string country)
        => Parse(country, out var code) ? (true, code, null) : (false, null, $"'{country}' is not a country");
}
