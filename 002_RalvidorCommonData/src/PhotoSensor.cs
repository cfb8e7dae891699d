/*
 * Photo sensor placement settings; the converter and Description attributes let a property grid
 * expand the object and show the texts, with SensorSize given in millimeters.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace Ralvidor.CommonData
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PhotoSensor
    {
        [Description("Отступ по горизонтали")]
        public double IndentX { get; set; }

        [Description("Отступ по вертикали")]
        public double IndentY { get; set; }


        [Description("Размер области фотодатчика в миллиметрах")]
        public Size SensorSize { get; set; }
        public PhotoSensor() { }

    }
}
