/*
 * xUnit tests that each build a fresh TestListView through Show, drive it with the clicks, keys
 * and Windows messages it would receive, and assert on column texts, sort order, header image
 * indices, edit-box state and an event log. Show logs the label-edit and cell-edit events into
 * m_events as short strings such as "AfterCell 1 2 z", so several tests compare the whole sequence
 * of events at once. Parallel runs are disabled because some tests move the real mouse cursor or
 * hold a key on the display through xdotool, and all tests share these.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcDxPublishUi;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

///<summary>One test for each thing the control does, then the rules and branches it rests on</summary>
public class ExListViewTests : IDisposable
{
	/// <summary>
	/// Message and notification codes sent straight to the control; notification codes are
	/// negative, as in the Windows headers.
	/// </summary>
	private const int WM_SIZE = 0x0005;
	private const int WM_ERASEBKGND = 0x0014;
	private const int WM_VSCROLL = 0x0115;
	private const int WM_LBUTTONDOWN = 0x0201;
	private const int NM_RCLICK = -5;
	private const int HDN_DIVIDERDBLCLICKW = -325;

	/// <summary>
	/// xUnit makes a new instance for each test, so this and m_events start fresh every time;
	/// Dispose closes the form this list sits on.
	/// </summary>
	private TestListView m_list;
	private readonly List<string> m_events = new List<string>();

	public void Dispose()
	{
		if ( m_list != null )
		{
			m_list.Form.Dispose();
		}
	}

	/// <summary>
	/// Handlers are attached after the constructor has added the rows and shown the form, so
	/// nothing raised while building is logged.
	/// </summary>
	private TestListView Show( params string[] rows )
	{
		m_list = new TestListView( rows );
		m_list.AfterColumnLabelEdit += ( s, e ) => m_events.Add( "After " + e.Item + " " + e.Label );
		m_list.HideColumnLabelEdit += ( s, e ) => m_events.Add( "Hide " + e.Item );
		m_list.BeforeCellEdit += ( s, e ) => m_events.Add( "BeforeCell " + e.Row + " " + e.Column + " " + e.Label );
		m_list.AfterCellEdit += ( s, e ) => m_events.Add( "AfterCell " + e.Row + " " + e.Column + " " + e.Label );
		m_list.HideCellEdit += ( s, e ) => m_events.Add( "HideCell " + e.Row + " " + e.Column );
		return m_list;
	}

	// Columns

	[Fact]
	public void Columns_HoldExColumnHeaders()
	{
		TestListView lv = Show();
		ExColumnHeader weight = new ExColumnHeader();
		lv.Columns.Insert( 1, weight );
		Assert.IsType<ExColumnHeader>( lv.Columns.Add( "Date", 50, HorizontalAlignment.Right ) );
		lv.Columns.AddRange( new ExColumnHeader[] { new ExColumnHeader() } );
		// Three columns from the constructor plus one each from Insert, Add and AddRange give 6.
		Assert.Equal( 6, lv.Columns.Count );
		Assert.Same( weight, lv.Columns[ 1 ] );
		lv.Columns.Remove( weight );
		lv.Columns.RemoveAt( 0 );
		// Removing weight at index 1 and then Name at index 0 leaves Size first.
		Assert.Equal( "Size", lv.Columns[ 0 ].Text );
		lv.Columns.Clear();
		Assert.Equal( 0, lv.Columns.Count );
	}

	[Fact]
	public void Columns_RefusePlainColumnHeaders()
	{
		TestListView lv = Show();
		Assert.Throws<ArgumentException>( () => lv.Columns.Add( new ColumnHeader() ) );
		Assert.Throws<ArgumentException>( () => lv.Columns.Insert( 0, new ColumnHeader() ) );
		Assert.Throws<ArgumentException>( () => lv.Columns.AddRange( new ColumnHeader[] { new ExColumnHeader(), new ColumnHeader() } ) );
		// 4, not 3: AddRange is expected to add the leading ExColumnHeader before reaching the
		// plain one and throwing, while the two single calls add nothing.
		Assert.Equal( 4, lv.Columns.Count );
	}

	// Sorting on a header click

	[Fact]
	public void HeaderClicks_SortAscendingThenDescendingThenAnotherColumnAscending()
	{
		TestListView lv = Show( "b,2,x", "c,1,z", "a,3,y" );
		// The first click sorts ascending with header image 0, a second click on the same column
		// turns to descending with image 1, and a click on another column sorts that one ascending
		// and resets the first image to -1.
		lv.ClickColumn( 0 );
		Assert.Equal( "a b c", lv.Texts( 0 ) );
		Assert.Equal( 0, lv.Columns[ 0 ].ImageIndex );
		lv.ClickColumn( 0 );
		Assert.Equal( "c b a", lv.Texts( 0 ) );
		Assert.Equal( 1, lv.Columns[ 0 ].ImageIndex );
		lv.ClickColumn( 2 );
		Assert.Equal( "x y z", lv.Texts( 2 ) );
		Assert.Equal( 2, lv.SortColumn );
		Assert.Equal( SortOrder.Ascending, lv.Sorting );
		Assert.Equal( -1, lv.Columns[ 0 ].ImageIndex );
		Assert.Equal( 0, lv.Columns[ 2 ].ImageIndex );
	}

	[Fact]
	public void Comparer_PutsUncheckedEmptyLabelsFirstInColumnZero_AndDescendingReverses()
	{
		TestListView lv = Show( ",1", "a,2", ",3" );
		lv.Items[ 0 ].Checked = true;
		lv.ClickColumn( 0 );
		// Ascending, the unchecked empty row (Size 3) comes before the checked empty row (Size 1),
		// and both before "a" (Size 2); descending gives exactly the reverse, 2 1 3.
		Assert.Equal( "3 1 2", lv.Texts( 1 ) );
		lv.ClickColumn( 0 );
		Assert.Equal( "2 1 3", lv.Texts( 1 ) );
	}

	[Fact]
	public void SortOnColumnClickOff_ClearsTheColumnAndHandsSortingToTheBase()
	{
		TestListView lv = Show( "b,1", "c,3", "a,2" );
		lv.Sorting = SortOrder.Ascending;
		lv.SortColumn = 1;
		lv.Sort();
		// By Size ascending: b(1), a(2), c(3).
		Assert.Equal( "b a c", lv.Texts( 0 ) );
		Assert.Equal( 0, lv.Columns[ 1 ].ImageIndex );
		// Turning column-click sorting off clears SortColumn and the header image.
		lv.SortOnColumnClick = false;
		Assert.Equal( -1, lv.SortColumn );
		Assert.Equal( -1, lv.Columns[ 1 ].ImageIndex );
		lv.Sorting = SortOrder.Descending;
		// With no sort column the base class sorts by item text, here descending: c b a.
		Assert.Equal( "c b a", lv.Texts( 0 ) );
		// A header click now changes neither the sort column nor the order.
		lv.ClickColumn( 1 );
		Assert.Equal( -1, lv.SortColumn );
		Assert.Equal( "c b a", lv.Texts( 0 ) );
	}

	// Editing a header caption

	[Fact]
	public void EditColumnLabel_EnterRenamesTheColumn()
	{
		TestListView lv = Show( "a,1,x" );
		Button ok = new Button();
		// Both buttons are set so the test can check they are taken away while the box is open,
		// letting Enter and Escape reach the box, and put back afterwards.
		lv.Form.AcceptButton = ok;
		lv.Form.CancelButton = ok;
		lv.EditColumnLabel( 1 );
		Assert.True( lv.Editing );
		// The box over column 1 starts at the right edge of column 0.
		Assert.Equal( lv.Columns[ 0 ].Width, lv.EditBox.Left );
		Assert.Null( lv.Form.AcceptButton );
		Assert.Null( lv.Form.CancelButton );
		lv.EditBox.Text = "Weight";
		lv.Key( Keys.Return );
		Assert.Equal( "Weight", lv.Columns[ 1 ].Text );
		Assert.False( lv.Editing );
		Assert.Equal( new[] { "After 1 Weight", "Hide 1" }, m_events );
		Assert.Same( ok, lv.Form.AcceptButton );
		Assert.Same( ok, lv.Form.CancelButton );
	}

	[Fact]
	public void ColumnLabelEdit_EscapeOrSameTextIsNoEdit_AndHandlersCanCancel()
	{
		TestListView lv = Show( "a,1,x" );
		lv.BeforeColumnLabelEdit += ( s, e ) => e.CancelEdit = ( e.Item == 0 );
		lv.AfterColumnLabelEdit += ( s, e ) => e.CancelEdit = ( e.Label == "bad" );
		// BeforeColumnLabelEdit cancels column 0, so no box opens.
		lv.EditColumnLabel( 0 );
		Assert.False( lv.Editing );

		lv.EditColumnLabel( 1 );
		lv.EditBox.Text = "Weight";
		lv.Key( Keys.Escape );
		lv.EditColumnLabel( 1 );
		lv.Key( Keys.Return );
		// Escape and an unchanged text both give AfterColumnLabelEdit an empty label, followed by
		// Hide, and the caption stays "Size".
		Assert.Equal( new[] { "After 1 ", "Hide 1", "After 1 ", "Hide 1" }, m_events );
		Assert.Equal( "Size", lv.Columns[ 1 ].Text );

		lv.EditColumnLabel( 1 );
		lv.EditBox.Text = "bad";
		lv.Key( Keys.Return );
		// Cancelling in AfterColumnLabelEdit keeps the box open and enabled with the caption
		// unchanged, until EndEditBox closes it.
		Assert.True( lv.Editing );
		Assert.True( lv.EditBox.Enabled );
		Assert.Equal( "Size", lv.Columns[ 1 ].Text );
		lv.EndEditBox();
		Assert.False( lv.Editing );
	}

	// Editing a cell

	[Fact]
	public void EditCell_EnterChangesTheCell()
	{
		TestListView lv = Show( "a,1,x", "b,2,y" );
		lv.EditCell( 1, 2 );
		Assert.True( lv.Editing );
		// X is Name's 100 plus Size's 80 = 180, the left edge of Kind; Y is the top of row 1.
		Assert.Equal( new Point( lv.Columns[ 0 ].Width + lv.Columns[ 1 ].Width, lv.GetItemRect( 1 ).Y ), lv.EditBox.Location );
		lv.EditBox.Text = "z";
		lv.Key( Keys.Return );
		Assert.Equal( "z", lv.Items[ 1 ].SubItems[ 2 ].Text );
		Assert.False( lv.Editing );
		// BeforeCell carries the old text y, AfterCell the new text z, then HideCell closes.
		Assert.Equal( new[] { "BeforeCell 1 2 y", "AfterCell 1 2 z", "HideCell 1 2" }, m_events );
	}

	[Fact]
	public void CellEdit_OnlyOnEditableColumns_AndHandlersCanCancel()
	{
		TestListView lv = Show( "a,1,x" );
		lv.BeforeCellEdit += ( s, e ) => e.CancelEdit = ( e.Column == 2 );
		lv.AfterCellEdit += ( s, e ) => e.CancelEdit = ( e.Label == "bad" );
		// Name has AllowCellEdit off, so nothing opens; column 2 is then cancelled by
		// BeforeCellEdit.
		lv.EditCell( 0, 0 );
		Assert.False( lv.Editing );
		lv.EditCell( 0, 2 );
		Assert.False( lv.Editing );

		lv.EditCell( 0, 1 );
		lv.EditBox.Text = "bad";
		lv.Key( Keys.Return );
		Assert.True( lv.Editing );
		Assert.True( lv.EditBox.Enabled );
		Assert.Equal( "1", lv.Items[ 0 ].SubItems[ 1 ].Text );
	}

	[Fact]
	public void LabelEdit_EditsTheCellUnderTheMouseInstead()
	{
		TestListView lv = Show( "a,1,x", "b,2,y" );
		lv.LabelEdit = true;
		Rectangle cell = lv.Items[ 1 ].SubItems[ 2 ].Bounds;
		// The cursor is placed 10 pixels into row 1's Kind cell, which the control is expected to
		// pick in place of the row label.
		Cursor.Position = lv.PointToScreen( new Point( cell.X + 10, cell.Y + cell.Height / 2 ) );
		LabelEditEventArgs e = new LabelEditEventArgs( 1 );
		lv.StartLabelEdit( e );
		// The native label edit is cancelled and a cell edit on column 2 opens in its place.
		Assert.True( e.CancelEdit );
		Assert.True( lv.Editing );
		Assert.Equal( new[] { "BeforeCell 1 2 y" }, m_events );

		lv.EndEditBox();
		lv.Columns[ 1 ].AllowCellEdit = false;
		lv.Columns[ 2 ].AllowCellEdit = false;
		e = new LabelEditEventArgs( 1 );
		// With no editable column left, the native label edit is let through.
		lv.StartLabelEdit( e );
		Assert.False( e.CancelEdit );
	}

	// Header right-click

	[Fact]
	public void HeaderRightClick_RaisesColumnRightClickAndOpensTheMenu()
	{
		TestListView lv = Show( "a,1,x" );
		ContextMenu menu = new ContextMenu();
		bool opened = false;
		menu.Popup += delegate { opened = true; };
		lv.HeaderContextMenu = menu;
		int clicked = -1;
		lv.ColumnRightClick += ( s, e ) => clicked = e.Column;
		// x = Name's 100 + 10 = 110 and y = 5 lie on the Size header, so column 1 is expected.
		Cursor.Position = lv.PointToScreen( new Point( lv.Columns[ 0 ].Width + 10, 5 ) );
		// NM_RCLICK carries no column (-1), so the control has to work it out from the cursor.
		lv.Notify( NM_RCLICK, -1 );
		Assert.Equal( 1, clicked );
		Assert.Equal( 1, lv.LastRightClickedColumn );
		Assert.True( opened );
		Assert.Same( lv, menu.SourceControl );
	}

	// AfterItemCheck

	[Fact]
	public void AfterItemCheck_FiresOnceAfterTheChange()
	{
		TestListView lv = Show( "a", "b" );
		List<string> checks = new List<string>();
		lv.AfterItemCheck += ( s, e ) => checks.Add( e.Index + " " + e.NewValue + " " + lv.Items[ e.Index ].Checked );
		lv.Items[ 1 ].Checked = true;
		// Nothing fires at once; the event arrives only once the posted message is pumped, and by
		// then Checked already reads True.
		Assert.Empty( checks );
		TestListView.Pump();
		Assert.Equal( new[] { "1 Checked True" }, checks );

		// Index 5 is past the two rows, so the message must raise nothing and not throw.
		lv.AfterItemCheckArrives( 5, true );
		Assert.Single( checks );
	}

	// Column widths

	[Fact]
	public void DividerDoubleClick_WidensToTheCaption_ButACollapsedColumnStaysCollapsed()
	{
		TestListView lv = Show( "a,1,x" );
		lv.Columns[ 1 ].Text = "A rather long caption";
		lv.Columns[ 1 ].Width = 20;
		// The long caption should widen Size well past 20, to over 100 pixels.
		lv.Notify( HDN_DIVIDERDBLCLICKW, 1 );
		int width = lv.Columns[ 1 ].Width;
		Assert.True( width > 100 );
		Assert.True( lv.GetMaxCellWidth( 1, true ) >= width );
		// With true the width is at least the caption's; with false only the cell "1" counts,
		// under 30 pixels.
		Assert.True( lv.GetMaxCellWidth( 1, false ) < 30 );

		lv.Columns[ 2 ].Text = "A rather long caption";
		lv.Columns[ 2 ].Width = 4;
		// A column narrower than the caption's need, here 4 pixels, counts as collapsed and keeps
		// its width.
		lv.Notify( HDN_DIVIDERDBLCLICKW, 2 );
		Assert.Equal( 4, lv.Columns[ 2 ].Width );
	}

	// Column display order

	[Fact]
	public void ColumnDisplayOrder_IsSetAndRead()
	{
		TestListView lv = Show( "a,1,x" );
		// Column 2 is shown first, then 0, then 1.
		lv.SetColumnIndicesInDisplayOrder( new[] { 2, 0, 1 } );
		Assert.Equal( new[] { 2, 0, 1 }, lv.GetColumnIndicesInDisplayOrder() );
		Assert.Equal( new[] { lv.Columns[ 2 ], lv.Columns[ 0 ], lv.Columns[ 1 ] }, lv.GetColumnHeadersInDisplayOrder() );
	}

	// Scroll bars

	[Fact]
	public void ScrollBars_ShowWhenTheRowsOrColumnsOverflow()
	{
		TestListView lv = Show( "a,1,x" );
		Assert.False( lv.IsVerticalScrollBarVisible );
		Assert.False( lv.IsHorizontalScrollBarVisible );
		for ( int i = 0; i < 30; i++ )
		{
			lv.Items.Add( "row" );
		}
		// 100 + 80 + 500 = 680 pixels exceed the 400-pixel client width, and the 31 rows are
		// expected to overflow its 200-pixel height.
		lv.Columns[ 2 ].Width = 500;
		TestListView.Pump();
		Assert.True( lv.IsVerticalScrollBarVisible );
		Assert.True( lv.IsHorizontalScrollBarVisible );
	}

	// Item at a point

	[Fact]
	public void GetItemFromPoint_FindsTheRowOrNone()
	{
		TestListView lv = Show( "a,1,x", "b,2,y" );
		Rectangle row = lv.GetItemRect( 1 );
		// A point in row 1 under the Size column gives row 1; a point 50 pixels below the last row
		// gives -1.
		Assert.Equal( 1, lv.GetItemFromPoint( new Point( lv.Columns[ 0 ].Width + 5, row.Y + 2 ) ) );
		Assert.Equal( -1, lv.GetItemFromPoint( new Point( 5, row.Bottom + 50 ) ) );
	}

	// Shift/Ctrl click

	[Fact]
	public void ShiftClick_IsPinnedToTheEndOfTheFirstColumn()
	{
		TestListView lv = Show( "a,1,x" );
		List<Point> downs = new List<Point>();
		lv.MouseDown += ( s, e ) => downs.Add( e.Location );
		// lParam packs x = 250 in the low 16 bits and y = 30 in the high 16.
		IntPtr click = new IntPtr( 250 | ( 30 << 16 ) );
		lv.Send( WM_LBUTTONDOWN, IntPtr.Zero, click );
		// Shift is pressed on the display so that the control reads it from the real keyboard
		// state; Pump lets the key event arrive before the second click.
		Process.Start( "xdotool", "keydown shift" ).WaitForExit();
		try
		{
			TestListView.Pump();
			lv.Send( WM_LBUTTONDOWN, IntPtr.Zero, click );
		}
		finally
		{
			// Released in finally so a failure cannot leave Shift held for the tests that follow.
			Process.Start( "xdotool", "keyup shift" ).WaitForExit();
		}
		// The plain click arrives unchanged; the Shift click is moved to x = 100, the right end of
		// Name.
		Assert.Equal( new[] { new Point( 250, 30 ), new Point( 100, 30 ) }, downs );
	}

	// An open edit box closes

	[Fact]
	public void EditBox_ClosesOnResizeScrollAndHeaderDrag()
	{
		TestListView lv = Show( "a,1,x" );
		foreach ( int msg in new[] { WM_SIZE, WM_VSCROLL } )
		{
			lv.EditCell( 0, 1 );
			// A resize or a scroll must close an open cell box without committing it.
			lv.Send( msg, IntPtr.Zero, IntPtr.Zero );
			Assert.False( lv.Editing );
		}
		lv.EditColumnLabel( 1 );
		lv.Notify( TestListView.HDN_BEGINDRAG, 1 );
		Assert.False( lv.Editing );
		// No AfterCell or After entries: each closing only hides the box, twice for the cell and
		// once for the label edit closed by the header drag.
		Assert.Equal( new[] { "BeforeCell 0 1 1", "HideCell 0 1", "BeforeCell 0 1 1", "HideCell 0 1", "Hide 1" }, m_events );
	}

	// Sorted-column painting

	[Fact]
	public void SortedColumnPainting_ShadesRowsAndFillsTheHeader()
	{
		TestListView lv = Show( "a,1,x" );
		// Before any sort, no sub-item is shaded.
		lv.CustomDraw( 0, 0 );
		Assert.Equal( lv.BackColor, lv.Items[ 0 ].BackColor );
		lv.ClickColumn( 0 );
		lv.CustomDraw( 0, 1 );
		Assert.Equal( lv.BackColor, lv.Items[ 0 ].BackColor );
		lv.CustomDraw( 0, 0 );
		// ToArgb is compared because Color equality also compares the colour's name, and a named
		// WhiteSmoke differs from the same value built otherwise.
		Assert.Equal( Color.WhiteSmoke.ToArgb(), lv.Items[ 0 ].BackColor.ToArgb() );

		using ( Bitmap bitmap = new Bitmap( 400, 50 ) )
		{
			using ( Graphics g = Graphics.FromImage( bitmap ) )
			{
				// GetHdc must be paired with ReleaseHdc before the Graphics is disposed.
				IntPtr hdc = g.GetHdc();
				lv.Send( WM_ERASEBKGND, hdc, IntPtr.Zero );
				g.ReleaseHdc( hdc );
			}
			// x = 50 lies on the sorted Name header (0 to 100) and x = 150 on Size, so only the
			// first is filled.
			Assert.Equal( Color.Purple.ToArgb(), bitmap.GetPixel( 50, 5 ).ToArgb() );
			Assert.NotEqual( Color.Purple.ToArgb(), bitmap.GetPixel( 150, 5 ).ToArgb() );
		}
	}
}
