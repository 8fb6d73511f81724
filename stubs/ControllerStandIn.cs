// Stand-in for the LED controllers, UServer, X-Center and Mars servers, which are not here:
// one in-memory device that keeps the bytes written to each controller and answers reads from them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace Stubs
{
    internal static class ControllerStandIn
    {
        private static readonly Dictionary<string, Dictionary<uint, byte>> Memory = new Dictionary<string, Dictionary<uint, byte>>();

        public static bool Reachable(string address)
        {
            return !string.IsNullOrEmpty(address);
        }

        public static bool Write(string address, uint scanboardAddr, byte[] data)
        {
            if (!Reachable(address) || data == null)
            {
                return false;
            }
            lock (Memory)
            {
                if (!Memory.TryGetValue(address, out var bytes))
                {
                    bytes = new Dictionary<uint, byte>();
                    Memory[address] = bytes;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    bytes[scanboardAddr + (uint)i] = data[i];
                }
            }
            return true;
        }

        /// <summary>
        /// The bytes from the address on, or null when the controller can't be reached or any of them was never written.
        /// </summary>
        public static byte[] Read(string address, uint scanboardAddr, int length)
        {
            if (!Reachable(address) || length <= 0)
            {
                return null;
            }
            var data = new byte[length];
            lock (Memory)
            {
                if (!Memory.TryGetValue(address, out var bytes))
                {
                    return null;
                }
                for (int i = 0; i < length; i++)
                {
                    if (!bytes.TryGetValue(scanboardAddr + (uint)i, out data[i]))
                    {
                        return null;
                    }
                }
            }
            return data;
        }

        public static string ReadBase64(string address, uint scanboardAddr, int length)
        {
            var data = Read(address, scanboardAddr, length);
            return data == null ? null : Convert.ToBase64String(data);
        }

        /// <summary>
        /// Carries out an "RCCB" bin package block by block as writes; fails when it isn't well formed.
        /// </summary>
        public static bool WriteBin(string address, string base64Bin)
        {
            byte[] bin = Convert.FromBase64String(base64Bin);
            if (!Reachable(address) || bin.Length <= 64 || Encoding.ASCII.GetString(bin, 0, 4) != "RCCB")
            {
                return false;
            }
            var blocks = new List<(uint ScanboardAddr, byte[] Data)>();
            for (int location = 64; location < bin.Length;)
            {
                int length = bin.Length - location < 32 ? 0 : BinaryPrimitives.ReadInt32LittleEndian(bin.AsSpan(location));
                if (length < 32 || length > bin.Length - location)
                {
                    return false;
                }
                blocks.Add((BinaryPrimitives.ReadUInt32LittleEndian(bin.AsSpan(location + 6)), bin.AsSpan(location + 32, length - 32).ToArray()));
                location += length;
            }
            foreach (var block in blocks)
            {
                Write(address, block.ScanboardAddr, block.Data);
            }
            return true;
        }
    }
}
