/*
 * Reads and writes device data through the UServerService singleton. Reads send a
 * SelfTestReadUServer request and decode the base64 reply. SendData either sends a binary frame
 * through SendBinData (port mode) or sends SelfTestWriteUServer writes. After a non-port-mode
 * write it sleeps for SleepTime, polls the scanner state when Timeout is set, and sleeps for
 * AfterTimeout. In each method the target equipment comes from SelectedEquipmentManager's
 * selection when isPublicDevice is true, and from the caller's argument otherwise. The first
 * device in that set supplies the IP address and cabinet information.
 */
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using System;
using System.Collections.Generic;
using ProtocalLibComomon;
using ProtocalLibComomon.Logic;
using Singleton;
using SI.ControllerNetworkLayer;
using ThirdGenProtocolLib.Common;
using System.Diagnostics;
using System.Threading;
using DeviceLogHelper;

namespace ThirdGenProtocolLib
{
    public class DataAccessorUServer : AbstractService<DataAccessorUServer>, IDataAccessor
    {
        #region Implement of IDataAccessor

        /// <summary>
        /// 从指定的设备中读出数据
        /// </summary>
        /// <returns>
        /// 读出结果及数据
        /// </returns>
        /// <param name="package">包含读出数据大小的输出包</param>
        /// <param name="isPublicDevice">公共的设备</param>
        public PackageReadResult ReadData(IPackage package, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30 * 1000)
        {
            // A package of any other type skips all of this and gets ParamError at the end of the
            // method.
            if (package is PackageRequestV3)
            {
                var result = new PackageReadResult();
                var tmpPackage = package as PackageRequestV3;

                // Length is the number of bytes to read, and zero is rejected before any device is
                // looked up.
                if (tmpPackage.Length == 0)
                {
                    result.State = PackageResult.ParamError;
                    DeviceLog.LogResult(result);
                    return result;
                }

                AbstractEquipment selectEquipment = null;
                if (isPublicDevice)
                {
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null || NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                    {
                        result.State = PackageResult.NoDevice;
                        DeviceLog.LogResult(result);
                        return result;
                    }
                    // Only the first selected device is read, even when several are selected.
                    selectEquipment = NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0];
                }
                else
                {
                    if (Equipment == null)
                    {
                        result.State = PackageResult.NoDevice;
                        DeviceLog.LogResult(result);
                        return result;
                    }
                    selectEquipment = Equipment;
                }

                // The cast throws InvalidCastException if the equipment is not an
                // MxControllerEquipment.
                var task = new SelfTestReadUServer(selectEquipment.OutputId, selectEquipment.Index,
                    (int)tmpPackage.ScanboardAddr,
                    ((MxControllerEquipment)selectEquipment).CabinetInfo.OutputCardID,
                    tmpPackage.Length);

                var taskResult = NormalSingleton<UServerService>.Instance.GetData(
                    selectEquipment.IpAddress,
                    task);
                // A null or empty reply counts as a channel error. A non-empty reply must be valid
                // base64, or Convert.FromBase64String throws FormatException.
                if (!string.IsNullOrEmpty(taskResult))
                {
                    result.State = PackageResult.Success;
                    result.Data = Convert.FromBase64String(taskResult);
                }
                else
                {
                    result.State = PackageResult.NetChannelError;
                    result.Data = null;
                }

                return result;
            }

            // A separate instance with the same state is logged and then returned.
            DeviceLog.LogResult(new PackageReadResult() { State = PackageResult.ParamError });
            return new PackageReadResult()
            {
                State = PackageResult.ParamError,
            };
        }

        /// <summary>
        /// 向指定的设备中写入数据
        /// </summary>
        /// <returns>
        /// 是否写入成功
        /// </returns>
        /// <param name="package">需要写入的数据包</param>
        /// <param name="isPublicDevice">公共的设备</param>
        /// <param name="isBroadcast">是否广播</param>
        public PackageResult SendBinData(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            // The package must be a PackageRequestV3 whose DataThree already holds a complete
            // frame, as ToBinPackage produces in SendData.
            var tmpPackage = package as PackageRequestV3;

            if (tmpPackage.DataThree == null || tmpPackage.DataThree.Length == 0)
            {
                DeviceLog.LogResult(PackageResult.ParamError);
                return PackageResult.ParamError;
            }


            PackageResult result;

            bool taskResult = false;
            
            if (isPublicDevice)
            {
                if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null ||
                    NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoDevice);
                    return PackageResult.NoDevice;
                }

                // The ids of every selected device go into the one request, which is sent to the
                // IP of the first device only.
                List<UInt64> idList = new List<ulong>();
                NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.ForEach(c => idList.Add(c.Id));

                taskResult =
                    NormalSingleton<UServerService>.Instance.MxPutBinAsyncUServer(
                    NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0].IpAddress, idList,
                    Convert.ToBase64String(tmpPackage.DataThree), true);
                // The raw boolean is logged before it is mapped to Success or NetChannelError.
                DeviceLog.LogResult(taskResult);
                if (taskResult)
                {
                    result = PackageResult.Success;
                }
                else
                {
                    result = PackageResult.NetChannelError;
                }
            }
            else
            {
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoDevice);
                    return PackageResult.NoDevice;
                }

                List<ulong> idList = new List<ulong>();
                listEquipment.ForEach(c => idList.Add(c.Id));

                taskResult =
                    NormalSingleton<UServerService>.Instance.MxPutBinAsyncUServer(listEquipment[0].IpAddress, idList,
                    Convert.ToBase64String(tmpPackage.DataThree), true);
                DeviceLog.LogResult(taskResult);
                if (taskResult)
                {
                    result = PackageResult.Success;
                }
                else
                {
                    result = PackageResult.NetChannelError;
                }
            }

            return result;
        }

        public PackageResult SendData(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false)
        {
            var tmpPackage = package as PackageRequestV3;
            // The stopwatch times the whole call, including the sleeps and the polling, and the
            // elapsed time goes into SpendTime.
            Stopwatch sp = Stopwatch.StartNew();


            // In port mode, ToBinPackage replaces the caller's DataThree with the framed bytes.
            // This branch then returns at once, so the sleeps and polling below do not run; the
            // timing values travel inside the frame's record header instead.
            if (NormalSingleton<SelectedEquipmentManager>.Instance.IsPortMode)
            {
                var binResult = SendBinData(tmpPackage.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                tmpPackage.SpendTime = sp.ElapsedMilliseconds;
                return binResult;
            }



            // Both branches below either return NoDevice or overwrite this value, so UnknowError
            // is never returned.
            PackageResult result = PackageResult.UnknowError;
            AbstractEquipment equip = null;

            if (isPublicDevice)
            {
                if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null ||
                    NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoDevice);
                    return PackageResult.NoDevice;
                }

                equip = NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0];

                // For selected devices the broadcast choice comes from the manager's IsBroadcast,
                // not from the isBroadcast argument. A broadcast sends one write, flagged true, to
                // the first device only.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsBroadcast)
                {
                    var task = new SelfTestWriteUServer(equip.OutputId, equip.Index,
                        tmpPackage.ScanboardAddr,
                        tmpPackage.DataThree, true,
                        ((MxControllerEquipment)equip).CabinetInfo.OutputCardID);
                    result = NormalSingleton<UServerService>.Instance.WriteData(equip.IpAddress, task, clientTimeout)
                        ? PackageResult.Success
                        : PackageResult.NetChannelError;
                }
                else
                {
                    // Without broadcast, the private overload writes to each selected device in
                    // turn and stops at the first failure.
                    result = SendData(NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList, tmpPackage, clientTimeout) ? PackageResult.Success : PackageResult.NetChannelError;
                }
            }
            else
            {
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoDevice);
                    return PackageResult.NoDevice;
                }

                equip = listEquipment[0];
                // Here the isBroadcast argument decides instead: true sends one flagged write to
                // listEquipment[0], and false writes to every device in the list.
                if (isBroadcast)
                {
                    var task = new SelfTestWriteUServer(equip.OutputId, equip.Index,
                        tmpPackage.ScanboardAddr,
                        tmpPackage.DataThree, true,
                        ((MxControllerEquipment)equip).CabinetInfo.OutputCardID);
                    result = NormalSingleton<UServerService>.Instance.WriteData(equip.IpAddress, task, clientTimeout) ? PackageResult.Success : PackageResult.NetChannelError;
                }
                else
                {
                    result = SendData(listEquipment, tmpPackage, clientTimeout) ? PackageResult.Success : PackageResult.NetChannelError;
                }
            }

            // These waits run whether or not the write succeeded, in this order: SleepTime, then
            // polling, then AfterTimeout.
            if (tmpPackage.SleepTime > 0)
            {
                Thread.Sleep(tmpPackage.SleepTime);
            }

            if (tmpPackage.Timeout > 0)
            {
                // Timeout becomes a count in steps of 100 plus one, so Timeout 2500 gives 26. The
                // polling result is discarded, so it never changes the returned result.
                Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(
                    tmpPackage.Timeout / 100 + 1, 100, 100, equip);
            }

            if (tmpPackage.AfterTimeout > 0)
            {
                Thread.Sleep(tmpPackage.AfterTimeout);
            }

            tmpPackage.SpendTime = sp.ElapsedMilliseconds;
            return result;
        }


        /// <summary>
        /// 向指定设备发送数据
        /// </summary>
        /// <returns>是否成功</returns>
        /// <param name="package">要写入的包体</param>
        /// <param name="isPublicDevice">是否公共的设备</param>
        /// <param name="isBroadcast">是否广播</param>
        public PackageResult SendDataNew(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false, byte deviceType = 1)
        {
            // The deviceType argument is not passed on; every other argument goes straight to
            // SendData.
            return SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardcast);
        }


        /// <summary>
        /// 发送数据
        /// </summary>
        /// <returns>是否写入成功</returns>
        /// <param name="equips">输出卡</param>
        /// <param name="pkg">包</param>
        /// <param name="clientTimeout">超时时间</param>
        bool SendData(List<AbstractEquipment> equips, PackageRequestV3 pkg, int clientTimeout = 0)
        {
            AbstractEquipment equip;
            // The writes are sequential and not flagged as broadcast. The first failure returns
            // false and leaves the remaining devices unwritten, and an empty list returns true.
            for (int i = 0; i < equips.Count; i++)
            {
                equip = equips[i];
                var task = new SelfTestWriteUServer(equip.OutputId, equip.Index,
                    pkg.ScanboardAddr,
                    pkg.DataThree, false,
                    ((MxControllerEquipment)equip).CabinetInfo.OutputCardID);
                if (!NormalSingleton<UServerService>.Instance.WriteData(equip.IpAddress, task, clientTimeout))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
