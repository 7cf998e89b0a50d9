/*
 * Builds a form filled by an ExListView in details view with checkboxes, a plain Name column and
 * two editable ExColumnHeader columns, and adds one row per command-line argument. It then wires a
 * header context menu, double-click cell editing and console logging of the control's events
 * before running the message loop.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcDxPublishUi;

namespace Example
{
	///<summary>Shows an ExListView with one row per argument ("alpha,1,a") and prints its events</summary>
	static class Program
	{
		[STAThread]
		static void Main( string[] args )
		{
			Form form = new Form();
			form.Text = "ExListView";
			ExListView list = new ExListView();
			list.Dock = DockStyle.Fill;
			list.View = View.Details;
			list.CheckBoxes = true;
			list.Columns.Add( "Name", 120, HorizontalAlignment.Left );
			foreach ( string caption in new string[] { "Size", "Kind" } )
			{
				ExColumnHeader column = new ExColumnHeader();
				column.Text = caption;
				column.Width = 80;
				column.AllowCellEdit = true;
				list.Columns.Add( column );
			}
			foreach ( string arg in args )
			{
				// Split gives one field per comma, so "alpha,1,a" fills Name, Size and Kind; an
				// argument with fewer fields leaves the later columns without a sub-item.
				list.Items.Add( new ListViewItem( arg.Split( ',' ) ) );
			}

			ContextMenu menu = new ContextMenu();
			// Both menu items read LastRightClickedColumn when the item is chosen, not when the
			// menu is built, so they act on the header that opened the menu.
			menu.MenuItems.Add( "Rename", delegate { list.EditColumnLabel( list.LastRightClickedColumn ); } );
			menu.MenuItems.Add( "Fit width", delegate
			{
				int column = list.LastRightClickedColumn;
				list.Columns[ column ].Width = list.GetMaxCellWidth( column, true );
			} );
			list.HeaderContextMenu = menu;

			list.MouseDown += delegate( object sender, MouseEventArgs e )
			{
				// Single clicks are left to the control; only a double click starts a cell edit.
				if ( e.Clicks != 2 )
				{
					return;
				}
				ListViewHitTestInfo hit = list.HitTest( e.Location );
				// SubItem is null when the click hits no cell, such as below the last row; IndexOf
				// turns the hit sub-item into the column index EditCell takes, 0 being the Name
				// column.
				if ( hit.SubItem != null )
				{
					list.EditCell( hit.Item.Index, hit.Item.SubItems.IndexOf( hit.SubItem ) );
				}
			};

			// ColumnClick is raised before the control sorts, so the new order is printed afterwards.
			list.ColumnClick += delegate
			{
				list.BeginInvoke( new MethodInvoker( delegate { Console.WriteLine( "Sort: column {0} {1}", list.SortColumn, list.Sorting ); } ) );
			};
			list.ColumnRightClick += delegate( object sender, ColumnClickEventArgs e ) { Console.WriteLine( "ColumnRightClick: column {0}", e.Column ); };
			list.AfterColumnLabelEdit += delegate( object sender, LabelEditEventArgs e ) { Console.WriteLine( "AfterColumnLabelEdit: column {0} label {1}", e.Item, e.Label ); };
			list.HideColumnLabelEdit += delegate( object sender, LabelEditEventArgs e ) { Console.WriteLine( "HideColumnLabelEdit: column {0} label {1}", e.Item, e.Label ); };
			list.BeforeCellEdit += delegate( object sender, ListViewCellEditEventArgs e ) { PrintCell( "BeforeCellEdit", e ); };
			list.AfterCellEdit += delegate( object sender, ListViewCellEditEventArgs e ) { PrintCell( "AfterCellEdit", e ); };
			list.HideCellEdit += delegate( object sender, ListViewCellEditEventArgs e ) { PrintCell( "HideCellEdit", e ); };
			list.AfterItemCheck += delegate( object sender, ItemCheckEventArgs e ) { Console.WriteLine( "AfterItemCheck: item {0} {1}", e.Index, e.NewValue ); };

			form.Controls.Add( list );
			Application.Run( form );
		}

		/// <summary>
		/// Row is the row index the base LabelEditEventArgs carries as Item, so row and column
		/// together name the edited cell.
		/// </summary>
		static void PrintCell( string name, ListViewCellEditEventArgs e )
		{
			Console.WriteLine( "{0}: row {1} column {2} label {3}", name, e.Row, e.Column, e.Label );
		}
	}
}
