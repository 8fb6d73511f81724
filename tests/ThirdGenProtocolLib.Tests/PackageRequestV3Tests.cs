/*
 * Checks that ChangeToV3Pkg copies every field of an old PackageRequest into a PackageRequestV3.
 */
using Nova.DMLayer.Common.Data;
using Xunit;

namespace ThirdGenProtocolLib.Tests
{
    public class PackageRequestV3Tests
    {
        [Fact]
        public void ChangeToV3PkgCarriesEveryFieldOver()
        {
            // Each field gets a distinct value, so a field copied into the wrong place fails the
            // test.
            var old = new PackageRequest { DataThree = new byte[] { 1, 2 }, ScanboardAddr = 3, Timeout = 4, AfterTimeout = 5, SleepTime = 6, PortIndex = 7, ScanBoardIndex = 8, Length = 9 };
            var v3 = new PackageRequestV3();

            v3.ChangeToV3Pkg(old);

            // Same asserts the array is shared by reference, not copied.
            Assert.Same(old.DataThree, v3.DataThree);
            Assert.Equal(new[] { 3, 4, 5, 6, 7, 8, 9 }, new[] { (int)v3.ScanboardAddr, v3.Timeout, v3.AfterTimeout, v3.SleepTime, v3.PortIndex, v3.ScanBoardIndex, v3.Length });
        }
    }
}
