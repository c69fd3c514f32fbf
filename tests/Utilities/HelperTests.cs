/*
 * Checks GPS coordinate parsing under two cultures, deep cloning, quoted string splitting,
 * culture-aware enum descriptions and ordering, date formatting and second rounding, widening a
 * 32-bit value to the nearest 64-bit one, bit tests, parsing with defaults, integer rounding and
 * division, and the sine wave generator.
 */
namespace Tests.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using PELBEVAN.Utilities;
    using PELBEVAN.Utilities.DateTimeHelper;
    using PELBEVAN.Utilities.DeepCopy;
    using PELBEVAN.Utilities.EnumHelper;
    using PELBEVAN.Utilities.MathHelper;
    using PELBEVAN.Utilities.StringHelper;
    using PELBEVAN.Utilities.ValueHelper;
    using Xunit;

    public class HelperTests
    {
        /// <summary>
        /// Red has an untagged description and a ja-JP one; Blue has no description and an order of
        /// -1.
        /// </summary>
        public enum Colour
        {
            [Description("Red")]
            [Description("赤", "ja-JP")]
            Red,

            [Order(-1)]
            Blue,
        }

        [Fact]
        public void GpsStringsConvertToSignedDegrees()
        {
            // The text is degrees, decimal minutes and hemisphere: 35 + 21.0520 / 60 is about
            // 35.350867, and S or W makes it negative.
            Assert.Equal(35 + 21.0520 / 60, GpsUtilities.ParseLatitude("35,21.0520,N"), 9);
            Assert.Equal(-(35 + 21.0520 / 60), GpsUtilities.ParseLatitude("35,21.0520,S"), 9);
            Assert.Equal(-(139 + 45.1234 / 60), GpsUtilities.ParseLongitude("139,45.1234,W"), 9);
            // Minutes with two decimals instead of four give NaN, not a value.
            Assert.True(double.IsNaN(GpsUtilities.ParseLatitude("35,21.05,N")));
            // A north-south letter on a longitude is rejected as NaN.
            Assert.True(double.IsNaN(GpsUtilities.ParseLongitude("139,45.1234,N")));
        }

        [Fact]
        public void GpsStringsParseUnderACommaDecimalCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator, so the result must not depend on
                // the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(35 + 21.0520 / 60, GpsUtilities.ParseLatitude("35,21.0520,N"), 9);
                Assert.Equal(139 + 45.1234 / 60, GpsUtilities.ParseLongitude("139,45.1234,E"), 9);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CloneDeepCopiesNestedObjects()
        {
            var original = new List<int[]> { new[] { 1, 2 } };
            var clone = original.CloneDeep();
            // Changing the clone's inner array leaves the original's alone, so nested arrays are
            // copied too.
            clone[0][0] = 9;
            Assert.Equal(new[] { 1, 2 }, original[0]);
            Assert.Equal(new[] { 9, 2 }, clone[0]);
        }

        [Fact]
        public void SplitWithQuotationKeepsQuotedSeparators()
        {
            Assert.Equal(new[] { "a", "b,c", "d" }, "a,\"b,c\",d".SplitWithQuotation(new[] { "," }));
        }

        [Fact]
        public void GetDescriptionPrefersTheCurrentCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
                Assert.Equal("赤", Colour.Red.GetDescription());
                // Under the invariant culture no tagged description matches, so the untagged one
                // is used.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal("Red", Colour.Red.GetDescription());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // With no Description attribute the enum name is returned.
            Assert.Equal("Blue", Colour.Blue.GetDescription());
            // A number with no defined member gives null.
            Assert.Null(((Colour)9).GetDescription());
            Assert.Equal("MM/DD/YY", DateNotation.MMDDYY.GetDescription());
            // Order -1 puts Blue ahead of Red, whatever their declaration order.
            Assert.Equal(new Enum[] { Colour.Blue, Colour.Red }, EnumExtention.EnumerateValuesAndDescriptions<Colour>().Select(x => x.Key));
        }

        [Fact]
        public void DatesFormatByNotationAndRoundToSeconds()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                var date = new DateTime(2020, 1, 2, 3, 4, 5, 600);
                // The 600 ms are dropped when formatting, not rounded.
                Assert.Equal("02/01/20 03:04:05", date.ToCustomString(DateNotation.DDMMYY));
                Assert.Equal("2020/01/02", date.ToCustomDateString());
                // 5.6 s rounds up to 6 s, while 5.4 s rounds down to 5 s.
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 6), date.RoundSecond());
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), date.AddMilliseconds(-200).RoundSecond());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExpandToAroundPicksTheNearestWrapAndBitTestReadsBits()
        {
            // The upper half is chosen so the result lies nearest the reference: 0x1_0000_0020 is
            // 0x10 away, 0x0_FFFF_FFF0 is 0x20 below rather than 0xFFFF_FFE0 above, and
            // 0x2_0000_0010 is 0x20 above.
            Assert.Equal(0x1_0000_0020ul, 0x20u.ExpandToAround(0x1_0000_0010ul));
            Assert.Equal(0x0_FFFF_FFF0ul, 0xFFFF_FFF0u.ExpandToAround(0x1_0000_0010ul));
            Assert.Equal(0x2_0000_0010ul, 0x10u.ExpandToAround(0x1_FFFF_FFF0ul));
            // -1 is taken as the 32 bits 0xFFFF_FFFF, the nearest of which lies just under
            // 0x1_0000_0000.
            Assert.Equal(0x0_FFFF_FFFFL, (-1).ExpandToAround(0x1_0000_0010L));

            Assert.True(((byte)0x80).BitTest(7));
            Assert.False(((ushort)0x80).BitTest(8));
            // This is true although bit 16 of 0x10 is clear, so the uint argument acts as a mask.
            Assert.True(0x10u.BitTest(0x10u));
            // Bit 8 does not exist in a byte.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((byte)1).BitTest(8));
        }

        [Fact]
        public void ParseHelperFallsBackToTheDefault()
        {
            Assert.Equal(12, ParseHelper.SafeParse<int>("12"));
            Assert.Equal(5, ParseHelper.SafeParse("x", 5));
            // The given culture decides the separator, so "1,5" is 1.5.
            Assert.Equal(1.5, ParseHelper.SafeParse<double, NumberStyles>("1,5", NumberStyles.Float, new CultureInfo("de-DE")));
            Assert.Equal(new DateTime(2020, 1, 2), ParseHelper.SafeParse<DateTime, DateTimeStyles>("2020-01-02", CultureInfo.InvariantCulture, DateTimeStyles.None));
            Assert.Equal(TimeSpan.FromMinutes(1), ParseHelper.ParseTimeSpan("00:01:00", TimeSpan.Zero));
            // A null input returns the default rather than throwing.
            Assert.Equal(TimeSpan.FromSeconds(3), ParseHelper.ParseTimeSpan(null, TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void MathHelpersRoundAndDivide()
        {
            // RoundRange clamps into 0 to 3.
            Assert.Equal(3, 5.RoundRange(0, 3));
            Assert.Equal(0, (-1).RoundRange(0, 3));
            // 7 rounds up to the next multiple of 4, while 8 stays.
            Assert.Equal(8, 7.RoundMultiple(4));
            Assert.Equal(8ul, 8ul.RoundMultiple(4ul));
            // 7 / 2 is 3.5: ceiling gives 4, and rounding gives 4 as well.
            Assert.Equal(4, 7.DivCeil(2));
            Assert.Equal(4, 7.DivRound(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => 7.RoundMultiple(0));
        }

        [Fact]
        public void SineWaveGeneratorContinuesItsSeriesAndClips()
        {
            // With these arguments each period takes four samples peaking at 2: 0, 2, 0, -2.
            var generator = new SineWaveGenerator(1, 4, 2);
            var values = generator.Gets(4);
            Assert.Equal(new[] { 0.0, 2.0, 0.0, -2.0 }, values.Select(x => Math.Round(x, 9)));

            generator.Clipping = 1;
            // The second call continues the series one full period on, and Clipping caps each
            // magnitude at 1.
            Assert.Equal(new[] { 0.0, 1.0, 0.0, -1.0 }, generator.Gets(4).Select(x => Math.Round(x, 9)));
        }
    }
}
