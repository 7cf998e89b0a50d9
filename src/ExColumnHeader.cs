using System.Windows.Forms;

namespace Autodesk.AutoCAD.AcDxPublishUi
{
	///<summary>A column header of ExListView; its cells can be edited in place when AllowCellEdit is set</summary>
	public class ExColumnHeader : ColumnHeader
	{
		private bool m_allowCellEdit;

		///<summary>Gets or sets a value indicating whether the cells of this column can be edited in place</summary>
		public bool AllowCellEdit
		{
			get { return m_allowCellEdit; }
			set { m_allowCellEdit = value; }
		}
	}
}
