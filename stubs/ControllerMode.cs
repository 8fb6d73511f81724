// Stand-in for the maker's SI.ControllerMode library: the equipment the host selects, and the
// plug-in card controller calls, which the controller stand-in carries out.
using System.Collections.Generic;
using Stubs;

namespace SI.ControllerMode
{
    public enum EquipmentConnectionMode
    {
        ControllerConnectionModePro
    }
}

namespace SI.ControllerMode.Equipment
{
    public abstract class AbstractEquipment
    {
        public ulong Id { get; set; }

        public string IpAddress { get; set; }

        public int OutputId { get; set; }

        public int Index { get; set; }

        public string ControllerCustomName { get; set; }

        public byte SenderIndex { get; set; }
    }

    public class CabinetInfo
    {
        public int OutputCardID { get; set; }
    }

    public class MxControllerEquipment : AbstractEquipment
    {
        public CabinetInfo CabinetInfo { get; set; } = new CabinetInfo();
    }

    /// <summary>
    /// What the host selected; the accessors read it.
    /// </summary>
    public class SelectedEquipmentManager
    {
        public static SelectedEquipmentManager Instance
        {
            get { return Singleton.NormalSingleton<SelectedEquipmentManager>.Instance; }
        }

        public List<AbstractEquipment> SelectedEquipmentList { get; set; }

        public AbstractEquipment SelectedEquipmentFromOther { get; set; }

        public List<int> SelectPorts { get; set; }

        public int CardId { get; set; }

        public EquipmentConnectionMode SelectedEquipmentConnectionMode { get; set; }

        public bool IsPortMode { get; set; }

        public bool IsBroadcast { get; set; }

        public bool IsSingleCardBoardCast { get; set; }

        public bool IsXCenter { get; set; }

        public bool IsUServer { get; set; }

        public bool IsFromOther { get; set; }
    }
}

namespace SI.ControllerMode.XxController
{
    public class SelfTestWriteRequestCard
    {
        internal readonly uint ScanboardAddr;
        internal readonly byte[] Data;

        public SelfTestWriteRequestCard(int outputId, int index, uint scanboardAddr, byte[] data, int reserved, bool isBroadcast, int subCardId)
        {
            ScanboardAddr = scanboardAddr;
            Data = data;
            SubCardID = subCardId;
        }

        public int SubCardID { get; set; }
    }

    public class SelfTestReadRequestCard
    {
        internal readonly uint ScanboardAddr;
        internal readonly int Length;

        public SelfTestReadRequestCard(int outputId, int index, uint scanboardAddr, int length, int reserved, int subCardId)
        {
            ScanboardAddr = scanboardAddr;
            Length = length;
        }
    }

    public class XxControllerSelfTestToolController
    {
        public bool WriteCardV1(string ip, SelfTestWriteRequestCard request, int timeout)
        {
            return ControllerStandIn.Write(ip, request.ScanboardAddr, request.Data);
        }

        public string GetCardV1(string ip, SelfTestReadRequestCard request, int timeout)
        {
            return ControllerStandIn.ReadBase64(ip, request.ScanboardAddr, request.Length);
        }
    }

    public class XxControllerCabinetController
    {
        public bool MxPutCabinetRvCardBinAsync(string ip, List<ulong> ids, string base64Bin, bool isWait)
        {
            return ControllerStandIn.WriteBin(ip, base64Bin);
        }
    }
}
