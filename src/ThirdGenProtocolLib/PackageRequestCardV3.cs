/*
 * Extends PackageRequestV3 with a single extra integer property, SubCardID.
 */
namespace ThirdGenProtocolLib
{
    public class PackageRequestCardV3 : PackageRequestV3
    {
        /// <summary>
        /// 级联卡ID
        /// </summary>
        public int SubCardID { get; set; }
    }
}
