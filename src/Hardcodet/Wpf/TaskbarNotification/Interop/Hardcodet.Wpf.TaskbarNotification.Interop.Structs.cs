/*
 * Integer point with sequential layout, so native code reads X then Y.
 */
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Point
	{
		public int X;
		public int Y;
	}
}
