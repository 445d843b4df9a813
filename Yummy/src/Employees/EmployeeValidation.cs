using System.Net.Mail;

namespace Yummy.Employees;

/// <summary>
/// An employee's full record as the server sends it, and the rules (Australian tax office and
/// bank formats) that an employee's details are checked against. Each check returns whether the
/// value passes and, when it does not, why.
/// </summary>
public class Employee
{
    private static readonly int[] TfnWeights9 = { 1, 4, 3, 7, 5, 8, 6, 9, 10 };
    private static readonly int[] TfnWeights8 = { 10, 7, 8, 4, 6, 3, 5, 1 };

    /// <summary>
    /// The tax office's stand-in numbers for a payee who did not quote a TFN.
    /// </summary>
    private static readonly string[] TfnExemptions = { "000000000", "111111111", "333333333", "444444444", "987654321" };

    public static (bool IsValid, string Description) ValidateTFN(long? tfn)
        => tfn.HasValue ? ValidateTFN(tfn.Value.ToString("000000000")) : (false, "Missing TFN");

    /// <summary>
    /// Nine digits (eight for old numbers; spaces and dashes ignored) whose weighted sum divides by 11.
    /// </summary>
    public static (bool IsValid, string Description) ValidateTFN(string tfn)
    {
        var digits = (tfn ?? "").Replace(" ", "").Replace("-", "");
        if (digits.Length == 0)
            return (false, "Missing TFN");
        if (!digits.All(char.IsAsciiDigit) || (digits.Length != 9 && digits.Length != 8))
            return (false, $"TFN {tfn} is not 8 or 9 digits");
        if (TfnExemptions.Contains(digits))
            return (true, null);
        var weights = digits.Length == 9 ? TfnWeights9 : TfnWeights8;
        var sum = digits.Select((c, i) => (c - '0') * weights[i]).Sum();
        return sum % 11 == 0 ? (true, null) : (false, $"TFN {tfn} fails its check digit");
    }

    /// <summary>
    /// An Australian address (country empty or AU) needs a four-digit postcode; others need none.
    /// </summary>
    public static (bool IsValid, string Description) ValidatePostcode(string postcode, string country)
    {
        if (!string.IsNullOrWhiteSpace(country) && !IsAustralia(country))
            return (true, null);
        var pc = postcode?.Trim() ?? "";
        return pc.Length == 4 && pc.All(char.IsAsciiDigit) ? (true, null) : (false, $"Postcode '{postcode}' is not 4 digits");
    }

    public static (bool IsValid, string Description) ValidateDoB(DateTime? dateOfBirth)
    {
        if (!dateOfBirth.HasValue)
            return (false, "Missing date of birth");
        if (dateOfBirth.Value.Year < 1900 || dateOfBirth.Value.Date >= DateTime.Today)
            return (false, $"Date of birth {dateOfBirth:d} is not possible");
        return (true, null);
    }

    public static (bool IsValid, string Description) ValidateAddress(string address)
        => string.IsNullOrWhiteSpace(address) ? (false, "Missing address") : (true, null);

    /// <summary>
    /// The second address line may be left out.
    /// </summary>
    public static (bool IsValid, string Description) ValidateAddress2(string address2)
        => address2 == null || address2.Trim().Length > 0 ? (true, null) : (false, "Second address line is blank");

    public static (bool IsValid, string Description) ValidateSuburb(string suburb)
        => string.IsNullOrWhiteSpace(suburb) ? (false, "Missing suburb") : (true, null);

    public static (bool IsValid, string Description) ValidateState(string state)
        => ParseState(state).IsValid ? (true, null) : (false, $"State '{state}' is not an Australian state");

    /// <summary>
    /// The state's short code (QLD...) from its code or its full name, any case.
    /// </summary>
    public static (bool IsValid, string state) ParseState(string state)
    {
        var s = state?.Trim() ?? "";
        var match = Yummy.List.State.GetAustralianStates().FirstOrDefault(a => a.ShortName.Equals(s, StringComparison.OrdinalIgnoreCase) || a.Name.Equals(s, StringComparison.OrdinalIgnoreCase));
        return match != null ? (true, match.ShortName) : (false, null);
    }

    public static (bool IsValid, string Description) ValidateEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return (false, "Missing email");
        var ok = MailAddress.TryCreate(email.Trim(), out var address) && address.Address == email.Trim() && address.Host.Contains('.');
        return ok ? (true, null) : (false, $"Email '{email}' is not an address");
    }

    /// <summary>
    /// Letters, spaces, hyphens, apostrophes and full stops, at least one letter.
    /// </summary>
    public static (bool IsValid, string Description) ValidateName(string name, bool nullAllowed)
    {
        if (string.IsNullOrWhiteSpace(name))
            return nullAllowed ? (true, null) : (false, "Missing name");
        var ok = name.Any(char.IsLetter) && name.All(c => char.IsLetter(c) || c is ' ' or '-' or '\'' or '.');
        return ok ? (true, null) : (false, $"Name '{name}' has characters a name cannot have");
    }

    /// <summary>
    /// A country code (or name) the country list knows; prefix starts the message.
    /// </summary>
    public static (bool IsValid, string Description) ValidateHomeCountry(string countryCode, string prefix)
        => CountryCode.Parse(countryCode, out _) ? (true, null) : (false, $"{prefix}'{countryCode}' is not a country");

    /// <summary>
    /// A six-digit BSB (a dash allowed, as in 123-456) and an account number of 1 to 9 digits.
    /// </summary>
    public static (bool Valid, string Message) ValidateBankAccount(string bsb, string accountNumber)
    {
        var b = (bsb ?? "").Replace("-", "").Trim();
        if (b.Length != 6 || !b.All(char.IsAsciiDigit))
            return (false, $"BSB '{bsb}' is not 6 digits");
        var acc = (accountNumber ?? "").Replace(" ", "").Replace("-", "");
        if (acc.Length < 1 || acc.Length > 9 || !acc.All(char.IsAsciiDigit))
            return (false, $"Account number '{accountNumber}' is not 1 to 9 digits");
        return (true, null);
    }

    private static bool IsAustralia(string country)
        => country.Trim().ToUpperInvariant() is "AU" or "AUS" or "AUSTRALIA";
}
