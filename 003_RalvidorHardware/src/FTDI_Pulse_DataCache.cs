/*
 * Collects the values that datagram extractors decode from the device: configuration flags,
 * battery level, warning flags and queued oximetry and heart-rate readings. Nullable fields stay
 * null until a value arrives. Clear returns most of them to null and empties both queues.
 */
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal class FTDI_Pulse_DataCache
    {
        internal bool? VTYPE_DEV;
        internal bool? EXTERNAL_CLOCK;
        internal bool? ENABLE_TRENDS;
        internal bool? ENABLE_FRAM;
        internal bool? ENABLE_BLUETOOTH;
        internal bool? SEND_12BIT_AMPLITUDE;
        internal bool? RESERVED_1;
        internal bool? RESERVED_2;

        private byte LastOxymetry;
        /// <summary>
        /// Each read dequeues one reading, and once the queue is empty it repeats the last one;
        /// after setting 97 and 98, reads give 97, 98, 98. Zero is never queued, which drops the
        /// readings RegisterExtractor zeroes as out of range.
        /// </summary>
        internal byte Oxymetry
        {
            get
            {
                if (OxymetryBuffer.Count > 0)
                {
                    LastOxymetry = OxymetryBuffer.Dequeue();
                }
                return LastOxymetry;
            }

            set {

                if (value > 0)
                {
                    OxymetryBuffer.Enqueue(value);
                }
            }
        }

        private byte LastHPM;
        /// <summary>
        /// Follows the same queue rules as Oxymetry.
        /// </summary>
        internal byte HeartbeatsPerMinute
        {
            get
            {
                if (HPMbuffer.Count > 0)
                {
                    LastHPM = HPMbuffer.Dequeue();
                }
                return LastHPM;
            }

            set
            {

                if (value > 0)
                {
                    HPMbuffer.Enqueue(value);
                }
            }
        }
        internal short? BatteryLevel;
        internal bool? SENSOR_OK;
        internal bool ERROR_MISSING_SENSOR;
        internal bool ERROR_MISSING_PATIENT;
        internal bool ERROR_SENSOR_FAILED;
        internal bool ERROR_COMMAND_TRASFER_FAILED;
        internal bool ERROR_BATTERY_20;
        internal bool ERROR_BATTERY_10;
        internal bool ERROR_BATTERY_2;
        internal bool PowerLost;

        Queue<byte> OxymetryBuffer = new Queue<byte>();
        Queue<byte> HPMbuffer = new Queue<byte>();

        /// <summary>
        /// LastOxymetry, LastHPM, SENSOR_OK, the ERROR flags and PowerLost are not reset here.
        /// </summary>
        internal void Clear()
        {
            BatteryLevel = null;
            ENABLE_BLUETOOTH = null;
            ENABLE_FRAM = null;
            ENABLE_TRENDS = null;
            EXTERNAL_CLOCK = null;
            HPMbuffer.Clear();
            OxymetryBuffer.Clear();
            RESERVED_1 = null;
            RESERVED_2 = null;
            SEND_12BIT_AMPLITUDE = null;
            VTYPE_DEV = null;
        }

        /// <summary>
        /// Number of oximetry readings still queued; each read of Oxymetry lowers it by one while
        /// it is positive.
        /// </summary>
        internal int GetOxymetryTicks()
        {
            return OxymetryBuffer.Count;
        }

        internal int GetHPMTicks()
        {
            return HPMbuffer.Count;
        }
    }
}
