/*
 * Picks, reuses and releases the low-level core object that carries a device connection, choosing
 * its type from the description's protocol class. The constructor fixes a maintain mode once. Open
 * then either takes a matching core from CoreStock (Multi and CoreStockDetect) or creates and
 * connects a new one each time (Single), and keeps the result in the Core field that Close later
 * releases. List enumerates devices through the current core, or through a temporary core it
 * destroys afterwards. Failures are turned from core error codes into HALError codes before false
 * is returned.
 */
using System.Collections.Generic;

using Ralvidor.Essentials;
using Ralvidor.Hardware.Protocol.Nonin;
using Ralvidor.Hardware.Protocol.Smart;

namespace Ralvidor.Hardware.Protocol
{
    class Protocol_Cored_Base : Protocol_Base, IConnectable
    {
        /// <summary>
        /// The new modifier hides the base field, so LogTime reads this flag and setting the base
        /// class's DebugMode does not turn on logging here.
        /// </summary>
        public new static bool DebugMode = false;
        public static bool DebugCoreMode = false;

        protected CoreMaintainMode MaintainMode;

        /// <summary>
        /// Number of Connect attempts in the pooled branch of Open; with 1 the loop runs once, and
        /// the Single branch always tries once.
        /// </summary>
        private int ConnectionTryCount = 1;
        protected CoreBase Core = null;

        #region Protocol

        protected CoreMaintainMode GetCoreMaintainMode()
        {

            ProtocolClassID PC = Description.ProtocolClass;

            // Every class not listed falls through to Single, including SmartUsb and
            // LLVCP_BluetoothL (only its _V2 variant is Multi).
            if (
                PC == ProtocolClassID.LLVCP_Bluetooth
                ||
                PC == ProtocolClassID.LLTcpIP
                 || PC == ProtocolClassID.SmartBluetoothL
                 || PC == ProtocolClassID.NoninBtDongle
                 || PC == ProtocolClassID.LLVCP_BluetoothL_V2
                )
            {
                return CoreMaintainMode.Multi;
            }

            if (
                PC == ProtocolClassID.LLSilabsUsb
                 || PC == ProtocolClassID.LLBt122
                )

            {

                return CoreMaintainMode.CoreStockDetect;
            }
            
            return CoreMaintainMode.Single;
        }

        public Protocol_Cored_Base(DeviceDescription Description) : base(Description)
        {
            // MaintainMode is set before ValidateVendor_ runs, so an override can read it.
            MaintainMode = GetCoreMaintainMode();

            if (Description.Resource is Resource_MultiChannel)
                ValidateVendor_(Description);

            Description.ParamStatus = null;
        }
        #endregion

        #region IConnectable

        protected CoreBase CreateNewCore(DeviceDescription Description)
        {
            CoreBase _Core = null;

            // LLSerial, NULL and any unlisted class leave _Core null, and Create is then skipped,
            // so callers must handle a null return.
            switch (Description.ProtocolClass)
            {
                case ProtocolClassID.SmartUsb:
                    // A nonzero BaudRate passes true; zero passes false.
                    _Core = new SmartCoreFTDI(Description.BaudRate != 0);
                    break;
                case ProtocolClassID.LLSerial:
                    break;
                case ProtocolClassID.LLVCP_Bluetooth:
                    _Core = new SmartCoreLowLevelBluetooth();
                    break;
                case ProtocolClassID.LLVCP_BluetoothL:
                    _Core = new SmartCoreBluetooth();
                    break;
                case ProtocolClassID.LLSilabsUsb:
                    _Core = new SmartCoreLowLevelSilabs();
                    break;
                case ProtocolClassID.NoninBtDongle:
                    _Core = new NoninCoreLowLevelBluetooth();
                    break;
                case ProtocolClassID.LLBt122:
                    _Core = new SmartCoreLowLevelBT122();
                    break;
                case ProtocolClassID.LLTcpIP:
                    _Core = new SmartCoreLowLevelLAN();
                    break;

                case ProtocolClassID.LLVCP_Vcom:
                    _Core = new SmartCoreLowLevelVCOM();
                    break;
                case ProtocolClassID.SmartBluetoothL:
                    _Core = new SmartCoreBLE();
                    break;

            }

            if (_Core != null)
                _Core.Create(Description);



            return _Core;
        }

        protected virtual bool CheckCore(CoreBase _Core, bool Existing) { return true; }

        public bool List(ref List<DeviceDescription> Descriptions)
        {

            // Marks a core created only for this call, so it is destroyed after its error code has
            // been read.
            bool NeedDestroy = false;


            CoreBase _Core = Core;

            // With no Description the class stays NULL, CreateNewCore returns null, and List
            // returns false without setting a HALError code.
            ProtocolClassID DescClass = ProtocolClassID.NULL;
            if (Description != null)
                DescClass = Description.ProtocolClass;

            if (_Core == null)
            {
                DeviceDescription DevDesc = new DeviceDescription(HardwareClassID.Unknown, DescClass);
                _Core = CreateNewCore(DevDesc);
                NeedDestroy = true;
            }

            if (_Core != null)
            {
                // Descriptions is passed by ref, so Clear empties the caller's existing list
                // object before the variable is pointed at the enumeration result; dongle classes
                // keep their old list object intact.
                if (!DescClass.IsDongle())
                    Descriptions.Clear();
                Descriptions = _Core.Enumerate();

            }

            if (_Core != null)
            {
                if (_Core.ErrorCode != CoreErrorCode.OK)
                {
                    if (_Core.ErrorCode == CoreErrorCode.EnumerateFailServiceFail)
                        HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                    else if (_Core.ErrorCode == CoreErrorCode.EnumerateNoDevices)
                        HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                    else
                        HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail);
                }

                // Read before Destroy so the result reflects the enumeration, not the teardown.
                bool Return = _Core.ErrorCode == CoreErrorCode.OK;

                if (NeedDestroy)
                    _Core.Destroy(false);

                return Return;
            }

            return false;
        }

        /// <summary>
        /// The default resets the rate to Unknown, so in this class the LLSilabsUsb rate check in
        /// Open only applies if an override leaves a known rate.
        /// </summary>
        protected virtual void CheckConnectionDataRate(DeviceDescription DevDesc)
        {

            if (DevDesc != null)
                DevDesc.DataRate = LowLevelConnectionDataRate.Unknown;
        }
        public virtual bool Open()
        {
            if (Description == null)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);

                return false;
            }

            bool Flag = false;

            CheckConnectionDataRate(Description);

            CoreBase _Core = null;

            if (MaintainMode != CoreMaintainMode.Single)
            {
                // Pooled path: look for a stocked core that matches this description before
                // creating one.
                _Core = CoreStock.GetCore(Description);

                if (_Core != null)
                {
                    if (Description.ProtocolClass == ProtocolClassID.LLSilabsUsb)
                    {
                        LowLevelConnectionDataRate _DataRate = _Core.Description.DataRate;
                        // A stocked core is dropped only when both rates are known and differ; for
                        // example, a requested rate that differs from the core's rate removes the
                        // core from the stock, and a new core is built.
                        if (Description.DataRate != LowLevelConnectionDataRate.Unknown)
                        {
                            bool F = false;
                            if (Description.DataRate == _DataRate)
                                F = true;

                            if (!F)
                            {
                                CoreStock.Remove(Description, true);
                                _Core = null;
                            }
                        }
                    }
                }

                if (_Core != null)
                {
                    // Lets a subclass reject a reused core; a rejected core is removed from the
                    // stock just like a rate mismatch.
                    if (!CheckCore(_Core, true))
                    {
                        CoreStock.Remove(Description, true);
                        _Core = null;
                    }
                }


                if (_Core == null)
                {
                    Flag = false;

                    // When the stock treats this mode as single, every pooled core is killed
                    // before the new one is created.
                    if (CoreStock.IsSingleMaintainMode(MaintainMode))
                    {
                        CoreStock.KillAll();
                    }

                    _Core = CreateNewCore(Description);

                    if (_Core != null)
                    {
                        for (int i = 0; i < ConnectionTryCount; i++)
                        {
                            Flag = _Core.Connect();



                            if (Flag)
                            {
                                // The result of CheckCore is ignored for a new core that has
                                // connected.
                                CheckCore(_Core, false);

                                break;
                            }


                            // A service failure ends the loop at once instead of using the
                            // remaining attempts.
                            if (_Core.ErrorCode == CoreErrorCode.EnumerateFailServiceFail)
                                break;
                        }
                    }
                }
                else
                {
                    Flag = true;
                }

                if (Flag)
                {
                    // Adapter serial, LL_ID and data rate are copied back only when the stock
                    // accepts the core, but Core is assigned either way.
                    if (CoreStock.Update(_Core, true))
                    {
                        Description.AdapterSerialNumber = _Core.Description.AdapterSerialNumber;

                        SmartCoreLowLevelBase _ST = _Core as SmartCoreLowLevelBase;

                        if (_ST != null)
                        {
                            Description.LL_ID = _ST.ID;

                            Description.DataRate = _Core.Description.DataRate;
                        }

                    }
                    Core = _Core;
                }
                else
                {
                    // A failed new core is destroyed here; a reused core never reaches this branch
                    // because Flag is true for it.
                    if (_Core != null)
                        _Core.Destroy(false);
                    Core = null;
                }
            }
            else
            {
                // Single mode: no stock, one Connect attempt and no CheckCore; the core is owned
                // by this object alone.
                _Core = CreateNewCore(Description);

                if (_Core != null)
                {
                    Flag = _Core.Connect();

                    if (Flag)
                    {
                        Core = _Core;
                    }
                    else
                    {
                        _Core.Destroy(false);
                        Core = null;
                    }
                }
            }

            // EnumerateFailServiceFail maps to EnumerateFail here but to AdapterFail in List.
            if (!Flag && _Core != null)
            {
                switch (_Core.ErrorCode)
                {
                    case CoreErrorCode.ConnectDeviceNotFound:
                    case CoreErrorCode.OpenBySerialNumberFail:
                    case CoreErrorCode.OpenByAddressFail:
                    case CoreErrorCode.OpenByDescFail:
                    case CoreErrorCode.OpenTargetParseFail:
                    case CoreErrorCode.OpenConnectFail:
                        HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
                        break;
                    case CoreErrorCode.EnumerateFailServiceFail:
                        HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail);
                        break;
                    case CoreErrorCode.AdapterFail:
                        HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                        break;
                    case CoreErrorCode.OpenParametersFail:
                        HALError.AssignCoreCode(HALCoreErrorCode.ParametersFail);
                        break;
                    default:
                        HALError.AssignCoreCode(HALCoreErrorCode.Open_UnknownFail);
                        break;

                }
            }


            return Flag;
        }

        public virtual bool Close(bool ShutDownEnabled)
        {
            bool Flag = true;

            // Pooled cores are not disconnected here; removal from the stock (with the shutdown
            // flag passed through) releases them, and Flag stays true.
            if (MaintainMode != CoreMaintainMode.Single)
            {
                bool B = ShutDownEnabled;
                if (Core != null)
                    CoreStock.Remove(Core.Description, B);

            }
            else
            {
                if (Core != null)
                {
                    Flag = Core.Disconnect();

                    // Destroy runs even when Disconnect fails, so the core is released whether or
                    // not the close succeeded.
                    Core.Destroy(false);

                    if (!Flag)
                    {

                        CoreErrorCode ER = Core.ErrorCode;
                        HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
                    }
                }

            }


            return Flag;
        }

        /// <summary>
        /// Hook that the constructor calls only for multichannel resources; the default does
        /// nothing.
        /// </summary>
        protected virtual void ValidateVendor_(DeviceDescription Description) { }
        #endregion

        /// <summary>
        /// In debug mode, writes the line to the console stamped with the time of day.
        /// </summary>
        protected void LogTime(string Text)
        {
            // TrimEnd drops trailing CR/LF so WriteLine does not add blank lines.
            if (DebugMode)
                System.Console.WriteLine(System.DateTime.Now.ToString("HH:mm:ss.fff") + " " + Text.TrimEnd('\r', '\n'));
        }
    }
}
