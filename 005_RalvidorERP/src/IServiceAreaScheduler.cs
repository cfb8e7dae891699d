using Microsoft.Xna.Framework;
using Ralvidor.ERP.Data;

namespace Ralvidor.ERP
{
	/// <summary>
	/// Decides when the service area is drawn; its methods must be called at the points noted
	/// below.
	/// </summary>
	internal interface IServiceAreaScheduler
	{
		//  it is to be called once per trial at the preparation stage
		void NewTrial(Trial trial);

		//  it is to be called after each change of shown stimulus (previous stimulus must be turned off)
		void NewVisualStimulus();

		//  it is to be called once per XNA update
		void UpdateFlagsControlingServiceAreaDrawing(GameTime gameTime);

		//  it is to be called once per XNA frame
		bool MustDrawServiceAreaOrNot();
	}
}
