/*
 * Lookup helpers for timelines of timed elements and for sets keyed by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.Essentials.Audio;
using System.Media;
using Ralvidor.Essentials;
using System.Runtime.CompilerServices;
using Ralvidor.CommonData.ERP;

namespace Ralvidor.ERP.Data
{
	public static class Extensions
	{
		/// <summary>
		/// Counts elements that start strictly before time, minus one. Starts at 0, 100 and 200 ms
		/// with a time of 150 ms give 1, and an empty timeline or a time of 0 gives -1.
		/// </summary>
		public static int GetOrderNumber<T>(this ICollection<T> timeline, TimeSpan time) where T : IPropertyStartTime
		{
			return timeline.Count(o => o.StartTime < time) - 1;
		}

		/// <summary>
		/// Time is in ticks. If elements have expositions, the first whose start..start+exposition
		/// window holds the time is returned. drawServiceArea marks a zero-exposition hit found in
		/// the window widened with MinVisualStimulLengthSpan. Otherwise the element with the latest
		/// start at or before the time wins.
		/// </summary>
		public static T GetCurrent<T>(this ICollection<T> timeline, long time, out bool drawServiceArea) where T : IPropertyStartTime
		{
			var t = TimeSpan.FromTicks(time);
			drawServiceArea = false;

			T current = default(T);
			if (timeline.FirstOrDefault() is IPropertyExposition)
			{
				current = timeline.FirstOrDefault(s => t >= s.StartTime && t < s.StartTime + ((IPropertyExposition)s).Exposition);
				 
				var temp = timeline.FirstOrDefault(s => t >= s.StartTime && t < s.StartTime + CommonProc.Max(new[] { ((IPropertyExposition)s).Exposition, ErpConst.MinVisualStimulLengthSpan }));
				drawServiceArea = temp != null && ((IPropertyExposition)temp).ExpositionInTicks == 0;
			}
			else
			{
				foreach (var s in timeline)
				{
					if ((current == null && s.StartTime <= t) || (current != null && current.StartTime < s.StartTime && s.StartTime <= t))
						current = s;
				}
			}
			return current;
		}

		public static T GetCurrent<T>(this ICollection<T> timeline, long time) where T : IPropertyStartTime
		{
			bool objut;
			return timeline.GetCurrent(time, out objut);
		}

		public static T GetByID<T>(this ICollection<T> set, string id) where T : IPropertyID
		{
			T result = default(T);
			foreach (var item in set)
			{
				if (item.ID == id)
				{
					result = item;
					break;
				}
			}
			return result;
		}
	}
}
