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
	}
}
