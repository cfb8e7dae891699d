using System;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Restrictions on what an occurrence template may be linked to; stored as the template's
	/// "Restrictions" element, and absent (null) when there are none.
	/// </summary>
	[Serializable]
	public class OccurrenceLinkRestrictions
	{
	}
}
