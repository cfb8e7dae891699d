/*
 * Adds FIR filtering of one channel to FilterManager, working in place on a wrap-around buffer
 * that stores ColCount time ticks of RowCount interleaved channels. Both methods copy the
 * channel's samples into a temporary array, run the coefficients in FirSpec over them, and write
 * the results over the original samples from StartTic up to StopTic. FirSpec must be set before
 * either method is called.
 */
using Ralvidor.Essentials;
using Ralvidor.CommonData.Filtering;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Класс дополнительных фильтров Ralvidor.EnT
    /// </summary>
    public class FilterManagerEx : FilterManager
    {
        /// <summary>
        /// Спецификация КИХ фильтра
        /// </summary>
        public FirSpecification FirSpec = null;

        /// <summary>
        /// Конструктор класса фильтров
        /// </summary>
        /// <param name="FilterCount">
        /// Колличество параллельно работающих(в разных потоках) фильтров
        /// </param>
        /// <param name="RowCount">
        /// Количество строчек в обрабатываемых массивах (колличетсво каналов)
        /// </param>
        /// <param name="ColCount">
        /// Количество столбцов в обрабатываемых массивах
        /// </param>
        public FilterManagerEx(int FilterCount, int RowCount, long ColCount)
            : base(FilterCount, RowCount, ColCount)
        {
        }

        /// <summary>
        /// Clears FirSpec after the base cleanup, so a new specification must be assigned before
        /// filtering again.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            FirSpec = null;
        }



        /// <summary>
        /// Метод фильтрации данных одного канала фильтром КИХ
        /// </summary>
        public unsafe void ProcessDataChannelFIR(float[] Data, int ChannelIndex, int DataIndex, long StartTic, long StopTic)
        {
            // Sample (tick, channel) sits at tick % ColCount * RowCount + channel; stepping by
            // RowCount moves to the next tick and wraps at _dataSize. With RowCount 8 and ColCount
            // 1000, tick 1003 of channel 2 is at 3 * 8 + 2 = 26.
            int _dataSize = (int)(ColCount * RowCount);
            int _firSize = FirSpec.Coef.Length;

            float[] Temp = new float[ColCount]; 

            int _startIndex = (int)(StartTic % ColCount * RowCount + DataIndex);
            int _processSize = (int)(StopTic - StartTic);

            int _tempIndex = _startIndex;

            // Skipping the first _shift samples, half the tap count, aligns each output with the
            // middle tap rather than the newest sample; tail slots that are never filled stay 0.
            int _shift = _firSize / 2;
            for (int i = 0; i < ColCount; i++)
            {
                if (i >= _shift)
                {
                    Temp[i - _shift] = Data[_tempIndex];
                }
                _tempIndex += RowCount;
                if (_tempIndex >= _dataSize)
                    _tempIndex -= _dataSize;
            }

            // IPP keeps its delay line in this buffer, sized at twice the tap count. The state is
            // created on each call and freed after the loop, so no filter history carries over
            // between calls.
            float[] _FIRBuffer = new float[_firSize * 2];
            float _RES = 0f;

            fixed (float* pdata = &Data[0], pTemp = &Temp[0], pBuffer = &_FIRBuffer[0], pcoef = &FirSpec.Coef[0])
            {
                float* pres = &_RES;
                ipp.IppsFIRState_32f* tempFIR;
                ipp.sp.ippsFIRInitAlloc_32f(&tempFIR, pcoef, _firSize, pBuffer);
                long _index = _startIndex;
                for (int i = 0; i < _processSize; i++)
                {
                    // One output per input sample; Temp is a copy, so writing results over Data
                    // does not feed back into later inputs.
                    ipp.sp.ippsFIROne_32f(pTemp[i], pres, tempFIR);
                    pdata[_index] = *pres;
                    _index += RowCount;
                    if (_index >= _dataSize)
                        _index -= _dataSize;
                }
                ipp.sp.ippsFIRFree_32f(tempFIR);
            }
        }
        /// <summary>
        /// Метод фильтрации данных одного канала фильтром КИХ
        /// </summary>
        public unsafe void ProcessDataChannelFIR_(float[] Data, int ChannelIndex, int DataIndex, long StartTic, long StopTic)
        {
            int _dataSize = (int)(ColCount * RowCount);
            int _firSize = FirSpec.Coef.Length;
            // Temp gets _shift leading zeros and zero padding at the tail, so the direct sum below
            // can read _firSize samples ahead for every output.
            float[] Temp = new float[ColCount + _firSize];

            int _startIndex = (int)(StartTic % ColCount * RowCount + DataIndex);
            

            int _tempIndex = _startIndex;

            int _shift = _firSize / 2;
            for (int i = 0; i < ColCount; i++)
            {
                int _tempPlacing = i + _shift;
                Temp[_tempPlacing] = Data[_tempIndex];
                _tempIndex += RowCount;
                if (_tempIndex >= _dataSize)
                    _tempIndex -= _dataSize;
            }

            int _processSize = (int)(StopTic - StartTic);

            fixed (float* pdata = &Data[0], pTemp = &Temp[0], pcoef = &FirSpec.Coef[0])
            {
                int _firIndex;
                long _index = _startIndex;
                // Direct convolution without IPP: output i is the sum of Coef[k] * Temp[i + k].
                // With 5 taps, _shift is 2 and output i uses input samples i - 2 to i + 2 around
                // the same tick, with zeros before StartTic.
                for (int i = 0; i < _processSize; i++)
                {
                    pdata[_index] = 0;
                    _firIndex = 0;
                    for (; _firIndex < _firSize; _firIndex++)
                    {
                        pdata[_index] += pcoef[_firIndex] * pTemp[i + _firIndex];
                        
                    }
                    _index += RowCount;
                    if (_index >= _dataSize)
                        _index -= _dataSize;
                }
            }
        }
    }
}
