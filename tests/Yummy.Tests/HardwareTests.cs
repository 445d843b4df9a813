/*
 * Checks the barcode helpers: Code 128B wrapping with its check symbol, base-62 number strings,
 * and the box label built from tray-label digits.
 */
using Yummy.Hardware;
using Yummy.Packing.BoxIssue;

namespace Yummy.Tests;

public class HardwareTests
{
    [Fact]
    public void Code128B_AddsStartCheckSymbolAndStop()
    {
        // Each character's value is its code minus 32, so '1' is 17, and the check value 81 prints
        // as code 113, which is 'q'.
        var enc = new Code128BEncoder();

        // (104 + 1*17 + 2*16 + 3*18 + 4*20) mod 103 = 81 -> 'q'
        Assert.Equal("\u00CC1024q\u00CE", enc.EncodeWithStartAndStop(new Scancode(BarcodeType.Code128B, "1024")));
        Assert.Throws<ArgumentException>(() => enc.Encode(new Scancode(BarcodeType.CODE128B, "é")));
    }

    [Fact]
    public void Base62_RoundTripsAndRejectsForeignDigits()
    {
        Assert.Equal("10", Base62.ToString62(62));
        Assert.Equal("z", Base62.ToString62(61));
        Assert.True(Base62.Int64TryParseBase62(Base62.ToString62(9_876_543_210L), out var big));
        Assert.Equal(9_876_543_210L, big);
        Assert.False(Base62.Int32TryParseBase62("zzzzzz", out _)); // 56.8 billion: beyond int
        Assert.False(Base62.Int32TryParseBase62("a-b", out _));
        // An empty string does not parse as zero.
        Assert.False(Base62.Int32TryParseBase62("", out _));
    }

    [Fact]
    public void BoxLabel_UsesTrayLabelDigits_OneAsZero_ZForO()
    {
        var label = new BoxLabel(5, 12, 100).MakeABoxLabel();

        Assert.Equal("161D13X", label.Value);
        // 100 = 2 × 34 + 32, so in the sequence part 13X the '1' stands for 0, the '3' for 2 and
        // the 'X' for 32.
        Assert.True(Base36.Int32TryParseWithBase(label.Value[4..], 34, 1, out var seq));
        Assert.Equal(100, seq);
    }
}
