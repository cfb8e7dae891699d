namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Класс, содержащий информацию о ПК.
    /// </summary>
    [Serializable]
    public class PCData
    {
        /// <summary>
        /// Public parameterless constructor for serializers.
        /// </summary>
        public PCData() { }

        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        [DataMember]
        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the operating system.
        /// </summary>
        /// <value>The operating system.</value>
        [DataMember]
        public string OS { get; set; }

        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>The ip.</value>
        [XmlIgnore]
        public string IP { get; set; }

        public override string ToString() { return OS; }
    }
}
