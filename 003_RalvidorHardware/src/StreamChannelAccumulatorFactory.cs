/*
 * Keeps an ordered list of per-stream channel accumulators and gives each one a base index, so
 * that their channels occupy consecutive ranges of one combined input channel numbering. The list
 * is created on first use by either Clear or AddStreamAccumulator, and ChannelCount sums the
 * channels across all entries.
 */
using System.Collections.Generic;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class StreamChannelAccumulatorFactory
    {
	    public List<StreamChannelAccumulator> StreamAccList;

        public void Clear()
        {
            if (StreamAccList == null)
                StreamAccList = new List<StreamChannelAccumulator>();

            if (StreamAccList != null)
            {
                // Each accumulator is cleared before it is dropped, and the same list object is
                // then emptied and reused rather than replaced.
                foreach (StreamChannelAccumulator StreamAcc in StreamAccList)
                    StreamAcc.Clear();
            }     
                      
            StreamAccList.Clear();            
        }

        //потоки каналов аккумулируются независимо
        public void AddStreamAccumulator(ChannelStreamID streamID,int TickLength, int ChannelCount, int ServiceChannelCount)
        {
            if (StreamAccList == null)
                StreamAccList = new List<StreamChannelAccumulator>();

            //последний водоспад
            StreamChannelAccumulator ItcAccLast = null;
            if(StreamAccList.Count>0)
                ItcAccLast = StreamAccList[StreamAccList.Count - 1];

            //новый водоспад
            StreamChannelAccumulator ItcAcc = new StreamChannelAccumulator(streamID, TickLength, ChannelCount, ServiceChannelCount, 1);
            // For example, if the last accumulator has base 4 and ChannelCount 3, the new one
            // starts at 7. The first accumulator always starts at 0.
            if (ItcAccLast!=null)
                ItcAcc.DataInChannelBaseIndex = ItcAccLast.DataInChannelBaseIndex + ItcAccLast.ChannelCount;
            else
                ItcAcc.DataInChannelBaseIndex = 0;

            StreamAccList.Add(ItcAcc);
        }

        public int ChannelCount
        {
            get
            {
                int Count = 0;

                // StreamAccList stays null until Clear or AddStreamAccumulator has run, so reading
                // this property earlier throws NullReferenceException.
                foreach (StreamChannelAccumulator ItcAcc in StreamAccList)
                    Count += ItcAcc.ChannelCount;

                return Count; 
            }
        }

    }
}
