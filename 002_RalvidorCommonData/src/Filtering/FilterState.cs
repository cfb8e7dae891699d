namespace Ralvidor.CommonData.Filtering
{
	/// <summary>
	/// Flustrated is 0, so default(FilterState) and any new filter start as Flustrated until
	/// something sets Adapted.
	/// </summary>
	public enum FilterState
	{
		//
		//In general new filter state means fast changes in input signal.
		//So the filter state should be "Flustrated" in this case.
		//Output signal level should be ignored in this case.
		//When no fast changes appear it means the input signal
		//is close to the state when the filter can be described by the dynamic equation.
		//That means the filter state should be "Adapted".
		//Output signal level may be taken in to account in this case.
		//

		Flustrated,
		Adapted,
	}
}
