/*
 * Sends and reads parameter data for plug-in card controllers. Each public entry point logs the
 * request and checks the package type and payload. It then does one of two things: it hands the
 * call to the X-center or UServer accessor, when the selection comes from another source or
 * X-center is selected, or it talks to the controller itself. The shared state is held in the
 * SelectedEquipmentManager singleton: mode flags, the selected equipment list, the card id and the
 * broadcast flags. SendData can fall back to SendBinData. ReadData and SendData pass per-device
 * work to the private Read and Send, which build self-test card requests and then run the
 * package's configured waits.
 */
using Nova.SampleFrameWork.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SI.ControllerMode.Equipment;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerNetworkLayer;
using SI.ControllerNetworkLayer.XCenter;
using SI.ControllerMode.XxController;
using Newtonsoft.Json;
using Common.Log;
using ThirdGenProtocolLib.Common;
using System.Diagnostics;
using ProtocalLibComomon.Logic;

namespace ThirdGenProtocolLib
{
    /// <summary>
    /// 插卡式硬件设备连接服务类
    /// </summary>
    public class DataAccessorMutiCard : AbstractService<DataAccessorMutiCard>, IDataAccessor
    {
        /// <summary>
        /// 设备连接方式
        /// </summary>
        public EquipmentConnectionMode EquipmentMode
        {
            get
            {
                // The mode is read from the singleton on every access and never cached, so Send
                // and Read act on whatever mode is selected at the moment they run.
                return Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentConnectionMode;
            }
        }

        /// <summary>
        /// 下发二进制数据
        /// </summary>
        /// <param name="iPackage"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="listEquipment"></param>
        /// <param name="isBroadcast"></param>
        /// <returns></returns>
        public PackageResult SendBinData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            // Only a caption is logged here. The package content is not serialized, unlike in
            // ReadData and SendData.
            LogHelper.WriteLog(new MsgInfo { Caption = "参数下发【插卡式】", ErrLevel = ErrLevel.Info});
            // The target devices are logged before any check, so a request that is rejected later
            // still leaves a device entry.
            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);
            // Any package that is not a PackageRequestV3 skips all work and ends with
            // PACKEGR_DATA_NULL at the bottom of the method.
            if (iPackage is PackageRequestV3)
            {
                PackageRequestV3 package = (PackageRequestV3)iPackage;
                // A null or empty binary payload is rejected before any routing. This exit returns
                // without recording a result through DeviceLogHelper.
                if (package.DataThree == null || package.DataThree.Length <= 0)
                {
                    return PackageResult.PACKEGR_DATA_NULL;
                }
                // The elapsed time is written to package.SpendTime only on the direct controller
                // path. The forwarding returns below leave SpendTime untouched.
                Stopwatch singleSw = Stopwatch.StartNew();
                PackageResult nRet = PackageResult.OK;

                #region X中心/UServer转发
                // When the selection came from another source but no device was relayed, nothing
                // can be addressed, so the call reports OFF_LINE.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther == null)
                {
                    return PackageResult.OFF_LINE;
                }
                // For a relayed device, the caller's targets are replaced by that single device,
                // as a non-public, non-broadcast call. If neither the X-center nor the UServer
                // flag is set, execution falls through to the normal path below.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther != null)
                {
                    if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                    {
                        return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.SendBinData(iPackage, false, new List<AbstractEquipment> { Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther }, false);
                    }
                    else if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                    {
                        return Singleton.NormalSingleton<DataAccessorUServer>.Instance.SendBinData(iPackage, false, new List<AbstractEquipment> { Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther }, false);
                    }
                }
                #endregion

                // In X-center mode without a relayed device, the caller's arguments are passed to
                // the X-center accessor unchanged.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.SendBinData(iPackage, isPublicDevice, listEquipment, isBroadcast);
                }
                else
                {
                    // For a public device, the manager's selection list is the target set and
                    // listEquipment is ignored.
                    if (isPublicDevice)
                    {
                        #region 
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null
                            || Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count <= 0)
                        {
                            DeviceLogHelper.DeviceLog.LogResult(PackageResult.OFF_LINE);
                            return PackageResult.OFF_LINE;
                        }
                        List<ulong> idList = new List<ulong>();
                        // The Ids of every selected device are gathered. They all go in one
                        // cabinet call addressed to the IP address of the first selected entry.
                        Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.ForEach(c => idList.Add(c.Id));
                        // The payload is sent Base64-encoded. A false return from the controller
                        // is reported as TIMEOUT_ERROR, whatever the cause.
                        if (Singleton.NormalSingleton<XxControllerCabinetController>.Instance.MxPutCabinetRvCardBinAsync(Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0].IpAddress,
                            idList, Convert.ToBase64String(package.DataThree), true))
                        {
                            nRet = PackageResult.OK;
                        }
                        else
                        {
                            nRet = PackageResult.TIMEOUT_ERROR;
                        }
                        #endregion

                    }
                    else
                    {
                        // A targeted call with a null or empty equipment list has no device to
                        // address, so it reports OFF_LINE.
                        if (listEquipment == null || listEquipment.Count <= 0)
                        {
                            return PackageResult.OFF_LINE;
                        }
                        List<ulong> idList = new List<ulong>();
                        // As in the public branch, every listed Id travels in a single request
                        // sent to the first listed device's IP address.
                        listEquipment.ForEach(c => idList.Add(c.Id));
                        if (Singleton.NormalSingleton<XxControllerCabinetController>.Instance.MxPutCabinetRvCardBinAsync(listEquipment[0].IpAddress,
                            idList, Convert.ToBase64String(package.DataThree), true))
                        {
                            nRet = PackageResult.OK;
                        }
                        else
                        {
                            nRet = PackageResult.TIMEOUT_ERROR;
                        }
                    }
                    package.SpendTime = singleSw.ElapsedMilliseconds;
                    // The outcome of the direct send is recorded in the device log before it is
                    // returned.
                    DeviceLogHelper.DeviceLog.LogResult(nRet);
                    return nRet;
                }
            }
            // This point is reached only for packages that are not PackageRequestV3.
            DeviceLogHelper.DeviceLog.LogResult(PackageResult.PACKEGR_DATA_NULL);
            return PackageResult.PACKEGR_DATA_NULL;
        }

        /// <summary>
        /// 回读数据
        /// </summary>
        /// <param name="iPackage"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="Equipment"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30000)
        {
            // The whole request is serialized with Json.NET into the log entry, so its field
            // values appear in the log.
            LogHelper.WriteLog(new MsgInfo
            {

                Caption = "参数回读【插卡式】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });
            DeviceLogHelper.DeviceLog.LogDevice(isPublicDevice, Equipment);
            // Both request types are accepted. A plain V3 request is turned into a card request
            // below, so Read always receives a PackageRequestCardV3.
            if (iPackage is PackageRequestCardV3 || iPackage is PackageRequestV3)
            {
                PackageReadResult pRetRead = new PackageReadResult();
                // The cast to PackageRequestV3 runs for both accepted types. Its fields are only
                // used when a copy has to be built.
                PackageRequestV3 pRequestV3 = (PackageRequestV3)iPackage;
                PackageRequestCardV3 package = null;
                // A card request is used as-is. A plain V3 request is copied field by field into a
                // new card request, and its SubCardID is then set just below.
                if (iPackage is PackageRequestCardV3)
                {
                    package = (PackageRequestCardV3)iPackage;
                }
                else
                {
                    package = new PackageRequestCardV3 
                    { 
                        AfterTimeout = pRequestV3.AfterTimeout,
                        DataThree = pRequestV3.DataThree,
                        Length = pRequestV3.Length,
                        PortIndex = pRequestV3.PortIndex,
                        ScanboardAddr = pRequestV3.ScanboardAddr,
                        ScanBoardIndex = pRequestV3.ScanBoardIndex,
                        SleepTime = pRequestV3.SleepTime,
                        Timeout = pRequestV3.Timeout
                    };
                }
                // Here SubCardID is always overwritten, even on a card request the caller built.
                // It comes from the manager's CardId for public devices, or from the target's
                // cabinet output card for a targeted read.
                if (isPublicDevice)
                {
                    package.SubCardID = Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.CardId;
                }
                else
                {
                    // With no equipment, SubCardID keeps its current value. The targeted branch
                    // later returns OFF_LINE anyway.
                    if (Equipment != null)
                    {
                        package.SubCardID = (Equipment as MxControllerEquipment).CabinetInfo.OutputCardID;
                    }
                }
                // A read length of zero means nothing to fetch, so the call fails with
                // PACKEGR_DATA_NULL before any routing.
                if (package.Length == 0)
                {
                    pRetRead.State = PackageResult.PACKEGR_DATA_NULL;
                    return pRetRead;
                }

                #region X中心/UServer转发
                // This is the same relay check as in SendBinData: the selection came from another
                // source, but no device is available.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther == null)
                {
                    pRetRead.State = PackageResult.OFF_LINE;
                    return pRetRead;
                }
                // The relayed device becomes the sole target, and the caller's clientTimeout is
                // passed along.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther != null)
                {
                    if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                    {
                        return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.ReadData(package, false, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther, clientTimeout);
                    }
                    else if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                    {
                        return Singleton.NormalSingleton<DataAccessorUServer>.Instance.ReadData(package, false, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther, clientTimeout);
                    }
                }
                #endregion X中心/UServer转发

                // In X-center mode, the prepared card request goes to the X-center accessor with
                // the caller's arguments.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.ReadData(package, isPublicDevice, Equipment, clientTimeout);
                }
                else
                {
                    // A public read consults only the first selected device, even when several are
                    // selected.
                    if (isPublicDevice)
                    {
                        #region

                        // With no selected devices, the call reports OFF_LINE and makes no device
                        // call.
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null
                            || Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count <= 0)
                        {
                            pRetRead.State = PackageResult.OFF_LINE;
                            return pRetRead;
                        }
                        // The first selected device is read. Read also records the result in the
                        // device log.
                        pRetRead = Read(package, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0], clientTimeout);
 
                        #endregion
                    }
                    else
                    {
                        // A targeted read with no equipment reports OFF_LINE.
                        if (Equipment == null)
                        {
                            pRetRead.State = PackageResult.OFF_LINE;
                            return pRetRead;
                        }
                        pRetRead = Read(package, Equipment, clientTimeout);
                    }
                    // The result, including any data returned, is logged before it goes back to
                    // the caller.
                    DeviceLogHelper.DeviceLog.LogResult(pRetRead);
                    return pRetRead;
                }
            }
            // Reached only when the package is neither a PackageRequestCardV3 nor a
            // PackageRequestV3.
            DeviceLogHelper.DeviceLog.LogResult(PackageResult.PACKEGR_DATA_NULL);
            return new PackageReadResult { State = PackageResult.PACKEGR_DATA_NULL };


        }

        /// <summary>
        /// 下发数据
        /// </summary>
        /// <param name="iPackage"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="listEquipment"></param>
        /// <param name="isBroadcast"></param>
        /// <returns></returns>
        public PackageResult SendData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoard = false)
        {
            LogHelper.WriteLog(new MsgInfo
            {

                Caption = "参数下发【插卡式】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });

            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);

            // Unlike the other entry points, this one rejects unsupported package types up front,
            // before the try block.
            if (!(iPackage is PackageRequestCardV3 || iPackage is PackageRequestV3))
            {
                DeviceLogHelper.DeviceLog.LogResult(PackageResult.PACKEGR_DATA_NULL);
                return PackageResult.PACKEGR_DATA_NULL;
            }

            // Everything that follows runs inside the try block. Any exception, from the forwarded
            // accessors, the controller calls or the casts, is logged as an error and reported as
            // PACKEGR_DATA_NULL.
            try
            {

                PackageRequestV3 pRequestV3 = (PackageRequestV3)iPackage;
                // An empty payload is rejected without logging a result.
                if (pRequestV3.DataThree == null || pRequestV3.DataThree.Length <= 0)
                {
                    return PackageResult.PACKEGR_DATA_NULL;
                }
                Stopwatch sw = Stopwatch.StartNew();
                // In port mode, the request is converted to a binary package and handled entirely
                // by SendBinData, which applies its own forwarding rules. The time spent is still
                // recorded on the original request.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsPortMode)
                {
                    PackageResult prRet= SendBinData(pRequestV3.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                    pRequestV3.SpendTime = sw.ElapsedMilliseconds;
                    return prRet;
                }
                PackageRequestCardV3 package = null;
                // A caller-supplied card request keeps its own SubCardID. Only a request converted
                // from a plain V3 request gets one assigned below.
                if (iPackage is PackageRequestCardV3)
                {
                    package = (PackageRequestCardV3)iPackage;
                }
                else
                {
                    package = new PackageRequestCardV3
                    { 
                        AfterTimeout=pRequestV3.AfterTimeout,
                        DataThree=pRequestV3.DataThree,
                        Length=pRequestV3.Length,
                        PortIndex=pRequestV3.PortIndex,
                        ScanboardAddr=pRequestV3.ScanboardAddr,
                        ScanBoardIndex=pRequestV3.ScanBoardIndex,
                        SleepTime=pRequestV3.SleepTime,
                        Timeout=pRequestV3.Timeout
                    };
                    // The converted request takes the manager's CardId for public devices.
                    if (isPublicDevice)
                    {
                        package.SubCardID = Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.CardId;
                    }
                    else
                    {
                        // For targeted sends, the first listed device's cabinet output card id is
                        // used. With an empty list, SubCardID is left unset.
                        if (listEquipment != null && listEquipment.Count > 0)
                        {
                            package.SubCardID = (listEquipment?[0] as MxControllerEquipment).CabinetInfo.OutputCardID;
                        }
                    }
                }

                #region X中心/UServer转发
                // The selection came from another source but no relayed device exists, so the call
                // reports OFF_LINE.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther == null)
                {
                    return PackageResult.OFF_LINE;
                }
                // Forwarded sends use a fixed 30000 timeout and a false single-card flag, so the
                // caller's clientTimeout and isSingleCardBoard are not used on this path.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsFromOther && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther != null)
                {
                    if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                    {
                        return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.SendData(package, false, new List<AbstractEquipment> { Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther }, false, 30000, false);
                    }
                    else if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                    {
                        return Singleton.NormalSingleton<DataAccessorUServer>.Instance.SendData(package, false, new List<AbstractEquipment> { Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentFromOther }, false, 30000, false);
                    }
                }
                #endregion

                // In X-center mode, all of the caller's arguments, including timeout and
                // single-card flag, are passed to the X-center accessor.
                if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return Singleton.NormalSingleton<DataAccessorXCenter>.Instance.SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoard);
                }
                else
                {
                    // nRet starts as OK. The loop below overwrites it with each device's result.
                    PackageResult nRet = PackageResult.OK;
                    // For public devices, the manager's IsBroadcast flag decides the mode. The
                    // isBroadcast parameter is not consulted in this branch.
                    if (isPublicDevice)
                    {
                        #region
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null
                        || Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count <= 0)
                        {
                            DeviceLogHelper.DeviceLog.LogResult(PackageResult.OFF_LINE);
                            return PackageResult.OFF_LINE;
                        }
                        // A broadcast is sent once, through the first selected device, with the
                        // manager's single-card flag.
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsBroadcast)
                        {
                            PackageResult prRet= Send(package, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0],
                                                            true, clientTimeout, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsSingleCardBoardCast);
                            package.SpendTime = sw.ElapsedMilliseconds;
                            return prRet;
                        }
                        else
                        {
                            // Otherwise each selected device is written in list order, and the
                            // loop stops at the first result that is not OK. For example, with
                            // three devices where the second times out, the third is never sent
                            // and TIMEOUT_ERROR is returned.
                            for (int i = 0; i < Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList?.Count; i++)
                            {
                                // The broadcast flag passed here is the manager flag that was just
                                // found false. Send therefore builds a non-broadcast request.
                                nRet = Send(package, Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[i],
                                        Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsBroadcast, clientTimeout, 
                                        Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsSingleCardBoardCast);
                                if(nRet!=PackageResult.OK)
                                {
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // A targeted send with no equipment reports OFF_LINE.
                        if (listEquipment == null || listEquipment.Count <= 0)
                        {
                            return PackageResult.OFF_LINE;
                        }
                        // A targeted broadcast goes once, through the first listed device, with a
                        // fixed 30000 timeout and the caller's isSingleCardBoard flag.
                        if (isBroadcast)
                        {
                            PackageResult prRet = Send(package, listEquipment[0], isBroadcast, 30000, isSingleCardBoard);
                            package.SpendTime = sw.ElapsedMilliseconds;
                            return prRet;
                        }
                        else
                        {
                            // A targeted send that is not a broadcast is re-encoded as a binary
                            // package and goes through SendBinData. That means a single cabinet
                            // call carrying all listed Ids.
                            nRet = SendBinData(package.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                        }
                    }
                  
                    package.SpendTime = sw.ElapsedMilliseconds;
                    // The final result of the direct path is logged and returned, and SpendTime is
                    // set just before.
                    DeviceLogHelper.DeviceLog.LogResult(nRet);
                    return nRet;
                }
            }
            catch(Exception ex)
            {
                // The full exception text is logged under the same caption as the request.
                LogHelper.WriteLog(new MsgInfo
                {

                    Caption = "参数下发【插卡式】",
                    Content = ex.ToString(),
                    ErrLevel = ErrLevel.Error
                });
                // Exceptions are reported as PACKEGR_DATA_NULL, the same code used for bad
                // packages, so callers cannot tell the two apart.
                return PackageResult.PACKEGR_DATA_NULL;
            }
        }

        /// <summary>
        /// 以插卡式打包命令和设备基类为参数，向设备发送数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <param name="isBroadcast"></param>
        /// <returns></returns>
        private PackageResult Send(PackageRequestCardV3 package, AbstractEquipment equipment, bool isBroadcast = false, int clientTimeout = 30000,bool isSingleCardBoardcast = false)
        {
            // The result stays UNKNOWN unless the mode is ControllerConnectionModePro. The waits
            // below still run in that case.
            PackageResult nRet = PackageResult.UNKNOWN;
            switch (EquipmentMode)
            {
                case EquipmentConnectionMode.ControllerConnectionModePro:
                    {
                        // The write request carries the device's output id and index, the
                        // scan-board address, the raw data and the broadcast flag. It also carries
                        // the cabinet output card id as the sub-card.
                        SelfTestWriteRequestCard selfTestWriteRequestCard = new SelfTestWriteRequestCard(equipment.OutputId, equipment.Index,
                        package.ScanboardAddr, package.DataThree, 0, isBroadcast, (equipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                        // The non-short-circuit & gives the same result as && for these bools.
                        // Only a broadcast that is not single-card replaces the sub-card id with
                        // 255.
                        if(!isSingleCardBoardcast & isBroadcast)
                        {
                            selfTestWriteRequestCard.SubCardID = 255;
                        }
                        // The write is sent to the device's IP address with the caller's timeout.
                        // A false return is reported as TIMEOUT_ERROR.
                        if (Singleton.NormalSingleton<XxControllerSelfTestToolController>.Instance.WriteCardV1(equipment.IpAddress, selfTestWriteRequestCard, clientTimeout))
                        {
                            nRet = PackageResult.OK;
                        }
                        else
                        {
                            nRet = PackageResult.TIMEOUT_ERROR;
                        }
                    }
                    break;
                default:
                    break;
            }

            // SleepTime, in milliseconds, pauses the calling thread after the write, whatever the
            // write returned.
            if (package.SleepTime > 0)
            {
                Thread.Sleep(package.SleepTime);
            }
            // A positive Timeout triggers a scanner-state poll on this device. The first argument
            // is Timeout divided by 1000 in integer division, plus one, so a Timeout of 2500 gives
            // 3.
            if (package.Timeout > 0)
            {
                NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState((package.Timeout / 1000) + 1, 500, 1000, equipment);
            }
            // AfterTimeout is a further pause, taken after the polling step.
            if (package.AfterTimeout > 0)
            {
                Thread.Sleep(package.AfterTimeout);
            }
            // The write result is logged here. Callers that log it again produce a second entry.
            DeviceLogHelper.DeviceLog.LogResult(nRet);
            return nRet;
        }

        /// <summary>
        /// 以插卡式打包命令和设备基类为参数，从设备回读数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        private PackageReadResult Read(PackageRequestCardV3 package, AbstractEquipment equipment, int clientTimeout = 30000)
        {
            // This result is returned unchanged when the mode is not ControllerConnectionModePro.
            PackageReadResult retRead = new PackageReadResult();

            switch (EquipmentMode)
            {
                case EquipmentConnectionMode.ControllerConnectionModePro:
                    {
                        // The read request carries the requested Length where the write request
                        // carries data. Its sub-card id comes from the device's cabinet output
                        // card.
                        SelfTestReadRequestCard selfTestReadRequestCard = new SelfTestReadRequestCard(equipment.OutputId, equipment.Index,package.ScanboardAddr,
                        package.Length, 0, (equipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                        string strRet = string.Empty;
                        // The X-center flag is re-read at call time. It chooses between the
                        // X-center service and the direct self-test controller for the read.
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                        {
                            strRet = Singleton.NormalSingleton<XCenterService>.Instance.ReadData(equipment.IpAddress, selfTestReadRequestCard);
                        }
                        else
                        {
                            strRet = Singleton.NormalSingleton<XxControllerSelfTestToolController>.Instance.GetCardV1(equipment.IpAddress, selfTestReadRequestCard, clientTimeout);
                        }                  
                        // A null or empty reply is reported as TIMEOUT_ERROR with no data.
                        // Otherwise the reply is decoded from Base64, and an invalid string would
                        // make Convert throw a FormatException.
                        if (!string.IsNullOrEmpty(strRet))
                        {
                            retRead.State = PackageResult.OK;
                            retRead.Data = Convert.FromBase64String(strRet);

                        }
                        else
                        {
                            retRead.State = PackageResult.TIMEOUT_ERROR;
                            retRead.Data = null;
                        }
                    }
                    break;
                default:
                    break;
            }
            // The same post-operation waits as in Send apply after a read: sleep, scanner polling,
            // then the after-timeout pause.
            if (package.SleepTime > 0)
            {
                Thread.Sleep(package.SleepTime);
            }
            if (package.Timeout > 0)
            {
                // As in Send, a Timeout of 2500 ms gives 2500 / 1000 + 1 = 3 as the polling count
                // argument.
                NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState((package.Timeout / 1000) + 1, 500, 1000, equipment);
            }
            if (package.AfterTimeout > 0)
            {
                Thread.Sleep(package.AfterTimeout);
            }
            // The read result, including any data, is logged before it is returned.
            DeviceLogHelper.DeviceLog.LogResult(retRead);
            return retRead;
        }
        /// <summary>
        /// 下发数据_X中心V1.03新版接口
        /// </summary>
        /// <param name="package"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="listEquipment"></param>
        /// <param name="isBroadcast"></param>
        /// <param name="clientTimeout"></param>
        /// <param name="isSingleCardBoardcast"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public PackageResult SendDataNew(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false, byte deviceType = 1)
        {
            // deviceType is not used: the call is passed straight to SendData with the remaining
            // arguments.
            return SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardcast);
        }
    }
}
