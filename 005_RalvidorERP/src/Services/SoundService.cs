/*
 * Lazily builds one 16-element float matrix with only entries 10 and 15 set to 1, caches it, and
 * returns that same array to every caller.
 */
namespace Ralvidor.ERP.Services
{
    using SlimDX.XAudio2;
    using Ralvidor.ERP.Sound;

    class SoundService
    {
        private static float[] matrix;

        public static float[] GetMatrix()
        {
            if (matrix != null)
                return matrix;

            matrix = new float[16];
            matrix[10] = 1;
            matrix[15] = 1;

            return matrix;
        }
    }
}
