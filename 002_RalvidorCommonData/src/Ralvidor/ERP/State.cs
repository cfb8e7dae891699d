/*
 * Holds an ERPState, a loading percentage and an observable list of DateTime values for shown
 * trials.
 */
using System;
using System.Collections.ObjectModel;
using Ralvidor.CommonData.ERP;
using Ralvidor.ERP;

namespace Ralvidor.ERP
{
	public class State
	{
		public ERPState ERPState { get; set; }
		public float LoadingPercentage = 0;
		public ObservableCollection<DateTime> ShownTrials = new ObservableCollection<DateTime>();
	}
}
