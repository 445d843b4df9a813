/*
 * Checks the five-character field-row label, which uses two base-36 characters for the field and
 * three for the row. So 1295 = 36² - 1 and 46655 = 36³ - 1 give ZZ and ZZZ, and labels parse back
 * regardless of case.
 */
using Yummy.Agronomy;
using Yummy.Hardware;

namespace Yummy.Tests;

public class FieldRowTests
{
    [Theory]
    [InlineData(1, 5, "01005")]
    [InlineData(1295, 46655, "ZZZZZ")]
    public void RowLabel_RoundTrips(int field, int row, string label)
    {
        var code = FieldRow.MakeRowLabel(field, row);

        Assert.Equal((BarcodeType.FieldRow, label), (code.Type, code.Value));
        Assert.Equal((field, row), FieldRow.ParseLabel(label.ToLower()));
    }

    [Fact]
    public void RowLabel_OutOfRangeOrMalformed_Throws()
    {
        // 1296 = 36² would need a third field character, so it overflows.
        Assert.Throws<OverflowException>(() => FieldRow.MakeRowLabel(1296, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => FieldRow.ParseLabel("01-05"));
        Assert.Throws<ArgumentOutOfRangeException>(() => FieldRow.ParseLabel("0100"));
        Assert.Throws<ArgumentException>(() => new FieldRowDetailed(1, 2, -1, DateTime.Today, null));
    }
}
