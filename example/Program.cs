/*
 * Runs one write-then-read-back sequence against each of four data accessors. Each accessor is a
 * singleton paired with its own loopback address. Each pass selects a single controller at that
 * address, then sends one scanboard write and reads it back. It then packs two writes into one
 * bin, sends it and reads each block back. Read is the shared helper: it requests a length at an
 * address and prints the result state and bytes.
 */
using System;
using System.Collections.Generic;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using ThirdGenProtocol;
using ThirdGenProtocolLib;
using ThirdGenProtocolLib.Common;

namespace Example
{
    /// <summary>
    /// Does the host's part: selects equipment, then writes, reads back and sends a bin through each accessor.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var accessors = new (string Name, IDataAccessor Accessor, string Ip)[]
            {
                ("UServer", Singleton.NormalSingleton<DataAccessorUServer>.Instance, "127.0.0.1"),
                ("X-Center", Singleton.NormalSingleton<DataAccessorXCenter>.Instance, "127.0.0.2"),
                ("Plug-in card", Singleton.NormalSingleton<DataAccessorMutiCard>.Instance, "127.0.0.3"),
                ("Mars", Singleton.NormalSingleton<DataAccessorMars>.Instance, "127.0.0.4"),
            };
            foreach (var (name, accessor, ip) in accessors)
            {
                var equipment = new MxControllerEquipment { Id = 1, IpAddress = ip, OutputId = 1, Index = 0, ControllerCustomName = "Controller " + ip, SenderIndex = 0 };
                equipment.CabinetInfo.OutputCardID = 1;
                // The list is replaced rather than appended to, so each pass leaves exactly one
                // controller selected when its accessor is called.
                SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<AbstractEquipment> { equipment };
                Console.WriteLine(name + " at " + ip);

                var single = new PackageRequestV3 { ScanboardAddr = 0x0A000000, DataThree = new byte[] { 1, 2, 3, 4 } };
                Console.WriteLine("  SendData: " + accessor.SendData(single));
                // Reads back the four bytes just written, using the same address.
                Read(accessor, single.ScanboardAddr, 4);

                var blocks = new List<PackageRequestV3>
                {
                    new PackageRequestV3 { ScanboardAddr = 0x0B000000, DataThree = new byte[] { 5, 6, 7 } },
                    new PackageRequestV3 { ScanboardAddr = 0x0C000000, DataThree = new byte[] { 8, 9 } },
                };
                Console.WriteLine("  SendBinData: " + accessor.SendBinData(blocks.ToBinPackage()));
                // Each block is read back with its own DataThree length, so 0x0B000000 is read
                // with length 3 and 0x0C000000 with length 2.
                blocks.ForEach(block => Read(accessor, block.ScanboardAddr, block.DataThree.Length));
            }
        }

        private static void Read(IDataAccessor accessor, uint scanboardAddr, int length)
        {
            var result = accessor.ReadData(new PackageRequestV3 { ScanboardAddr = scanboardAddr, Length = length });
            // A null Data prints as an empty byte string instead of throwing. The bytes show as
            // hyphen-separated hex, for example 01-02-03-04.
            Console.WriteLine($"  ReadData 0x{scanboardAddr:X8}: {result.State} {BitConverter.ToString(result.Data ?? new byte[0])}");
        }
    }
}
