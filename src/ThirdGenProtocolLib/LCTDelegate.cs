/*
 * Nests a delegate type that takes a PackageRequestV3 and returns a bool.
 */
namespace ThirdGenProtocolLib
{
    public class LCTDelegate
    {
        public delegate bool SendDelegate(PackageRequestV3 package);
    }
}
