using BTHLEFW;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// Device-state helpers imported with "using static" by the BLE protocols.
    /// </summary>
    internal static class FTDevice
    {
        /// <summary>
        /// Whether the state means the link is down or could not be made; the states are the
        /// ones BLECommon.IsConnectionError lists.
        /// </summary>
        public static bool IsConnectionError(BLEErrorState ErrorState)
        {
            return ErrorState.IsConnectionError();
        }
    }
}
