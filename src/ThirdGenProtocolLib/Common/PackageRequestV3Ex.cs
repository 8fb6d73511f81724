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

        public static PackageRequestV3 ToBinPackage(this List<PackageRequestV3> pv3)
        {
            PackageRequestV3 pv32 = new PackageRequestV3();
            pv32.DataThree = Operate.GetBinPage(pv3);
            return pv32;
        }
    }
}
