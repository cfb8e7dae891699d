namespace Ralvidor.CommonData
{
	/// <summary>
	/// None is zero, so a default value decodes nothing.
	/// </summary>
	public enum StringDecodeMode
	{
		None											= 0,
		Display											= 1,
		Insert											= 2,
		/// <summary>
		/// The text as stored, with neither part split off nor line breaks expanded.
		/// </summary>
		Raw												= 3,
	}
}
