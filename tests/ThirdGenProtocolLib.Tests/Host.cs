/*
 * Builds test fixtures: equipment objects, the selection held in the shared
 * SelectedEquipmentManager singleton, write requests and bin packages, and reads through an
 * IDataAccessor. Select overwrites the singleton's list, ports and mode flags, so each test that
 * calls it starts from the same selection state whatever an earlier test left behind.
 */
using System.Collections.Generic;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using ThirdGenProtocolLib.Common;

namespace ThirdGenProtocolLib.Tests
{
    /// <summary>
    /// Does the host's part for the tests: selects equipment and makes packages.
    /// </summary>
    internal static class Host
    {
        public static MxControllerEquipment Equipment(string address, int outputId = 1)
        {
            // The custom name is set to the address too, so each equipment is named after its
            // address.
            return new MxControllerEquipment { IpAddress = address, ControllerCustomName = address, OutputId = outputId };
        }

        /// <summary>
        /// Selects the equipment, with every mode off.
        /// </summary>
        public static SelectedEquipmentManager Select(params AbstractEquipment[] equipments)
        {
            var manager = SelectedEquipmentManager.Instance;
            // The list is built from the array, so later changes to the params array do not alter
            // the selection.
            manager.SelectedEquipmentList = new List<AbstractEquipment>(equipments);
            manager.SelectedEquipmentFromOther = null;
            manager.SelectPorts = new List<int>();
            // Every mode flag is cleared, so the selection acts as a plain list of equipment.
            manager.IsPortMode = manager.IsBroadcast = manager.IsXCenter = manager.IsUServer = manager.IsFromOther = false;
            return manager;
        }

        public static PackageRequestV3 Write(uint scanboardAddr, params byte[] data)
        {
            return new PackageRequestV3 { ScanboardAddr = scanboardAddr, DataThree = data };
        }

        public static PackageRequestV3 Bin(params PackageRequestV3[] requests)
        {
            return new List<PackageRequestV3>(requests).ToBinPackage();
        }

        public static PackageReadResult Read(IDataAccessor accessor, uint scanboardAddr, int length, AbstractEquipment equipment = null)
        {
            // The flag passed is true exactly when no equipment is given.
            return accessor.ReadData(new PackageRequestV3 { ScanboardAddr = scanboardAddr, Length = length }, equipment == null, equipment);
        }

        /// <summary>
        /// The bytes read back, or null when the read failed.
        /// </summary>
        public static byte[] ReadBack(IDataAccessor accessor, uint scanboardAddr, int length, AbstractEquipment equipment = null)
        {
            var result = Read(accessor, scanboardAddr, length, equipment);
            // Any state other than Success gives null, so callers cannot tell kinds of failure
            // apart.
            return result.State == PackageResult.Success ? result.Data : null;
        }
    }
}
