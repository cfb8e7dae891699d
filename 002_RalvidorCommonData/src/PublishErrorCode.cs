/*
 * Publishing result codes 0 to 13, with OK as 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishErrorCode
	{
		OK												= 0,
		Adandoned										= 1,
		DumpError										= 2,
		PublishableError								= 3,
		SessionUnknown									= 4,
		TargetUnknown									= 5,
		DataFormatUnknown								= 6,
		/// <summary>
		/// These four RTF file codes share their names with the failure members of RTFFileError,
		/// but their values are 7 to 10 rather than 1 to 4.
		/// </summary>
		RTFFileOpenError								= 7,
		RTFFileCloseError								= 8,
		RTFFileWriteError								= 9,
		RTFFileNotEnoughSpace							= 10,
		FileCreateFail									= 11,
		ClipboardException								= 12,
		PictureOutOfMemory								= 13,
	}
}
