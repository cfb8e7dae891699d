/*
 * Stores a point by the spherical angles Phi and Theta and the radius R, which are the only fields
 * written to XML; the integer X, Y and Z are filled from them by SphereToDecart.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class Coordinate : ICloneable
    {
        [XmlAttribute(AttributeName="Phi")]
        public double Phi;
        [XmlAttribute(AttributeName="Theta")]
        public double Theta;
        [XmlAttribute(AttributeName="R")]
        public double R;
        [XmlIgnore]
        public int X;
        [XmlIgnore]
        public int Y;
        [XmlIgnore]
        public int Z;
        [XmlIgnore]
        public double Impedance;
        [XmlIgnore]
        public UID uid;

        public Coordinate()
        {
        }

        /// <summary>
        /// R stays 0 here unless it is set afterwards.
        /// </summary>
        public Coordinate(double Phi, double Theta)
        {
            this.Phi = Phi;
            this.Theta = Theta;
        }

        public object Clone()
        {
            Coordinate target = (Coordinate) base.MemberwiseClone();
            return target;
        }

        public void SphereToDecart()
        {
            UIDDefaultsEx.SphereToDecart(this.Phi, this.Theta, this.R, ref this.X, ref this.Y, ref this.Z);
        }

        /// <summary>
        /// Only the two angles are printed; R and the Cartesian values are left out.
        /// </summary>
        public override string ToString()
        {
            return (this.Phi.ToString() + " " + this.Theta.ToString());
        }
    }
}
