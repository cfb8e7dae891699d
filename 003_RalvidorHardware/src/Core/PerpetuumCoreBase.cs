namespace Ralvidor.Hardware.Core
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using Ralvidor.Essentials;

	/// <summary>
	/// Core that runs a background packet processing loop and keeps the received packets in a list.
	/// </summary>
	internal class PerpetuumCoreBase : CoreBase
	{
		// Some variables to implement a two-class logic used
		// by some protocols, significantly implementing two modes of operation:
		// async (the base) and sync.

		/// <summary>
		/// Represents a task for sending data.
		/// </summary>
		private Task qtask;

		/// <summary>
		/// Set to true after the send thread start.
		/// </summary>
		private bool ThreadInitialized;

		/// <summary>
		/// Signals if the thread can carry out the next iteration.
		/// </summary>
		private ManualResetEvent eventReset;

		/// <summary>
		/// Signals the thread to leave the processing loop.
		/// </summary>
		private ManualResetEvent eventBreak;

		/// <summary>
		/// Completion event.
		/// </summary>
		private ManualResetEvent eventComplete;

		/// <summary>
		///  Used by the driver to recieve data and keep them in FIFO.
		/// </summary>
		private List<IThreadablePacket> PacketList;

		/// <summary>
		/// This class variable is set to true if the thread has been 
		/// terminated.
		/// </summary>
		private bool Terminated = false;

		/// <summary>
		/// Continuous running mode flag.
		/// </summary>
		private volatile bool perpetuum;

		/// <summary>
		/// Flag indicates if the receive thread is running.
		/// </summary>
		private volatile bool playing;

		/// <summary>
		/// Default packet wait timeout in milliseconds.
		/// </summary>
		private const int DefaultPacketWaitTimeOut = 500;

		/// <summary>
		/// Constructor.
		/// </summary>
		public PerpetuumCoreBase()
			: base()
		{
		}

		/// <summary>
		/// Start of the packet processing loop. 
		/// Virtual method for Asynchronous mode only
		/// is not used in Synchronous mode at all.
		/// </summary>
		protected override void StartPacketProcessingLoop()
		{
			// Cleared before the task starts so that a failure in the lines below leaves the loop
			// marked as not started.
			ThreadInitialized = false;
			if (PacketList == null)
			{
				PacketList = new List<IThreadablePacket>();
			}

			eventReset = new ManualResetEvent(false);
			eventBreak = new ManualResetEvent(false);
			playing = false;
			Perpetuum = false;
			Terminated = false;
			// LongRunning asks the scheduler for a dedicated thread, since ProcessLoop blocks on
			// eventReset for as long as the core lives.
			qtask = Task.Factory.StartNew(() => ProcessLoop(), TaskCreationOptions.LongRunning);
			ThreadInitialized = true;
		}

		/// <summary>
		/// Stop of the packet processing loop.
		/// </summary>
		protected override void StopPacketProcessingLoop()
		{
			if (qtask != null)
			{
				// Terminated must be set before the events are signalled, so a loop woken from
				// eventReset.WaitOne sees it and leaves at once.
				Terminated = true;
				// Both events are set: eventReset wakes an idle loop, and eventBreak ends the
				// do-while of a loop that is already running.
				eventReset.Set();
				eventBreak.Set();
				// Busy-waits until the task finishes, so this call blocks for as long as one
				// WaitAndEnlistThreadablePackets call takes.
				while (!qtask.IsCompleted)
				{
					Thread.Sleep(1);
				}
				ThreadInitialized = false;
			}
		}

		/// <summary>
		/// Define perpetuuum running mode.
		/// </summary>
		public bool Perpetuum
		{
			get
			{
				return perpetuum;
			}

			set
			{
				perpetuum = value;
			}
		}

		/// <summary>
		/// Define the resume-to-run state of the thread.
		/// When the library operates in async mode,
		/// enabling this property will make the processing loop start the next
		/// iteration. Setting the property to false will idle the loop.
		/// </summary>
		private bool Running
		{
			get
			{
				return playing;
			}

			// Setting true releases the loop from eventReset.WaitOne; setting false makes the next
			// idle iteration block there again.
			set
			{
				playing = value;
				if (value == true)
				{
					eventReset.Set();
				}
				else
				{
					eventReset.Reset();
				}
			}
		}

		/// <summary>
		/// The base library thread function. An endless loop that is started
		/// in async mode.
		/// </summary>
		/// <returns>Dummy.</returns>
		private bool ProcessLoop()
		{
			do
			{
				// An idle loop blocks here rather than spinning; GetPacket or
				// StopPacketProcessingLoop is what wakes it.
				if (playing == false)
				{
					eventReset.WaitOne();
					if (Terminated)
					{
						break;
					}
				}

				// In Perpetuum mode the loop keeps transferring even when playing is false, so
				// packets pile up without a caller.
				if (playing || Perpetuum)
				{
					WaitAndEnlistThreadablePackets();
					if (errorCode != CoreErrorCode.NoError)
					{
						// After an error the loop goes back to idle and does not retry until a
						// caller sets Running again.
						Running = false;
					}

					// Outside Perpetuum each wake-up does exactly one transfer, then the loop
					// idles until the next request.
					if (Perpetuum == false)
					{
						Running = false;
					}
				}

				Thread.Sleep(0);
			}
			while (!eventBreak.WaitOne(0, true));
			// thread terminates

			return true;
		}

		/// <summary>
		/// Device-specific transceiving function.
		/// </summary>
		/// <returns>
		///		<b>true</b> - Successfull transfer,<br />
		///		<b>false</b> - There was an error while transferring to/from one of the devices.
		///	</returns>
		public virtual bool WaitAndEnlistThreadablePackets()
		{
			return false;
		}

		/// <summary>
		/// Deletes all packets in the receive packet array.
		/// </summary>
		/// <param name="PacketTypeCode">Code of the packets to clear. 
		/// The parameter allows to keep the managed packets untouched while deleting the rest, helpful for clearing parallel messaging
		/// Value -1 clears all packets in the list.</param>
		public override void ClearPacketList(int PacketTypeCode = -1)
		{
			lock (packetListLocker)
			{
				if (PacketList == null)
				{
					PacketList = new List<IThreadablePacket>();
				}

				// -1 empties the whole list; any other code removes only packets of that type and
				// keeps the rest in arrival order.
				if (PacketTypeCode == -1)
				{
					PacketList.Clear();
				}
				else
				{
					PacketList.RemoveAll((IThreadablePacket x) => x.GetPacketTypeCode() == PacketTypeCode);
				}

			}
		}

		/// <summary>
		/// Gets the number of received packets in the list.
		/// </summary>
		public int PacketCount
		{
			get
			{
				lock (packetListLocker)
				{
					if (PacketList != null)
					{
						return (PacketList.Count);
					}
				}
				// -1 tells callers the list was never created, as opposed to 0 for an empty list.
				return -1;
			}
		}

		/// <summary>
		/// The object used to synchronize the threads when accessing the packet list.
		/// </summary>
		private object packetListLocker = new object();

		/// <summary>
		/// Called by derived class to enlist a packet.
		/// </summary>
		/// <param name="thpacket">The parsed packet.</param>
		protected void EnlistPacket(IThreadablePacket thpacket)
		{
			lock (packetListLocker)
			{
				if (PacketList == null)
				{
					PacketList = new List<IThreadablePacket>();
				}

				PacketList.Add(thpacket);
			}
		}

		/// <summary>
		/// Elements added to the packetlist.
		/// </summary>
		/// <param name="list">IThreadablePacket objects.</param>
		protected void EnlistPacketPile(List<IThreadablePacket> list)
		{
			lock (packetListLocker)
			{
				if (PacketList == null)
				{
					PacketList = new List<IThreadablePacket>();
				}

				foreach (IThreadablePacket thpacket in list)
				{
					PacketList.Add(thpacket);
				}
			}
		}

		/// <summary>
		/// Tries to take a valid packet from the received packet list.
		/// If no packet arrives within the specified timeout or an error
		/// occurs, the function returns null.
		/// </summary>
		/// <param name="isPacketValid">Predicate that accepts the wanted packet.</param>
		/// <param name="PacketWaitTimeOut">Wait timeout in milliseconds.</param>
		/// <returns>Found packet if successful, otherwise null.</returns>
		private IThreadablePacket GetPacketFromListInternal(IsPacketValid isPacketValid, int PacketWaitTimeOut)
		{
			Stopwatch packetWaitWatch = new Stopwatch();

			packetWaitWatch.Restart();
			while (true)
			{
				IThreadablePacket packet = null;

				lock (packetListLocker)
				{
					// PacketCount takes packetListLocker again; this works because C# locks are
					// re-entrant on the same thread.
					if (PacketCount > 0)
					{
						// Scans from the oldest packet, so the earliest packet accepted by the
						// predicate is taken and all others stay queued.
						foreach (IThreadablePacket thpacket in PacketList)
						{
							if (isPacketValid(thpacket) == true)
							{
								packet = thpacket;
								break;
							}
						}

						if (packet != null)
						{
							PacketList.Remove(packet);
							return (packet);
						}
					}
				}

				// The timeout is checked only after a scan, so a timeout of 0 still does one scan
				// before returning null.
				if ((errorCode != CoreErrorCode.NoError) || (packetWaitWatch.ElapsedMilliseconds > PacketWaitTimeOut))
				{
					break;
				}

				// Here the loop gives back the thread's share of CPU time
				// to the driver's transmitting and receiving thread.
				if ((!Perpetuum) && (!playing) && (errorCode == CoreErrorCode.NoError))
				{
					// Wakes the idle loop for one more transfer while the caller is still waiting;
					// not needed in Perpetuum mode.
					Running = true;
				}

				Thread.Sleep(1);
			}

			return null;
		}

		/// <summary>
		/// Tries to take a packet from the received packet list. If no
		/// packet arrives within the specified timeout, the function returns null.
		/// </summary>
		/// <param name="isPacketValid">Predicate that accepts the wanted packet.</param>
		/// <param name="PacketWaitTimeOut">Wait timeout in milliseconds.</param>
		/// <returns>Found packet if successful, otherwise null.</returns>
		public IThreadablePacket GetPacket(IsPacketValid isPacketValid, int PacketWaitTimeOut = 500)
		{
			// In Perpetuum mode the loop is left running after the call returns, so packets keep
			// arriving between requests.
			if (Perpetuum)
			{
				if (!Running)
				{
					Running = true;
				}
				return GetPacketFromListInternal(isPacketValid, PacketWaitTimeOut);
			}
			else
			{
				try
				{
					Running = true;
					return GetPacketFromListInternal(isPacketValid, PacketWaitTimeOut);
				}
				finally
				{
					// Outside Perpetuum, finally puts the loop back to idle even when the search
					// throws or times out.
					Running = false;
				}
			}
		}
	}
}
