using System.Collections.Generic;
using System.Text;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using Xunit;

namespace ThirdGenProtocolLib.Tests
{
    /// <summary>
    /// The jobs that the UServer, X-Center and plug-in card accessors do alike, each with its own failure results.
    /// </summary>
    public abstract class AccessorTests
    {
        protected abstract IDataAccessor Accessor { get; }

        /// <summary>
        /// Ends in a dot and gets the host number appended. A different prefix for each subclass
        /// keeps each accessor's bytes apart in the shared static memory.
        /// </summary>
        protected abstract string Network { get; }

        /// <summary>
        /// The UServer and X-Center classes keep these defaults, and the plug-in card class
        /// overrides all three.
        /// </summary>
        protected virtual PackageResult NoDevice => PackageResult.NoDevice;

        protected virtual PackageResult NoData => PackageResult.ParamError;

        protected virtual PackageResult Unreachable => PackageResult.NetChannelError;

        protected MxControllerEquipment Equipment(int host)
        {
            return Host.Equipment(Network + host);
        }

        [Fact]
        public void WrittenBytesReadBack()
        {
            Host.Select(Equipment(1));

            Assert.Equal(PackageResult.Success, Accessor.SendData(Host.Write(0x100, 1, 2, 3)));
            Assert.Equal(new byte[] { 1, 2, 3 }, Host.ReadBack(Accessor, 0x100, 3));
        }

        [Fact]
        public void BinOfTwoRequestsWritesBoth()
        {
            Host.Select(Equipment(2));

            // Host.Bin packs both writes into one bin, and each block must land at its own
            // scanboard address.
            Assert.Equal(PackageResult.Success, Accessor.SendBinData(Host.Bin(Host.Write(0x200, 4, 5), Host.Write(0x300, 6))));
            Assert.Equal(new byte[] { 4, 5 }, Host.ReadBack(Accessor, 0x200, 2));
            Assert.Equal(new byte[] { 6 }, Host.ReadBack(Accessor, 0x300, 1));
        }

        [Fact]
        public void SendDataNewWritesAnEquipmentList()
        {
            // With nothing selected, only the list passed with isPublicDevice false can carry the
            // write, so the read-back names that same equipment.
            Host.Select();
            var equipment = Equipment(3);

            Assert.Equal(PackageResult.Success, Accessor.SendDataNew(Host.Write(0x400, 7), false, new List<AbstractEquipment> { equipment }));
            Assert.Equal(new byte[] { 7 }, Host.ReadBack(Accessor, 0x400, 1, equipment));
        }

        [Fact]
        public void BroadcastWritesThroughTheFirstEquipment()
        {
            Host.Select(Equipment(4)).IsBroadcast = true;
            Assert.Equal(PackageResult.Success, Accessor.SendData(Host.Write(0x500, 8)));
            Assert.Equal(new byte[] { 8 }, Host.ReadBack(Accessor, 0x500, 1));

            Host.Select();
            var equipment = Equipment(5);
            Assert.Equal(PackageResult.Success, Accessor.SendData(Host.Write(0x600, 9), false, new List<AbstractEquipment> { equipment }, true));
            Assert.Equal(new byte[] { 9 }, Host.ReadBack(Accessor, 0x600, 1, equipment));
        }

        [Fact]
        public void PortModeSendsTheWriteAsABin()
        {
            Host.Select(Equipment(6)).IsPortMode = true;
            var request = Host.Write(0x700, 10, 11);

            // In port mode the accessor is expected to rewrite the caller's request in place, so
            // its DataThree starts with the "RCCB" bin header afterwards.
            Assert.Equal(PackageResult.Success, Accessor.SendData(request));
            Assert.Equal("RCCB", Encoding.ASCII.GetString(request.DataThree, 0, 4));
            Assert.Equal(new byte[] { 10, 11 }, Host.ReadBack(Accessor, 0x700, 2));
        }

        [Fact]
        public void NothingSelectedOrNoDataIsRefused()
        {
            Host.Select();
            Assert.Equal(NoDevice, Accessor.SendData(Host.Write(0x800, 1)));
            Assert.Equal(NoDevice, Accessor.SendBinData(Host.Bin(Host.Write(0x800, 1))));
            Assert.Equal(NoDevice, Host.Read(Accessor, 0x800, 1).State);

            Host.Select(Equipment(7));
            // A zero-length read gives NoData, and so does an empty write sent as a bin.
            Assert.Equal(NoData, Host.Read(Accessor, 0x800, 0).State);
            Assert.Equal(NoData, Accessor.SendBinData(Host.Write(0x800)));
        }

        [Fact]
        public void UnreachableControllerFails()
        {
            Host.Select(Host.Equipment(""));

            Assert.Equal(Unreachable, Accessor.SendData(Host.Write(0x900, 1)));
            Assert.Equal(Unreachable, Accessor.SendBinData(Host.Bin(Host.Write(0x900, 1))));
            Assert.Equal(Unreachable, Host.Read(Accessor, 0x900, 1).State);
        }
    }

    public class DataAccessorUServerTests : AccessorTests
    {
        protected override IDataAccessor Accessor => Singleton.NormalSingleton<DataAccessorUServer>.Instance;

        protected override string Network => "127.0.1.";
    }

    public class DataAccessorXCenterTests : AccessorTests
    {
        protected override IDataAccessor Accessor => Singleton.NormalSingleton<DataAccessorXCenter>.Instance;

        protected override string Network => "127.0.2.";

        [Fact]
        public void FailedBinSendStaysFailedWhenTheScannerAnswers()
        {
            Host.Select(Equipment(8));

            Assert.Equal(PackageResult.NetChannelError, Accessor.SendBinData(new PackageRequestV3 { DataThree = new byte[] { 1, 2, 3 }, Timeout = 100 }));
        }
    }
}
