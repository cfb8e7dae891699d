/*
 * Weight for a single UID that starts at UID 990 with weight 0 and uses WValue's member-wise
 * Clone.
 */
using System.Xml.Serialization;

using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public class WSingleValue : WValue
	{
		[XmlAttribute(AttributeName = "UID")]
		public UID UID = (UID)990;

		[XmlAttribute(AttributeName = "Weight")]
		public int wvalue;

		public WSingleValue()
		{
			UID = (UID)990;

			this.Clear();
		}

		public WSingleValue(UID UID)
		{
			this.UID = UID;

			this.Clear();
		}

		public override void Clear()
		{
			wvalue = 0;
		}
	}
}
