/*
 * Implements the IDataAccessor read and write operations for the Mars path by calling
 * LCTMarsServerProxy. ReadData reads bytes from one equipment. SendData and SendDataNew write a
 * PackageRequestV3 payload either as one broadcast or to each equipment in turn, stopping at the
 * first failed write. SendBinData first splits a binary file into packages with
 * ChangeBinToPackages, then sends each one through SendPortMode or SendData. No instance state is
 * kept: every call reads the SelectedEquipmentManager singleton (IsXCenter, IsPortMode,
 * IsBroadcast, SelectedEquipmentList, SelectPorts), so results depend on that state at call time.
 */
using Common.Log;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ThirdGenProtocolLib;
using ThirdGenProtocolLib.Common;

namespace ThirdGenProtocol
{
    /// <summary>
    /// The class has no fields, so methods share nothing except the SelectedEquipmentManager state
    /// and the proxy singleton. Calls can be made in any order.
    /// </summary>
    public class DataAccessorMars : Nova.SampleFrameWork.Common.AbstractService<DataAccessorMars>, ProtocalLibComomon.IDataAccessor
    {
        /// <summary>
        /// Checks run in a fixed order: package type, zero length, XCenter mode, then equipment.
        /// The read asks the proxy for packageRequestV3.Length bytes starting at ScanboardAddr on
        /// one equipment. The outcome is a PackageReadResult whose State is always set and whose
        /// Data is filled only on success.
        /// </summary>
        public ProtocalLibComomon.PackageReadResult ReadData(ProtocalLibComomon.IPackage iPackage, bool isPublicDevice = true, SI.ControllerMode.Equipment.AbstractEquipment Equipment = null, int clientTimeout = 30000)
        {
            LogHelper.WriteLog(new MsgInfo()
            {
                Caption = $"参数回读【Mars】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });
            DeviceLogHelper.DeviceLog.LogDevice(isPublicDevice, Equipment);
            // Only PackageRequestV3 carries ScanboardAddr and Length; any other package type is
            // logged and answered with ePackageErrorNotSupport.
            if (!(iPackage is PackageRequestV3))
            {
                DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.ePackageErrorNotSupport);
                return new ProtocalLibComomon.PackageReadResult() { State = ProtocalLibComomon.PackageResult.ePackageErrorNotSupport };

            }
            ProtocalLibComomon.PackageReadResult r = new ProtocalLibComomon.PackageReadResult();
            PackageRequestV3 packageRequestV3 = (PackageRequestV3)iPackage;
            // A zero-length read is rejected before any equipment or proxy is touched.
            if (packageRequestV3.Length == 0)
            {
                r.State = ProtocalLibComomon.PackageResult.ePackageErrorBodyTooShort;
                DeviceLogHelper.DeviceLog.LogResult(r);
                return r;
            }

            // In XCenter mode the Mars proxy is never called, and the request ends with
            // eMaerTcpSendCmdError.
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsXCenter)
            {
                return new ProtocalLibComomon.PackageReadResult() { State = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError };
            }

            // For the public device only the first entry of the selected list is read; any further
            // selected equipment is ignored.
            if (isPublicDevice)
            {
                if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    r.State = ProtocalLibComomon.PackageResult.eNoEquipmentError;
                    DeviceLogHelper.DeviceLog.LogResult(r);
                    return r;
                }
                var selectedEquipment = SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList[0];
                // OutputId is cast to byte and Index to ushort, so larger values wrap. For
                // example, OutputId 300 becomes 44. The proxy fills readData through the out
                // parameter.
                var readDataSuccess = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.ReadData(out var readData, packageRequestV3.ScanboardAddr, packageRequestV3.Length, selectedEquipment.ControllerCustomName, (byte)selectedEquipment.OutputId, (ushort)selectedEquipment.Index, 300, "", selectedEquipment.SenderIndex);
                if (readDataSuccess)
                {
                    r.State = ProtocalLibComomon.PackageResult.ePackageSucc;
                    r.Data = readData;
                }
                else
                {
                    r.State = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                }
            }
            else
            {
                // For a non-public read, the caller must pass the target equipment explicitly.
                if (Equipment == null)
                {
                    r.State = ProtocalLibComomon.PackageResult.eNoEquipmentError;
                    DeviceLogHelper.DeviceLog.LogResult(r);
                    return r;
                }
                var readDataSuccess = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.ReadData(out var readData, packageRequestV3.ScanboardAddr, packageRequestV3.Length, Equipment.ControllerCustomName, (byte)Equipment.OutputId, (ushort)Equipment.Index, 300, "", Equipment.SenderIndex);
                if (readDataSuccess)
                {
                    r.State = ProtocalLibComomon.PackageResult.ePackageSucc;
                    r.Data = readData;
                }
                else
                {
                    r.State = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                }
            }
            // Both equipment branches meet here, so the result is logged exactly once on these
            // paths.
            DeviceLogHelper.DeviceLog.LogResult(r);
            return r;
        }
        /// <summary>
        /// Splits the DataThree bytes of iPackage into sub-packages and sends them in file order,
        /// stopping at the first non-success. Because the result starts as eMaerTcpSendCmdError, an
        /// empty split (a file shorter than 64 bytes or with a bad checksum) also returns that
        /// error.
        /// </summary>
        public ProtocalLibComomon.PackageResult SendBinData(ProtocalLibComomon.IPackage iPackage, bool isPublicDevice = true, List<SI.ControllerMode.Equipment.AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsXCenter)
            {
                return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
            }
            // ChangeBinToPackages may return fewer packages than the file holds if a segment
            // header is malformed. Only the segments parsed before that point are sent.
            List<ProtocalLibComomon.IPackage> packages = ChangeBinToPackages((iPackage as PackageRequestV3).DataThree);
            ProtocalLibComomon.PackageResult result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
            // In port mode each package goes to SendPortMode, which ignores isPublicDevice,
            // listEquipment and isBroadcast and uses the manager's selection instead.
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsPortMode)
            {
                foreach (var item in packages)
                {
                    result = SendPortMode((item as PackageRequestV3));
                    if (result != ProtocalLibComomon.PackageResult.ePackageSucc)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (var item in packages)
                {
                    result = SendData(item, isPublicDevice, listEquipment, isBroadcast);
                    if (result != ProtocalLibComomon.PackageResult.ePackageSucc)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Writes DataThree to ScanboardAddr. On the public path it either broadcasts once or
        /// delegates to SendPortMode. On the non-public path it either broadcasts once to the first
        /// listed controller or writes to every listed equipment. SpendTime on the package records
        /// the elapsed milliseconds, including any AfterTimeout delays.
        /// </summary>
        public ProtocalLibComomon.PackageResult SendData(ProtocalLibComomon.IPackage iPackage, bool isPublicDevice = true, List<SI.ControllerMode.Equipment.AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000,
            bool isSingleCardBoardcast = false
            )
        {
            LogHelper.WriteLog(new MsgInfo()
            {
                Caption = $"参数下发【Mars】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });
            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsXCenter)
            {
                return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
            }
            if (!(iPackage is PackageRequestV3))
            {
                DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.ePackageErrorNotSupport);
                return ProtocalLibComomon.PackageResult.ePackageErrorNotSupport;
            }
            PackageRequestV3 packageRequestV3 = (PackageRequestV3)iPackage;
            // An empty or null payload is rejected without logging a result.
            if (packageRequestV3.DataThree == null || packageRequestV3.DataThree.Length == 0)
            {
                return ProtocalLibComomon.PackageResult.ePackageErrorBodyTooShort;
            }
            // The stopwatch starts after validation, so SpendTime covers only the writes and
            // delays.
            Stopwatch stopwatch = Stopwatch.StartNew();

            ProtocalLibComomon.PackageResult result = ProtocalLibComomon.PackageResult.ePackageSucc;
            #region 公共设备下发 

            if (isPublicDevice)
            {

                if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eNoEquipmentError);
                    return ProtocalLibComomon.PackageResult.eNoEquipmentError;
                }

                // On the public path the manager's IsBroadcast flag decides broadcasting; the
                // isBroadcast parameter is not read here.
                if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsBroadcast)
                {
                    // A single write goes to the first selected controller, with 255, 255 and
                    // 65535 in place of per-equipment port, index and sub-index. paramLength is
                    // Timeout + SleepTime, so Timeout 100 and SleepTime 50 send 150.
                    if (SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree, packageRequestV3.ScanboardAddr, SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList[0].ControllerCustomName, portNum: 255, index: 255, subIndex: 65535, paramLength: packageRequestV3.Timeout + packageRequestV3.SleepTime))
                    {
                        // The AfterTimeout delay follows only a successful broadcast, giving the
                        // devices time before the next command.
                        if (packageRequestV3.AfterTimeout > 0)
                        {
                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                        packageRequestV3.SpendTime = stopwatch.ElapsedMilliseconds;
                        DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.ePackageSucc);
                        return ProtocalLibComomon.PackageResult.ePackageSucc;
                    }
                    else
                    {
                        DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError);
                        return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                    }
                }

                //port mode
                result = SendPortMode(packageRequestV3);
            }
            #endregion




            #region 非公共设备下发  
            else
            {
                // A non-public send needs at least one listed equipment; otherwise
                // eNoEquipmentError is logged and returned.
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eNoEquipmentError);
                    return ProtocalLibComomon.PackageResult.eNoEquipmentError;
                }
                if (isBroadcast)
                {
                    // The broadcast uses the first listed controller name with the same fixed
                    // 255/255/65535 addressing as the public broadcast.
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree,
                        packageRequestV3.ScanboardAddr, listEquipment[0].ControllerCustomName, 255,
                        255, 65535, packageRequestV3.Timeout + packageRequestV3.SleepTime);

                    // The delay is skipped when the write failed, so a failure returns quickly.
                    if (packageRequestV3.AfterTimeout > 0)
                    {
                        if (LCTMarsWriteResult)
                        {

                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                    }

                    packageRequestV3.SpendTime = stopwatch.ElapsedMilliseconds;
                    DeviceLogHelper.DeviceLog.LogResult(LCTMarsWriteResult);
                    return LCTMarsWriteResult ? ProtocalLibComomon.PackageResult.ePackageSucc : ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                }

                // Each listed equipment gets its own write with its controller name, SenderIndex,
                // OutputId (cast to byte) and Index (cast to ushort). The loop stops at the first
                // failed write; equipment written before it keep the new data.
                for (int i = 0; i < listEquipment?.Count; i++)
                {
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree,
                        packageRequestV3.ScanboardAddr, listEquipment[i].ControllerCustomName, listEquipment[i].SenderIndex, (byte)listEquipment[i].OutputId,
                        (ushort)listEquipment[i].Index, packageRequestV3.Timeout + packageRequestV3.SleepTime);

                    if (packageRequestV3.AfterTimeout > 0)
                    {
                        if (LCTMarsWriteResult)
                        {
                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                    }

                    if (!LCTMarsWriteResult)
                    {
                        result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                        break;
                    }
                }
            }
            #endregion 非公共设备下发
            // Reached after the port-mode path or the per-equipment loop. The result stays
            // ePackageSucc unless a write failed.
            packageRequestV3.SpendTime = stopwatch.ElapsedMilliseconds;
            DeviceLogHelper.DeviceLog.LogResult(result);
            return result;
        }

        /// <summary>
        /// Works like SendData, except the public non-broadcast path writes to every selected
        /// equipment here and forwards deviceType to the proxy, instead of calling SendPortMode. No
        /// stopwatch runs, so SpendTime is not updated.
        /// </summary>
        public ProtocalLibComomon.PackageResult SendDataNew(ProtocalLibComomon.IPackage iPackage, bool isPublicDevice = true, List<SI.ControllerMode.Equipment.AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000,
            bool isSingleCardBoardcast = false,
            byte deviceType = 1
            )
        {
            LogHelper.WriteLog(new MsgInfo()
            {
                Caption = $"参数下发【Mars】SendDataNew",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });
            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsXCenter)
            {
                return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
            }
            if (!(iPackage is PackageRequestV3))
            {
                DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.ePackageErrorNotSupport);
                return ProtocalLibComomon.PackageResult.ePackageErrorNotSupport;
            }
            var packageRequestV3 = (PackageRequestV3)iPackage;
            if (packageRequestV3.DataThree == null || packageRequestV3.DataThree.Length == 0)
            {
                return ProtocalLibComomon.PackageResult.ePackageErrorBodyTooShort;
            }
            ProtocalLibComomon.PackageResult result = ProtocalLibComomon.PackageResult.ePackageSucc;
            if (isPublicDevice)
            {
                if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eNoEquipmentError);
                    return ProtocalLibComomon.PackageResult.eNoEquipmentError;
                }

                // Broadcast on the public path is again decided by the manager's IsBroadcast flag,
                // not by the isBroadcast argument.
                if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsBroadcast)
                {
                    if (SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree, packageRequestV3.ScanboardAddr, SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList[0].ControllerCustomName, portNum: 255, index: 255, subIndex: 65535, paramLength: packageRequestV3.Timeout + packageRequestV3.SleepTime))
                    {
                        if (packageRequestV3.AfterTimeout > 0)
                        {
                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                        DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.ePackageSucc);
                        return ProtocalLibComomon.PackageResult.ePackageSucc;
                    }
                    else
                    {
                        DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError);
                        return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                    }
                }

                // Iterates the whole selected list in order. The public path does not consult
                // IsPortMode or SelectPorts.
                for (var i = 0; i < SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList?.Count; i++)
                {
                    var equipment = SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList[i];
                    // deviceType is passed only on this public per-equipment write; the broadcast
                    // writes and the non-public writes do not pass it.
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(
                        packageRequestV3.DataThree, packageRequestV3.ScanboardAddr,
                        equipment.ControllerCustomName
                        , equipment.SenderIndex, (byte)equipment.OutputId,
                        (ushort)equipment.Index,
                          packageRequestV3.Timeout + packageRequestV3.SleepTime, deviceType: deviceType);

                    // Each successful write is followed by its own AfterTimeout delay, so n
                    // equipment add up to n delays.
                    if (packageRequestV3.AfterTimeout > 0)
                    {
                        if (LCTMarsWriteResult)
                        {
                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                    }

                    if (!LCTMarsWriteResult)
                    {
                        result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                        break;
                    }
                }
            }
            else
            {
                // Rejects an empty or null list before any write is attempted.
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(ProtocalLibComomon.PackageResult.eNoEquipmentError);
                    return ProtocalLibComomon.PackageResult.eNoEquipmentError;
                }
                // A non-public broadcast writes once to the first listed controller and returns
                // the proxy's result directly.
                if (isBroadcast)
                {

                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree,
                        packageRequestV3.ScanboardAddr, listEquipment[0].ControllerCustomName, 255, 255,
                        65535, packageRequestV3.Timeout + packageRequestV3.SleepTime);

                    if (packageRequestV3.AfterTimeout > 0)
                    {
                        if (LCTMarsWriteResult)
                        {

                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                    }

                    DeviceLogHelper.DeviceLog.LogResult(LCTMarsWriteResult);
                    return LCTMarsWriteResult ? ProtocalLibComomon.PackageResult.ePackageSucc : ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                }

                // Same per-equipment loop as SendData. It breaks on the first failure and leaves
                // earlier writes in place.
                for (int i = 0; i < listEquipment?.Count; i++)
                {
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(packageRequestV3.DataThree,
                        packageRequestV3.ScanboardAddr, listEquipment[i].ControllerCustomName, listEquipment[i].SenderIndex, (byte)listEquipment[i].OutputId,
                        (ushort)listEquipment[i].Index, packageRequestV3.Timeout + packageRequestV3.SleepTime);

                    if (packageRequestV3.AfterTimeout > 0)
                    {
                        if (LCTMarsWriteResult)
                        {
                            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(packageRequestV3.AfterTimeout);
                        }
                    }

                    if (!LCTMarsWriteResult)
                    {
                        result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                        break;
                    }
                }
            }
            // Logs the final result once for the public loop and the non-public loop.
            DeviceLogHelper.DeviceLog.LogResult(result);
            return result;
        }


        /// <summary>
        /// Writes one package to the manager's selection without checking the package type or
        /// payload. When port mode has selected ports, it writes once per port; otherwise it writes
        /// once per selected equipment using its Index. The first failure stops further writes. A
        /// single AfterTimeout delay follows all writes.
        /// </summary>
        public ProtocalLibComomon.PackageResult SendPortMode(PackageRequestV3 package)
        {
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsXCenter)
            {
                return ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
            }
            var result = ProtocalLibComomon.PackageResult.ePackageSucc;


            //PortMode
            if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.IsPortMode && SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectPorts.Count > 0)
            {
                foreach (var port in SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectPorts)
                {
                    // Each port is matched to the first selected equipment whose OutputId equals
                    // it. Other equipment on the same output are not written separately.
                    var equipment = SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList.FirstOrDefault(r => r.OutputId == port);
                    // The sub-index is fixed at 65535 in port mode, instead of the equipment's
                    // Index used in the else branch.
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(package.DataThree,
                       package.ScanboardAddr, equipment.ControllerCustomName, equipment.SenderIndex, (byte)equipment.OutputId,
                       65535, package.Timeout + package.SleepTime);

                    if (!LCTMarsWriteResult)
                    {
                        result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                        break;
                    }
                }
            }
            else
            {
                // Without selected ports, every selected equipment is written with its own Index
                // cast to ushort.
                for (int i = 0; i < SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList?.Count; i++)
                {
                    var equipment = SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList[i];
                    var LCTMarsWriteResult = SI.MarsProxy.Mars.LCTMarsServerProxy.Instance.WriteData(package.DataThree,
                        package.ScanboardAddr, equipment.ControllerCustomName, equipment.SenderIndex, (byte)equipment.OutputId,
                        (ushort)equipment.Index, package.Timeout + package.SleepTime);

                    if (!LCTMarsWriteResult)
                    {
                        result = ProtocalLibComomon.PackageResult.eMaerTcpSendCmdError;
                        break;
                    }
                }
            }



            // Unlike SendData, the delay here runs once after the loop and also after a failed
            // write.
            if (package.AfterTimeout > 0)
            {
                Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(package.AfterTimeout);
            }
            return result;
        }



        /// <summary>
        /// 拆解最传输协议文件 中的最新协议四的数据包
        /// </summary>
        public List<ProtocalLibComomon.IPackage> ChangeBinToPackages(byte[] array)
        {
            // Expects a 64-byte file header followed by back-to-back segments. Each segment starts
            // with a 32-byte header, and its payload becomes one PackageRequestV3. On malformed
            // input the packages parsed so far are returned rather than an error.
            List<ProtocalLibComomon.IPackage> resultArr = new List<ProtocalLibComomon.IPackage>();
            //状态接受值
            byte[] protocolBuff = null;

            //真实<<数据>>单元 提取
            byte[] realDatabuffer = null;
            //起始位置        
            int location = 64;
            //长度 大小
            int length = 0;
            // Anything shorter than the 64-byte header yields an empty list.
            if (array == null || array.Length < 64)
            {
                return resultArr;
            }
            // The CRC covers every byte after the header and is compared with the little-endian
            // 16-bit value in header bytes 8 and 9. For example, byte 8 = 0x34 and byte 9 = 0x12
            // give 0x1234. A mismatch returns an empty list.
            var Checksum = BinPackageThird.CaculateCRC(array, 64, array.Length - 64, 0x5555);
            var CheckData = (array[9] << 8) + array[8];
            if (Checksum != CheckData)
            {
                return resultArr;
            }

            //获取后面内容
            while (location < array.Length)
            {
                // Fewer than 4 bytes left cannot hold a segment length, so parsing stops there.
                if (array.Length - location < 4)
                {
                    return resultArr;
                }
                //升级文件长度
                length = array[location] + (array[location + 1] << 8) + (array[location + 2] << 16) + (array[location + 3] << 24);
                //不小于 32
                if (length < 32 || length > array.Length - location)
                {
                    // The segment length is a little-endian 32-bit value that includes the 32-byte
                    // header. Bytes 40 00 00 00 give 64, which means 32 payload bytes. A value
                    // below 32, a value running past the array end, or a top byte of 0x80 or more
                    // (which makes the int negative) ends parsing.
                    return resultArr;
                }
                //获取这一段的数据内容
                protocolBuff = new byte[length];
                // The segment is copied out whole so header fields can be read at fixed offsets.
                Array.Copy(array, location, protocolBuff, 0, length);
                //每段的数据内容                 
                realDatabuffer = new byte[protocolBuff.Length - 32];
                // The payload is the segment minus its 32-byte header. A segment of exactly 32
                // bytes gives an empty payload, which SendData later rejects as too short.
                Array.Copy(protocolBuff, 32, realDatabuffer, 0, realDatabuffer.Length);
                //变化距离
                location += length;

                // Header fields are little-endian: ScanboardAddr from bytes 6–9, SleepTime from
                // 14–15, Timeout from 16–17, and AfterTimeout from byte 18 plus the low 7 bits of
                // byte 19. For example, 0x10 and 0x81 give 0x10 + (0x01 << 8) = 272.
                var package = new PackageRequestV3()
                {
                    ScanboardAddr = (uint)(protocolBuff[6] + (protocolBuff[7] << 8) + (protocolBuff[8] << 16) + (protocolBuff[9] << 24)),
                    Length = realDatabuffer.Length,
                    DataThree = realDatabuffer,
                    SleepTime = protocolBuff[14] + (protocolBuff[15] << 8),
                    Timeout = protocolBuff[16] + (protocolBuff[17] << 8),
                    AfterTimeout = protocolBuff[18] + ((protocolBuff[19] & 0x7F) << 8),

                };

                // The high bit of byte 19 acts as an enable flag. When it is clear, AfterTimeout
                // is forced to 0, so byte 19 = 0x01 yields no delay even though its low bits are
                // set.
                if ((protocolBuff[19] & 0x80) != 0x80)
                {
                    package.AfterTimeout = 0;
                }

                // Packages are added in file order, and SendBinData sends them in that same order.
                resultArr.Add(package);

            }
            // Reached only when the segments end exactly at the array end.
            return resultArr;
        }
    }
}
