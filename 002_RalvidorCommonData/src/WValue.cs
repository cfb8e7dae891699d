/*
 * Base class for weight values: Clear does nothing and Clone makes a member-wise copy, and
 * subclasses can override both.
 */
using System;

namespace Ralvidor.CommonData
{
	public class WValue : ICloneable
	{
		public WValue()
		{
		}

		public virtual void Clear()
		{

		}

		public virtual Object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
