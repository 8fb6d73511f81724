using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThirdGenProtocolLib;
using ThirdGenProtocolLib.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThirdGenProtocolLib.Tests
{
    public class BinPackageTests
    {
        [Fact]
        public void ListPacksIntoRccbBinWithOneBlockPerRequest()
        {
            var requests = new List<PackageRequestV3>
            {
                new PackageRequestV3 { ScanboardAddr = 0x01020304, DataThree = new byte[] { 9, 8, 7 }, SleepTime = 0x0102, Timeout = 0x0304, AfterTimeout = 0x0205 },
                new PackageRequestV3 { ScanboardAddr = 0x0A0B0C0D, DataThree = new byte[] { 6, 5 } },
            };

            byte[] bin = requests.ToBinPackage().DataThree;

            // 64 header bytes, plus a 32-byte block header and 3 data bytes, plus another 32-byte
            // block header and 2 data bytes, gives 64 + 35 + 34 = 133. Bytes 4 to 7 hold 133 in
            // little-endian order.
            Assert.Equal(64 + 35 + 34, bin.Length);
            Assert.Equal("RCCB", Encoding.ASCII.GetString(bin, 0, 4));
            Assert.Equal(new byte[] { 133, 0, 0, 0 }, bin.Skip(4).Take(4));
            ushort checksum = (ushort)(bin.Skip(64).Sum(b => b) + 0x5555);
            // The checksum is the sum of every byte from 64 on, plus 0x5555, cut to 16 bits and
            // stored low byte first. Bytes 10 and 11 hold 1001 little-endian.
            Assert.Equal(new byte[] { (byte)checksum, (byte)(checksum >> 8), 1001 & 0xFF, 1001 >> 8 }, bin.Skip(8).Take(4));
            // Block header, little-endian: length 35, then 1 and 0, address 0x01020304, data
            // length 3, SleepTime 0x0102, Timeout 0x0304, then AfterTimeout 0x0205, whose high
            // byte 0x02 is expected as 0x82.
            Assert.Equal(new byte[] { 35, 0, 0, 0, 1, 0, 4, 3, 2, 1, 3, 0, 0, 0, 2, 1, 4, 3, 5, 0x82 }, bin.Skip(64).Take(20));
            Assert.Equal(new byte[] { 9, 8, 7 }, bin.Skip(64 + 32).Take(3));
            // The second block starts at 64 + 35 = 99. Its unset times are all zero, including the
            // byte that was 0x82 above.
            Assert.Equal(new byte[] { 34, 0, 0, 0, 1, 0, 0x0D, 0x0C, 0x0B, 0x0A, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, bin.Skip(99).Take(20));
            Assert.Equal(new byte[] { 6, 5 }, bin.Skip(99 + 32));
        }

        [Fact]
        public void EmptyListPacksIntoNothing()
        {
            Assert.False(new BinPackageThird().GetArrayByBlockList(new List<PackageRequestV3>(), out byte[] bin));
            Assert.Null(bin);
        }

        [Fact]
        public void SingleRequestBecomesItsOwnBin()
        {
            // A single request is not wrapped in a list: ToBinPackage returns the same object with
            // its DataThree replaced by a 64 + 33 byte bin.
            var request = new PackageRequestV3 { ScanboardAddr = 7, DataThree = new byte[] { 1 } };

            Assert.Same(request, request.ToBinPackage());
            Assert.Equal(64 + 33, request.DataThree.Length);
            Assert.Equal(1, request.DataThree[64 + 32]);
        }

        [Fact]
        public void ChecksumOfARangePastTheEndIsZero()
        {
            // The range from 1 for 2 bytes runs past the two-byte array. The expected result is 0,
            // not the 0x5555 seed, and no exception.
            Assert.Equal(0, BinPackageThird.CaculateCRC(new byte[] { 1, 2 }, 1, 2, 0x5555));
        }
    }
}
