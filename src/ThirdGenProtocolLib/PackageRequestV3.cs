/*
 * Request package shared by the accessors. SleepTime and AfterTimeout are millisecond sleeps,
 * Timeout becomes a polling count, and SpendTime receives the elapsed milliseconds after a send.
 * Framing encodes ScanboardAddr and the timing values into each record header.
 */
using System;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;

namespace ThirdGenProtocolLib
{
    public class PackageRequestV3 : IPackage
    {
        /// <summary>
        /// Holds the payload, or, after ToBinPackage, the complete frame that wraps it.
        /// </summary>
        public byte[] DataThree { get; set; }

        public uint ScanboardAddr { get; set; }

        public int Timeout { get; set; }

        public int AfterTimeout { get; set; }

        public int SleepTime { get; set; }

        public int PortIndex { get; set; }

        public int ScanBoardIndex { get; set; }

        /// <summary>
        /// Number of bytes to read; ReadData rejects zero.
        /// </summary>
        public int Length { get; set; }

        public DateTime? SendStarTime { get; set; }

        public long SpendTime { get; set; }

        /// <summary>
        /// Copies the request fields but leaves SendStarTime and SpendTime unchanged.
        /// </summary>
        public void ChangeToV3Pkg(Nova.DMLayer.Common.Data.PackageRequest pkg)
        {
            DataThree = pkg.DataThree;
            ScanboardAddr = pkg.ScanboardAddr;
            Timeout = pkg.Timeout;
            AfterTimeout = pkg.AfterTimeout;
            SleepTime = pkg.SleepTime;
            PortIndex = pkg.PortIndex;
            ScanBoardIndex = pkg.ScanBoardIndex;
            Length = pkg.Length;
        }
    }
}
