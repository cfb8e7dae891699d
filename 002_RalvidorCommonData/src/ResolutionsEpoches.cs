/*
 * Five resolution and epoch pairings with consecutive values 0 to 4.
 */
namespace Ralvidor.CommonData
{
	public enum ResolutionsEpoches
	{
		R1_E1											= 0,
		R05_2											= 1,
		R025_E4											= 2,
		R0125_E8										= 3,
		R00625_E16										= 4,
	}
}
