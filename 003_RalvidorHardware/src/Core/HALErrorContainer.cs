namespace Ralvidor.Hardware
{
    /// <summary>
    /// Код последней ошибки HAL и кода ядра, shared by a device and its bound protocol.
    /// </summary>
    public class HALErrorContainer
    {
        /// <summary>
        /// Код ошибки HAL
        /// </summary>
        public HALErrorCode Code { get; private set; } = HALErrorCode.OK;

        /// <summary>
        /// Код ошибки ядра
        /// </summary>
        public HALCoreErrorCode CoreCode { get; private set; } = HALCoreErrorCode.OK;

        /// <summary>
        /// Код успешного выполнения
        /// </summary>
        public HALErrorCode OK
        {
            get { return HALErrorCode.OK; }
        }

        /// <summary>
        /// Assigning OK also clears the core code, so a new operation starts without the last
        /// failure's detail.
        /// </summary>
        public void Assign(DeviceDescription Description, HALErrorCode Code)
        {
            this.Code = Code;
            if (Code == HALErrorCode.OK)
                CoreCode = HALCoreErrorCode.OK;
        }

        public void AssignCoreCode(HALCoreErrorCode CoreCode)
        {
            this.CoreCode = CoreCode;
        }
    }
}
