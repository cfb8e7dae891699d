using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Identity of a library item. CompactFileName is the file's path under the library root
	/// without its extension, and Status tracks unsaved changes; neither is stored in the item's
	/// own file.
	/// </summary>
	[Serializable]
	public class LibraryItemParameters : ICloneable
	{
		[XmlAttribute(AttributeName = "Name")]
		public string Name;

		[XmlAttribute(AttributeName = "Thumbnail")]
		public string Thumbnail;

		/// <summary>
		/// Set for the items the program provides itself; empty for user items.
		/// </summary>
		[XmlAttribute(AttributeName = "ServiceID")]
		public string ServiceID;

		[XmlAttribute(AttributeName = "Localized")]
		public bool IsLocalized;

		[XmlIgnore]
		public string CompactFileName;

		[XmlIgnore]
		public LibraryItemStatus Status = LibraryItemStatus.Unchanged;

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
