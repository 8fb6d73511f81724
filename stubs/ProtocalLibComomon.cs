// Stand-in for the maker's ProtocalLibComomon library: the package and accessor contracts, the results,
// and the scanner poll, which asks the controller stand-in.
using System.Collections.Generic;
using SI.ControllerMode.Equipment;
using Stubs;

namespace ProtocalLibComomon
{
    public interface IPackage
    {
    }

    public interface IDataAccessor
    {
        PackageReadResult ReadData(IPackage package, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30000);

        PackageResult SendBinData(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false);

        PackageResult SendData(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false);

        PackageResult SendDataNew(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false, byte deviceType = 1);
    }

    public class PackageReadResult
    {
        public PackageResult State { get; set; }

        public byte[] Data { get; set; }
    }

    public enum PackageResult
    {
        Success,
        OK = Success,
        ePackageSucc = Success,
        ParamError,
        NoDevice,
        NetChannelError,
        UnknowError,
        PACKEGR_DATA_NULL,
        OFF_LINE,
        TIMEOUT_ERROR,
        UNKNOWN,
        ePackageErrorNotSupport,
        ePackageErrorBodyTooShort,
        eMaerTcpSendCmdError,
        eNoEquipmentError
    }
}

namespace ProtocalLibComomon.Logic
{
    public class PollingScannerLogic
    {
        public bool CheckOneScannerState(int times, int interval, int timeout, AbstractEquipment equipment)
        {
            return ControllerStandIn.Reachable(equipment.IpAddress);
        }
    }
}
