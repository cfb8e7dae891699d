/*
 * Talks to a serial-attached acquisition device through fixed 32-byte command frames in which byte
 * 3 selects the command. Open must run first, because it builds the SerialPort that every other
 * method uses; it then does a short open, write and close. ReadInfo and SetSettings each open the
 * port, send one frame, wait for a 32-byte reply ending in 0x90 and close the port again. Byte 27
 * of that reply tells two device kinds apart. Start reuses the frame SetSettings stored in
 * sendBuffer and leaves the port open so ReadData can drain the stream, until Stop sends its own
 * frame and closes. While a stream runs, dataGathering_flag makes Open, ReadInfo and a second
 * Start return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Ralvidor.Hardware.Protocol.Farmed
{
    public class FarmedCommunications
    {
        /// <summary>
        /// Static, so one switch turns on the Console trace in SetSettings for every instance.
        /// </summary>
        public static bool debug_mode = false;
        /// <summary>
        /// Gates the counter decoding in ReadData that updates lastCounter.
        /// </summary>
        private bool DebugMessages;//можно добавить вывод сообщений

        /// <summary>
        /// Static: ReadInfo writes it, so it holds the last device kind decoded by any instance.
        /// </summary>
        private static string device_name = "No Device Found"; // Имя устройства

        public string firmware_version { get; private set; } = "No Data"; //версия прошивки на устройстве
        public string unic_ID { get; private set; } = "No Data"; //уникальные номера на устройстве
        public string flash_data { get; private set; } = "No Data"; //данные полученные из флеша
        /// <summary>
        /// Minimum number of queued bytes ReadData waits for; it equals the 80-byte
        /// FarmedDataTick24 packet.
        /// </summary>
        public int PacketSize { get; private set; } = 80; //размер пакета в байтах
        //===========================================================================
        private SerialPort _serialPort;
        //===========================================================================

        string COMName;// имя порта, смотрим в файловой системе или в диспетчере устройств
        /// <summary>
        /// Set by Start and cleared by Stop, or by Start again when its connect fails.
        /// </summary>
        bool dataGathering_flag = false; // флаг захвата данных
        public FarmedCommunications(string COMName)
        {
            this.COMName = COMName;
        }
        private const int OpenTimeOut = 3000;
        /// <summary>
        /// Null until SetSettings fills it; Start and Stop change only byte 3, so the settings
        /// bytes are sent again with those commands.
        /// </summary>
        private byte[] sendBuffer; // мастер буффер, команды отправляются по СОМ порту с помощью этого буффера

        /// <summary>
        /// Returns a new frame on every call, so changes made by one caller never reach another's
        /// copy. Each caller overwrites byte 3 with its command letter, and SetSettings rewrites
        /// bytes 4 to 23; the other bytes go out as built here.
        /// </summary>
        public byte[] GetDefaultSendBuffer()
        {
            return new byte[32]
            {
               Convert.ToByte('U'),  Convert.ToByte('8'),  Convert.ToByte('_'),
               Convert.ToByte('s'),  Convert.ToByte('T'),  Convert.ToByte('8'),
               Convert.ToByte(' '),  Convert.ToByte('C'),  Convert.ToByte(0x00), Convert.ToByte(0x00), Convert.ToByte(0x00), Convert.ToByte(0x0D), 
               Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60), Convert.ToByte(0x60),
               Convert.ToByte(' '),  Convert.ToByte(' '),  Convert.ToByte(' '),  Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '),  Convert.ToByte('V') 
            };

        }
       
        /// <summary>
        /// Creates the SerialPort with a 500 ms read timeout and a 4096-byte receive buffer, which
        /// the later read loops depend on. It then opens the port, sends the default frame with
        /// byte 3 set to 'R', waits 100 ms and closes. Returns false if the port object can't be
        /// built or the port can't be opened within OpenTimeOut. The result of the write has no
        /// effect on the return value.
        /// </summary>
        public bool Open()
        {
            if (dataGathering_flag)
            {
                return false;
            }
            try
            {               
            _serialPort = new SerialPort(COMName);
            _serialPort.ReadTimeout = 500;
            _serialPort.ReadBufferSize = 4096;
                _serialPort.ErrorReceived += _serialPort_ErrorReceived;
            }
            catch (Exception) //ничего не даст дополнительная перезагрузка, хотя временная задержка может помочь
            {
                return false;
            }

           

            if (!Connect()) //происходит подключение к устройству
            {
                return false;
            }

            byte[] tempSendBuffer = GetDefaultSendBuffer();
            tempSendBuffer[3] = Convert.ToByte('R');
            WriteToPort(tempSendBuffer);
            Thread.Sleep(100);

            Disconnect();
            return true;
        }

        /// <summary>
        /// Subscribed in Open; it has no body, so errors raised through this event have no effect
        /// here.
        /// </summary>
        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        private const int WaitTimeOut = 5000;

        /// <summary>
        /// Retries SerialPort.Open every 100 ms and swallows each exception, until it succeeds or
        /// more than OpenTimeOut (3000 ms) has passed since the first try. Opening a port that is
        /// already open throws every time, so calling this while connected returns false after
        /// about 3 s.
        /// </summary>
        private bool Connect()//подключение к устройству
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            while (true)
            {
                try
                {                    
                    _serialPort.Open();
                    return true;
                }
                catch (Exception)
                {
                }
                if (sw.ElapsedMilliseconds > OpenTimeOut)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Closes the port, then pauses 200 ms, which puts at least that gap before any following
        /// Connect; returns false only if Close throws.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                _serialPort.Close();
                Thread.Sleep(200);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a default frame with command byte 's' and decodes the 32-byte reply. The reply
        /// counts only if it arrives within WaitTimeOut and byte 31 is 0x90. Byte 27 then picks the
        /// device kind and fills the name, firmware, ID and flash fields. A valid reply with any
        /// other byte 27 still returns true but leaves those fields as they were.
        /// </summary>
        public bool ReadInfo()
        {
            if (dataGathering_flag)
            {
                return false;
            }

            if (!Connect())//подключение к устройству
            {
                return false;
            }

            byte[] tempSendBuffer = GetDefaultSendBuffer();
            tempSendBuffer[3] = Convert.ToByte('s');
            WriteToPort(tempSendBuffer);

            bool result = false;
            int _size = 32;
            byte[] buf = WaitData(_size);

            if (buf != null && Convert.ToByte(buf[31]) == 0x90)
            {
                if (Convert.ToByte(buf[27]) == 0x30)
                {
                    device_name = "Fascin8";
                    firmware_version = Convert.ToByte(buf[24]).ToString();
                    // The ID is bytes 25 and 26 read as a big-endian 16-bit number: 0x01, 0x02
                    // gives 258.
                    unic_ID = (256 * buf[25] + buf[26]).ToString();
                    // Here the three bytes are joined as decimal text, so 1, 20, 3 gives "1203"
                    // rather than a single number.
                    flash_data = buf[28].ToString() + buf[29].ToString() + buf[30].ToString();
                }
                else if (Convert.ToByte(buf[27]) == 0x2F)
                {
                    device_name = "Ultim8";
                    firmware_version = Convert.ToByte(buf[24]).ToString();
                    unic_ID = (256 * buf[25] + buf[26]).ToString();
                    // Here bytes 28 to 30 form a big-endian 24-bit number: 0x01, 0x00, 0x02 gives
                    // 65538.
                    flash_data = (256 * 256 * buf[28] + 256 * buf[29] + buf[30]).ToString();
                }
                result = true;
            }

            Disconnect();
            return result;
        }

        /// <summary>
        /// Opens the port, builds a fresh frame from the settings and keeps it in sendBuffer for
        /// Start and Stop. It sends the frame and waits for the same 32-byte reply shape as
        /// ReadInfo. Returns true only for a reply whose byte 31 is 0x90, and closes the port
        /// before returning either way.
        /// </summary>
        public bool SetSettings(FarmedSettings mysetting) //установить настройки сбора данных
        {
            if (!Connect())//подключение к устройству
            {
                return false;
            }

            sendBuffer = GetDefaultSendBuffer();

            if (debug_mode)
            {
                Console.WriteLine("DLL: Sampling rate= " + mysetting.sampling_rate.ToString());
                Console.WriteLine("DLL: Test Mode= " + mysetting.test_signal.ToString());
                Console.WriteLine("DLL: reference mode= " + mysetting.reference_mode.ToString());
                Console.WriteLine("DLL: Lead off= " + mysetting.leadoff_mode.ToString());
                Console.WriteLine("DLL: Gain= " + mysetting.gain.ToString());
                Console.WriteLine("DLL: Extera Gain= " + mysetting.exgain.ToString());
                Console.Write("DLL: Channels on/of (1 to 24): ");
                foreach (bool ch in mysetting.channels_on)
                { 
                    Console.Write(" " + Convert.ToInt32(ch).ToString());
                }
                Console.Write("\nDLL: Extra Channels on/of (1 to 3):");
                foreach (bool chex in mysetting.exchannels_on)
                {
                    Console.Write(" " + Convert.ToInt32(chex).ToString());
                }

                Console.WriteLine("");
            }

            sendBuffer[3] = Convert.ToByte('s');
            sendBuffer[4] = mysetting.test_signal ? Convert.ToByte('T') : Convert.ToByte('n');

            // Byte 5 is an ASCII digit giving the rate in steps of 250: 250 gives '1', 500 '2',
            // 1000 '4' and 2000 '8'. The sampling_rate setter allows only those four values.
            sendBuffer[5] = Convert.ToByte(48 + mysetting.sampling_rate / 250);
            sendBuffer[6] = mysetting.leadoff_mode ? Convert.ToByte('L') : Convert.ToByte(' ');

            sendBuffer[7] = Convert.ToByte('C');
            // Gains go out as raw byte values, 1 to 24 after the setters round them, not as
            // characters.
            sendBuffer[8] = Convert.ToByte(mysetting.gain);
            sendBuffer[9] = Convert.ToByte(mysetting.exgain);

            // Any reference_mode outside 0 to 3 is sent the same as 0.
            if (mysetting.reference_mode == 0) { sendBuffer[10] = Convert.ToByte('C'); }
            else if (mysetting.reference_mode == 1) { sendBuffer[10] = Convert.ToByte('L'); }
            else if (mysetting.reference_mode == 2) { sendBuffer[10] = Convert.ToByte('A'); }
            else if (mysetting.reference_mode == 3) { sendBuffer[10] = Convert.ToByte('B'); }
            else { sendBuffer[10] = Convert.ToByte('C'); }

            sendBuffer[11] = 0;
            sendBuffer[12] = 0;
            sendBuffer[13] = 0;
            sendBuffer[14] = 0;
            //BitArray = P15, N15
            BitArray muBitArray = new BitArray(mysetting.channels_on);
            // BitArray.CopyTo packs the flags least significant bit first, eight to a byte.
            // Channel 1 is bit 0 of byte 15 and channel 9 is bit 0 of byte 16. With the default 21
            // channels, the top three bits of byte 17 stay 0. Only three bytes are sent, so flags
            // past the 24th are dropped.
            byte[] s_channels = new byte[80];
            muBitArray.CopyTo(s_channels, 0);
            sendBuffer[15] = s_channels[0];
            sendBuffer[16] = s_channels[1]; //Если пропустить любой из битов, то все последующие биты сдвинутся на этот бит (представление строки битов)
            sendBuffer[17] = s_channels[2];
            //extra channels P18, N18
            BitArray extra_mu_Bit_Array = new BitArray(mysetting.exchannels_on);
            // The three extra-channel flags land in the low three bits of byte 18.
            byte[] extra_s_channels = new byte[80];
            extra_mu_Bit_Array.CopyTo(extra_s_channels, 0);
            sendBuffer[18] = extra_s_channels[0];
            sendBuffer[19] = 0;
            //P20, P21, P22, P23
            sendBuffer[20] = Convert.ToByte(mysetting.interaction[0]);
            sendBuffer[21] = Convert.ToByte(mysetting.interaction[1]);
            sendBuffer[22] = Convert.ToByte(mysetting.interaction[2]);
            sendBuffer[23] = Convert.ToByte(mysetting.interaction[3]);
            //============================================================================================
            if (_serialPort.IsOpen)
            {
                // The binary Write is used here because gain bytes can go above 0x7F, which a
                // text write would change.
                _serialPort.Write(sendBuffer, 0, sendBuffer.Length);
            }

            bool result = false;
            int _size = 32;
            byte[] buf = WaitData(_size);


            if (buf != null && Convert.ToByte(buf[31]) == 0x90)
            {
                if (Convert.ToByte(buf[27]) == 0x30)
                {
                    if (debug_mode) { Console.WriteLine("DLL: Fascin8 writing setiing done succesfully."); }
                    if (debug_mode)
                    {
                        // Byte 22 of the reply is named by its bit pattern here, for the trace
                        // only.
                        if (Convert.ToByte(buf[22]) == 0xFF) { Console.WriteLine("Full Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0xF0) { Console.WriteLine("P Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0x0F) { Console.WriteLine("N Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0x00) { Console.WriteLine("NO Derivation"); }
                        else { Console.WriteLine("unknown Derivation"); }
                        int j = 0;
                        Console.WriteLine("DLL: Chip Registers (see datasheet):");
                        // Prints reply bytes 0 to 23 in hex; the break after the 24th leaves out
                        // bytes 24 to 31. The Ultim8 branch below does the same, but prints the
                        // byte 22 line after the listing.
                        foreach (byte temp_buf in buf)
                        {

                            Console.WriteLine("     " + j.ToString("X") + "- " + temp_buf.ToString("X"));

                            j++;
                            if (j > 23) break;
                        }
                    }
                }
                else if (Convert.ToByte(buf[27]) == 0x2F)
                {
                    if (debug_mode) { Console.WriteLine("DLL: Ultim8 writing setiing done succesfully."); }
                    if (debug_mode)
                    {
                        int j = 0;
                        Console.WriteLine("Chip Settings:");
                        foreach (byte temp_buf in buf)
                        {
                            Console.WriteLine(j.ToString("X") + "- " + temp_buf.ToString("X"));

                            j++;
                            if (j > 23) break;
                        }
                        if (Convert.ToByte(buf[22]) == 0xFF) { Console.WriteLine("Full Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0xF0) { Console.WriteLine("P Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0x0F) { Console.WriteLine("N Derivation"); }
                        else if (Convert.ToByte(buf[22]) == 0x00) { Console.WriteLine("NO Derivation"); }
                        else { Console.WriteLine("unknown Derivation"); }
                    }
                }
                result = true;
            }

            Disconnect();
            return result;
        }

        /// <summary>
        /// Counter of the last packet ReadData decoded; it changes only while DebugMessages is
        /// true.
        /// </summary>
        public uint lastCounter;

        /// <summary>
        /// Reset by Start and increased by the byte count of each successful ReadData, so it counts
        /// bytes, not samples.
        /// </summary>
        public int total_sample_count;

        /// <summary>
        /// Needs sendBuffer from an earlier SetSettings, because it only sets byte 3 to 'B' before
        /// sending. It sets dataGathering_flag before connecting and clears it again if the connect
        /// fails. On success the port stays open for ReadData.
        /// </summary>
        public bool Start(bool TestSignal)//запуск потока данных
        {
            if (dataGathering_flag)
            {
                return false;
            }
            dataGathering_flag = true;

            if (!Connect())//подключение к устройству
            {
                dataGathering_flag = false;
                return false;
            }
            total_sample_count = 0;
            sendBuffer[3] = Convert.ToByte('B');
            WriteToPort(sendBuffer);

            return true;
        }

        /// <summary>
        /// Returns false without sending when no stream is running. Otherwise it clears the flag,
        /// sends the stored frame with byte 3 set to 'E' and closes the port, after which ReadData
        /// returns -1.
        /// </summary>
        public bool Stop()
        {
            if (!dataGathering_flag)
                return false;

            dataGathering_flag = false;

            sendBuffer[3] = Convert.ToByte('E');
            WriteToPort(sendBuffer);

            Disconnect();
            return true;
        }

        /// <summary>
        /// Does not wait for data. It returns -1 when the port is closed or the read throws, and 0
        /// when fewer than PacketSize bytes are queued. Otherwise it asks for every queued byte,
        /// not just one packet, so the caller's buf must be at least BytesToRead long. Example:
        /// with 200 bytes queued it returns 200, which is two whole 80-byte packets plus 40 bytes
        /// of a third.
        /// </summary>
        public int ReadData(byte[] buf)
        {
            if (!_serialPort.IsOpen)
            {
                return -1;
            }

            int k = PacketSize;
            k = _serialPort.BytesToRead;
            if (k < PacketSize)
            {
                return 0;
            }
            int result = 0;
            try
            {
                result = _serialPort.Read(buf, 0, k);
                if (DebugMessages)
                {
                    // Steps through the data in 80-byte packets and reads each packet's 24-bit
                    // big-endian counter from its first three bytes, as FarmedDataTick24.Counter
                    // does. Example: 0x00 0x01 0x2C gives 300.
                    for (int i = 0; i < result; i += 80)
                    {
                        uint counter = (uint)(((uint)buf[i] << 16) + ((uint)buf[i + 1] << 8) + ((uint)buf[i + 2]));
                        lastCounter = counter;
                    }
                }
            }
            catch (Exception)
            {
                result = -1;
            }

            if (result > 0)
            {
                total_sample_count += result;
            }

            return result;
        }

        /// <summary>
        /// Collects exactly DataCount bytes over as many reads as needed. It returns null if the
        /// port is closed or more than WaitTimeOut (5000 ms) has passed. Each Read can block up to
        /// the 500 ms ReadTimeout set in Open; the TimeoutException it throws when nothing arrives
        /// is caught, and the loop retries after 10 ms. Example: a 32-byte reply arriving as 20 and
        /// then 12 bytes fills buf at offsets 0 and 20 and returns after the second read.
        /// </summary>
        private byte[] WaitData(int DataCount)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            byte[] buf = new byte[DataCount];
            int num = 0;
            Thread.Sleep(20);
            while (true)
            {
                int result = 0;
                try
                {
                    if (!_serialPort.IsOpen)
                    {
                        return null;
                    }
                    int k = DataCount - num;
                    result = _serialPort.Read(buf, num, k);
                    if (result > 0)
                    {
                        num += result;
                    }

                    if (num >= DataCount)
                    {
                        return buf;
                    }
                }
                catch (Exception)
                {
                    result = -1;
                }
                if (sw.ElapsedMilliseconds > WaitTimeOut)
                {
                    break;
                }
                Thread.Sleep(10);
            }
            return null;
        }

        /// <summary>
        /// Writes the frame as bytes, since channel and gain bytes can go above 0x7F. Returns false
        /// without writing when the port is closed; exceptions are swallowed.
        /// </summary>
        private bool WriteToPort(byte[] Buffer)
        {
            bool ok = false;
            try
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Write(Buffer, 0, Buffer.Length);
                    ok = true;
                }
            }
            catch (Exception)
            {
            }
            return ok;
        }
        //=======================================================
    }
    //===================================================
}
