/*
 * Checks that USTTag converts between values and raw 16-bit words according to TypeNo and Factor,
 * and that string output does not depend on the thread culture.
 */
using System;
using System.Globalization;
using System.Threading;
using ABB.Robotics.AW.PowerSources.Torvavel;
using Xunit;

public class USTTagTests
{
    private static USTTag Tag(USTTagTypeNo type, float factor)
    {
        USTTag tag = new USTTag();
        tag.TypeNo = type;
        tag.Factor = factor;
        return tag;
    }

    [Fact]
    public void ConvertToRawScalesRoundsAndKeepsSixteenBitTwosComplement()
    {
        // Raw is value divided by factor: 250 / 0.1 = 2500.
        Assert.Equal(2500u, Tag(USTTagTypeNo.Integer, 0.1f).ConvertToRaw(250));
        // -5 is stored as 16-bit two's complement: 65536 - 5 = 0xFFFB.
        Assert.Equal(0xFFFBu, Tag(USTTagTypeNo.Integer, 1).ConvertToRaw(-5));
        // 7 / 2 = 3.5, which rounds to 4.
        Assert.Equal(4u, Tag(USTTagTypeNo.Word, 2).ConvertToRaw(7u));
        Assert.Equal(1u, Tag(USTTagTypeNo.Boolean, 1).ConvertToRaw(true));
    }

    [Fact]
    public void ConvertFromRawFollowsTheTagType()
    {
        // An Integer raw value is read as signed: 0xFFFB is -5, and -5 × 0.1 = -0.5.
        Assert.Equal(-0.5f, Tag(USTTagTypeNo.Integer, 0.1f).ConvertFromRaw(0xFFFB));
        Assert.Equal(300f, Tag(USTTagTypeNo.Integer, 0.5f).ConvertFromRaw(600));
        // A Word raw value stays unsigned, so 0xFFFB is 65531.
        Assert.Equal(65531f, Tag(USTTagTypeNo.Word, 1).ConvertFromRaw(0xFFFB));
        Assert.Equal(true, Tag(USTTagTypeNo.Boolean, 1).ConvertFromRaw(1));
        // Type number 2 makes ConvertFromRaw throw ApplicationException.
        Assert.Throws<ApplicationException>(() => Tag((USTTagTypeNo)2, 1).ConvertFromRaw(1));
    }

    [Fact]
    public void ConvertFromRawToStringUsesTheInvariantCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // 5 × 0.5 = 2.5 is written with a point even though the German culture uses a comma.
            Assert.Equal("2.5", Tag(USTTagTypeNo.Integer, 0.5f).ConvertFromRawToString(5));
        }
        finally
        {
            // The culture is restored so later tests on this thread are unaffected.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
