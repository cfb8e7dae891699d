using System;
using System.Collections.Generic;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Устройство ввода данных: перечисление, запуск, опрос и захват данных через протокол
    /// IConveyor. A started device links its calibration to the emitters and filters the grabbed
    /// data with it.
    /// </summary>
    public class DeviceInput : DeviceBase
    {
        /// <summary>
        /// Калибровка подготовлена при запуске
        /// </summary>
        private bool calibrationConfigured = false;
        private ImpedanceModelBase impedanceModel = null;

        public DeviceInput()
        {
        }

        /// <summary>
        /// Получить версию и выпуск HAL
        /// </summary>
        public new void GetHALVersion(ref int version, ref int release)
        {
            DeviceBase.GetHALVersion(ref version, ref release);
        }

        /// <summary>
        /// Перечисление устройств ввода ЭЭГ данного класса протокола
        /// </summary>
        /// <param name="ProtocolClass">Описатель протокола устройства</param>
        /// <param name="Descriptions">Список найденных устройств</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Enumerate(ProtocolClassID ProtocolClass, ref List<DeviceDescription> Descriptions)
        {
            return Enumerate(VendorID.Ralvidor, HardwareClassID.EEG, ProtocolClass, ref Descriptions);
        }

        /// <summary>
        /// Запуск ввода: настройка протокола, связь калибровки с эмиттерами, старт
        /// </summary>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Start()
        {
            DeviceDescription Description = ActiveDeviceDescription;
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, Description);
            }
            if ((Protocol is IPowerable) && !powered)
            {
                return SetError(HALErrorCode.NotPowered, Description);
            }
            IConveyor conveyor = Protocol as IConveyor;
            // only a multichannel resource has the data buffer that the conveyor fills
            if (conveyor == null || !(Description.Resource is Resource_MultiChannel))
            {
                return SetError(HALErrorCode.StartFail, Description);
            }
            if (started)
            {
                return true;
            }
            if (!conveyor.Setup())
            {
                return SetError(HALErrorCode.SetupFail, Description);
            }

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
            calibrationConfigured = false;
            impedanceModel = null;
            if (Description.Calibration != null && Resource != null)
            {
                Description.Calibration.Resource = Resource;
                Description.Calibration.LinkEmitters();
                Description.Calibration.Configure();
                calibrationConfigured = true;
            }

            if (!conveyor.Start())
            {
                return SetError(HALErrorCode.StartFail, Description);
            }
            started = true;
            return true;
        }

        /// <summary>
        /// Останов ввода
        /// </summary>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Stop()
        {
            if (!started)
            {
                return false;
            }
            started = false;
            calibrationConfigured = false;
            IConveyor conveyor = Protocol as IConveyor;
            return conveyor == null || conveyor.Stop();
        }

        /// <summary>
        /// Опрос готовых данных; DataBuffer.TicksReady holds their count
        /// </summary>
        /// <returns>Есть данные для захвата</returns>
        public bool Scan()
        {
            IConveyor conveyor = Protocol as IConveyor;
            if (!started || conveyor == null)
            {
                return false;
            }
            bool ready = conveyor.Scan();
            UpdateTime(UpdateTimeMode.Scan);
            return ready;
        }

        /// <summary>
        /// Захват всех готовых данных в DataBuffer.DataOut
        /// </summary>
        /// <returns>Данные захвачены</returns>
        public bool Grab()
        {
            IConveyor conveyor = Protocol as IConveyor;
            if (!started || conveyor == null || !conveyor.Grab(0))
            {
                return false;
            }
            if (calibrationConfigured)
            {
                ActiveDeviceDescription.Calibration.ApplyDegradeFilter();
            }
            UpdateTime(UpdateTimeMode.Grab);
            return true;
        }

        /// <summary>
        /// Импеданс по значению сигнала, by the impedance model of the device version
        /// </summary>
        public double ValueToImpedance(float Value)
        {
            if (impedanceModel == null)
            {
                Resource_MultiChannel Resource = ActiveDeviceDescription == null ? null : ActiveDeviceDescription.Resource as Resource_MultiChannel;
                if (Resource == null)
                    return 0;
                impedanceModel = Resource.GetImpedanceCalculationModel();
            }
            return impedanceModel.ValueToImpedance(UID.None, Value);
        }
    }
}
