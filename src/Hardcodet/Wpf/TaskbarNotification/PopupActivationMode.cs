/*
 * Mouse clicks on the tray icon that can open a popup; some values name two clicks together.
 */
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification.Interop;

namespace Hardcodet.Wpf.TaskbarNotification
{
	public enum PopupActivationMode
	{
		LeftClick,
		RightClick,
		DoubleClick,
		LeftOrRightClick,
		LeftOrDoubleClick,
		MiddleClick,
		All
	}
}
