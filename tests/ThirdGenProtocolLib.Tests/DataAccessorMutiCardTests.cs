/*
 * Runs the shared accessor tests against the plug-in card accessor with its own result codes, and
 * adds tests for how it hands work on. With IsFromOther set it uses the other equipment, with
 * IsXCenter set it goes through the X-Center accessor, and in port mode it writes the given list.
 * Success here is checked as OK, which equals Success.
 */
using System.Collections.Generic;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using Xunit;

namespace ThirdGenProtocolLib.Tests
{
    public class DataAccessorMutiCardTests : AccessorTests
    {
        protected override IDataAccessor Accessor => Singleton.NormalSingleton<DataAccessorMutiCard>.Instance;

        protected override string Network => "127.0.3.";

        /// <summary>
        /// The plug-in card accessor reports no equipment, no data and an unreachable controller as
        /// OFF_LINE, PACKEGR_DATA_NULL and TIMEOUT_ERROR.
        /// </summary>
        protected override PackageResult NoDevice => PackageResult.OFF_LINE;

        protected override PackageResult NoData => PackageResult.PACKEGR_DATA_NULL;

        protected override PackageResult Unreachable => PackageResult.TIMEOUT_ERROR;

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FromOtherHandsOnToThatEquipment(bool isXCenter)
        {
            var selected = Equipment(isXCenter ? 11 : 12);
            var other = Equipment(isXCenter ? 13 : 14);
            var manager = Host.Select(selected);
            manager.IsFromOther = true;
            manager.SelectedEquipmentFromOther = other;
            manager.IsXCenter = isXCenter;
            manager.IsUServer = !isXCenter;

            Assert.Equal(PackageResult.OK, Accessor.SendData(Host.Write(0x1000, 12)));
            Assert.Equal(PackageResult.OK, Accessor.SendBinData(Host.Bin(Host.Write(0x1010, 13))));
            // The read-back runs while IsFromOther is still set, so it also reads from the other
            // equipment.
            Assert.Equal(new byte[] { 12 }, Host.ReadBack(Accessor, 0x1000, 1));

            // A plain selection of the other equipment finds the bin's byte. A plain selection of
            // the first one finds nothing at 0x1000, so neither write went to it.
            Host.Select(other);
            Assert.Equal(new byte[] { 13 }, Host.ReadBack(Accessor, 0x1010, 1));
            Host.Select(selected);
            Assert.Null(Host.ReadBack(Accessor, 0x1000, 1));
        }

        [Fact]
        public void XCenterSelectedHandsOnToTheXCenterAccessor()
        {
            Host.Select(Equipment(15)).IsXCenter = true;
            Assert.Equal(PackageResult.OK, Accessor.SendData(Host.Write(0x1100, 14)));
            Assert.Equal(new byte[] { 14 }, Host.ReadBack(Accessor, 0x1100, 1));

            // With nothing selected and IsXCenter set, the codes are X-Center's NoDevice rather
            // than OFF_LINE, which shows the call went through the X-Center accessor.
            Host.Select().IsXCenter = true;
            Assert.Equal(PackageResult.NoDevice, Accessor.SendData(Host.Write(0x1100, 14)));
            Assert.Equal(PackageResult.NoDevice, Accessor.SendBinData(Host.Bin(Host.Write(0x1100, 14))));
            Assert.Equal(PackageResult.NoDevice, Host.Read(Accessor, 0x1100, 1).State);
        }

        [Fact]
        public void PortModeWritesTheGivenEquipmentList()
        {
            var selected = Equipment(17);
            var given = Equipment(18);
            // The selection is in port mode, but the write is expected only at the listed
            // equipment. The selected one reads back null.
            Host.Select(selected).IsPortMode = true;

            Assert.Equal(PackageResult.OK, Accessor.SendData(Host.Write(0x1300, 15), false, new List<AbstractEquipment> { given }));
            Assert.Equal(new byte[] { 15 }, Host.ReadBack(Accessor, 0x1300, 1, given));
            Assert.Null(Host.ReadBack(Accessor, 0x1300, 1));
        }

        [Fact]
        public void FromOtherWithoutEquipmentOrWriteWithoutDataIsRefused()
        {
            // IsFromOther is set without any other equipment being assigned here, and writes, bins
            // and reads all give OFF_LINE.
            Host.Select(Equipment(16)).IsFromOther = true;
            Assert.Equal(PackageResult.OFF_LINE, Accessor.SendData(Host.Write(0x1200, 1)));
            Assert.Equal(PackageResult.OFF_LINE, Accessor.SendBinData(Host.Bin(Host.Write(0x1200, 1))));
            Assert.Equal(PackageResult.OFF_LINE, Host.Read(Accessor, 0x1200, 1).State);

            Host.Select(Equipment(16));
            Assert.Equal(PackageResult.PACKEGR_DATA_NULL, Accessor.SendData(Host.Write(0x1200)));
        }
    }
}
