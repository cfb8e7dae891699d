using System;
using System.Xml.Serialization;

namespace Ralvidor.Calibration
{
    /// <summary>
    /// Класс, в котором хранятся параметры калибровочного файла, которые влияют на обработку
    /// Класс сериализуется в XML-строку, а затем эта XML-строка записывается как часть
    /// секции параметров для записи и обработки амплитуд (CommonChannelsParameters)
    /// + временную метку в файл записи. 
    /// Записанные амплитуды надо уметь обрабатывать с теми ли или иными калибровочными данными.
    /// Соответственно, в обработанных амплитудах должно быть достаточно информации,
    /// чтобы определить, какими калибровочными параметрыми обрабатывались данные. 
    /// </summary>

    public class CalibrationFileParameters
    {
        /// <summary>
        /// Устанавливает начальное состояние объекта (очищает все поля)
        /// </summary>

        public void Clear()
        {
            // Clear restores the same values the field initializers give, so a cleared object
            // serializes the same as a new one.
            Version = 0;
            FullSerialNumber = "";
            // Correction factors reset to 1.0, the neutral multiplier, not to zero, which would
            // wipe out processed amplitudes.
            BandCorrectionLowPass = 1.0f;
            TestGainCorrection = 1.0f;
            // State and CalFileOriginalPath are XmlIgnore, so they never travel with the recording
            // and must be set again after loading.
            State = AcquiredState.Empty;
        }
        // номер версии

        [XmlAttribute(AttributeName = "Version")]
        public int Version = 0;

        /// <summary>
        /// The XML attribute names are what recordings store, so renaming them breaks reading older
        /// files; the field names can change freely.
        /// </summary>
        [XmlAttribute(AttributeName = "Serial")]
        public string FullSerialNumber = "";

        //коэффициент низкочастотной полосной коррекции

        [XmlAttribute(AttributeName = "LF")]
        public float BandCorrectionLowPass = 1.0f;

        // калибровочный множитель для амплитуды испытательного сигнала

        [XmlAttribute(AttributeName = "TSGC")]
        public float TestGainCorrection = 1.0f;

        /// <summary>
        /// Значение перечислимого типа "состояние квитированности"
        /// </summary>

        [XmlIgnore]         // для сериализации сконструирован другой тип!!!
        public AcquiredState State = AcquiredState.Empty;
        /// <summary>
        /// путь к загруженному калибровочному файлу
        /// </summary>

        [XmlIgnore]
        public string CalFileOriginalPath = "";
    }
}
