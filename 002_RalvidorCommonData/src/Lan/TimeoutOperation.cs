/*
 * Runs a delegate asynchronously and waits at most the given timeout, returning its result or true
 * when it finishes in time, else default(T) or false.
 */
using System;

namespace Ralvidor.CommonData.Lan
{
	public class TimeoutOperation
	{
		public static T StartTimeoutOperation<T>(TimeSpan timeout, Func<T> action)
		{
			try
			{
				IAsyncResult result = action.BeginInvoke(null, null);
				// On timeout the delegate keeps running; its exceptions surface only through
				// EndInvoke and are swallowed.
				if (result.AsyncWaitHandle.WaitOne(timeout, false))
				{
					return action.EndInvoke(result);
				}
			}
			catch (Exception)
			{
			}

			return default(T);
		}

		public static bool StartTimeoutOperation(TimeSpan timeout, Action action)
		{
			try
			{
				IAsyncResult result = action.BeginInvoke(null, null);
				if (result.AsyncWaitHandle.WaitOne(timeout))
				{
					action.EndInvoke(result);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
