/*
 * Holds settings shared by foreign-data import types: the data type, default extension, raw-data
 * flag and fragmented block length, plus a free-disk-space value that XML leaves out. The DataType
 * constructor sets the defaults. The parameterless constructor, which XmlSerializer needs, leaves
 * every field at its type default.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	public class ImportTypeParametersBase
	{
		public ForeignDataFileType DataType;

		public string DefaultExtention;

		public bool RawDataModeEnabled;
		public int MDFXFragmentedBlockSeconds;

		/// <summary>
		/// Doesn't serialize at purpose
		/// </summary>
		[XmlIgnore]
		public Int64 FileCreate_FreeDiskSpace_Bytes = (Int64)0;

		public ImportTypeParametersBase()
			: base()
		{
		}

		public ImportTypeParametersBase(ForeignDataFileType DataType)
		{
			this.DataType = DataType;
			SetDefaultAttributes();
		}

		private void SetDefaultAttributes()
		{
			RawDataModeEnabled = false;
			DefaultExtention = ".mdfx";
			MDFXFragmentedBlockSeconds = 0;
		}

		private void SetMandatoryAttributes()
		{
		}

		public virtual void Validate()
		{
			SetMandatoryAttributes();
		}
		public virtual void SetDefaults() { }

		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Returns the DataType text followed by one space.
		/// </summary>
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.Append(DataType);
			b.Append(" ");
			return b.ToString();
		}

	}

	
}
