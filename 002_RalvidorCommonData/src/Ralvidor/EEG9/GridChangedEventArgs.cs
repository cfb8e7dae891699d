/*
 * Event data for a grid change: its level, the column type and the row index, held in public
 * writable fields.
 */
using System;
using System.Windows.Forms;

namespace Ralvidor.EEG9
{
	public class GridChangedEventArgs: EventArgs
	{
		public GlobalGridChangeLevel Level;
		public GridEditorColumnType ColumnType;
		public int RowIndex;

		public GridChangedEventArgs(GlobalGridChangeLevel Level,
			GridEditorColumnType ColumnType, int RowIndex)
		{
			this.Level = Level;
			this.ColumnType = ColumnType;
			this.RowIndex = RowIndex;
		}
	}
}
