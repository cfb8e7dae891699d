/*
 * Entry point that hands the command-line arguments to the shared module controller's Start.
 */
namespace Ralvidor.ERP
{
	using System;

	public class Program
	{
		[STAThread]
		public static void Main( string[] args )
		{
			ErpModuleController.Instance.Start( args );
		}
	}
}
