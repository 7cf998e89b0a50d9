using System.Windows.Forms;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
	///<summary>Provides data for the BeforeCellEdit, AfterCellEdit and HideCellEdit events</summary>
	public class ListViewCellEditEventArgs : LabelEditEventArgs
	{
		private int m_column;

		public ListViewCellEditEventArgs( int row, int column, string label ) : base( row, label )
		{
			m_column = column;
		}

		///<summary>Gets the index of the row whose cell is edited</summary>
		public int Row
		{
			get { return Item; }
		}

		///<summary>Gets the index of the column whose cell is edited</summary>
		public int Column
		{
			get { return m_column; }
		}
	}
}
