// Stand-in for the maker's Singleton and Nova.SampleFrameWork libraries: one instance per type,
// the service base class, a delay, and the older package that PackageRequestV3 is made from.
using System;
using System.Threading;

namespace Singleton
{
    public class NormalSingleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }

    public abstract class AbstractService<T>
    {
    }
}

namespace Nova.SampleFrameWork.Common
{
    public class NormalSingleton<T> : Singleton.NormalSingleton<T> where T : new()
    {
    }

    public abstract class AbstractService<T>
    {
    }
}

namespace Nova.SampleFrameWork.Utilities
{
    public static class ThreadNewUtils
    {
        public static void Delay(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}

namespace Nova.DMLayer.Common.Data
{
    public class PackageRequest
    {
        public byte[] DataThree { get; set; }

        public uint ScanboardAddr { get; set; }

        public int Timeout { get; set; }

        public int AfterTimeout { get; set; }

        public int SleepTime { get; set; }

        public int PortIndex { get; set; }

        public int ScanBoardIndex { get; set; }

        public int Length { get; set; }
    }
}
