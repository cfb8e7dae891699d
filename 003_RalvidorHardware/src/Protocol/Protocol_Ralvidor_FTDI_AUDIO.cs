using System;
using FTD2XX_NET;
namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Протокол ввода-вывода для аудиоустройства
	/// </summary>
	/// <remarks> Протокол устройства определён на основе класса <see cref="Protocol_Ralvidor_FTDI_Base"/> и реализует
	/// интерфейсы <see cref="IDiscriminable"/>, <see cref="IPlayer"/> и <see cref="ITransmitter"/></remarks>
	internal class Protocol_Ralvidor_FTDI_AUDIO : Protocol_Ralvidor_FTDI_Base, IDiscriminable, IPlayer, ITransmitter
	{
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="Description">Описание устройства</param>
		public Protocol_Ralvidor_FTDI_AUDIO(DeviceDescription Description)
			: base(Description)
		{
			Description.Resource.Vendor = CommonData.VendorID.Dummy;
		}
		/// <summary>
		/// Метод идентификации
		/// </summary>
		/// <param name="Description">Описание устройства</param>
		/// <param name="Detailed">При значении true получение серийного номера устройства</param>
		/// <returns>Результат идентификации</returns>
		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
			if (Detailed)
			{
				string SerialNumber;
				ftdi.GetSerialNumber(out SerialNumber);
				Description.Resource.SetSerialNumber(SerialNumber);
			}
			BytesToSend = 1;
			SendBuffer[0] = 0x3;
			BytesToReceive = 3;
			CheckBuffer[0] = 0x3;
			CheckBuffer[1] = 0xFF;
			CheckBuffer[2] = 0xFF;
			bool result = false;
			if (SendData(true, true))
			{
				byte a1 = ReceiveBuffer[1];
				byte a0 = ReceiveBuffer[2];
				short Version = 0x00;
				// The version is built big-endian from bytes 1 and 2 of the three-byte reply to
				// command 0x03.
				Version = (short)((a1 << 0x08) | a0);
				Description.Resource.Version = Version;
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Метод выбора воспроизводящего канала
		/// </summary>
		/// <param name="Index">Номер выбираемоого канала</param>
		/// <remarks>Может быть выбран только 0 - нулевой канал</remarks>
		/// <returns>Результат выбора</returns>
		public bool Select(int Index)
		{
			// Only channel 0 is supported, so the argument is ignored.
			Index = 0;
			BytesToSend = 1;
			SendBuffer[0] = 0x04;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x04;
			if (!SendData(true, true))
			{
				return false;
			}
			BytesToSend = 1;
			SendBuffer[0] = 0x80;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x06;
			// A failed second step still reports success.
			if (!SendData(true, true))
			{
				return true;
			}
			System.Threading.Thread.Sleep(0x0A);
			return true;
		}
		/// <summary> Устанвка текущей громкости сигнала
		/// </summary>
		/// <param name="VolumeLeft">Громкость левого канала</param>
		/// <param name="VolumeRight">Громкость правого канала</param>
		/// <returns>Результат установки</returns>
		public bool SetVolume(int VolumeLeft, int VolumeRight)
		{
			BytesToSend = 1;
			SendBuffer[0] = 0x05;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x05;
			bool SendResult = SendData(true, true);
			if (!SendResult)
			{
				return false;
			}
			System.Threading.Thread.Sleep(0x1);
			BytesToSend = 3;
			// Volumes are scaled down by 1024 to one byte per channel, so 0x3FC00 maps to 0xFF.
			SendBuffer[0] = (byte)((VolumeLeft >> 0x0A) & 0xFF);
			SendBuffer[1] = (byte)((VolumeRight >> 0x0A) & 0xFF);
			SendBuffer[2] = 0x0;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x06;
			SendResult = SendData(true, true);
			if (!SendResult)
			{
				return false;
			}
			return SendResult;
		}
		/// <summary>
		/// Метод начала воспроизведения
		/// </summary>
		/// <returns>Результат выполнения</returns>
		public bool Play()
		{
			BytesToSend = 1;
			SendBuffer[0] = 0x02;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x02;
			bool Result = false;
			if (SendData(true, true))
			{
				// In synchronous mode the method also waits for the 0x06 completion byte.
				if ((Description.Resource as Resource_Audio).PlaySync)
				{
					BytesToReceive = 1;
					CheckBuffer[0] = 0x06;
					Result = TestData();
				}
				else
				{
					Result = true;
				}
			}
			return Result;
		}
		/// <summary>
		/// Инициализация передачи данных
		/// </summary>
		/// <returns>Результат инициализации</returns>
		bool ITransmitter.Init()
		{
			return false;
		}
		/// <summary>
		/// Передача данных
		/// </summary>
		/// <param name="buffer">Буфер</param>
		/// <param name="Count">Количество</param>
		/// <param name="Index">Начальный индекс</param>
		/// <returns>Результат передачи</returns>
		bool ITransmitter.Send(byte[] buffer, int Count, int Index)
		{
			BytesToSend = 1;
			SendBuffer[0] = 0x07;
			BytesToReceive = 1;
			CheckBuffer[0] = 0x07;
			if (!SendData(true, true))
			{
				return false;
			}
			int SampleSize = Count;
			int FileHeaderSize = 0x190;
			int[] Header = new int[FileHeaderSize / 0x04];
			byte[] HeaderData = new byte[FileHeaderSize];
			Header[0] = FileHeaderSize;
			Header[1] = SampleSize;
			int HeaderSize = FileHeaderSize + SampleSize;
			uint BytesWritten = 0;
			// A 4-byte little-endian total length goes first, then a 400-byte header whose first
			// two ints are the header size and the sample size, then the samples. For 1000 bytes
			// of samples the length is 1400.
			HeaderData[0] = (byte)((HeaderSize & 0x000000FF) >> 0x00);
			HeaderData[1] = (byte)((HeaderSize & 0x0000FF00) >> 0x08);
			HeaderData[2] = (byte)((HeaderSize & 0x00FF0000) >> 0x10);
			HeaderData[3] = (byte)((HeaderSize & 0xFF000000) >> 0x18);
			if (ftdi.Write(HeaderData, 0x04, ref BytesWritten) != FTDI.FT_STATUS.FT_OK)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
				return false;
			}
			// This overwrites the length bytes with the int header, because they have already been
			// sent.
			Buffer.BlockCopy(Header, 0, HeaderData, 0, FileHeaderSize);
			if (ftdi.Write(HeaderData, FileHeaderSize, ref BytesWritten) != FTDI.FT_STATUS.FT_OK)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
				return false;
			}
			if (ftdi.Write(buffer, SampleSize, ref BytesWritten) != FTDI.FT_STATUS.FT_OK)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
				return false;
			}
			BytesToReceive = 1;
			CheckBuffer[0] = 0x06;
			if (!TestData())
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Прием данных
		/// </summary>
		/// <param name="buffer">Буфер</param>
		/// <param name="Count">Количество</param>
		/// <param name="Index">Начальный индекс</param>
		/// <returns>Результат передачи</returns>
		bool ITransmitter.Receive(ref byte[] buffer, int Count, int Index)
		{
			return true;
		}
	}
}
