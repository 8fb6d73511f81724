// Stand-in for the maker's SI.MarsProxy library and its Mars server: reads and writes go to the
// controller stand-in, keyed by the controller's custom name.
using Stubs;

namespace SI.MarsProxy.Mars
{
    public class LCTMarsServerProxy
    {
        public static LCTMarsServerProxy Instance { get; } = new LCTMarsServerProxy();

        public bool ReadData(out byte[] data, uint scanboardAddr, int length, string controllerName, byte outputId, ushort index, int timeout, string reserved, byte senderIndex)
        {
            data = ControllerStandIn.Read(controllerName, scanboardAddr, length);
            return data != null;
        }

        public bool WriteData(byte[] data, uint scanboardAddr, string controllerName, byte portNum, byte index, ushort subIndex, int paramLength, byte deviceType = 1)
        {
            return ControllerStandIn.Write(controllerName, scanboardAddr, data);
        }
    }
}
