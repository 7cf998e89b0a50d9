using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcDxPublishUi;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

///<summary>One test a job of ../shared/JOBS.md, then the rules and branches it rests on</summary>
public class ExListViewTests : IDisposable
{
	private const int WM_SIZE = 0x0005;
	private const int WM_ERASEBKGND = 0x0014;
	private const int WM_VSCROLL = 0x0115;
	private const int WM_LBUTTONDOWN = 0x0201;
	private const int NM_RCLICK = -5;
	private const int HDN_DIVIDERDBLCLICKW = -325;

	private TestListView m_list;
	private readonly List<string> m_events = new List<string>();

	public void Dispose()
	{
		if ( m_list != null )
		{
			m_list.Form.Dispose();
		}
	}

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

	// Job 1: Columns

	[Fact]
	public void Columns_HoldExColumnHeaders()
	{
		TestListView lv = Show();
		ExColumnHeader weight = new ExColumnHeader();
		lv.Columns.Insert( 1, weight );
		Assert.IsType<ExColumnHeader>( lv.Columns.Add( "Date", 50, HorizontalAlignment.Right ) );
		lv.Columns.AddRange( new ExColumnHeader[] { new ExColumnHeader() } );
		Assert.Equal( 6, lv.Columns.Count );
		Assert.Same( weight, lv.Columns[ 1 ] );
		lv.Columns.Remove( weight );
		lv.Columns.RemoveAt( 0 );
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
		Assert.Equal( 4, lv.Columns.Count );
	}
}
