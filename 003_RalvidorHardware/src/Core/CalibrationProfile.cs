using System;
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Калибровочный профиль устройства: the calibration file of an opened device, read from the
    /// device memory for the resource it belongs to.
    /// </summary>
    [Serializable]
    public class CalibrationProfile : CalibrationFile
    {
        /// <summary>
        /// Прочитать профиль из образа памяти устройства; the codes are those of
        /// CalibrationFile.Read (0 success, 1 no data, 2 checksum mismatch).
        /// </summary>
        public static int Read(ref CalibrationFile Calibration, Resource_MultiChannel Resource, byte[] Memory)
        {
            if (Calibration == null)
                Calibration = new CalibrationProfile();
            Calibration.Resource = Resource;
            return Read(ref Calibration, Memory);
        }
    }
}

namespace Ralvidor.Calibration
{
    /// <summary>
    /// Срез калибровки: the entries of one calibration set
    /// </summary>
    [Serializable]
    public class CalibrationSlice
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Entry")]
        public List<CalEntry> entries = new List<CalEntry>();
    }
}
