namespace Ralvidor.ERP.Sound
{
    using SlimDX.Multimedia;
    using SlimDX.XAudio2;


    class DelayMeasurer
    {
        /// <summary>
        /// Измерение задержек звука здесь не выполняется.
        /// </summary>
        /// <param name="audioEntity">звуковое устройство</param>
        /// <param name="soundDescriptions">описания звуков</param>
        internal static void MeasureDelay(AudioEntity audioEntity, SoundDescription[] soundDescriptions)
        {
        }
    }
}
