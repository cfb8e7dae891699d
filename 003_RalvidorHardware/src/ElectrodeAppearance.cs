/*
 * Describes how electrodes are named and numbered. ElectrodeAppearance pairs a UID with a display
 * name, an optional numeric index where -1 means none, and an optional default name.
 * AppearanceResource groups the naming masks, numbering mode, customization flags and electrode
 * array for a device. An extension method tells whether a numeric mode allows an electrode to be
 * on.
 */
namespace Ralvidor.Hardware
{
    using System.Text;
    using Ralvidor.Essentials;

    public static class ElectrodeNumericModeExtentions
    {
        /// <summary>
        /// Only Restricted and Restricted2 return false; every other mode returns true.
        /// </summary>
        public static bool CanBeON(this ElectrodeNumericMode Mode)
        {
            return (Mode != ElectrodeNumericMode.Restricted ) && (Mode != ElectrodeNumericMode.Restricted2); 
        }
    }

    public struct ElectrodeAppearance
    {
        public UID uid;
        public string Name;

        public int NumericIndex;
        public string DefaultAppearanceName;
        public ElectrodeAppearance(UID uid, string Name)
        {
            this.uid = uid;
            this.Name = Name;
            // -1 marks that there is no numeric index, the same marker the string constructor
            // uses.
            this.NumericIndex = -1;
            this.DefaultAppearanceName = null;
        }
        public ElectrodeAppearance(UID uid, string Name, int NumericIndex)
        {
            this.uid = uid;
            this.Name = Name;
            this.NumericIndex = NumericIndex;
            this.DefaultAppearanceName = null;
        }
        /// <summary>
        /// A non-numeric name such as "Fp1" yields index -1, meaning no number.
        /// </summary>
        public ElectrodeAppearance(UID uid, string Name, string NumericName)
        {
            this.uid = uid;
            this.Name = Name;
            NumericIndex = -1;
            // TryParse sets NumericIndex to 0 when it fails, so the value is reset to -1. For
            // example, "12" gives 12.
            if (!int.TryParse(NumericName, out NumericIndex))
                NumericIndex = -1;
            this.DefaultAppearanceName = null;

        }
        public ElectrodeAppearance(UID uid, string Name, int NumericIndex, string DefaultAppearanceName)
        {
            this.uid = uid;
            this.Name = Name;
            this.NumericIndex = NumericIndex;
            this.DefaultAppearanceName = DefaultAppearanceName;
        }
    }
    public struct AppearanceResource
    {
        public string BIOBaseNameMask;

        public string ComplexBaseNameMask;
        public string GND_BaseName;
        public ElectrodeNumericMode NumericMode;
        public int NumericMultiDevicelInc;
        public bool ANYCustomizable;
        public bool BIOCustomizable;
        public bool BIOUserCustomizable;
        public bool ReferentsCustomizable;
        public CreateCommutationMode CreateMode;
        public ElectrodeAppearance[] Electrode;
        /// <summary>
        /// The argument sets only ANYCustomizable. Every other field gets a fixed default: ground
        /// name "GND", Restricted numbering, user BIO customization on, the standard commutation
        /// model, and no electrodes.
        /// </summary>
        public AppearanceResource(bool Customizable)
        {
            BIOBaseNameMask = null;

            ComplexBaseNameMask = null;
            GND_BaseName = "GND";
            ANYCustomizable = Customizable;
            NumericMode = ElectrodeNumericMode.Restricted;
            NumericMultiDevicelInc = 0;
            BIOCustomizable = false;
            BIOUserCustomizable = true;
            ReferentsCustomizable = false;
            CreateMode = CreateCommutationMode.StandardModel;
            Electrode = null;
        }
        public override string ToString()
        {
            // Lists only the BIO mask, the ground name and the numeric mode; the other fields are
            // not included.
            StringBuilder res = new StringBuilder();
                res.AppendLine("BIOBaseNameMask " + BIOBaseNameMask);
                res.AppendLine("GND_BaseName " + GND_BaseName);
                res.AppendLine("NumericMode " + NumericMode.ToString());

            return res.ToString();
        }
    }

    
}
