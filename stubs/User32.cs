// Stand-in for Windows' user32.dll under Mono on Linux (managed half). libuser32.so (user32.c)
// forwards each export here. The answers come from Mono's own WinForms state, read through
// reflection where Mono keeps it internal, and the header notifications that Windows sends and
// Mono does not are raised from Mono's header mouse messages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Stubs
{
	///<summary>The user32 calls of ExListView, answered from Mono's WinForms</summary>
	public static class User32
	{
		private const int WM_SIZE = 0x0005;
		private const int WM_NOTIFY = 0x004E;
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDBLCLK = 0x0203;
		private const int WM_RBUTTONDOWN = 0x0204;
		private const int WM_RBUTTONUP = 0x0205;
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;
		private const int LVM_HITTEST = 0x1012;
		private const int LVM_GETHEADER = 0x101F;
		private const int LVM_SETCOLUMNORDERARRAY = 0x103A;
		private const int LVM_GETCOLUMNORDERARRAY = 0x103B;
		private const int LVM_SETCOLUMN = 0x1060;
		private const int HDM_HITTEST = 0x1206;
		private const int HDM_GETITEMRECT = 0x1207;
		private const int HDM_SETIMAGELIST = 0x1208;
		private const int HDM_SETBITMAPMARGIN = 0x1214;
		private const int NM_RCLICK = -5;
		private const int HDN_ITEMCHANGINGW = -320;
		private const int HDN_DIVIDERDBLCLICKW = -325;
		private const int HDN_BEGINDRAG = -310;
		private const int GWL_STYLE = -16;
		private const long WS_HSCROLL = 0x00100000L;
		private const long WS_VSCROLL = 0x00200000L;
		private const BindingFlags Inner = BindingFlags.Instance | BindingFlags.NonPublic;

#pragma warning disable 0649 // idFrom, iButton and pitem stay zero
		private struct NMHDR
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			public int code;
		}

		private struct NMHEADER
		{
			public NMHDR hdr;
			public int iItem;
			public int iButton;
			public IntPtr pitem;
		}
#pragma warning restore 0649

		private static readonly Dictionary<string, int> s_messages = new Dictionary<string, int>();
		private static readonly HashSet<ListView> s_hooked = new HashSet<ListView>();
		private static readonly MethodInfo s_setZOrder = typeof( Control ).Assembly.GetType( "System.Windows.Forms.XplatUI" ).GetMethod( "SetZOrder", BindingFlags.Static | BindingFlags.NonPublic );

		/// <summary>
		/// Unlike Windows, the first call here also installs HeaderFilter, and ids are handed out
		/// from 0xC000 in order of first registration.
		/// </summary>
		public static IntPtr RegisterWindowMessage( IntPtr name )
		{
			if ( s_messages.Count == 0 )
			{
				Application.AddMessageFilter( new HeaderFilter() );
			}
			string s = Marshal.PtrToStringAnsi( name );
			int id;
			if ( !s_messages.TryGetValue( s, out id ) )
			{
				id = 0xC000 + s_messages.Count;
				s_messages.Add( s, id );
			}
			return new IntPtr( id );
		}

		public static IntPtr SendMessage( IntPtr h, int msg, IntPtr w, IntPtr l )
		{
			Control c = Control.FromHandle( h );
			ListView lv = ListViewOf( c );
			switch ( msg )
			{
				case LVM_GETHEADER:
					Hook( lv );
					return Header( lv ).Handle;
				case HDM_GETITEMRECT:
				{
					int column = ( int )w.ToInt64();
					if ( column < 0 || column >= lv.Columns.Count )
					{
						return IntPtr.Zero;
					}
					Rectangle r = ColumnRect( lv, column );
					int[] rect = { r.Left, r.Top, r.Right, r.Bottom };
					Marshal.Copy( rect, 0, l, 4 );
					return new IntPtr( 1 );
				}
				case HDM_HITTEST:
				{
					Point pt = new Point( Marshal.ReadInt32( l, 0 ), Marshal.ReadInt32( l, 4 ) );
					int column = -1;
					for ( int i = 0; i < lv.Columns.Count; i++ )
					{
						if ( ColumnRect( lv, i ).Contains( pt ) )
						{
							column = i;
							break;
						}
					}
					// Only iItem is written; the flags field is left as the caller set it, where
					// Windows fills it in.
					Marshal.WriteInt32( l, 12, column );
					return new IntPtr( column );
				}
				case LVM_HITTEST:
				{
					ListViewItem item = lv.GetItemAt( Marshal.ReadInt32( l, 0 ), Marshal.ReadInt32( l, 4 ) );
					int index = ( item == null ) ? -1 : item.Index;
					Marshal.WriteInt32( l, 12, index );
					return new IntPtr( index );
				}
				case LVM_SETCOLUMN:
				{
					// Only iImage is applied and the mask is never read, whereas Windows sets just
					// the fields the mask names.
					int column = ( int )w.ToInt64();
					if ( column < 0 || column >= lv.Columns.Count )
					{
						return IntPtr.Zero;
					}
					// LVCOLUMN.iImage follows mask, fmt, cx, the pointer pszText, cchTextMax and iSubItem.
					lv.Columns[ column ].ImageIndex = Marshal.ReadInt32( l, ( IntPtr.Size == 8 ) ? 32 : 24 );
					return new IntPtr( 1 );
				}
				// Both are ignored here and return zero; Windows keeps the image list or margin
				// and returns the previous one.
				case HDM_SETIMAGELIST:
				case HDM_SETBITMAPMARGIN:
					return IntPtr.Zero;
				case LVM_GETCOLUMNORDERARRAY:
					for ( int i = 0; i < ( int )w; i++ )
					{
						Marshal.WriteInt32( l, 4 * lv.Columns[ i ].DisplayIndex, i );
					}
					return new IntPtr( 1 );
				case LVM_SETCOLUMNORDERARRAY:
					for ( int i = 0; i < ( int )w; i++ )
					{
						lv.Columns[ Marshal.ReadInt32( l, 4 * i ) ].DisplayIndex = i;
					}
					return new IntPtr( 1 );
			}
			if ( c == null )
			{
				return IntPtr.Zero;
			}
			Message m = Message.Create( h, msg, w, l );
			c.WindowTarget.OnMessage( ref m );
			return m.Result;
		}

		public static IntPtr PostMessage( IntPtr h, int msg, IntPtr w, IntPtr l )
		{
			Control c = Control.FromHandle( h );
			if ( c == null )
			{
				return IntPtr.Zero;
			}
			c.BeginInvoke( new MethodInvoker( delegate
			{
				Message m = Message.Create( h, msg, w, l );
				c.WindowTarget.OnMessage( ref m );
			} ) );
			return new IntPtr( 1 );
		}

		/// <summary>
		/// Gives where the cursor is now, not where it was when the last message was retrieved, as
		/// Windows does.
		/// </summary>
		public static IntPtr GetMessagePos()
		{
			Point p = Control.MousePosition;
			return new IntPtr( ( p.X & 0xFFFF ) | ( ( p.Y & 0xFFFF ) << 16 ) );
		}

		/// <summary>
		/// Hidden children are skipped here, which Windows' ChildWindowFromPoint does not do.
		/// </summary>
		public static IntPtr ChildWindowFromPoint( IntPtr parent, int x, int y )
		{
			Control c = Control.FromHandle( parent );
			if ( c == null || !c.ClientRectangle.Contains( x, y ) )
			{
				return IntPtr.Zero;
			}
			Control[] children = ( Control[] )typeof( Control.ControlCollection ).GetMethod( "GetAllControls", Inner ).Invoke( c.Controls, null );
			foreach ( Control child in children )
			{
				if ( child.Visible && child.Bounds.Contains( x, y ) )
				{
					return child.Handle;
				}
			}
			return parent;
		}

		/// <summary>
		/// Every window but a list view's header is named WindowsForms10.Window here, and the name
		/// is written in full whatever max is, where Windows truncates to it.
		/// </summary>
		public static IntPtr GetClassName( IntPtr h, IntPtr buffer, int max )
		{
			Control c = Control.FromHandle( h );
			ListView lv = ( c == null ) ? null : c.Parent as ListView;
			string name = ( lv != null && Header( lv ) == c ) ? "SysHeader32" : "WindowsForms10.Window";
			byte[] bytes = Encoding.UTF8.GetBytes( name + "\0" );
			Marshal.Copy( bytes, 0, buffer, bytes.Length );
			return new IntPtr( name.Length );
		}

		public static IntPtr ScreenToClient( IntPtr h, IntPtr point )
		{
			Point p = Control.FromHandle( h ).PointToClient( new Point( Marshal.ReadInt32( point, 0 ), Marshal.ReadInt32( point, 4 ) ) );
			Marshal.WriteInt32( point, 0, p.X );
			Marshal.WriteInt32( point, 4, p.Y );
			return new IntPtr( 1 );
		}

		/// <summary>
		/// Keys other than the Shift and Ctrl codes, and the toggle bit, always read as zero here.
		/// </summary>
		public static IntPtr GetKeyState( int vk )
		{
			// Control.ModifierKeys can't tell the left key from the right one, so both count.
			Keys key = ( vk == 0xA0 || vk == 0xA1 ) ? Keys.Shift : ( vk == 0xA2 || vk == 0xA3 ) ? Keys.Control : Keys.None;
			return new IntPtr( ( key != Keys.None && ( Control.ModifierKeys & key ) == key ) ? short.MinValue : 0 );
		}

		/// <summary>
		/// Only GWL_STYLE of a list view is answered, with just its two scroll-bar bits; Windows
		/// gives every style bit and the other indices.
		/// </summary>
		public static IntPtr GetWindowLong( IntPtr h, int index )
		{
			ListView lv = Control.FromHandle( h ) as ListView;
			if ( lv == null || index != GWL_STYLE )
			{
				return IntPtr.Zero;
			}
			long style = ( ScrollBar( lv, "v_scroll" ).Visible ? WS_VSCROLL : 0 ) | ( ScrollBar( lv, "h_scroll" ).Visible ? WS_HSCROLL : 0 );
			return new IntPtr( style );
		}

		private static object Field( object o, string name )
		{
			return o.GetType().GetField( name, Inner ).GetValue( o );
		}

		///<summary>The list view that is the control, or that holds it as a child (its header)</summary>
		private static ListView ListViewOf( Control c )
		{
			return ( c as ListView ) ?? ( c == null ? null : c.Parent as ListView );
		}

		private static Control Header( ListView lv )
		{
			return ( Control )typeof( ListView ).GetField( "header_control", Inner ).GetValue( lv );
		}

		private static ScrollBar ScrollBar( ListView lv, string name )
		{
			return ( ScrollBar )typeof( ListView ).GetField( name, Inner ).GetValue( lv );
		}

		///<summary>The column's rectangle in header client coordinates</summary>
		private static Rectangle ColumnRect( ListView lv, int column )
		{
			Rectangle r = ( Rectangle )typeof( ColumnHeader ).GetProperty( "Rect", Inner ).GetValue( lv.Columns[ column ], null );
			r.X -= ( int )typeof( ListView ).GetField( "h_marker", Inner ).GetValue( lv );
			return r;
		}

		///<summary>Sends a WM_NOTIFY from the header to the list view, laid out as NMHEADER</summary>
		private static void Notify( ListView lv, Control header, int code, int item )
		{
			NMHEADER nm = new NMHEADER();
			nm.hdr.hwndFrom = header.Handle;
			nm.hdr.code = code;
			nm.iItem = item;
			IntPtr p = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( NMHEADER ) ) );
			Marshal.StructureToPtr( nm, p, false );
			SendMessage( lv.Handle, WM_NOTIFY, IntPtr.Zero, p );
			Marshal.FreeHGlobal( p );
		}

		///<summary>Sends the list view the messages that Windows sends on a resize or a scroll, and
		///raises each child the list view shows, as Mono keeps its own children above it</summary>
		private static void Hook( ListView lv )
		{
			if ( !s_hooked.Add( lv ) )
			{
				return;
			}
			lv.Resize += delegate
			{
				SendMessage( lv.Handle, WM_SIZE, IntPtr.Zero, new IntPtr( lv.Width | ( lv.Height << 16 ) ) );
			};
			ScrollBar( lv, "v_scroll" ).ValueChanged += delegate { SendMessage( lv.Handle, WM_VSCROLL, IntPtr.Zero, IntPtr.Zero ); };
			ScrollBar( lv, "h_scroll" ).ValueChanged += delegate { SendMessage( lv.Handle, WM_HSCROLL, IntPtr.Zero, IntPtr.Zero ); };
			lv.ControlAdded += delegate( object sender, ControlEventArgs e )
			{
				e.Control.VisibleChanged += delegate
				{
					if ( e.Control.Visible )
					{
						s_setZOrder.Invoke( null, new object[] { e.Control.Handle, IntPtr.Zero, true, false } );
					}
				};
			};
			lv.Disposed += delegate { s_hooked.Remove( lv ); };
		}

		///<summary>Watches the mouse messages of list view headers for what Windows' header sends</summary>
		private class HeaderFilter : IMessageFilter
		{
			public bool PreFilterMessage( ref Message m )
			{
				Control c = Control.FromHandle( m.HWnd );
				ListView lv = ListViewOf( c );
				if ( lv == null )
				{
					return false;
				}
				Hook( lv );
				if ( c != Header( lv ) )
				{
					return false;
				}
				switch ( m.Msg )
				{
					// Windows' header does not take a right-click as a column click, so Mono's
					// header never sees it.
					case WM_RBUTTONDOWN:
						return true;
					case WM_RBUTTONUP:
						Notify( lv, c, NM_RCLICK, -1 );
						return true;
					case WM_LBUTTONDBLCLK:
						ColumnHeader divider = ( ColumnHeader )Field( c, "resize_column" );
						if ( divider == null )
						{
							return false;
						}
						Notify( lv, c, HDN_DIVIDERDBLCLICKW, divider.Index );
						return true;
					case WM_MOUSEMOVE:
						if ( ( bool )Field( c, "column_resize_active" ) )
						{
							// The reply is ignored here, so a handler cannot stop the resize as it
							// can on Windows.
							Notify( lv, c, HDN_ITEMCHANGINGW, ( ( ColumnHeader )Field( c, "resize_column" ) ).Index );
						}
						else if ( Field( c, "drag_column" ) != null )
						{
							Notify( lv, c, HDN_BEGINDRAG, -1 );
						}
						return false;
				}
				return false;
			}
		}
	}
}
