// Stand-in for the maker's SI.ControllerNetworkLayer library: the UServer and X-Center services,
// which the controller stand-in carries out.
using System.Collections.Generic;
using SI.ControllerMode.XxController;
using Stubs;

namespace SI.ControllerNetworkLayer
{
    public class SelfTestReadUServer
    {
        internal readonly int ScanboardAddr;
        internal readonly int Length;

        public SelfTestReadUServer(int outputId, int index, int scanboardAddr, int subCardId, int length)
        {
            ScanboardAddr = scanboardAddr;
            Length = length;
        }
    }

    public class SelfTestWriteUServer
    {
        internal readonly uint ScanboardAddr;
        internal readonly byte[] Data;

        public SelfTestWriteUServer(int outputId, int index, uint scanboardAddr, byte[] data, bool isBroadcast, int subCardId)
        {
            ScanboardAddr = scanboardAddr;
            Data = data;
        }
    }

    public class UServerService
    {
        public string GetData(string ip, SelfTestReadUServer request)
        {
            return ControllerStandIn.ReadBase64(ip, (uint)request.ScanboardAddr, request.Length);
        }

        public bool WriteData(string ip, SelfTestWriteUServer request, int timeout)
        {
            return ControllerStandIn.Write(ip, request.ScanboardAddr, request.Data);
        }

        public bool MxPutBinAsyncUServer(string ip, List<ulong> ids, string base64Bin, bool isWait)
        {
            return ControllerStandIn.WriteBin(ip, base64Bin);
        }
    }
}

namespace SI.ControllerNetworkLayer.XCenter
{
    public class XCenterService
    {
        public string ReadData(string ip, SelfTestReadRequestCard request)
        {
            return ControllerStandIn.ReadBase64(ip, request.ScanboardAddr, request.Length);
        }

        public bool WriteData(string ip, SelfTestWriteRequestCard request, int timeout)
        {
            return ControllerStandIn.Write(ip, request.ScanboardAddr, request.Data);
        }

        public bool MxPutBinAsyncXCenter(string ip, List<ulong> ids, string base64Bin, bool isWait)
        {
            return ControllerStandIn.WriteBin(ip, base64Bin);
        }
    }
}
