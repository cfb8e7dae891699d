/*
 * Script command kinds, each a distinct power of two, so the Flags attribute lets several be
 * combined in one value.
 */
using System;

namespace Ralvidor.CommonData.ERP.Data.Commands
{
	[Flags]
	public enum ERPCommandType
	{
		ShowImage = 1,
		Trial = 2,
		SetBackground = 4,
		Wait = 8,
		Pause = 16
	}
}
