/*
 * Window procedure callback: window handle, message, two parameters and a 64-bit result.
 */
using System;
using System.Windows.Controls;


namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
	public delegate Int64 WindowProcedureHandler(IntPtr hwnd, UInt32 uMsg, UInt32 wparam, UInt32 lparam);
}
