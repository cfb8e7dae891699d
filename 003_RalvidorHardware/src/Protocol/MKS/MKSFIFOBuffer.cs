/*
 * Decodes fixed-size data ticks out of a byte ring buffer inherited from FIFOBuffer. Each subclass
 * matches one tick layout, NVX52, NVX36 or NVX24. SetDataTickCount must run first to size the
 * DataTick array and set WholeTickSize; Read then copies that many ticks out of the ring.
 * GetStatus and GetCounter read fields of the ticks stored by the last Read, and the base class
 * versions do nothing or return null or 0.
 */
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.MKS
{
	class MKSFIFOBuffer:FIFOBuffer
	{
		public NVX.DataTickMode Mode;
		public int WholeTickSize;

		public MKSFIFOBuffer(int Length):
			base(Length)
		{
		}

		/// <summary>
		/// Copies TickSize bytes starting at ByteStart, wrapping at the end of FIFO, and then
		/// advances ByteStart; e.g. with 1024 bytes, ByteStart 1000 and TickSize 52, indices
		/// 1000–1023 and 0–27 are read and ByteStart becomes 1052.
		/// </summary>
		protected virtual unsafe void ReadBytes(byte* buf, int TickSize)
		{
			fixed (byte* data = &this.FIFO[0])
			{
				for (int i = 0; i < TickSize; i++)
				{
					int t = (int)((this.ByteStart + i) % this.FIFO.Length);
					buf[i] = data[t];
				}
			}
			ByteStart += TickSize;
		}

		public virtual void Read(int TickCount)
		{
		}

		public virtual unsafe int* GetDataInts(int index)
		{
			return null;
		}

		public virtual uint GetStatus(int index)
		{
			return 0;
		}

		public virtual uint GetCounter(int index)
		{
			return 0;
		}


		public virtual void SetDataTickCount(int TickCount)
		{
			// The base type has no tick layout, so its tick size stays zero.
			WholeTickSize = 0;
		}
	}
	class MKSFIFOBuffer52 : MKSFIFOBuffer
	{
		public NVX.DataTick52[] DataTick;

		public MKSFIFOBuffer52(int Length):
			base(Length)
		{
			Mode = NVX.DataTickMode.NVX52;
		}

		public override void SetDataTickCount(int TickCount)
		{
			DataTick = new NVX.DataTick52[TickCount];
			// Marshal.SizeOf gives the unmanaged size of the tick struct, which is the number of
			// bytes taken from the ring for each tick.
			WholeTickSize = Marshal.SizeOf(typeof(NVX.DataTick52));
		}

		/// <summary>
		/// TickCount must not exceed the count passed to SetDataTickCount, or the array index
		/// throws; each tick is filled through a pointer to its byte view.
		/// </summary>
		public unsafe override void Read(int TickCount)
		{
			NVX.DataTick52 tick = new NVX.DataTick52();
			for (int k = 0; k < TickCount; k++)
			{
				ReadBytes(&tick.DataByte.FixedElementField, WholeTickSize);
				DataTick[k] = tick;
			}
		}
		/// <summary>
		/// index refers to the ticks stored by the last Read.
		/// </summary>
		public override uint GetStatus(int index)
		{
			return DataTick[index].Status;
		}



		public override uint GetCounter(int index)
		{
			return DataTick[index].Counter;

		}
	}
	class MKSFIFOBuffer36 : MKSFIFOBuffer
	{
		public NVX.DataTick36[] DataTick;

		public MKSFIFOBuffer36(int Length):
			base(Length)
		{
			Mode = NVX.DataTickMode.NVX36;
		}

		public override void SetDataTickCount(int TickCount)
		{
			DataTick = new NVX.DataTick36[TickCount];
			WholeTickSize = Marshal.SizeOf(typeof(NVX.DataTick36));
		}
		public unsafe override void Read(int TickCount)
		{
			NVX.DataTick36 tick = new NVX.DataTick36();
			for (int k = 0; k < TickCount; k++)
			{
				ReadBytes(&tick.DataByte.FixedElementField, WholeTickSize);
				DataTick[k] = tick;
			}

		}
		public override uint GetStatus(int index)
		{
			return DataTick[index].Status;
		}
		public override uint GetCounter(int index)
		{
			return DataTick[index].Counter;
		}
	}
	class MKSFIFOBuffer24 : MKSFIFOBuffer
	{
		public NVX.DataTick24[] DataTick;

		public MKSFIFOBuffer24(int Length):
			base(Length)
		{
			Mode = NVX.DataTickMode.NVX24;
		}

		public override void SetDataTickCount(int TickCount)
		{
			DataTick = new NVX.DataTick24[TickCount];
			WholeTickSize = Marshal.SizeOf(typeof(NVX.DataTick24));
		}

		public unsafe override void  Read(int TickCount)
		{
			NVX.DataTick24 tick = new NVX.DataTick24();
			for (int k = 0; k < TickCount; k++)
			{
				ReadBytes(&tick.DataByte.FixedElementField, WholeTickSize);
				DataTick[k] = tick;
			}
		}
		public override uint GetStatus(int index)
		{
			return DataTick[index].Status;
		}

		public override uint GetCounter(int index)
		{
			return DataTick[index].Counter;
		}
	}
}
