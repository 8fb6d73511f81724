using System.Collections.Generic;
using System.Linq;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using ThirdGenProtocol;
using Xunit;

namespace ThirdGenProtocolLib.Tests
{
    public class DataAccessorMarsTests
    {
        private static DataAccessorMars Accessor => Singleton.NormalSingleton<DataAccessorMars>.Instance;

        private static MxControllerEquipment Equipment(int number, int outputId = 1)
        {
            return new MxControllerEquipment { ControllerCustomName = "Mars " + number, OutputId = outputId };
        }

        [Fact]
        public void BinUnpacksIntoItsRequests()
        {
            var bin = Host.Bin(
                new PackageRequestV3 { ScanboardAddr = 0x01020304, DataThree = new byte[] { 1, 2 }, SleepTime = 3, Timeout = 4, AfterTimeout = 100 },
                new PackageRequestV3 { ScanboardAddr = 5, DataThree = new byte[] { 6 }, AfterTimeout = 200 },
                new PackageRequestV3 { ScanboardAddr = 7, DataThree = new byte[] { 8 } }).DataThree;

            // Unpacking restores each request's address, data and times. Length is set to the data
            // length, and fields left unset come back as 0.
            var requests = Accessor.ChangeBinToPackages(bin).Cast<PackageRequestV3>().ToList();

            Assert.Equal(new uint[] { 0x01020304, 5, 7 }, requests.Select(r => r.ScanboardAddr));
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 6 }, new byte[] { 8 } }, requests.Select(r => r.DataThree));
            Assert.Equal(new[] { 2, 1, 1 }, requests.Select(r => r.Length));
            Assert.Equal(new[] { 3, 0, 0 }, requests.Select(r => r.SleepTime));
            Assert.Equal(new[] { 4, 0, 0 }, requests.Select(r => r.Timeout));
            Assert.Equal(new[] { 100, 200, 0 }, requests.Select(r => r.AfterTimeout));

            // Byte 8 is the checksum's low byte, so after this change the checksum no longer
            // matches and unpacking yields no requests.
            bin[8]++;
            Assert.Empty(Accessor.ChangeBinToPackages(bin));
        }

        [Fact]
        public void WrittenBytesReadBackByControllerName()
        {
            Host.Select(Equipment(1));

            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendData(Host.Write(0x100, 1, 2, 3)));
            Assert.Equal(new byte[] { 1, 2, 3 }, Host.ReadBack(Accessor, 0x100, 3));
        }

        [Fact]
        public void SendDataNewWritesEachSelectedCardOrAnEquipmentList()
        {
            MxControllerEquipment first = Equipment(2), second = Equipment(3), listed = Equipment(4);
            // With no list given, SendDataNew writes to every selected equipment, so both names
            // hold the byte.
            Host.Select(first, second);
            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendDataNew(Host.Write(0x200, 4)));
            Assert.Equal(new byte[] { 4 }, Host.ReadBack(Accessor, 0x200, 1, first));
            Assert.Equal(new byte[] { 4 }, Host.ReadBack(Accessor, 0x200, 1, second));

            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendDataNew(Host.Write(0x210, 5), false, new List<AbstractEquipment> { listed }));
            Assert.Equal(new byte[] { 5 }, Host.ReadBack(Accessor, 0x210, 1, listed));
        }

        [Fact]
        public void BroadcastWritesThroughTheFirstEquipment()
        {
            // Host.Select returns the selection manager, so the broadcast flag is set on the same
            // selection that was just made.
            Host.Select(Equipment(5)).IsBroadcast = true;
            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendData(Host.Write(0x300, 6)));
            Assert.Equal(new byte[] { 6 }, Host.ReadBack(Accessor, 0x300, 1));

            Host.Select();
            var equipment = Equipment(6);
            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendData(Host.Write(0x310, 7), false, new List<AbstractEquipment> { equipment }, true));
            Assert.Equal(new byte[] { 7 }, Host.ReadBack(Accessor, 0x310, 1, equipment));
        }

        [Fact]
        public void PortModeWritesOnlyTheSelectedPorts()
        {
            MxControllerEquipment port1 = Equipment(7, 1), port2 = Equipment(8, 2);
            var manager = Host.Select(port1, port2);
            manager.IsPortMode = true;
            // Only output id 2 is selected. Both the port-mode write and the bin reach port2
            // alone, and port1's name never gets the bytes, so its read-back is null.
            manager.SelectPorts = new List<int> { 2 };

            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendPortMode(Host.Write(0x400, 8)));
            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendBinData(Host.Bin(Host.Write(0x410, 9))));
            Assert.Equal(new byte[] { 8 }, Host.ReadBack(Accessor, 0x400, 1, port2));
            Assert.Equal(new byte[] { 9 }, Host.ReadBack(Accessor, 0x410, 1, port2));
            Assert.Null(Host.ReadBack(Accessor, 0x400, 1, port1));
        }

        [Fact]
        public void BinOfTwoRequestsWritesBoth()
        {
            Host.Select(Equipment(9));

            Assert.Equal(PackageResult.ePackageSucc, Accessor.SendBinData(Host.Bin(Host.Write(0x500, 4, 5), Host.Write(0x510, 6))));
            Assert.Equal(new byte[] { 4, 5 }, Host.ReadBack(Accessor, 0x500, 2));
            Assert.Equal(new byte[] { 6 }, Host.ReadBack(Accessor, 0x510, 1));
        }

        [Fact]
        public void XCenterOrOtherPackageIsRefused()
        {
            // Any selection flagged as X-Center is refused on every path, reads included.
            Host.Select(Equipment(10)).IsXCenter = true;
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendData(Host.Write(0x600, 1)));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendDataNew(Host.Write(0x600, 1)));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendBinData(Host.Bin(Host.Write(0x600, 1))));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendPortMode(Host.Write(0x600, 1)));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Host.Read(Accessor, 0x600, 1).State);

            Host.Select(Equipment(10));
            // A package that is not a PackageRequestV3 is refused as not supported.
            Assert.Equal(PackageResult.ePackageErrorNotSupport, Accessor.SendData(new OtherPackage()));
            Assert.Equal(PackageResult.ePackageErrorNotSupport, Accessor.SendDataNew(new OtherPackage()));
            Assert.Equal(PackageResult.ePackageErrorNotSupport, Accessor.ReadData(new OtherPackage()).State);
        }

        [Fact]
        public void NothingSelectedOrNoDataIsRefused()
        {
            Host.Select();
            Assert.Equal(PackageResult.eNoEquipmentError, Accessor.SendData(Host.Write(0x700, 1)));
            Assert.Equal(PackageResult.eNoEquipmentError, Accessor.SendDataNew(Host.Write(0x700, 1)));
            Assert.Equal(PackageResult.eNoEquipmentError, Host.Read(Accessor, 0x700, 1).State);

            Host.Select(Equipment(11));
            // A zero-length read and a write with no bytes both count as a body too short.
            Assert.Equal(PackageResult.ePackageErrorBodyTooShort, Host.Read(Accessor, 0x700, 0).State);
            Assert.Equal(PackageResult.ePackageErrorBodyTooShort, Accessor.SendData(Host.Write(0x700)));
            Assert.Equal(PackageResult.ePackageErrorBodyTooShort, Accessor.SendDataNew(Host.Write(0x700)));
        }

        [Fact]
        public void UnreachableControllerOrBadBinFails()
        {
            Host.Select(new MxControllerEquipment { ControllerCustomName = "" });
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendData(Host.Write(0x800, 1)));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendDataNew(Host.Write(0x800, 1)));
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Host.Read(Accessor, 0x800, 1).State);

            Host.Select(Equipment(12));
            var bin = Host.Bin(Host.Write(0x800, 1));
            // Corrupting the checksum makes SendBinData fail before writing anything, so the
            // address stays unwritten.
            bin.DataThree[8]++;
            Assert.Equal(PackageResult.eMaerTcpSendCmdError, Accessor.SendBinData(bin));
            Assert.Null(Host.ReadBack(Accessor, 0x800, 1));
        }

        /// <summary>
        /// The smallest IPackage that is not a PackageRequestV3, for the not-supported paths.
        /// </summary>
        private class OtherPackage : IPackage
        {
        }
    }
}
