using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcDxPublishUi;

///<summary>An ExListView on a shown Form: columns Name, Size and Kind (the last two editable),
///one row per comma-separated string. It sends the messages Windows would send and Mono does not.</summary>
public class TestListView : ExListView
{
	public const int HDN_BEGINDRAG = -310;
	public readonly Form Form = new Form();

	public TestListView( params string[] rows )
	{
		View = View.Details;
		CheckBoxes = true;
		Columns.Add( "Name", 100, HorizontalAlignment.Left );
		Columns.Add( "Size", 80, HorizontalAlignment.Left );
		Columns.Add( "Kind", 80, HorizontalAlignment.Left );
		Columns[ 1 ].AllowCellEdit = true;
		Columns[ 2 ].AllowCellEdit = true;
		foreach ( string row in rows )
		{
			Items.Add( new ListViewItem( row.Split( ',' ) ) );
		}
		Dock = DockStyle.Fill;
		Form.ClientSize = new System.Drawing.Size( 400, 200 );
		Form.Controls.Add( this );
		Form.Show();
		Pump();
	}

	public TextBox EditBox
	{
		get { return m_textbox; }
	}

	public bool Editing
	{
		get { return m_textbox != null && m_textbox.Visible; }
	}

	///<summary>The texts of a column, top to bottom, joined by spaces</summary>
	public string Texts( int column )
	{
		return string.Join( " ", Items.Cast<ListViewItem>().Select( i => i.SubItems[ column ].Text ) );
	}

	public static void Pump()
	{
		for ( int i = 0; i < 5; i++ )
		{
			Application.DoEvents();
		}
	}

	///<summary>What Mono's header does on a click</summary>
	public void ClickColumn( int column )
	{
		OnColumnClick( new ColumnClickEventArgs( column ) );
	}

	public void StartLabelEdit( LabelEditEventArgs e )
	{
		OnBeforeLabelEdit( e );
	}

	///<summary>A key pressed in the edit box, then the posted messages handled</summary>
	public void Key( Keys key )
	{
		SendMessage( m_textbox.Handle, WM_KEYDOWN, new IntPtr( ( int )key ), IntPtr.Zero );
		Pump();
	}

	///<summary>The message OnItemCheck posts, handled at once, so that a fault in it surfaces here</summary>
	public void AfterItemCheckArrives( int index, bool isChecked )
	{
		Message m = Message.Create( Handle, WM_AFTER_ITEM_CHECK, new IntPtr( index ), new IntPtr( isChecked ? 1 : 0 ) );
		WndProc( ref m );
	}

	public IntPtr Send( int msg, IntPtr wParam, IntPtr lParam )
	{
		return SendMessage( Handle, msg, wParam, lParam );
	}

	///<summary>Sends a WM_NOTIFY from the header, laid out as Windows lays out NMHEADER: hwndFrom
	///and idFrom are pointer-sized, then code, then iItem after the NMHDR</summary>
	public void Notify( int code, int item )
	{
		int p = IntPtr.Size;
		IntPtr header = SendMessage( Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero );
		SendBlock( WM_NOTIFY, 6 * p, nm =>
		{
			Marshal.WriteIntPtr( nm, 0, header );
			Marshal.WriteInt32( nm, 2 * p, code );
			Marshal.WriteInt32( nm, 3 * p, item );
		} );
	}

	///<summary>Sends the reflected custom-draw notification for a sub-item of a row, laid out as
	///Windows lays out NMLVCUSTOMDRAW: dwItemSpec is pointer-sized, iSubItem follows the colours</summary>
	public void CustomDraw( int row, int subItem )
	{
		int p = IntPtr.Size;
		SendBlock( OCM_NOTIFY, 8 * p + 28, cd =>
		{
			Marshal.WriteIntPtr( cd, 0, Handle );
			Marshal.WriteInt32( cd, 2 * p, NM_CUSTOMDRAW );
			Marshal.WriteInt32( cd, 3 * p, CDDS_SUBITEMPREPAINT );
			Marshal.WriteIntPtr( cd, 5 * p + 16, new IntPtr( row ) );
			Marshal.WriteInt32( cd, 8 * p + 24, subItem );
		} );
	}

	///<summary>Sends msg with a zeroed block of size bytes, filled in by fill, as its lParam</summary>
	private void SendBlock( int msg, int size, Action<IntPtr> fill )
	{
		IntPtr block = Marshal.AllocHGlobal( size );
		Marshal.Copy( new byte[ size ], 0, block, size );
		fill( block );
		Send( msg, IntPtr.Zero, block );
		Marshal.FreeHGlobal( block );
	}
}
