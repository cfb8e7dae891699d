/*
 * Scans for a Bluetooth LE device whose name starts with MBFB, connects to it and prints every
 * characteristic notification to the console. Each notification goes to CharacteristicsChanged,
 * which reads a three-byte trailer holding a counter and a payload length. It drops repeats and
 * checks the counter against the next expected one, then hands the packet to BgmReadResult.
 * BgmReadResult copies the payload into a 16384-byte ring buffer under a lock. When a gap is
 * flagged, it queues one CorrectionPtr per missing 241-byte block, so later packets carrying those
 * correction pointers are written at reserved offsets. Parsing is disabled until that queue
 * drains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BTHLE;
using System.Threading;

namespace Ralvidor.Hardware.Protocol.Smart
{
   public partial class BLETest
   {
      BLEDevice device;
      BLEDeviceDescription TargetD;

      static Guid _guidRalvidorService = new Guid("65f14471-94a7-4781-9716-9320514f660d");
      static Guid _guidBfbTxData = new Guid("962318e4-da93-4ca1-a98a-d6215fba0480");
      static Guid _guidBfbRxData = new Guid("0ad43157-9ac2-4890-8923-971ef3dbe97d");
      static Guid _guidBfbConfirm = new Guid("5c64670e-7f6f-4581-b9b0-2202565fa13b");
      static Guid _guidBfbCorrectionData = new Guid("4b9bba6f-1bf3-4a94-b068-cfebd6966c35");
      //====

      private byte[] _header;
      private byte[] _bufRaw;

      /// <summary>
      /// Device counters are kept to 13 bits (0 to 8191), and all counter arithmetic wraps through
      /// this mask.
      /// </summary>
      internal const ushort PTR_MASK = 0x1FFF;
      /// <summary>
      /// Marks that no packet has been seen yet. While _ptrReadAwaited holds this value, gap
      /// detection is skipped.
      /// </summary>
      private const ushort NO_AWAIT_PTR = 0xFFFF;
      /// <summary>
      /// Gaps are measured in blocks of this size. A jump is only flagged when it is a whole
      /// multiple of 241, and one CorrectionPtr is queued per 241 bytes.
      /// </summary>
      internal const uint PAYLOAD_SIZE = 241;
      /// <summary>
      /// A BgmData carrying this value has no correction. BgmReadResult treats any other
      /// ptrCorrection arriving with delta 0 as a packet that fills an earlier gap.
      /// </summary>
      internal const ushort NULL_PTR_CORRECTION = 0xFFFF;

      private int _bytesBalance;
      private int _bytesBalance2;
      private int _bytesBalance3;
      private int _bytesReaded;

      public const int PACKET_HEADER_LEN = 5;
      /// <summary>
      /// This is the offset in _bufRaw where BgmReadResult starts copying the next in-order
      /// payload; it is read under the lock.
      /// </summary>
      private volatile uint _ptrWrite;
      private volatile uint _ptrRead;
      private const uint c_lenRawBuf = 16384;
      /// <summary>
      /// This mask is c_lenRawBuf minus one. ANDing with it wraps an offset into the buffer, which
      /// works only because 16384 is a power of two.
      /// </summary>
      private const uint c_lenRawBufMask = 16383;

      internal enum PacketDelimiters : byte
      {
         START_DELIMITER = 0xA5,
         END_DELIMITER = 0x5A,
      }

      static BLETest()
      {
         Console.WriteLine("BLETest");
      }
      /// <summary>
      /// Scans for three seconds and picks a device. Both the no-device path and the connected path
      /// block on Console.ReadLine before returning.
      /// </summary>
      public void LaunchRalvidorTest()
      {
         var discovery = new BLEDiscovery(BLEScanMode.Le);

         discovery.ScanStart();
         Thread.Sleep(3000);
         discovery.ScanStop();
         var matchingDevices = discovery.GetDetectedDevices(); // this also includes devices without a name
         if (matchingDevices != null)
         {
            foreach (var d in matchingDevices)
            {
               Console.WriteLine("Detectecd " + d.ToString());
               // Unnamed devices are skipped. The match ignores case because the name is
               // upper-cased first, and the first match wins.
               if (d.Name != null && d.Name.ToUpper().StartsWith("MBFB"))
               {
                  TargetD = d;
                  break;
               }
            }
         }
         if (TargetD == null)
         {
            Console.WriteLine("No targe device. exit");
            Console.ReadLine();
            return; // no device found
         }
         Console.WriteLine("Connecting");
         // The buffers are created before connecting, because notifications may arrive and
         // write into them as soon as the device is online.
         Init();
         device = new BLEDevice(TargetD);
         device.Connect(CharacteristicsChanged, 3000, false);
         Console.WriteLine("Connecting out ");
         // Polls every 100 ms until the device reports Online. The loop has no other exit, so the
         // call does not return while the device stays offline.
         while (device.Online == false)
         {
            Thread.Sleep(100);
         }
         Console.WriteLine("!!!!CONNECT SUCCESS!!!!!!!!!!!!!!!!!!!!!!!!!!");
         Thread.Sleep(2000);
         Console.WriteLine("****** CHECK VERSION");
         CheckVersion();
         Console.WriteLine("****** RESULTS *******************");
         Thread.Sleep(3000);

         Console.WriteLine("****** trying standard ************************************************");
         Console.WriteLine("Wait...");

         Console.ReadLine();
      }
      /// <summary>
      /// Resets both pointers and allocates fresh buffers, so anything written earlier is dropped.
      /// </summary>
      public void Init()
      {
         _ptrRead = 0;
         _ptrWrite = 0;
         _bufRaw = new byte[c_lenRawBuf];
         _header = new byte[PACKET_HEADER_LEN];
      }

      private void IncrementWritePtr(uint n)
      {
      }

      private bool IncrementReadPtr(int n)
      {
         return true;
      }

      private void ParsePacket()
      {
      }
      #region BLE_COMMON_SERVICE

      /// <summary>
      /// Runs once per notification. The packet's last three bytes are the counter's high byte, the
      /// payload length and the counter's low byte, and the payload sits at the front.
      /// </summary>
      public void CharacteristicsChanged(object sender, CharacteristicValueChangedEventArgs Args)
      {
         byte[] packet = Args.Data;
         Console.WriteLine("---- received value for " + Args.UUID.ToString());
         if (packet != null)
            foreach (byte b in packet)
            {
               Console.Write(b.ToString() + " ");
            }
         Console.WriteLine();
         // Packet trailer: counter high byte, payload length, counter low byte
         if (packet == null || packet.Length < 3 || packet[packet.Length - 2] > packet.Length - 3)
         {
            // A packet is dropped if it is shorter than the trailer, or if its length byte claims
            // more payload than the bytes in front of the trailer. For example, a 10-byte packet
            // may declare at most 7 payload bytes.
            return;
         }
         // Processing bleizqueue packet
         ushort ptrStu = (ushort)(((uint)packet[packet.Length - 1]) & 0xFF);
         ptrStu |= (UInt16)((((uint)packet[packet.Length - 3]) & 0xFF) << 8);  // Packet counter
         // A counter equal to the previous packet's counter marks a duplicate. It is ignored
         // before any state changes.
         if( ptrStu == _ptrReadPrev)
         {
            return;
         }
         _ptrReadPrev = ptrStu;
         ptrStu |= (UInt16)((((uint)packet[packet.Length - 3]) & 0xFF) << 8);  // Packet counter
         byte nPayload = (byte)packet[packet.Length - 2];

         BgmData data = new BgmData(packet);
         if (_ptrReadAwaited != NO_AWAIT_PTR)
         {
            // delta is how far this counter runs ahead of the expected one, wrapped to 13 bits.
            // For example, expected 100 and received 582 give delta 482. That is exactly two
            // 241-byte blocks, so the packet is flagged with delta 482 and correction pointer 100.
            UInt16 delta = (UInt16)(ptrStu - _ptrReadAwaited);
            delta &= 0x1FFF;
            uint rmodel = (uint)(delta % PAYLOAD_SIZE);
            // A jump counts as a gap only when it is non-zero, a whole number of 241-byte blocks,
            // and at most 964 bytes (four blocks). Any other mismatch leaves delta at 0 with no
            // correction.
            if (_ptrReadAwaited != ptrStu &&
                 rmodel == 0 && delta <= 482 * 2) // SYNCRO
            {

               data.delta = delta;
               data.ptrCorrection = _ptrReadAwaited;
            }
         }
         // The next expected counter is this counter plus this packet's payload length, wrapped to
         // 13 bits. For example, counter 8100 with 241 bytes gives 8341 & 0x1FFF, which is 149.
         _ptrReadAwaited = ptrStu;
         _ptrReadAwaited += nPayload;
         _ptrReadAwaited &= 0x1FFF;

         BgmReadResult(data.data, data.delta, data.ptrCorrection);        // Copy data into BFB adapter RAW buffer
      }
      /// <summary>
      /// Holds the last accepted counter, used only to reject duplicates.
      /// </summary>
      private ushort _ptrReadPrev = NO_AWAIT_PTR;
      private ushort _ptrReadAwaited = NO_AWAIT_PTR;

      /// <summary>
      /// Carries the whole packet, trailer included, together with its gap information. The
      /// defaults of delta 0 and NULL_PTR_CORRECTION mark an ordinary in-order packet.
      /// </summary>
      internal class BgmData
      {
         internal byte[] data;
         internal uint delta;
         internal UInt16 ptrCorrection;

         internal BgmData(byte[] data)
         {
            this.data = data;
            this.delta = 0;
            this.ptrCorrection = NULL_PTR_CORRECTION;
         }

      }
      private object objLock = new object();

      private void BgmReadResult(byte[] data, uint delta, UInt16 ptrCorrection)
      {
         // A packet with a correction pointer but no delta fills an earlier gap. A packet that
         // opens a gap has delta above 0 and is handled as new data.
         bool bHandlingOmission = ptrCorrection != NULL_PTR_CORRECTION && delta == 0;

         // Everything below runs under one lock, so the correction queue, the write offset and the
         // parse flag change together.
         lock (this)
         {
            //***************** enable write operation ******
            uint ptrWriteLocal = _ptrWrite;
            // Lookup omission ptr queue for handling omission from device
            if (bHandlingOmission)
            { // New packet received when handling omission (from device to buffer)
               CorrectionPtr cptr = null;
               // Entries ahead of the matching one are discarded. If none matches, the queue ends
               // empty and the packet is written at the current write offset.
               while (_CorrectionPtrs.Count > 0)
               { // Remove obsoleated write ptrs and save one sutable
                  cptr = _CorrectionPtrs.Dequeue();
                  if (cptr.ptrCorrection != ptrCorrection)
                     continue;
                  break;
               }
               if (cptr != null && cptr.ptrCorrection == ptrCorrection)
               {
                  ptrWriteLocal = cptr.ptrWrite;
               }
            }

            // delta > 0: enqueque omission ptr waiting for handling omission finish
            if (delta > 0)
            {
               // Queues one CorrectionPtr per missing block, pairing a buffer offset with its
               // device counter. For example, delta 482 with correction 100 at write offset 16200
               // queues (16200, 100) and (57, 341). This packet is then copied at 298, after the
               // reserved space.
               uint nPackets = delta / PAYLOAD_SIZE;  // 241 bytes - payload
               while (nPackets-- > 0)
               {
                  _CorrectionPtrs.Enqueue(new CorrectionPtr(ptrWriteLocal, ptrCorrection));
                  ptrWriteLocal += PAYLOAD_SIZE;
                  ptrWriteLocal &= c_lenRawBufMask;
                  ptrCorrection += (ushort)PAYLOAD_SIZE;
                  ptrCorrection &= PTR_MASK;
               }

               IncrementWritePtr(delta);

               //*************** Disable ParsePacket() *******
               _bParseEna = false;
            }

            // Disable parse due to omission occurance while handle
            uint nByteRead = data[data.Length - 2];
            // The payload length comes from the trailer byte, and the copy is split when it would
            // run past the buffer's end. For example, write offset 16300 with 241 bytes puts 84
            // bytes at the end and the other 157 at the start.
            uint lenRem = c_lenRawBuf - ptrWriteLocal;
            uint byteToCopy = lenRem < nByteRead ? lenRem : nByteRead;

            // Copy round
            Array.Copy(data, 0, _bufRaw, ptrWriteLocal, byteToCopy);
            if (nByteRead > lenRem)
            {
               Array.Copy(data, byteToCopy, _bufRaw, 0, nByteRead - byteToCopy);
            }

            // increment write ptr
            if (bHandlingOmission)
            { // Handling finished...
              //******* ENABLE ParseData ********
               if (_CorrectionPtrs.Count == 0)
               {
                  // Parsing is switched back on only once every queued correction has been
                  // consumed.
                  _bParseEna = true;
               }
            }
            else
            {
               // Advance write ptr after successfully aligned packet from device
               IncrementWritePtr(nByteRead);
            }

         }

      }

      /// <summary>
      /// One reserved slot: where in _bufRaw a missing block belongs, and which device counter that
      /// block will carry.
      /// </summary>
      class CorrectionPtr
      {
         internal uint ptrWrite;
         internal ushort ptrCorrection;

         internal CorrectionPtr(uint ptrWrite, ushort ptrCorrection)
         {
            this.ptrWrite = ptrWrite;
            this.ptrCorrection = ptrCorrection;
         }
      }

      /// <summary>
      /// The first-in-first-out order matches the order in which the missing blocks were queued,
      /// which is what the dequeue-until-match search in BgmReadResult relies on.
      /// </summary>
      private Queue<CorrectionPtr> _CorrectionPtrs = new Queue<CorrectionPtr>(10);

      /// <summary>
      /// Cleared whenever a gap opens, and set again when an omission-handling packet finds the
      /// correction queue empty.
      /// </summary>
      private bool _bParseEna = true;
      volatile int _packetCounter;

      #endregion // End of LibartiDevice BLE Connection
    }
}
