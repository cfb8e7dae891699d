/*
 * A protocol step with no data; the base constructor sets its CommandType to Pause.
 */
using System;
using System.Diagnostics;

namespace Ralvidor.ERP.Data.Commands
{
	[Serializable]
	[DebuggerDisplay("{CommandType}")]
	public class PauseCommand: ProtocolCommand
	{
	}
}
