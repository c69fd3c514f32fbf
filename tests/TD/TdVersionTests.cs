/*
 * Checks TdVersion parsing from dotted and detail strings, ordering by major, then minor, then
 * revision, handling of null and values over 255, and the dummy device's minimum version checked
 * against 7.0 and 6.99.9.
 */
using System;
using PELBEVAN.TD;
using Xunit;

namespace Tests.TD
{
    public class TdVersionTests
    {
        [Fact]
        public void Parse_BothForms()
        {
            Assert.Equal("7.1.2", TdVersion.Parse("7.1.2").ToString());
            Assert.Equal("1.5.0", TdVersion.Parse("1.5").ToString());
            // Minor "01" becomes 1 and "r05" becomes revision 5. The part in parentheses is left
            // out of DetailString.
            var detail = TdVersion.ParseByDetailVersion("7.01r05(build 12)");
            Assert.Equal("7.1.5", detail.ToString());
            Assert.Equal("7.01r05", detail.DetailString);
            Assert.Throws<ArgumentException>(() => TdVersion.ParseByDetailVersion(" "));
        }

        [Fact]
        public void Compare_MajorThenMinorThenRevision()
        {
            Assert.True(new TdVersion(6, 255, 255) < new TdVersion(7, 0));
            Assert.True(new TdVersion(7, 1, 0) < new TdVersion(7, 1, 1));
            Assert.True(new TdVersion(7, 2) >= new TdVersion(7, 1, 9));
            Assert.True(TdVersion.Parse("7.1") == new TdVersion(7, 1, 0));
            // Equality against null is allowed, but ordering against null throws
            // ArgumentNullException.
            Assert.True(new TdVersion(7, 1) != null);
            Assert.Throws<ArgumentNullException>(() => new TdVersion(7, 1) < null);
            Assert.Throws<OverflowException>(() => new TdVersion(256, 0));
        }

        [Fact]
        public void VersionDefinition_DecidesAvailability()
        {
            // TdDevice.IsAvailable: the OEM code's definition, then MinimumVersion <= the device version.
            var info = new DummyTdDevice().VersionInfo;
            Assert.Equal(OemCode.Avionics, info.OemCode);
            // The enum member and the raw value 70 are the same code.
            Assert.Equal((OemCode)70, info.OemCode);
            Assert.True(info.MinimumVersion <= new TdVersion(new Version(7, 0)));
            // 7.0 meets the minimum version and 6.99.9 is below it, so availability flips between
            // them.
            Assert.False(info.MinimumVersion <= new TdVersion(new Version(6, 99, 9)));
        }
    }
}
