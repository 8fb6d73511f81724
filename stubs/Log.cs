// Stand-in for the maker's Common.Log and DeviceLogHelper libraries: each call writes one line through Trace.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;

namespace Common.Log
{
    public enum ErrLevel
    {
        Info,
        Error
    }

    public class MsgInfo
    {
        public string Caption { get; set; }

        public string Content { get; set; }

        public ErrLevel ErrLevel { get; set; }
    }

    public static class LogHelper
    {
        public static void WriteLog(MsgInfo msg)
        {
            Trace.WriteLine($"{msg.ErrLevel} {msg.Caption} {msg.Content}");
        }
    }
}

namespace DeviceLogHelper
{
    public static class DeviceLog
    {
        public static void LogResult(PackageReadResult result)
        {
            Trace.WriteLine($"Result {result.State} {result.Data?.Length ?? 0} bytes");
        }

        public static void LogResult(PackageResult result)
        {
            Trace.WriteLine($"Result {result}");
        }

        public static void LogResult(bool result)
        {
            Trace.WriteLine($"Result {result}");
        }

        public static void LogDevices(bool isPublicDevice, List<AbstractEquipment> equipments)
        {
            Trace.WriteLine($"Devices public={isPublicDevice} {string.Join(", ", equipments?.Select(e => e.IpAddress) ?? Enumerable.Empty<string>())}");
        }

        public static void LogDevice(bool isPublicDevice, AbstractEquipment equipment)
        {
            Trace.WriteLine($"Device public={isPublicDevice} {equipment?.IpAddress}");
        }
    }
}
