/*
 * Drives an FTDI-attached audio device through a request and acknowledge exchange: each step loads
 * the shared SendBuffer, BytesToSend, BytesToReceive and CheckBuffer fields and then calls
 * SendData, so every command overwrites the settings of the one before it. Identify stores the
 * serial number and reads a version. Select, SetVolume and Play each send one opcode, and Select
 * and SetVolume follow it with a parameter step. ITransmitter.Send streams a sound image into
 * FRAM. Steps after an opcode expect a single reply byte of 6, and a failed step usually ends the
 * method with false.
 */
using System;
using FTD2XX_NET;
using Ralvidor.CommonData;

namespace Ralvidor.Hardware.Protocol
{
    internal class Protocol_FTDI_AUDIO : Protocol_FTDI_Base, IDiscriminable, IPlayer, ITransmitter
    {
        public Protocol_FTDI_AUDIO(
           DeviceDescription Description)
            :
            base(Description)
        {
            // The vendor of the shared resource is set to None as soon as the protocol object is
            // built.
            Description.Resource.Vendor = VendorID.None;
        }

        bool IDiscriminable.Identify(
            DeviceDescription Description)
        {
            String s;
            ftdi.GetSerialNumber(out s);

            // The serial number is stored before the version query, so it is kept on the resource
            // even when the query below fails.
            Description.Resource.SerialNumber = s;

            this.BytesToSend = 1;
            this.SendBuffer[0] = (byte)AudioOperation.GetVerCode;
            this.BytesToReceive = 3;
            this.CheckBuffer[0] = (byte)AudioOperation.GetVerCode;
            this.CheckBuffer[1] = 0xFF; // Any HI
            this.CheckBuffer[2] = 0xFF; // Any LO
            bool bStatus = false;
            if (this.SendData(true, true))
            {
                Byte hi_hi = ReceiveBuffer[1];
                Byte lo_lo = ReceiveBuffer[2];
                // The two reply bytes after the echoed opcode form a big-endian 16-bit version:
                // bytes 0x01 and 0x02 give 0x0102 = 258. A high byte of 0x80 or more yields a
                // negative Int16.
                Int16 ver = (Int16)((hi_hi << 8) | (lo_lo));
                Description.Resource.Version = ver;
                bStatus = true;
            }

            return bStatus;
        }

        public bool Select(Int32 Index)
        {
            // Sends FocusSet and then a 0x80 byte that expects the reply 6. Index is not used in
            // either step, and only a failed FocusSet makes the method return false.
            this.BytesToSend = 1;
            this.SendBuffer[0] = (byte)AudioOperation.FocusSet;
            this.BytesToReceive = 1;
            this.CheckBuffer[0] = (byte)AudioOperation.FocusSet;
     
            bool bStatus = this.SendData(true, true);

            if (!bStatus)
            {
                System.Console.WriteLine("AUDIO: Focus fail");
                return false;
            }
                        
            this.BytesToSend = 1;
            this.SendBuffer[0] = 0x80;
            this.BytesToReceive = 1;
            this.CheckBuffer[0] = 6;
            bStatus = this.SendData(true, true);
            if (!bStatus)
            {
                System.Console.WriteLine("AUDIO: Focus index fail");
                return true; // Пока не задействовано
            }

            System.Threading.Thread.Sleep(10);

            return true;
        }

        /// <summary>
        /// Sets volume.
        /// </summary>
        /// <param name="VolumeLeft">Громкость левого канала</param>
        /// <param name="VolumeRight">Громкость правого канала</param>
        /// <returns></returns>
        public bool SetVolume(int VolumeLeft, int VolumeRight)
        {
            this.BytesToSend = 1;
            this.SendBuffer[0] = (byte)AudioOperation.Dac;
            this.BytesToReceive = 1;
            
            this.CheckBuffer[0] = (byte)AudioOperation.Dac;
            
            bool bStatus = this.SendData(true, true);
            if (!bStatus)
            {
                System.Console.WriteLine("AUDIO: DAC fail");
                return false;
            }

            System.Threading.Thread.Sleep(1);

            // Each volume is divided by 1024 and only its low byte is kept. For example, 32768
            // becomes 32, 262143 becomes 255 and 262144 wraps to 0. The third byte is always 0.
            this.BytesToSend = 3;
            this.SendBuffer[0] = (byte)((VolumeLeft >> 10) & 0xFF);
            this.SendBuffer[1] = (byte)((VolumeRight >> 10) & 0xFF);
            this.SendBuffer[2] = 0;
            this.BytesToReceive = 1;
            this.CheckBuffer[0] = 6;
                       
            bStatus = this.SendData(true, true);
            if (!bStatus)
            {
                System.Console.WriteLine("AUDIO: DAC param fail");
                return false;
            }
            
            return bStatus;
        }

        /// <summary>
        /// Play sound.
        /// </summary>
        /// <returns></returns>
        public bool Play()
        {
            this.BytesToSend = 1;
            this.SendBuffer[0] = (byte)AudioOperation.FramPlay;
            this.BytesToReceive = 1;
            this.CheckBuffer[0] = (byte)AudioOperation.FramPlay;

            bool bStatus = false;

            // In synchronous mode the method blocks in TestData for a second reply of 6 after the
            // opcode echo. Description.Resource must be a Resource_Audio here, because the cast
            // yields null for any other type.
            if (this.SendData(true, true))
            {
                // Если PlaySync, жди завершения и проверь:
                if ((Description.Resource as Resource_Audio).PlaySync)
                {
                    this.BytesToReceive = 1;
                    this.CheckBuffer[0] = 6;
                    bStatus = this.TestData();
                }
                else
                {
                    // Without PlaySync the accepted play command alone counts as success.
                    bStatus = true;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// FRAM_WRITE: записывает в FRAM общий размер, заголовок 400 байт и Count байт данных звука.
        /// </summary>
        /// <param name="buffer">Данные звука.</param>
        /// <param name="Count">Количество байт данных звука.</param>
        /// <returns></returns>
        bool  ITransmitter.Send(Byte[] buffer, Int32 Count)
        {
            this.BytesToSend = 1;
            this.SendBuffer[0] = (byte)AudioOperation.FramWrite;
            this.BytesToReceive = 1;
            this.CheckBuffer[0] = (byte)AudioOperation.FramWrite;

            bool bStatus = this.SendData(true, true);
            if (!bStatus)
            {
                System.Console.WriteLine("AUDIO: SEND FRAM_WRITE FAIL");
                return false;
            }

            // The header is 400 bytes, or 100 Int32 words. Only the first two words are filled and
            // the rest stay zero.
            const Int32 HDR_SIZE = 100 * 4;
            Int32[] HDR = new Int32[HDR_SIZE / 4];
            Byte[]  HDR_b = new Byte[HDR_SIZE];

            // Формируем заголовок
            HDR[0] = HDR_SIZE;

            // Второе слово - размер data в байтах
            HDR[1] = Count;

            // The total length counts the header plus the sound data. For Count = 1000 it is 1400
            // = 0x578, which is sent below as the little-endian bytes 78 05 00 00.
            Int32 Value = HDR_SIZE + Count;
            // Первое четверное слово - общий размер
            HDR_b[0] = (Byte)(Value & 0xFF);
            HDR_b[1] = (Byte)((Value & 0xFF00) >> 8);
            HDR_b[2] = (Byte)((Value & 0xFF0000) >> 16);
            HDR_b[3] = (Byte)((Value & 0xFF000000) >> 24);            

            FTDI.FT_STATUS ftStatus;
            UInt32 size, written = 0;
	        size = 4;

            // Only the first 4 bytes of HDR_b go out here. The same array is then reused for the
            // full header, so the size must be written before BlockCopy overwrites it.
            ftStatus = this.ftdi.Write(HDR_b, (Int32)size, ref written);
            if (ftStatus != FTDI.FT_STATUS.FT_OK) 
            {
                HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
                return false;
            }
            
            // HDR
            System.Buffer.BlockCopy(HDR, 0, HDR_b, 0, HDR_SIZE);
            ftStatus = this.ftdi.Write(HDR_b, HDR_SIZE, ref written);
	        if (ftStatus != FTDI.FT_STATUS.FT_OK) 
            {
                HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
                return false;
            }

            // The sound data follows the header directly, and buffer must hold at least Count
            // bytes.
            ftStatus = this.ftdi.Write(buffer, Count, ref written);
	        if (ftStatus != FTDI.FT_STATUS.FT_OK) 
            {
                HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
                return false;
            }
	
	        // After all three writes the device confirms the load with a single byte 6, which is
	        // read through TestData.
	        this.BytesToReceive = 1;
            this.CheckBuffer[0] = 6;
            if (!TestData()) 
            {
                System.Console.WriteLine("AUDIO: SOUND DATA LOAD FAIL");
                return false;
            }
            return true;
        }

        bool ITransmitter.Receive(ref Byte[] buffer, Int32 Count)
        {
            return true;
        }
    }
}
