/*
 * Base for protocol steps; the constructor tests the runtime type to set CommandType, which is not
 * serialized and so is rebuilt on every construction. A subclass missing from the chain keeps the
 * enum's default.
 */
using System;
using System.Xml.Serialization;
using Ralvidor.CommonData.ERP.Data.Commands;

namespace Ralvidor.ERP.Data.Commands
{
	[Serializable]
	public abstract class ProtocolCommand
	{
		public ProtocolCommand()
		{
			if (this is StartTrialCommand) CommandType = ERPCommandType.Trial;
			else if (this is WaitCommand) CommandType = ERPCommandType.Wait;
			else if (this is PauseCommand) CommandType = ERPCommandType.Pause;
			else if (this is SetBackgroundCommand) CommandType = ERPCommandType.SetBackground;
			else if (this is ShowImageCommand) CommandType = ERPCommandType.ShowImage;
		}

		[XmlIgnore]
		public ERPCommandType CommandType { get; private set; }
	}
}
