using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Перечисление устройств, открытие и закрытие связи
    /// </summary>
    public interface IConnectable
    {
        bool Open();
        bool Close(bool ShutDown);
        bool List(ref List<DeviceDescription> Descriptions);
    }

    /// <summary>
    /// Управление питанием устройства
    /// </summary>
    public interface IPowerable
    {
        bool PowerOn();
        bool PowerOff();
        /// <summary>
        /// Called by the power-up timer once acquisition has started.
        /// </summary>
        bool PowerUp();
    }

    /// <summary>
    /// Распознавание устройства
    /// </summary>
    public interface IDiscriminable
    {
        bool Identify(DeviceDescription Description, bool Detailed);
    }

    /// <summary>
    /// Поточный ввод данных: Setup and Start begin acquisition, Scan reports the ready ticks, Grab
    /// takes them (0 takes all) and Transform converts them into DataBuffer.DataOut.
    /// </summary>
    public interface IConveyor
    {
        bool Setup();
        bool Start();
        bool Stop();
        bool Scan();
        bool Grab(int TicksToGrab);
        bool Transform();
        bool UpdateServiceData();
    }

    /// <summary>
    /// Обмен блоками памяти с устройством
    /// </summary>
    public interface ITransmitter
    {
        bool Init();
        bool Send(byte[] buffer, int Count, int Index);
        bool Receive(ref byte[] buffer, int Count, int Index);
    }

    /// <summary>
    /// Воспроизведение записанных звуков
    /// </summary>
    public interface IPlayer
    {
        bool Select(int Index);
        bool Play();
        bool SetVolume(int VolumeLeft, int VolumeRight);
    }

    /// <summary>
    /// Ссылка на описание устройства
    /// </summary>
    public interface IDeviceDescriptionLink
    {
    }
}
