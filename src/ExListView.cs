using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.ComponentModel;
using Autodesk.AutoCAD.Internal;
using System.Drawing;


namespace Autodesk.AutoCAD.AcDxPublishUi
{
	public class ExListView : System.Windows.Forms.ListView
	{
		#region Windows API Fields/Structures/Methods
		protected struct POINT
		{
			public int x;
			public int y;
			public POINT( Point p )
			{
				x = p.X;
				y = p.Y;
			}
		};

		[DllImport( "user32.dll", EntryPoint = "SendMessage" )]
		protected static extern IntPtr SendMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );
		[DllImport( "user32.dll", EntryPoint = "SendMessage" )]
		protected static extern int SendMessageHitTest( IntPtr hWnd, int msg, IntPtr wParam, ref HD_HITTESTINFO hti );
		[DllImport( "user32.dll", EntryPoint = "SendMessage" )]
		protected static extern bool SendMessageSetColumn( IntPtr hWnd, int msg, IntPtr wParam, ref LVCOLUMN lvc );
		[DllImport( "user32.dll", EntryPoint = "SendMessage" )]
		protected static extern bool SendMessageGetItemRect( IntPtr hWnd, int msg, int wparam, ref RECT rect );
		[DllImport( "user32.dll", EntryPoint = "SendMessage" )]
		protected static extern int SendMessageItemHitTest( IntPtr hWnd, int msg, IntPtr wParam, ref LVHITTESTINFO hti );
		[DllImport( "user32.dll", EntryPoint = "PostMessage" )]
		protected static extern bool PostMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );
		[DllImport( "user32.dll", EntryPoint = "GetMessagePos" )]
		private static extern System.UInt32 api_GetMessagePos();
		[DllImport( "user32.dll", EntryPoint = "ChildWindowFromPoint" )]
		protected static extern IntPtr ChildWindowFromPoint( IntPtr hWndParent, POINT Point );
		[DllImport( "user32.dll", EntryPoint = "GetClassName" )]
		private static extern int GetClassName( IntPtr hWnd, StringBuilder lpString, int nMaxCount );
		[DllImport( "user32.dll", EntryPoint = "ScreenToClient" )]
		protected static extern bool ScreenToClient( IntPtr hWnd, ref POINT lpPoint );
		[DllImport( "user32.dll", EntryPoint = "GetKeyState" )]
		protected static extern int GetKeyState( int nVirtKey );
		[DllImport( "user32.dll", EntryPoint = "RegisterWindowMessage" )]
		protected static extern int RegisterWindowMessage( string lpString );
		[DllImport( "user32.dll", EntryPoint = "GetScrollPos" )]
		protected static extern IntPtr GetScrollPos( IntPtr hwnd, int n );
		[DllImport( "user32.dll", EntryPoint = "GetWindowLong" )]
		protected static extern System.Int64 GetWindowLong( IntPtr hwnd, int nIndex );
		protected static string GetClassName( IntPtr h )
		{
			// The buffer holds 512 characters. Longer class names are cut short, which still
			// leaves "SysHeader32" comparable.
			StringBuilder sb = new StringBuilder( 512 );
			GetClassName( h, sb, sb.MaxCapacity );
			return sb.ToString();
		}
		protected static Point GetMessagePos()
		{
			UInt32 val = api_GetMessagePos();
			// GetMessagePos packs the screen X in the low word and Y in the high word, each signed,
			// as monitors left of or above the primary one have negative coordinates. The value
			// 0x00C80064 unpacks to (100, 200).
			return new Point( ( short )LOWORD( val ), ( short )HIWORD( val ) );
		}
		protected static int LOWORD( UInt32 val )
		{
			return ( int )( val & 0xFFFF );
		}
		protected static int HIWORD( UInt32 val )
		{
			return ( int )( val >> 16 );
		}

		protected static int LVM_FIRST = 0x1000;
		protected static int LVM_GETHEADER = LVM_FIRST + 31;
		protected static int LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58;
		protected static int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
		protected static int LVM_SETCOLUMN = LVM_FIRST + 96;
		protected static int LVM_HITTEST = LVM_FIRST + 18;
		protected static int LVM_SCROLL = LVM_FIRST + 20;

		protected static int LVCF_FMT = 0x0001;
		protected static int LVCF_IMAGE =	0x0010;
		protected static int LVCFMT_IMAGE = 0x0800;
		protected static int LVCFMT_BITMAP_ON_RIGHT = 0x1000;
		protected static int LVCFMT_RIGHT = 0x0001;
		protected static int LVCFMT_JUSTIFYMASK = 0x0003;
		protected static int LVCFMT_COL_HAS_IMAGES = 0x8000;
		protected static int LVSIL_NORMAL =	0;
		protected static int LVSIL_SMALL = 1;
		protected static int LVSIL_STATE = 2;			

		protected static int HDM_FIRST = 0x1200;
		protected static int HDM_HITTEST =				( HDM_FIRST + 6 );
		protected static int HDM_GETITEMRECT =			( HDM_FIRST + 7 );
		protected static int HDM_SETIMAGELIST =			( HDM_FIRST + 8 );
		protected static int HDM_SETBITMAPMARGIN =		( HDM_FIRST + 20 );

		protected struct HD_HITTESTINFO
		{
			public POINT pt;
			public int flags;
			public int iItem;
		}

		protected struct LVCOLUMN
		{
			public int mask;
			public int fmt;
			public int cx;
			public IntPtr pszText;
			public int cchTextMax;
			public int iSubItem;
			public int iImage;
			public int iOrder;
		}

		protected struct LVHITTESTINFO
		{
			public POINT pt;
			public int flags;
			public int iItem;
			public int iSubItem;
		}

		
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		protected struct NMLVCUSTOMDRAW
		{
			public NMCUSTOMDRAW nmcd;
			public uint clrText;
			public uint clrTextBk;
			public int iSubItem;
		}

		protected struct NMCUSTOMDRAW
		{
			public NMHDR hdr;
			public int dwDrawStage;
			public IntPtr hdc;
			public RECT rc;
			public IntPtr dwItemSpec;
			public int uItemState;
			public IntPtr lItemlParam;
		}

		protected struct NMHEADER
		{
			public NMHDR hdr;
			public int iItem;
			public int iButton;
			public IntPtr pitem;
		}

		protected struct NMHDR
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			public int code;
		}

		protected const int NM_RCLICK = -5;
		protected const int WM_KEYDOWN = 0x0100;
		protected const int WM_NOTIFY = 0x004E;
		protected const int WM_LBUTTONDOWN = 0x0201;
		protected const int WM_LBUTTONUP = 0x0202;
		protected const int VK_LSHIFT = 0xA0;
		protected const int VK_RSHIFT = 0xA1;
		protected const int VK_LCONTROL = 0xA2;
		protected const int VK_RCONTROL = 0xA3;
		protected const int WM_ERASEBKGND = 0x0014;
		protected const int CDDS_PREPAINT = 0x00000001;
		protected const int CDDS_ITEM = 0x00010000;
		protected const int CDDS_SUBITEM = 0x00020000;
		protected const int CDDS_ITEMPREPAINT = ( CDDS_ITEM | CDDS_PREPAINT );
		protected const int CDDS_SUBITEMPREPAINT = ( CDDS_SUBITEM | CDDS_PREPAINT );
		protected const int CDRF_NOTIFYITEMDRAW = 0x00000020;    // ask for WM_DRAWITEM
		protected const int CDRF_DODEFAULT = 0x00000000;
		protected const int CDRF_NOTIFYSUBITEMDRAW = 0x00000020;    // flags are the same, we can distinguish by context
		protected const int WM_USER = 0x00000400;
		protected const int WM_REFLECT =		( WM_USER + 0x1C00);
		protected const int OCM__BASE =			( WM_USER + 0x1C00);					
		protected const int OCM_NOTIFY =		( OCM__BASE + WM_NOTIFY  );
	
		protected const int NM_FIRST = 0;
		protected const int NM_CUSTOMDRAW = NM_FIRST - 12;
	
		protected const int HDN_FIRST = -300;
		protected const int HDN_DIVIDERDBLCLICKA = HDN_FIRST - 5;     
		protected const int HDN_DIVIDERDBLCLICKW = HDN_FIRST - 25;

		protected const int SB_HORZ	= 0;
		protected const int SB_VERT = 1;
		protected const int GWL_WNDPROC = ( -4 );
		protected const int GWL_HINSTANCE = ( -6 );
		protected const int GWL_HWNDPARENT = ( -8 );
		protected const int GWL_STYLE = ( -16 );
		protected const int GWL_EXSTYLE = ( -20 );
		protected const int GWL_USERDATA = ( -21 );
		protected const int GWL_ID = ( -12 );
		protected const int DWL_MSGRESULT = 0;
		protected const int DWL_DLGPROC = 4;
		protected const int DWL_USER = 8;
		protected const long WS_VSCROLL = 0x00200000L;
		protected const long WS_HSCROLL = 0x00100000L;
		protected const int WM_HSCROLL = 276;				
		protected const int WM_VSCROLL = 277;			
		protected const int WM_SIZE = 0x5;				
		protected const int MIN_VISIBLE_WIDTH = 4;


		public bool IsVerticalScrollBarVisible
		{
			get
			{
				// GetWindowLong returns the current style bits, so this reflects whether the
				// scroll bar is shown at this moment.
				return ( GetWindowLong( Handle, GWL_STYLE ) & WS_VSCROLL ) == WS_VSCROLL;
			}
		}

		public bool IsHorizontalScrollBarVisible
		{
			get
			{
				return ( GetWindowLong( Handle, GWL_STYLE ) & WS_HSCROLL ) == WS_HSCROLL;
			}
		}

		#endregion Windows API Fields/Structures/Methods

		#region Members

		protected ExColumnHeaderCollection m_columns;
		protected SortOrder m_sortOrder;
		protected ContextMenu m_headerContextMenu;
		protected ImageList m_imageList;
		private bool m_imageListInitialized;
		protected TextBox m_textbox;
		private IButtonControl m_holdAcceptButton;
		private IButtonControl m_holdCancelButton;
		private string m_originalText;
		private bool m_doubleClickActivation;

		#endregion Members

		#region Events

		///<summary>Occurs when a column header is right-clicked</summary>
		public event System.Windows.Forms.ColumnClickEventHandler ColumnRightClick;

		///<summary>Occurs before a column header enters the edit mode</summary>
		public event LabelEditEventHandler BeforeColumnLabelEdit;

		///<summary>Occurs after editing of a column header is complete</summary>
		public event LabelEditEventHandler AfterColumnLabelEdit;

		///<summary>Occurs after the column header edit textbox is hidden regardless of
		//whether or not the edit was completed</summary>
		public event LabelEditEventHandler HideColumnLabelEdit;

		///<summary>Occurs before a cell enters the edit mode</summary>
		public event CellEditEventHandler BeforeCellEdit;

		///<summary>Occurs after editing of a cell is complete</summary>
		public event CellEditEventHandler AfterCellEdit;

		///<summary>Occurs after the cell edit textbox is hidden regardless of whether
		//or not the edit was completed</summary>
		public event CellEditEventHandler HideCellEdit;

		///<summary>Occurs after the check state of an item has changed</summary>
		public event ItemCheckEventHandler AfterItemCheck;

		#region delegates

		public delegate void CellEditEventHandler(object sender, ListViewCellEditEventArgs ea );

		#endregion delegates

		#endregion Events

		///<summary>Gets or sets a value indicating whether items are activated by a double click</summary>
		public bool DoubleClickActivation
		{
			get { return m_doubleClickActivation; }
			set { m_doubleClickActivation = value; }
		}

		public ExListView()
		{
			m_columns = new ExColumnHeaderCollection( this, base.Columns );
			InitImageList();
			// The registered message ids are static and shared by all instances, so each is
			// registered only once, by the first control constructed. RegisterWindowMessage
			// returns the same id for the same string across the session, so other instances agree
			// on the value.
			if ( WM_AFTER_ITEM_CHECK == 0 )
			{
				WM_AFTER_ITEM_CHECK = RegisterWindowMessage( "AcDx_WM_AFTER_ITEM_CHECK" );
			}
			if ( WM_HIDE_CH_TEXTBOX == 0 )
			{
				WM_HIDE_CH_TEXTBOX = RegisterWindowMessage( "AcDx_WM_HIDE_CH_TEXTBOX" );
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( m_textbox != null )
				{
					m_textbox.Dispose();
					m_textbox = null;
				}
				if ( m_imageList != null )
				{
					m_imageList.Dispose();
					m_imageList = null;
				}
			}
			base.Dispose( disposing );
		}

		#region sorting

		protected bool m_sortOnColumnClick = true;
		protected int m_sortColumn = -1;

		///<summary>Returns an ExColumnHeaderCollection object with information
		///about the control's columns</summary>
		///<returns>an ExColumnHeaderCollection object with information about
		///the control's columns</returns>
		public new virtual ExColumnHeaderCollection Columns
		{
			get { return m_columns; }
		}

		///<summary>Raises the ColumnClickedEvent</summary>
		///<param name="e">ColumnClickEventArgs object with information about the clicked column</param>
		override protected void OnColumnClick( System.Windows.Forms.ColumnClickEventArgs e )
		{
			// Don't sort if textbox is visible
			if ( m_textbox != null )
			{
				if ( m_textbox.Visible )
				{
					return;
				}
			}
			base.OnColumnClick( e );
			if ( m_sortOnColumnClick )
			{
				ToggleSortOrder( e.Column );
				Sort();
			}
			else
			{
				// With automatic sorting off, a header click forgets the sort column and does not
				// re-sort.
				m_sortColumn = -1;
			}
		}

		///<summary>Gets or sets a value indicating whether the items in the control
		///are automatically sorted when a column is clicked</summary>
		///<returns>true if sorting occurs when a column is clicked, otherwise false</returns>
		///<remarks><para>When this property is set to true, sorting will occur when
		///the user clicks a column and, in addition, the sortcolumn will be automatically
		///updated</para><para>If this property is set to false, no automatic sorting will
		///take place. Instead, you should directly set the SortColumn</para></remarks>
		public virtual bool SortOnColumnClick
		{
			get { return m_sortOnColumnClick; }
			set
			{
				m_sortOnColumnClick = value;
				if ( !m_sortOnColumnClick )
				{
					// Turning automatic sorting off removes the arrow, the remembered column and the
					// default comparer. The Sorting setter then hands ordering back to the base ListView.
					SetColumnSortImage( m_sortColumn, SortOrder.None );
					if ( ListViewItemSorter is ListItemComparer )
					{
						ListViewItemSorter = null;
					}
					Sorting = SortOrder.None;
					m_sortColumn = -1;
				}
			}
		}

		///<summary>Gets or sets a value indicating the sort column</summary>
		///<remarks>Setting this property to -1 will mean that no column will have
		///any sorting image</remarks>
		public virtual int SortColumn
		{
			get
			{
				return m_sortColumn;
			}
			set
			{
				// The images are updated while m_sortColumn still holds the old index, so the
				// previous column's arrow can be cleared first.
				UpdateColumnSortImage( m_sortColumn, value );
				m_sortColumn = value;
			}
		}

		///<summary>Gets or sets the sort order</summary>
		///<returns>The sort order</returns>
		///<remarks><para>In order to remove all sorting, users should set this property to SortOrder.None</para>
		///</remarks>
		public virtual SortOrder Sorting
		{
			get { return m_sortOrder; }
			set
			{
				if ( !m_sortOnColumnClick )
				{
					base.Sorting = value;
				}
				else
				{
					// While sorting on column click is on, the base ListView's own sorting is kept
					// at None so it does not sort by column 0 on its own. The order is kept only
					// in m_sortOrder and applied through the comparer.
					if ( base.Sorting != SortOrder.None )
					{
						base.Sorting = SortOrder.None;
					}
				}
				m_sortOrder = value;
				if ( m_sortColumn >= 0 )
				{
					// Passing the same index as old and new redraws that column's arrow for the
					// new order without clearing anything.
					UpdateColumnSortImage( m_sortColumn, m_sortColumn );
				}
			}
		}

		///<summary>Updates the sort images for the previous and new columns</summary>
		protected virtual void UpdateColumnSortImage( int oldIndex, int newIndex )
		{
			if ( newIndex != oldIndex )
			{
				SetColumnSortImage( oldIndex, SortOrder.None );
			}
			// At most one column is tracked as sorted: the previous sort column is dropped, also
			// when there is no new one, and the Contains check below keeps out duplicates.
			m_filteredColumns.Remove( oldIndex );
			// A negative new index means no sort column. The old image has already been cleared
			// and nothing else is drawn.
			if ( newIndex < 0 )
			{
				return;
			}
			SetColumnSortImage( newIndex, Sorting );
			if ( !m_filteredColumns.Contains( newIndex ) )
			{
				m_filteredColumns.Add( newIndex );
			}
		}

		///<summary>Toggles the sort order for the column that is specified in
		///index</summary>
		///<param name="index">the new sort column</param>
		protected virtual void ToggleSortOrder( int index )
		{
			// A click on a new column always starts ascending. Only a repeat click on the
			// ascending column switches to descending; a click on a descending column goes back to
			// ascending.
			if ( Sorting != SortOrder.Ascending || m_sortColumn != index )
			{
				Sorting = SortOrder.Ascending;
			}
			else
			{
				Sorting = SortOrder.Descending;
			}
			// SortColumn is assigned after Sorting so that UpdateColumnSortImage draws the arrow
			// for the order just chosen.
			SortColumn = index;
		}

		///<summary>Overridden to perform sorting based on a particular column</summary>
		public virtual new void Sort()
		{
			if ( !m_sortOnColumnClick )
			{
				base.Sort();
				return;
			}
			// With automatic sorting on but no column chosen, the order stays as it is.
			if ( m_sortColumn < 0 )
			{
				return;
			}

			// if control supports its own compare method, then utilize it
			if ( ListViewItemSorter != null )
			{
				base.Sort();
				return;
			}

			// otherwise use the default comparer
			ListViewItemSorter = new ListItemComparer( this );
		}

		///<summary>Returns the text to the corresponding ListViewItem</summary>
		///<param name="lvi">The ListViewItem</param>
		///<param name="colIndex">The column index</param>
		///<returns>the text to a corresponding item, taking into account the possibility
		///that the indexed item might be a subitem or if the colIndex is 0</returns>
		static protected string GetListViewItemText( ListViewItem lvi, int colIndex )
		{
			// Column 0 is the item's own text. Other indexes read subitems, which throws if the
			// row has fewer subitems than colIndex + 1.
			if ( colIndex == 0 )
			{
				return lvi.Text;
			}
			else
			{
				return lvi.SubItems[ colIndex ].Text;
			}
		}

		///<summary>ListItemComparer provides for default sorting for the control</summary>
		private class ListItemComparer : IComparer
		{
			protected ExListView m_lv = null;
			public ListItemComparer( ExListView lv )
			{
				DebugUtil.Assert( lv != null );
				m_lv = lv;
			}

			public int Compare( object x, object y )
			{
				ListViewItem lviX = x as ListViewItem;
				ListViewItem lviY = y as ListViewItem;

				string sX = GetListViewItemText( lviX, m_lv.SortColumn );
				string sY = GetListViewItemText( lviY, m_lv.SortColumn );

				int retVal;
				// In column 0, two empty labels are ordered by check state, unchecked before
				// checked. Ties compare equal.
				if ( m_lv.SortColumn == 0 && sX.Length == 0 && sY.Length == 0 )
				{
					if ( lviX.Checked == lviY.Checked )
					{
						retVal = 0;
					}
					else if ( lviX.Checked )
					{
						retVal = 1;
					}
					else
					{
						retVal = -1;
					}
				}
				else
				{
					retVal = sX.CompareTo( sY );
				}

				// Descending order is applied by negating the ascending result, so the comparer
				// stays consistent for both orders.
				if ( m_lv.Sorting == SortOrder.Descending )
				{
					return ( -1 * retVal );
				}

				return retVal;
			}
		}

		#endregion sorting

		#region images

		protected int m_imageIndexAscending;
		protected int m_imageIndexDescending = 1;

		///<summary>Instantiates the images</summary>
		protected virtual void InitImageList()
		{
			// The flag makes the two arrows be added only once, so their indexes stay 0 and 1 in a
			// fresh list.
			if ( m_imageListInitialized )
			{
				return;
			}
			m_imageListInitialized = true;

			// The arrow size follows the font. For FontHeight 13: width = 13 / 2 + 1 = 7, the
			// image is 12×7, and centerX = 3.
			int width = this.FontHeight / 2 + 1;
			int margin = 0;
			int centerX = (width - margin * 2) / 2;
			
			// draw the sort arrows
			//
			if ( m_imageList == null )
			{
				m_imageList = new ImageList();
			}

			// Each image is 5 pixels wider than the triangle, which leaves blank space to the
			// right inside the header.
			m_imageList.ImageSize = new Size( width + 5, width );
			System.Drawing.Brush iconBrush = Brushes.SlateGray;
		
			Bitmap b = new Bitmap ( width + 5, width );
			using ( Graphics g = Graphics.FromImage ( b ) )
			{
				Point[] arrowPoints = new Point[3];
				// The ascending arrow points up: apex (3,0) over base (7,7)-(0,7) in the 7-pixel
				// example.
				arrowPoints[0] = new Point( centerX+ margin, margin );
				arrowPoints[1] = new Point( width - margin, width - margin );
				arrowPoints[2] = new Point( margin, width - margin );
				g.FillPolygon( iconBrush, arrowPoints );
			}
			m_imageList.Images.Add ( b );
			m_imageIndexAscending = ( m_imageList.Images.Count - 1 );

			b = new Bitmap ( width + 5, width );
			using ( Graphics g = Graphics.FromImage ( b ) )
			{
				Point[] arrowPoints = new Point[3];
				// The descending arrow points down, one pixel inset at the top and right, so it
				// reads as a mirror of the ascending arrow.
				arrowPoints[0] = new Point( centerX + margin, width - margin );
				arrowPoints[1] = new Point( width - margin - 1, margin + 1);
				arrowPoints[2] = new Point( margin, margin + 1);
				g.FillPolygon( iconBrush, arrowPoints );
			}
			m_imageList.Images.Add ( b );
			m_imageIndexDescending = ( m_imageList.Images.Count - 1 );
		}

		///<summary>Sets the sort image on the specified column with the specified order</summary>
		///<param name="columnIndex">The column to set the image on</param>
		///<param name="order">The sort order</param>
		protected virtual void SetColumnSortImage( int columnIndex, SortOrder order )
		{
			// The header window exists only once the list view has a handle and a header. Without
			// it there is nothing to draw on, and the call is skipped.
			IntPtr hHeader = SendMessage( this.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero );
			if ( hHeader == IntPtr.Zero )
			{
				return;
			}

			// This is the 2-pixel gap between the caption and the arrow bitmap.
			IntPtr pxImgMargin = new IntPtr( 2 );
			SendMessage( hHeader, HDM_SETBITMAPMARGIN, pxImgMargin, IntPtr.Zero );
			SendMessage( hHeader, HDM_SETIMAGELIST, IntPtr.Zero, m_imageList.Handle );

			LVCOLUMN lvc = new LVCOLUMN();
			lvc.mask = LVCF_FMT | LVCF_IMAGE;
			lvc.fmt = LVCFMT_IMAGE | LVCFMT_BITMAP_ON_RIGHT;
			if ( columnIndex >= 0 && columnIndex < m_columns.Count )
			{
				// The format replaces the column's own, so its alignment is carried over.
				lvc.fmt |= ( int )m_columns[ columnIndex ].TextAlign & LVCFMT_JUSTIFYMASK;
			}
			switch( order )
			{
				case SortOrder.Ascending:
					lvc.iImage = m_imageIndexAscending;
					break;
				case SortOrder.Descending:
					lvc.iImage = m_imageIndexDescending;
					break;
				case SortOrder.None:
					// An image index of -1 removes the arrow while keeping the image format flags.
					lvc.iImage = -1;
					break;
				default:
					DebugUtil.Assert( false, "unknown sort order");
					return;
			}
			lvc.cchTextMax = 0;
			lvc.cx = 0;
			lvc.iOrder = 0;
			lvc.iSubItem = 0;
			lvc.pszText = new System.IntPtr(0);
			// For LVM_SETCOLUMN, wParam is the column index. The mask limits the update to format
			// and image, so the other zeroed fields are ignored.
			IntPtr pColumn = new IntPtr( columnIndex );
			SendMessageSetColumn( Handle, LVM_SETCOLUMN, pColumn, ref lvc );
		}

		#endregion images

		#region cell width/height operations

		///<summary>Gets the maximum column header width</summary>
		///<param name="columnIndex">the column to get the width of</param>
		///<returns>the maximum column header width</returns>
		private float GetColumnHeaderWidth( int columnIndex )
		{
			float maxWidth = 0.0f;
			StringFormat sf = new StringFormat( StringFormat.GenericTypographic );

			Graphics graph = Graphics.FromHwnd( this.Handle );

			try
			{
				string sHeader = m_columns[ columnIndex ].Text;
				// Measurement wraps at 500 pixels, so longer text counts as at most about 500
				// wide.
				SizeF size = graph.MeasureString( sHeader, this.Font, 500, sf );
				maxWidth = size.Width;
				if ( m_imageList != null )
				{
					// When sort images exist, the caption width includes room for an arrow plus 10
					// pixels of spacing, so an unsorted column still fits a future arrow.
					maxWidth += m_imageList.ImageSize.Width + 10;
				}
			}
			finally
			{
				if ( graph != null )
				{
					graph.Dispose();
					graph = null;
				}
				sf.Dispose();
			}

			return maxWidth;
		}

		///<summary>Gets the maximum cell width, taking into consideration the column
		///header width only if requested</summary>
		///<param name="columnIndex">the column to get the width of</param>
		///<param name="bIncludeHeader">if true, the column header width will be taken into consideration
		///in determining a maximum width</param>
		///<returns>the maximum width</returns>
		public virtual int GetMaxCellWidth( int columnIndex, bool bIncludeHeader )
		{
			float maxWidth = 0.0f;
			StringFormat sf = new StringFormat( StringFormat.GenericTypographic );

			Graphics graph = Graphics.FromHwnd( this.Handle );

			try
			{
				if ( bIncludeHeader )
				{
					maxWidth = GetColumnHeaderWidth( columnIndex );
				}
				foreach ( ListViewItem lvi in this.Items )
				{
					string s = GetListViewItemText( lvi, columnIndex );
					SizeF size = graph.MeasureString( s, this.Font, 500, sf );
					if ( size.Width > maxWidth )
					{
						maxWidth = size.Width;
					}
				}
			}
			finally
			{
				if ( graph != null )
				{
					graph.Dispose();
					graph = null;
				}
				sf.Dispose();
			}

			// The 10 pixels are cell padding added once after the widest cell or header is found.
			// An empty list gives 10, or the header width plus 10.
			return ( ( int )maxWidth + 10 );
		}

		#endregion cell width/height operations

		#region columns display order operations

		///<summary>Gets the indices of the columns in the order in which
		///they are displayed</summary>
		///<returns>an array of integers representing indices of the columns</returns>
		public virtual int[] GetColumnIndicesInDisplayOrder()
		{
			int numCols = this.Columns.Count;
			if ( numCols == 0 )
			{
				return new int[ 0 ];
			}

			System.Runtime.InteropServices.GCHandle gch = new System.Runtime.InteropServices.GCHandle();
			try
			{
				int[] piColArray = new int[ numCols ];
				// The array is pinned so its address stays fixed while the list view writes the
				// column order into it.
				gch = System.Runtime.InteropServices.GCHandle.Alloc( piColArray, System.Runtime.InteropServices.GCHandleType.Pinned );
				IntPtr piColParam = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement( piColArray, 0 );
				IntPtr countParam = new System.IntPtr( numCols );
				// LVM_GETCOLUMNORDERARRAY returns zero on failure. The caller then gets null
				// instead of an array of zeros.
				IntPtr retVal = SendMessage( this.Handle, LVM_GETCOLUMNORDERARRAY, countParam, piColParam );
				DebugUtil.Assert( retVal != System.IntPtr.Zero );
				if ( retVal == System.IntPtr.Zero )
				{
					return null;
				}
				return piColArray;
			}
			finally
			{
				if ( gch.IsAllocated )
				{
					gch.Free();
				}
			}
		}

		///<summary>Sets the display order for the columns</summary>
		///<param name="indices">the array of indices of the columns in the new display order</param>
		public virtual void SetColumnIndicesInDisplayOrder( int[] indices )
		{
			int numCols = this.Columns.Count;
			if ( numCols == 0 )
			{
				return;
			}

			System.Runtime.InteropServices.GCHandle gch = new System.Runtime.InteropServices.GCHandle();
			try
			{
				gch = System.Runtime.InteropServices.GCHandle.Alloc( indices, System.Runtime.InteropServices.GCHandleType.Pinned );
				IntPtr piColParam = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement( indices, 0 );
				IntPtr countParam = new System.IntPtr( numCols );
				// The list view reads as many entries as there are columns, so indices must have
				// at least Columns.Count entries, each a valid column index.
				IntPtr retVal = SendMessage( this.Handle, LVM_SETCOLUMNORDERARRAY, countParam, piColParam );
				DebugUtil.Assert( retVal != System.IntPtr.Zero );
				if ( retVal == System.IntPtr.Zero )
				{
					return;
				}
			}
			finally
			{
				if ( gch.IsAllocated )
				{
					gch.Free();
				}
			}
		}

		///<summary>Gets an array of column headers, in the order that the columns are displayed</summary>
		///<returns>an array of column headers</returns>
		public virtual ExColumnHeader[] GetColumnHeadersInDisplayOrder()
		{
			int[] piColArray = this.GetColumnIndicesInDisplayOrder();
			// This reads null from GetColumnIndicesInDisplayOrder when the native call fails.
			int numCols = piColArray.Length;
			ExColumnHeader[] columnHeaders = new ExColumnHeader[ numCols ];
			for ( int i = 0; i < numCols; i++ )
			{
				columnHeaders[ i ] = this.m_columns[ piColArray[ i ] ];
			}
			return columnHeaders;
		}

		#endregion columns display order operations

		#region IEditMode


		///<summary>Ends the edit mode</summary>
		public virtual void EndEditBox()
		{
			HideColumnLabelEditTextbox();
		}

		///<summary>Gets or sets the column header context menu</summary>
		///<returns>the current column header context menu</returns>
		public virtual ContextMenu HeaderContextMenu
		{
			get { return m_headerContextMenu; }
			set { m_headerContextMenu = value; }
		}


		///<summary>Gets the index of the column that was most recently right-clicked</summary>
		///<returns>the index of the column that was most recently right-clicked</returns>
		///<remarks><para>Clients of this class can rely on this property to be correct provided
		///that they are able to intercept the ColumnRightClick event, which is the only
		///event that is firing a right-click event on a column. See the ExHeaderCtrl example
		///that uses this property to determine which column header context menu to display
		///when there are multiple such context menus</para></remarks>
		public virtual int LastRightClickedColumn
		{
			get { return m_lastRightClickedColumn; }
			set	{	m_lastRightClickedColumn = value;	}
		}
	
		protected int m_lastRightClickedColumn = -1;
		protected ArrayList m_filteredColumns = new ArrayList();

		///<summary>Raises the ColumnRightClick event</summary>
		///<param name="ea">a ColumnClickEventArgs specifying the column that was right-clicked</param>
		protected virtual void OnColumnRightClick( ColumnClickEventArgs ea )
		{
			try
			{
				// This is recorded before handlers run, so ColumnRightClick handlers can read
				// LastRightClickedColumn.
				m_lastRightClickedColumn = ea.Column;

				if ( ColumnRightClick != null )
				{
					Delegate[] dets = ColumnRightClick.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						// for now, bypass ea.Cancel
						ColumnRightClick( this, ea );
					}
				}

				// if no handler OR if user wants default handling, display the context menu
				if ( m_headerContextMenu != null )
				{
					// The menu opens where the right-click message was generated, not where the
					// cursor is now, converted to client coordinates for Show.
					Point pntScreen = GetMessagePos();
					Point pntClient = this.PointToClient( pntScreen );
					m_headerContextMenu.Show( this, pntClient );
				}
			}
			catch ( Exception ex )
			{
				throw ex;
			}
		}

		///<summary>Raises the ItemCheck event</summary>
		///<param name="ice">an ItemCheckEventArgs object</param>
		///<remarks><para>We overrode this method to post a special message to ourselves, to
		///overcome a potential event-firing bug where old and new values aren't properly placed
		///into the appropriate members of the ItemCheckedEventArgs object. We end up ignoring
		///the ItemCheckedEventArgs object sent to use, and instead, use the item index that the
		///ItemCheckedEventArgs object refers to, in order to post the special message back to
		///the ourselves. When the message arrives in our WndProc, we check the item's current
		///state (we can access it by index) versus the new state represented by the checked event
		///args, in order to decide whether to fire our AfterItemCheck event or not</para></remarks>
		protected override void OnItemCheck( ItemCheckEventArgs ice )
		{
			base.OnItemCheck( ice );
			// An index at or beyond Items.Count can arrive while items are being removed, and
			// looking it up would throw.
			if ( Items == null || Items.Count == 0 || ice.Index >= Items.Count )
			{
				return;
			}
			// ItemCheck fires before the item's Checked value changes, so a difference here means
			// a real transition is pending. Posting the message defers AfterItemCheck until after
			// the change is applied.
			bool bChecked = ( ice.NewValue == CheckState.Checked );
			if ( bChecked != Items[ ice.Index ].Checked )
			{
				// The OnItemChecked/Unchecked event is getting fired twice plus the
				// old parameter is returing an incorrect value. Initiall this code was used in
				// the OnItemChecked and OnItemUnchecked events respectively, but had to 
				// reevaluate this solution for the reason described above.
				PostMessage( this.Handle, WM_AFTER_ITEM_CHECK, new IntPtr( ice.Index ), new IntPtr( bChecked ? 1 : 0 ) );
			}
		}

		///<summary>Determines, given a point, if it refers to a column header</summary>
		///<param name="lvClientPoint">the point mouse was clicked to</param>
		///<returns>returns the index of the column header, or -1 if the point did not
		///refer to a column header</returns>
		protected virtual int GetColumnHeaderFromPoint( Point lvClientPoint )
		{
			// get window belonging to listview that point is over
			IntPtr wnd = ChildWindowFromPoint( this.Handle, new POINT( lvClientPoint) );
			// ChildWindowFromPoint returns zero when the point is outside the list view. It
			// returns the list view itself when no child is under the point.
			if ( wnd == System.IntPtr.Zero )
			{
				return -1;	// let base-class handle the click
			}
			//Note:	Every control needs to be a descendant of one form. Form is always its own owner.
			//		Control owned by the form may reside on this form or any of the other forms.
			//		An owned control is never displayed or active unless the owner is active. 
			//		If the owner is closed, so are all owned controls.
			//Note: If list view article is open on the top of the list view, ChildWindowFromPoint 
			//		will return handle instead of the column header, hence need to check the class name
			string className = GetClassName( wnd );

			// Only the standard header window class is accepted. Any other child window under the
			// point means no column header was hit.
			if ( className.CompareTo( "SysHeader32" ) != 0 )
			{
				return -1;
			}

			//Note: ScreenToClient method converts a point in the screen space of the specified window to
			//		client-area relative coordinates. If lvClientPoint is passed by value rather than by 
			//		reference, will not work since the point is converted to screen space, hence the value
			//		passed to SendMessageHitTest will be incorrect.

			// now send the header a HDM_HITTEST message so that it can tell us what header item is there
			Point pntScreen = this.PointToScreen( lvClientPoint );
			POINT p = new POINT( pntScreen );
			ScreenToClient ( wnd, ref p );
			HD_HITTESTINFO hti = new HD_HITTESTINFO();
			hti.pt = p;
			// if not an associated header, use base class default handler
			if ( 0 > SendMessageHitTest( wnd, HDM_HITTEST, IntPtr.Zero, ref hti ) )
			{
				return -1;
			}
			return hti.iItem;
		}

		///<summary>Gets a rectangle corresponding to a particular column's header</summary>
		///<param name="index">the column index</param>
		///<param name="rect">output variable listing the coordinates of the column header</param>
		///<returns>true if 'rect' parameter contains valid coordinate information</returns>
		protected virtual bool GetColumnHeaderRect( int index, out Rectangle rect )
		{
			rect = new Rectangle();

			if ( index < 0 )
			{
				return false;
			}

			IntPtr h = SendMessage( this.Handle, LVM_GETHEADER, System.IntPtr.Zero, System.IntPtr.Zero );
			if ( h == System.IntPtr.Zero )
			{
				return false;
			}
			RECT r = new RECT();
			bool bRetVal = SendMessageGetItemRect( h, HDM_GETITEMRECT, index, ref r );
			if ( !bRetVal )
			{
				return false;
			}
			rect.X = r.left;
			rect.Y = r.top;
			rect.Width = r.right - r.left;
			rect.Height = r.bottom - r.top;
			return true;
		}

		#region WndProc

		// New message id for the underlying list view to notify the parent list view of a change in
		// the state of the checkbox
		protected static int WM_AFTER_ITEM_CHECK;
		// If user cancels editing, for example by pressing Escape, we need to 
		// give the textbox a chance to lose focus by clicking on the list view. If we try to hide
		// the textbox while processing the event of where the textbox receives the Escape key,
		// the textbox will remain visible. The solution is to post a message to ourselves, and then
		// tell the textbox to lose focus and hide itself in our receipt of the message.
		protected static int WM_HIDE_CH_TEXTBOX;

		// Header notification codes
		private const int HDN_BEGINDRAG = HDN_FIRST - 10;
		private const int HDN_ITEMCHANGINGA = HDN_FIRST - 0;
		private const int HDN_ITEMCHANGINGW = HDN_FIRST - 20;

		///<summary>Overridden to intercept notifications for WM_AFTER_ITEM_CHECK</summary>
		///<param name="m">the message structure</param>
		protected override void WndProc( ref Message m )
		{
			// we need to be able to process this message, because of a possible
			// bug in the list view where the ItemChecked event
			// might be congested, then blow away the new state and the old state info
			// in a resulting ItemCheckedEventArgs object. The only recently flushed
			// value is index.
			// Thus, a check box might be flagged as checked when it actually isn't, or
			// it might be flagged as unchecked when it actually is.
			// In addition, OnItemChecked event handlers get called when checked == unchecked.
			if ( m.Msg == WM_AFTER_ITEM_CHECK )
			{
				// This is the private message posted from OnItemCheck. WParam holds the item index
				// and LParam holds 1 for checked or 0 for unchecked, which is the state expected
				// once the check change has been applied.
				int iItemIndex = m.WParam.ToInt32();
				bool bChecked = m.LParam.ToInt32() != 0;
				if ( Items != null )
				{
					// Items can be removed between posting and receipt, so an index that has gone
					// stale is dropped silently.
					if ( iItemIndex < Items.Count )
					{
						bool bCurItemChecked = Items[ iItemIndex ].Checked;
						// AfterItemCheck fires only when the item's current state now matches the
						// posted state. This filters out notifications where the check did not
						// actually take effect.
						if ( ( bCurItemChecked == bChecked ) && ( AfterItemCheck != null ) )
						{
							Delegate[] dets = AfterItemCheck.GetInvocationList();
							if ( dets != null && dets.Length > 0 )
							{
								System.Windows.Forms.CheckState newVal = ( bChecked ) ? CheckState.Checked : CheckState.Unchecked;
								// Because of the equality test above, oldVal always equals newVal
								// here.
								System.Windows.Forms.CheckState oldVal = ( bCurItemChecked ) ? CheckState.Checked : CheckState.Unchecked;
								System.Windows.Forms.ItemCheckEventArgs ice = new System.Windows.Forms.ItemCheckEventArgs( iItemIndex, newVal, oldVal );
								AfterItemCheck( this, ice );
							}
						}
					}
				}
				return;
			}

			// The hide is posted rather than done inline so that the textbox first finishes
			// handling the key or validation that ended the edit. Hiding it during that handling
			// can leave it visible.
			if ( m.Msg == WM_HIDE_CH_TEXTBOX )
			{
				HideColumnLabelEditTextbox();
				return;
			}

			// intercept WM_SIZE message, since only then do the scroll bars appear
			// also intercept scroll-related messages to hide in-place textbox
			switch( m.Msg )
			{
				// Resizing and scrolling move cells under the textbox, so any open edit is closed
				// instead of being repositioned.
				case WM_SIZE:
					HideColumnLabelEditTextbox();
					break;
				case WM_HSCROLL:
					HideColumnLabelEditTextbox();
					break;
				case WM_VSCROLL:
					HideColumnLabelEditTextbox();
					break;
				// Mouse button messages are rewritten in place before the base sees them; see
				// HandleMousePick.
				case WM_LBUTTONDOWN:
					m.LParam = HandleMousePick( m.LParam );
					break;
				case WM_LBUTTONUP:
					m.LParam = HandleMousePick( m.LParam );
					break;
				case WM_NOTIFY:
					// WM_NOTIFY here comes from the header child. Its code tells whether a column
					// is being dragged or resized, and any in-place edit is closed in those cases
					// because its bounds would go stale.
					NMHDR hdr = ( NMHDR )Marshal.PtrToStructure( m.LParam, typeof( NMHDR ) );
					if ( hdr.code == HDN_BEGINDRAG || hdr.code == HDN_ITEMCHANGINGA || hdr.code == HDN_ITEMCHANGINGW )
					{
						HideColumnLabelEditTextbox();
					}
					// The same lParam is read as an NMHEADER to get iItem. For NM_RCLICK only the
					// common header part is used, and the column is found again from the cursor
					// position.
					NMHEADER nmhhdr = ( NMHEADER )m.GetLParam( typeof( NMHEADER ) );
					if ( nmhhdr.hdr.code == NM_RCLICK )
					{
						Point pntScreen = GetMessagePos();
						// GetMessagePos gives the screen position of the current message, which is
						// the right-click point. A negative result means the click was not on a
						// header item.
						int hi = GetColumnHeaderFromPoint( PointToClient( pntScreen ) );
						if ( hi < 0 )
						{
							break;
						}
						// notify derived clients prior to processing right click
						ColumnClickEventArgs cea = new ColumnClickEventArgs( hi );
						OnColumnRightClick( cea );
					}
					else if ( nmhhdr.hdr.code == HDN_DIVIDERDBLCLICKW )
					{
						// adjust column width to fit the header AND the data WITHIN THE LIST AS IS CURRENTLY
						// sorted/filtered (as we're counting on derived classes to filter out unwanted data
						// as it's being inserted into listview via AddItem()
						ExColumnHeader ch = m_columns[ nmhhdr.iItem ];
						// A column narrowed to MIN_VISIBLE_WIDTH (4) pixels or less is treated as
						// hidden. Returning here skips the default handler too, so the column
						// stays collapsed.
						if ( ch.Width <= MIN_VISIBLE_WIDTH )
						{
							return;
						}

						// we want to prohibit base class from also processing width-shrink action
						// but want to allow base class to width-expand so first send default method a width expansion...
						// (DO NOT REMOVE THIS LINE)
						base.WndProc( ref m );

						// The column is fetched again because the default handling above may have
						// changed its width.
						ch = m_columns[ nmhhdr.iItem ];
						// The 10 extra pixels match the padding that GetMaxCellWidth adds. A
						// caption that measures 80 pixels with a 12-pixel-wide sort image needs 80
						// + 12 + 10 + 10 = 112 pixels.
						int w = ( int )GetColumnHeaderWidth( nmhhdr.iItem ) + 10;
						if ( w <= ch.Width )
						{
							break;
						}
						m_columns[ nmhhdr.iItem ].Width = w;

						// The width is already set, and the default handler has already run once
						// above, so it must not run a second time.
						return; // we've already processed this message, don't want default method to do so again
					}
					break;
				case WM_ERASEBKGND:
					if ( View == View.Details )
					{
						// prohibit colors that have been set on the columns from being reset on an OnPaint()
						foreach ( object o in m_filteredColumns )
						{
							// m_filteredColumns holds boxed ints added by UpdateColumnSortImage,
							// so the cast is exact.
							int i = ( int )o;
							Rectangle bounds;
							GetColumnHeaderRect( i, out bounds );
							using ( Graphics g = Graphics.FromHdc( m.WParam ) )
							using ( SolidBrush brush = new SolidBrush( Color.Purple ) )
							{
								g.FillRectangle ( brush, bounds );
							}
						}
					}
					break;
				case OCM_NOTIFY:

					// we want to be notified of an OnPaint() event in order to prohibit
					// colors set on items/subitems from being reset on an OnPaint()
					NMHDR hdrLV = ( NMHDR )m.GetLParam( typeof ( NMHDR ) );
					switch ( hdrLV.code )
					{
						case NM_CUSTOMDRAW:
							NotifyListCustomDraw(  ref m );
							break;
					}
					break;
			}

			base.WndProc ( ref m );
		}

		private bool NotifyListCustomDraw( ref Message m )
		{
			// CDRF_DODEFAULT is the result for every stage not handled below, and for
			// notifications from another window.
			m.Result = ( IntPtr )CDRF_DODEFAULT;

			// Get the notification structure
			NMCUSTOMDRAW nmcustomdraw = ( NMCUSTOMDRAW )( m.GetLParam( typeof( NMCUSTOMDRAW ) ) );

			// Reflected notifications can come from another window. Only this list view's own
			// custom draw is answered.
			if ( nmcustomdraw.hdr.hwndFrom != this.Handle )
			{
				return false;
			}

			switch ( nmcustomdraw.dwDrawStage )
			{
				case CDDS_ITEMPREPAINT:
					// CDRF_NOTIFYSUBITEMDRAW has the same value as CDRF_NOTIFYITEMDRAW. Returned
					// at item prepaint, it requests the per-subitem stage below.
					m.Result = ( IntPtr )CDRF_NOTIFYSUBITEMDRAW;
					break;
				case CDDS_PREPAINT:
					// Returning this at the start of a paint cycle makes the control send per-item
					// prepaint notifications.
					m.Result = ( IntPtr )CDRF_NOTIFYITEMDRAW;
					break;
				case CDDS_SUBITEMPREPAINT:
					NMLVCUSTOMDRAW nmlvcustomdraw = ( NMLVCUSTOMDRAW )( m.GetLParam( typeof( NMLVCUSTOMDRAW ) ) );
					// dwItemSpec is the row being painted. The bound check protects against paints
					// that run while items are being removed.
					if ( nmlvcustomdraw.nmcd.dwItemSpec.ToInt32() < Items.Count )
					{
						ListViewItem lvi = Items[ nmlvcustomdraw.nmcd.dwItemSpec.ToInt32() ];
						if( nmlvcustomdraw.iSubItem == 0 )
						{
							// Only subitem 0 is handled. It sets the whole item's back colour to
							// WhiteSmoke when column 0 is in m_filteredColumns, otherwise to the
							// list's colour.
							lvi.BackColor = m_filteredColumns.Contains ( nmlvcustomdraw.iSubItem ) ? Color.WhiteSmoke : this.BackColor;
						}
					}
					break;
				default:
					break;
			}

			return false;
		}

		///<summary>Gets the index of the item corresponding to a point</summary>
		///<param name="pnt">the point</param>
		///<returns>the index of the item corresponding to the point</returns>
		public int GetItemFromPoint( Point pnt )
		{
			LVHITTESTINFO hti = new LVHITTESTINFO();
			hti.pt.x = pnt.X;
			hti.pt.y = pnt.Y;
			int iItemIndex = SendMessageItemHitTest ( this.Handle, LVM_HITTEST , System.IntPtr.Zero, ref hti );

			return iItemIndex;
		}

		///<summary>Handles a WM_LBUTTONDOWN or WM_LBUTTONUP message by tweaking
		///lParams so that, while a Shift or Ctrl key is held, the mouse is "pinned" at the end of the first column</summary>
		///<param name="lparam">the original lParam</param>
		///<returns>the modified lParam</returns>
		///<remarks><para>When page is scrolled horizontally, horizontal scroll bar doesn't appear until
		///the user releases the LButton. We utilize this special effect to prevent editing
		///while the user is scrolling horizontally</para></remarks>
		private IntPtr HandleMousePick( IntPtr lparam )
		{
			// With one column or none there is no first-column edge worth pinning to, so the click
			// passes through untouched.
			if ( m_columns.Count <= 1 )
			{
				return lparam;
			}
			// GetKeyState sets the high bit of its 16-bit result while the key is down, so casting
			// to Int16 and testing for a negative value reads "held" for either Shift or either
			// Ctrl key.
			if ( ( Int16 )GetKeyState( VK_LSHIFT ) < 0 ||
				( Int16 )GetKeyState( VK_RSHIFT ) < 0 ||
				( Int16 )GetKeyState( VK_LCONTROL ) < 0 ||
				( Int16 )GetKeyState( VK_RCONTROL ) < 0 )
			{
				// A mouse lParam packs the client X in the low word and Y in the high word. With
				// the first column 120 pixels wide and a click at Y=45, the rebuilt value is 120 |
				// (45 << 16) = 0x002D0078, so the click lands at (120, 45) whatever X the user
				// clicked.
				int l = lparam.ToInt32();
				int hi = HIWORD( ( UInt32 )l );
				// pin X at the end of the first column
				int xVal = m_columns[0].Width;
				// leave Y alone
				int yVal = ( hi & 0xFFFF ) << 16;
				l = xVal | yVal;
				lparam = new System.IntPtr( l );
			}
			return lparam;
		}

		#endregion WndProc


		#region editing methods

		///<summary>Stimulates the edit mode</summary>
		///<param name="index">the column index</param>
		public virtual void EditColumnLabel ( int index )
		{
			// Any edit already open is closed before a new one starts, so only one textbox edit
			// exists at a time.
			HideColumnLabelEditTextbox();

			if ( !GetColumnHeaderRect ( index, out Rectangle bounds ) )
			{
				return;
			}
			LabelEditEventArgs leea = new LabelEditEventArgs( index, m_columns[ index ].Text );
			OnBeforeColumnLabelEdit( leea );
			if ( leea.CancelEdit )
			{
				return;
			}
			m_originalText = m_columns[ index ].Text;
			// The label passed to the textbox is the one a BeforeColumnLabelEdit handler may have
			// replaced. m_originalText still holds the caption, so replacing it without typing
			// still counts as a change.
			ShowColumnLabelEditTextbox ( index, leea.Label );
		}

		///<summary>Stimulates the edit mode</summary>
		///<param name="rowIndex">the item index</param>
		///<param name="colIndex">the column index</param>
		public virtual void EditCell ( int rowIndex, int colIndex )
		{
			HideColumnLabelEditTextbox();

			// First check if this column allows cell editing
			ExColumnHeader ch = this.Columns[ colIndex ];
			// A column whose AllowCellEdit is false never opens an editor, even when called
			// directly.
			if ( !ch.AllowCellEdit )
			{
				return;
			}

			if ( !GetColumnHeaderRect ( colIndex, out Rectangle bounds ) )
			{
				return;
			}

			string text = this.Items[ rowIndex ].SubItems[ colIndex ].Text;
			ListViewCellEditEventArgs ea = new ListViewCellEditEventArgs( rowIndex, colIndex, text );
			OnBeforeCellEdit( ea );
			if ( ea.CancelEdit )
			{
				return;
			}
			m_originalText = text;
			ShowCellEditTextbox( rowIndex, colIndex, ea.Label );
		}

		#region beforeafter column edit

		///<summary> Fires the LabelEdit event</summary>
		protected virtual void OnBeforeColumnLabelEdit( LabelEditEventArgs ea )
		{
			try
			{
				if ( BeforeColumnLabelEdit != null )
				{
					Delegate[] dets = BeforeColumnLabelEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						BeforeColumnLabelEdit( this, ea );
					}
					// cancel out any startup requests if requested
					if ( ea.CancelEdit )
					{
						HideColumnLabelEditTextbox();
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		///<summary> Fires the AfterColumnLabelEdit event</summary>
		///<param name="ea"> A LabelEditEventArgs that contains the data for this event</param>
		protected virtual void OnAfterColumnLabelEdit ( LabelEditEventArgs ea )
		{
			try
			{
				if ( AfterColumnLabelEdit != null )
				{
					Delegate[] dets = AfterColumnLabelEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						AfterColumnLabelEdit( this, ea );
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		///<summary> Fires the HideLabelEdit event</summary>
		///<param name="ea"> A LabelEditEventArgs that contains the data for this event</param>
		protected virtual void OnHideColumnLabelEdit ( LabelEditEventArgs ea )
		{
			try
			{
				if ( HideColumnLabelEdit != null )
				{
					Delegate[] dets = HideColumnLabelEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						HideColumnLabelEdit( this, ea );
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		#endregion beforeafter column edit

		#region beforeafter cell edit

		#region base overrides

		protected override void OnBeforeLabelEdit( LabelEditEventArgs e )
		{
			// If no column allows cell editing, the list view's own label editing of column 0 is
			// left in place.
			bool bEditableColumnFound = false;
			for ( int i = 0; i < Columns.Count; i++ )
			{
				if ( Columns[ i ].AllowCellEdit )
				{
					bEditableColumnFound = true;
					break;
				}
			}
			if ( !bEditableColumnFound )
			{
				base.OnBeforeLabelEdit( e ); // do default behavior while in the default list view label e
				return;
			}

			// get column we clicked on
			Point pnt = this.PointToClient ( GetMessagePos() );
			// The hit point is nudged 4 pixels right before the item hit test.
			pnt.X += 4;	// this is necessary to locate exact column, don't know why
			int index = this.GetItemFromPoint ( pnt );
			// The header occupies the top of the client area, so Y is forced to 2 to hit-test the
			// header at the clicked X and find the column.
			pnt.Y = 2; // to specify top edge
			int colIndex = GetColumnHeaderFromPoint ( pnt );
			if ( colIndex >=0 && index >= 0 )
			{
				EditCell( index, colIndex );
			}
			// cancel all further in-place editing since derived classes are handling
			e.CancelEdit = true;
		}

		#endregion base overrides

		///<summary> Fires the HideCellEdit event</summary>
		///<param name="ea"> A ListViewCellEditEventArgs that contains the data for this event</param>
		protected virtual void OnHideCellEdit( ListViewCellEditEventArgs ea )
		{
			try
			{
				if ( HideCellEdit != null )
				{
					Delegate[] dets = HideCellEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						HideCellEdit( this, ea );
					}
					// cancel out any startup requests if requested
					if ( ea.CancelEdit )
					{
						HideColumnLabelEditTextbox();
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		///<summary> Fires the BeforeCellEdit event</summary>
		///<param name="ea"> A ListViewCellEditEventArgs that contains the data for this event</param>
		protected virtual void OnBeforeCellEdit( ListViewCellEditEventArgs ea )
		{
			try
			{
				if ( BeforeCellEdit != null )
				{
					Delegate[] dets = BeforeCellEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						BeforeCellEdit( this, ea );
					}
					// cancel out any startup requests if requested
					if ( ea.CancelEdit )
					{
						HideColumnLabelEditTextbox();
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		///<summary> Fires the AfterCellEdit event</summary>
		///<param name="ea"> A ListViewCellEditEventArgs that contains the data for this event</param>
		protected virtual void OnAfterCellEdit( ListViewCellEditEventArgs ea )
		{
			try
			{
				if ( AfterCellEdit != null )
				{
					Delegate[] dets = AfterCellEdit.GetInvocationList();
					if ( dets != null && dets.Length > 0 )
					{
						AfterCellEdit( this, ea );
					}
				}
			}
			catch ( System.Exception x )
			{
				throw x;
			}
		}

		#endregion beforeafter cell edit

		///<summary> Initializes the textbox used in the edit mode for the control</summary>
		private void InitTextBox()
		{
			if ( m_textbox != null )
			{
				return;
			}
			// The textbox is created lazily on the first edit, and Dispose releases it.
			m_textbox = new TextBox();
			m_textbox.Visible = false;
			m_textbox.Parent = this;
			m_textbox.KeyDown += new KeyEventHandler( this.m_textbox_KeyDown );
			m_textbox.Validating += new CancelEventHandler( this.m_textbox_Validating );
			m_textbox.Validated += new System.EventHandler( this.m_textbox_Validated );
		}
		
		
		///<summary>Displays the textbox that is used in the edit mode</summary>
		///<param name="colIndex">the column index in which to edit the text</param>
		///<param name="sDefault">the default text that the textbox should contain</param>
		///<returns>true if operation succeeded, otherwise false</returns>
		private bool ShowColumnLabelEditTextbox( int colIndex, string sDefault )
		{
			InitTextBox();

			if ( !GetColumnHeaderRect ( colIndex, out Rectangle bounds ) )
			{
				HideColumnLabelEditTextbox();
				return false;
			}

			// Stuff current item and column index into the tag which is an object
			// It's done this way so that the tag could be anything and you don't need
			// a separate set of variables for when the tag is busy and can't be set.
			m_textbox.Tag = new Point( -1, colIndex );

			m_textbox.Bounds = bounds;
			m_textbox.Text = sDefault;
			m_textbox.Enabled = true;
			m_textbox.Visible = true;
			m_textbox.BringToFront();
			m_textbox.Focus();
			m_textbox.SelectAll();
			
			Form f = this.FindForm();
			if ( null != f )
			{
				// The form's Accept and Cancel buttons are detached while editing so that Enter
				// and Escape reach the textbox KeyDown handler instead of closing the dialog.
				// HideColumnLabelEditTextbox restores them.
				m_holdAcceptButton = f.AcceptButton;
				m_holdCancelButton = f.CancelButton;
				f.AcceptButton = null;
				f.CancelButton = null;
			}
			return true;
		}

		///<summary>Displays the textbox that is used in the edit mode</summary>
		///<param name="rowIndex">the row index representing a list item</param>
		///<param name="colIndex">the column index in which to edit the text</param>
		///<param name="sDefault">the default text that the textbox should contain</param>
		private bool ShowCellEditTextbox( int rowIndex, int colIndex, string sDefault )
		{
			Rectangle rowBounds = this.GetItemRect( rowIndex );

			Rectangle colBounds;
			if ( !GetColumnHeaderRect ( colIndex, out colBounds ) )
			{
				HideColumnLabelEditTextbox();
				return false;
			}
			
			// The box's horizontal extent comes from the header item and its vertical extent from
			// the row. Both are in the list view's client coordinates because the textbox is
			// parented to this control.
			Rectangle bounds = new Rectangle( colBounds.X, rowBounds.Y, colBounds.Width, rowBounds.Height );

			InitTextBox();

			// Stuff current item and column index into the tag which is an object
			// It's done this way so that the tag could be anything and you don't need
			// a separate set of variables for when the tag is busy and can't be set.
			m_textbox.Tag = new Point( rowIndex, colIndex );

			m_textbox.Bounds = bounds;
			m_textbox.Text = sDefault;
			m_textbox.Enabled = true;
			m_textbox.Visible = true;
			m_textbox.BringToFront();
			m_textbox.Focus();
			m_textbox.SelectAll();
			
			Form f = this.FindForm();
			if ( null != f )
			{
				m_holdAcceptButton = f.AcceptButton;
				m_holdCancelButton = f.CancelButton;
				f.AcceptButton = null;
				f.CancelButton = null;
			}
			return true;
		}

		///<summary>Hides the textbox that is used in the edit mode; should be called when
		///users leave edit mode</summary>
		private void HideColumnLabelEditTextbox()
		{
			// Hiding is idempotent, so WM_SIZE, scrolling and header drags can call it whether or
			// not an edit is open.
			if ( m_textbox == null || !m_textbox.Visible )
			{
				return;
			}

			m_textbox.Enabled = false;
			m_textbox.Visible = false;
			m_textbox.CausesValidation = true;
			m_textbox.SendToBack();
			// The box is shrunk to zero size as well as hidden, so it cannot be hit or painted
			// over cells while invisible.
			m_textbox.Width = 0;
			m_textbox.Height = 0;
			Form f = this.FindForm();
			if ( null != f )
			{
				// This restores the buttons saved when the textbox was shown. It must run only
				// after a show, which the Visible check at the top ensures.
				f.AcceptButton = m_holdAcceptButton;
				f.CancelButton = m_holdCancelButton;
			}
			m_originalText = null;

			// notify hide
			Point info = ( Point )( m_textbox.Tag );
			int rowIndex = info.X;
			// The tag holds X = row, Y = column, as m_textbox_done reads it; a row of -1 selects
			// the header-edit event.
			int colIndex = info.Y;
			DebugUtil.Assert( colIndex >= 0 );
			// Each hide raises exactly one event: HideColumnLabelEdit for a header edit,
			// HideCellEdit for a cell edit.
			if ( rowIndex == -1 )
			{
				string s = null;
				LabelEditEventArgs leea = new LabelEditEventArgs( colIndex, s );
				OnHideColumnLabelEdit( leea );
			}
			else
			{
				string s = null;
				ListViewCellEditEventArgs lvceea = new ListViewCellEditEventArgs( rowIndex, colIndex, s );
				OnHideCellEdit( lvceea );
			}
		}

		private void m_textbox_Validating( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// ALMOST ALWAYS, WE COME THROUGH THE CANCEL BUTTON FIRST SO CHECK EDIT STATE HERE
			if ( m_textbox.Enabled )
			{
				m_textbox_done( false );
			}
			// If the textbox is still enabled, an After* handler cancelled the edit. Cancelling
			// validation keeps focus in the box so the user can correct the text.
			if ( m_textbox.Enabled )
			{
				// Cancel the event if unsuccesful
				// This causes the textbox to keep focus
				e.Cancel = true;

				// Just for good measure set focus back to the textbox
				m_textbox.Focus();
			}
		}

		private void m_textbox_Validated( object sender, System.EventArgs e )
		{
			// textbox is disabled so we should've made "it" through the [m_textbox_done()] method
			DebugUtil.Assert( !m_textbox.Enabled );
		}

		private void m_textbox_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.Return )
			{
				m_textbox_done( false );
			}
			else if ( e.KeyCode == Keys.Escape )
			{
				m_textbox_done( true );
			}
		}

		private void m_textbox_done( bool cancel )
		{
			DebugUtil.Assert( m_textbox != null );
			Point info = ( Point )( m_textbox.Tag );
			int rowIndex = info.X;
			int colIndex = info.Y;
			// we should have gotten "in" to this method with a valid column index, after the edit started
			DebugUtil.Assert( colIndex >= 0 );
			if ( colIndex < 0 )	// this assert is here simply for completeness in this asserting build
			{
				HideColumnLabelEditTextbox();
				return;
			}

			string s = null;
			// A null label means either cancelled or unchanged, and the assignments below skip
			// null. Retyping the original text therefore does not count as an edit.
			if ( !cancel && m_originalText.CompareTo( m_textbox.Text ) != 0 )
			{
				s = m_textbox.Text;
			}

			// Enabled is cleared first, so that a Validating event raised while the After*
			// handlers run does not call m_textbox_done again. If a handler cancels, the saved
			// value restores editing.
			bool oldEnabled = m_textbox.Enabled; // If edit is cancelled this must be reset
			m_textbox.Enabled = false; // Closed when validating event occurs
			bool bCancelled = false;
			if ( rowIndex == -1 )
			{
				LabelEditEventArgs ea = new LabelEditEventArgs( colIndex, s );
				OnAfterColumnLabelEdit( ea );
				bCancelled = ea.CancelEdit;
				// A handler may replace ea.Label, so the value written back is the handler's value
				// and not necessarily the typed text.
				if ( !bCancelled && ea.Label != null )
				{
					m_columns[ ea.Item ].Text = ea.Label;
				}
			}
			else
			{
				ListViewCellEditEventArgs ea = new ListViewCellEditEventArgs( rowIndex, colIndex, s );
				OnAfterCellEdit( ea );
				bCancelled = ea.CancelEdit;
				if ( !bCancelled && ea.Label != null )
				{
					ListViewItem lvi = this.Items[ rowIndex ];
					lvi.SubItems[ colIndex ].Text = ea.Label;
				}
			}
			if ( !bCancelled )
			{
				// The hide is posted for the reason given at WM_HIDE_CH_TEXTBOX; wParam and lParam
				// carry no data.
				PostMessage( this.Handle, WM_HIDE_CH_TEXTBOX, IntPtr.Zero, IntPtr.Zero );
			}
			else
			{
				// If user cancelled, we know we were blocked from firing (losing focus) by operation of some mis-behaved handler
				// (in which they re-throw the label editing event args as canceled) above, hence
				// reset the state of "this" textbox so the user can get a chance to fix their data input
				if ( oldEnabled )
				{
					m_textbox.Enabled = true;
					m_textbox.Focus();
				}
				return;
			}
		}
		#endregion editing methods

		#endregion IEditMode

		#region column header collection

		///<summary>Collection of the control's column headers, which must be ExColumnHeader objects</summary>
		public class ExColumnHeaderCollection : ListView.ColumnHeaderCollection
		{
			private ListView.ColumnHeaderCollection m_columns;

			public ExColumnHeaderCollection( ExListView owner, ListView.ColumnHeaderCollection columns ) : base( owner )
			{
				// All operations go to the wrapped collection, normally the list view's own
				// base.Columns, so native columns and this wrapper stay one list.
				m_columns = columns;
			}

			public ExColumnHeaderCollection( ExListView owner ) : base( owner )
			{
				m_columns = new ListView.ColumnHeaderCollection( owner );
			}

			public virtual int Add( ExColumnHeader value )
			{
				return m_columns.Add( value );
			}

			public override int Add( ColumnHeader value )
			{
				// Every column must be an ExColumnHeader, because the indexer casts with "as" and
				// callers use ExColumnHeader members without null checks.
				if ( !( value is ExColumnHeader ) )
				{
					throw new ArgumentException( "Object is not an ExColumnHeader" );
				}
				return m_columns.Add( value );
			}

			public override ColumnHeader Add( string str, int width, HorizontalAlignment textAlign )
			{
				ExColumnHeader ch = new ExColumnHeader();
				ch.Text = str;
				ch.Width = width;
				ch.TextAlign = textAlign;
				int index = Add( ch );
				return this[ index ];
			}

			public virtual void Insert( int index, ExColumnHeader val )
			{
				m_columns.Insert( index, val );
			}

			public new virtual void Insert( int index, ColumnHeader val )
			{
				if ( !( val is ExColumnHeader ) )
				{
					throw new ArgumentException( "Object is not an ExColumnHeader" );
				}
				m_columns.Insert( index, val );
			}

			public new virtual void Insert( int index, string str, int width, HorizontalAlignment textAlign )
			{
				ExColumnHeader ch = new ExColumnHeader();
				ch.Text = str;
				ch.Width = width;
				ch.TextAlign = textAlign;
				m_columns.Insert( index, ch );
			}

			public virtual void AddRange( ExColumnHeader[] values )
			{
				m_columns.AddRange( values );
			}

			public override void AddRange( ColumnHeader[] values )
			{
				// Each header goes through Add, so a wrong type throws and the columns added
				// before it stay added.
				foreach ( ColumnHeader ch in values )
				{
					Add( ch );
				}
			}

			public new virtual ExColumnHeader this[ int index ]
			{
				// A header that is not an ExColumnHeader reads as null here.
				get { return m_columns[ index ] as ExColumnHeader; }
			}

			public new virtual int Count
			{
				get { return m_columns.Count; }
			}

			public new virtual bool IsReadOnly
			{
				get { return m_columns.IsReadOnly; }
			}

			public override void Clear()
			{
				m_columns.Clear();
			}

			public new bool Contains( ColumnHeader value )
			{
				return m_columns.Contains( value );
			}

			public new virtual IEnumerator GetEnumerator()
			{
				return m_columns.GetEnumerator();
			}

			public new int IndexOf( ColumnHeader value )
			{
				return m_columns.IndexOf( value );
			}

			public override void Remove( ColumnHeader column )
			{
				m_columns.Remove( column );
			}

			public override void RemoveAt( int index )
			{
				m_columns.RemoveAt( index );
			}
		}

		#endregion column header collection
	}
}
