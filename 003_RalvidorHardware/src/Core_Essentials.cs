/*
 * Carries hardware core events and wraps a CoreBase in a holder with an optional one-shot kill
 * timer. StartKillTimer arms a System.Timers.Timer whose Elapsed handler runs the supplied
 * callback once and then clears the timer. PreventKillTimer cancels the timer and RestartKillTimer
 * restarts its countdown. Conforms filters holders by the protocol class in the core's
 * description, and ToString reads that description for display.
 */
using System;
using System.Text;
using System.Threading;
using System.Timers;

using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{	
    public class CoreEventEventArgs : EventArgs
	{
		// variables
		public object EventPacketObj;

		// constructors
		public CoreEventEventArgs(object EventPacketObj) : base()
		{
			this.EventPacketObj = EventPacketObj;
		}

		// overriders
		public override string ToString()
		{
			return "";
		}
	}
	
	internal struct LedPair
	{
		public byte ChannelCode;		// is UID pinternal for 3 channels
		public byte LedValue;
		
		public LedPair(byte ChannelCode, byte LedValue)
		{
			this.ChannelCode = ChannelCode;
			this.LedValue = LedValue;
		}
		
		public LedPair(LedPair pair)
		{
			this.ChannelCode = pair.ChannelCode;
			this.LedValue = pair.LedValue;
		}
	}
	
	
	
	public class StockedCoreObject
	{
		internal CoreBase Core {get; private set;}
		
		/// <summary>
		/// Null when no timer is armed, after it has fired, or after PreventKillTimer.
		/// KillTimerEvent compares the firing timer with this reference so that stale timers are
		/// ignored.
		/// </summary>
		System.Timers.Timer killtimer;
		/// <summary>
		/// Default countdown in milliseconds, which is one minute.
		/// </summary>
		const int StandardInterval = 60000;
		
		private KillTimerCallBack CallBack;

		/// <summary>
		/// Starting again replaces the timer reference; a previous timer that still fires is
		/// disabled by KillTimerEvent and does nothing.
		/// </summary>
		internal void StartKillTimer(KillTimerCallBack CallBack, int Interval = StandardInterval)
		{
			this.CallBack = CallBack;
			this.killtimer = new System.Timers.Timer();
			this.killtimer.Interval = Interval;
			this.killtimer.Elapsed += new ElapsedEventHandler(KillTimerEvent);
			killtimer.Enabled = true;

		}
		
		private void KillTimerEvent(Object Obj, System.EventArgs Args)
		{
			System.Timers.Timer firing = Obj as System.Timers.Timer;
			if (firing != killtimer)
			{
				if (firing != null)
				{
					firing.Enabled = false;
				}
				return;
			}
			if (killtimer != null)
			{
				// Elapsed repeats by default, so the timer is disabled before the callback to make
				// it fire only once.
				killtimer.Enabled = false;

				if (CallBack != null)
				{
					CallBack(this);
				}
				// Cleared after the callback, so KillTimerEnabled reports false and later Prevent
				// or Restart calls do nothing.
				killtimer = null;
			}
		}
		
		public void PreventKillTimer()
		{
			if (killtimer != null)
			{
				killtimer.Stop();
				killtimer = null;
			}
		}
		
		public void RestartKillTimer()
		{
			if (killtimer != null)
			{
				// Stop then Start restarts the countdown at the full interval, so each call
				// postpones the kill. It does nothing once the timer has fired or been prevented.
				killtimer.Stop();
				killtimer.Start();
			}
		}
		
		private bool KillTimerEnabled
		{
			get
			{
				if (killtimer != null)
				{
					return killtimer.Enabled;
				}
				return false;
			}
		}

		internal StockedCoreObject(CoreBase Core)
		{
			this.Core = Core;
		}
		
		public bool Conforms(ProtocolClassID protocolClass)
		{
			// test addendum (logical)
			if (protocolClass == ProtocolClassID.ANY)
			{
				// ANY matches every holder, even one whose Core or Description is null.
				return true;
			}
			else
			{
				// For any other class, a match needs a non-null Core and Description with the same
				// protocol class; a null link at any level yields false.
				if (Core != null)
				{
					if (Core.Description	!= null)
					{
						if (Core.Description.ProtocolClass == protocolClass)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		
		
		public override string ToString()
		{
			StringBuilder strBuilder = new StringBuilder();
			// Dereferences Core.Description directly, so it expects both to be set.
			strBuilder.Append(Core.Description.HardwareClass);
			strBuilder.Append(" ");
			strBuilder.Append(Core.Description.ProtocolClass);
			strBuilder.Append(" ");
			strBuilder.Append(Core.Description.DriverName);
			strBuilder.Append(" ");
			strBuilder.Append(Core.Description.DriverSerialNumber);
			strBuilder.Append(" Killing: ");
			strBuilder.Append(KillTimerEnabled);
			return strBuilder.ToString();
		}

	}	
	
	
	
}
