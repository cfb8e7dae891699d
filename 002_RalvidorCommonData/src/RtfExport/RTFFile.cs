using System.Text;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.RtfExport
{
	//***************************************************************************
	public enum RTFFileError
	{
		/// <summary>
		/// OK is zero; the later codes follow as 1 to 4.
		/// </summary>
		OK = 0,
		OpenError,
		CloseError,
		WriteError,
		NotEnoughSpace,
	}
	//***************************************************************************
	public delegate StringBuilder GetRTFFileCellContext(RTFFile ftf, string Text, int Col, int Row);
}
