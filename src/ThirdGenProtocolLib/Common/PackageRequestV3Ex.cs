/*
 * Extension methods that wrap requests in a binary frame through one shared BinPackageThird. The
 * single-request form replaces that request's own DataThree with the frame, so calling it twice
 * wraps the frame again.
 */
using ProtocalLibComomon;
using System.Collections.Generic;

namespace ThirdGenProtocolLib.Common
{
    public static class PackageRequestV3Ex
    {
        private static readonly BinPackageThird Operate = new BinPackageThird();

        public static PackageRequestV3 ToBinPackage(this PackageRequestV3 pv3)
        {
            pv3.DataThree = Operate.GetBinPage(new List<PackageRequestV3>() { pv3 });
            return pv3;
        }

        public static PackageRequestV3 ToBinPackage(this List<PackageRequestV3> requests)
        {
            PackageRequestV3 binPackage = new PackageRequestV3();
            // The new request carries only the frame bytes; its ScanboardAddr and timing fields
            // stay at their defaults.
            binPackage.DataThree = Operate.GetBinPage(requests);
            return binPackage;
        }
    }
}
