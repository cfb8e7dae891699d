/*
 * Holds LowFilter, HighFilter and two notch slots for one channel group, plus the Inverted and
 * Affected flags. SetState pushes one FilterState to each filter that is set and skips null slots,
 * so a partly filled group works; the constructor leaves every slot null.
 */
namespace Ralvidor.CommonData.Filtering
{
	public class FilterGroup
	{
		public Filter       LowFilter    = null;
		public Filter       HighFilter   = null;
		public Filter[]     NotchFilter  = new Filter[2];
		public bool         Inverted     = false;
		public bool         Affected     = false;

		public FilterGroup()
		{
			this.LowFilter      = null;
			this.HighFilter     = null;
			this.NotchFilter[0] = null;
			this.NotchFilter[1] = null;
			this.Inverted       = false;
			this.Affected       = false;
		}

		public void SetState(FilterState state)
		{
			if(this.LowFilter != null)
				this.LowFilter.State = state;
			if(this.HighFilter != null)
				this.HighFilter.State = state;
			if(this.NotchFilter[0] != null)
				this.NotchFilter[0].State = state;
			if(this.NotchFilter[1] != null)
				this.NotchFilter[1].State = state;

		}

	}
}
