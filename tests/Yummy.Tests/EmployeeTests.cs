/*
 * Checks the static validators on Employee for tax file numbers, postcodes, bank details, state,
 * email, name, birth date and home country, plus one email address parse. Each validator returns a
 * tuple whose flag the tests read. For TFNs the reason is null exactly when the number is valid.
 */
using Yummy.Employees;
using Yummy.Types;

namespace Yummy.Tests;

public class EmployeeTests
{
    /// <summary>
    /// With weights 1,4,3,7,5,8,6,9,10, the first case sums to 1+8+9+28+25+48+42+72+20 = 253 = 23 ×
    /// 11, and the spaces are ignored. 123456789 sums to 323, which is not a multiple of 11.
    /// </summary>
    [Theory]
    [InlineData("123 456 782", true)]  // weighted sum divides by 11
    [InlineData("123456789", false)]
    [InlineData("111111111", true)]    // the tax office's "no TFN quoted" code
    [InlineData("12345678A", false)]
    [InlineData(null, false)]
    public void ValidateTFN_ChecksDigitsAndCheckSum(string tfn, bool valid)
    {
        var (ok, why) = Employee.ValidateTFN(tfn);

        Assert.Equal(valid, ok);
        Assert.Equal(valid, why is null);
    }

    [Fact]
    public void ValidateTFN_FromNumber_KeepsLeadingZero()
    {
        // The 8 digits are padded to 012345673, whose weighted sum is 220 = 20 × 11.
        Assert.True(Employee.ValidateTFN(12345673L).IsValid); // 012345673
        Assert.False(Employee.ValidateTFN((long?)null).IsValid);
    }

    /// <summary>
    /// A null country is checked as Australian, so 43A0 fails the four-digit rule.
    /// </summary>
    [Theory]
    [InlineData("4350", "AU", true)]
    [InlineData("435", "AU", false)]
    [InlineData("43A0", null, false)]
    [InlineData("SW1A 1AA", "GB", true)] // only Australian postcodes are checked
    public void ValidatePostcode(string postcode, string country, bool valid)
        => Assert.Equal(valid, Employee.ValidatePostcode(postcode, country).IsValid);

    /// <summary>
    /// The BSB may contain a hyphen; a five-digit BSB or a ten-digit account fails.
    /// </summary>
    [Theory]
    [InlineData("062-000", "12345678", true)]
    [InlineData("06200", "12345678", false)]
    [InlineData("062000", "1234567890", false)]
    public void ValidateBankAccount_BsbSixDigits_AccountUpToNine(string bsb, string account, bool valid)
        => Assert.Equal(valid, Employee.ValidateBankAccount(bsb, account).Valid);

    [Fact]
    public void StateEmailAndName_Rules()
    {
        // State names are trimmed and matched regardless of case, then returned as the
        // abbreviation.
        Assert.Equal((true, "QLD"), Employee.ParseState(" queensland "));
        Assert.False(Employee.ValidateState("Bavaria").IsValid);
        Assert.True(Employee.ValidateEmail("pay@farm.example").IsValid);
        Assert.False(Employee.ValidateEmail("pay@farm").IsValid);
        Assert.False(EmailMessage.ParseAddress("not an address", null).Success);
        Assert.True(Employee.ValidateName(null, nullAllowed: true).IsValid);
        Assert.False(Employee.ValidateName("R2-D2", nullAllowed: true).IsValid);
        Assert.False(Employee.ValidateDoB(DateTime.Today.AddDays(1)).IsValid);
        Assert.True(Employee.ValidateHomeCountry("DEU", "WHM visa: ").IsValid);
    }
}
