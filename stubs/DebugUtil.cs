// Stand-in for DebugUtil of the host program that ExListView was written for, which can't be had
// here. It holds just the two members the control calls, in the namespace the control imports.
using System.Diagnostics;

namespace Autodesk.AutoCAD.Internal
{
	///<summary>Assertion helper; a failed assertion is reported as Debug.Assert reports it</summary>
	public static class DebugUtil
	{
		public static void Assert( bool condition )
		{
			Debug.Assert( condition );
		}

		public static void Assert( bool condition, string message )
		{
			Debug.Assert( condition, message );
		}
	}
}
