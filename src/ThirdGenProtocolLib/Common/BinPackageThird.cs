/*
 * Packs request packages into one binary frame: a 64-byte header that starts with the ASCII bytes
 * "RCCB", followed by one record per package. GetArrayByBlockList writes the header mark, skips to
 * offset 64 and appends the record that GetOneBlockData builds for each package. Only after the
 * whole buffer exists does it patch the total length and an additive checksum into header bytes 4
 * to 11, because both values depend on the finished array. GetBinPage wraps this and returns null
 * when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ProtocalLibComomon;

namespace ThirdGenProtocolLib.Common
{
    public class BinPackageThird
    {
        

        /// <summary>
        /// Returns the frame array, or null when GetArrayByBlockList rejects a null or empty list.
        /// </summary>
        public byte[] GetBinPage(List<PackageRequestV3> tlvBinPackage)
        {
            byte[] array;
            GetArrayByBlockList(tlvBinPackage, out array);
            return array;
        }

        /// <summary>
        /// 根据Block包生成新发送Binary格式的数据包
        /// </summary>
        /// <param name="blocks">包</param>
        /// <param name="binArray">字符串流信息</param>
        /// <returns>true执行成功 FALSE 失败</returns>
        public bool GetArrayByBlockList(List<PackageRequestV3> blocks, out byte[] binArray)
        {
            if (blocks == null || blocks.Count < 1)
            {
                binArray = null;
                return false;
            }
            // This fixed value goes unchanged into header bytes 10 and 11: 1001 is 0x03E9, so byte
            // 10 is 0xE9 and byte 11 is 0x03.
            ushort crcEx = 1001;
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] head = Encoding.ASCII.GetBytes("RCCB");  //获取帧头
                ms.Write(head, 0, head.Length);
                // Seeking past the end of a 4-byte MemoryStream and then writing fills bytes 4 to
                // 63 with zeros, which reserves the header area patched below.
                ms.Seek(64, SeekOrigin.Begin);

                for (int i = 0; i < blocks.Count; i++)
                {
                    var task = GetOneBlockData(blocks[i]);
                    ms.Write(task, 0, task.Length);
                }

                // Every record is at least 32 bytes, so a non-empty list gives an array of 96
                // bytes or more, and the header writes at indexes 4 to 11 stay in range.
                binArray = ms.ToArray();

                // Total frame length, header included, stored little-endian: one package with 10
                // payload bytes gives 64 + 42 = 106, written as 6A 00 00 00.
                int binArrayLength = binArray.Length;
                binArray[4] = (byte)binArrayLength;
                binArray[5] = (byte)(binArrayLength >> 8);
                binArray[6] = (byte)(binArrayLength >> 16);
                binArray[7] = (byte)(binArrayLength >> 24);

                // The checksum covers only the records after the 64-byte header and is seeded with
                // 0x5555; it is stored little-endian in bytes 8 and 9.
                var crc = CaculateCRC(binArray, 64, binArrayLength - 64, 0x5555);
                binArray[8] = (byte)crc;
                binArray[9] = (byte)(crc >> 8);
                binArray[10] = (byte)crcEx;
                binArray[11] = (byte)(crcEx >> 8);
            }

            return true;
        }

        /// <summary>
        /// Builds one record: a 32-byte header followed by DataThree. Bytes 0-3 hold the record
        /// length, 4-5 the count 1, 6-9 ScanboardAddr, 10-13 the payload length, 14-15 SleepTime,
        /// 16-17 Timeout, 18-19 AfterTimeout, and 20-31 stay zero. SleepTime, Timeout and
        /// AfterTimeout keep only their low 16 bits.
        /// </summary>
        private static byte[] GetOneBlockData(PackageRequestV3 block)
        {
            int taskLength = block.DataThree.Length + 32;
            int packageCount = 1;
            int funcCode = block.DataThree.Length;

            byte[] taskPackage = new byte[taskLength];
            taskPackage[0] = (byte)(taskLength);
            taskPackage[1] = (byte)(taskLength >> 8);
            taskPackage[2] = (byte)(taskLength >> 16);
            taskPackage[3] = (byte)(taskLength >> 24);
            taskPackage[4] = (byte)(packageCount);
            taskPackage[5] = (byte)(packageCount >> 8);
            taskPackage[6] = (byte)(block.ScanboardAddr);
            taskPackage[7] = (byte)(block.ScanboardAddr >> 8);
            taskPackage[8] = (byte)(block.ScanboardAddr >> 16);
            taskPackage[9] = (byte)(block.ScanboardAddr >> 24);
            taskPackage[10] = (byte)(funcCode);
            taskPackage[11] = (byte)(funcCode >> 8);
            taskPackage[12] = (byte)(funcCode >> 16);
            taskPackage[13] = (byte)(funcCode >> 24);
            taskPackage[14] = (byte)(block.SleepTime);
            taskPackage[15] = (byte)(block.SleepTime >> 8);
            taskPackage[16] = (byte)(block.Timeout);
            taskPackage[17] = (byte)(block.Timeout >> 8);
            // A positive AfterTimeout is stored with bit 0x80 of byte 19 set as a marker: 300
            // (0x012C) becomes 0x2C, 0x81. Zero or a negative value leaves both bytes zero.
            if (block.AfterTimeout > 0)
            {
                taskPackage[18] = (byte)(block.AfterTimeout);
                taskPackage[19] = (byte)((block.AfterTimeout >> 8) | 0x80);
            }
            else
            {
                taskPackage[18] = 0;
                taskPackage[19] = 0;
            }
            Array.Copy(block.DataThree, 0, taskPackage, 32, funcCode);
            return taskPackage;
        }

        /// <summary>
        /// 计算CRC
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">总数目</param>
        /// <param name="extenal">附加CRC</param>
        /// <returns>CRC值</returns>
        public static UInt16 CaculateCRC(byte[] array, int offset, int count, ushort extenal)
        {
            UInt16 nTotalCRC = 0;
            // A range that runs past the array returns 0 without adding the extra value.
            if (offset + count > array.Length)
            {
                return nTotalCRC;
            }
            for (int i = 0; i < count; i++)
            {
                // The UInt16 sum wraps modulo 65536, so long buffers do not overflow; they just
                // wrap around.
                nTotalCRC += array[offset + i];//CheckSum相加
            }
            nTotalCRC += extenal;
            return nTotalCRC;
        }
    }
}
