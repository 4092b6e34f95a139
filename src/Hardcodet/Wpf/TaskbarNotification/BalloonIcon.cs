/*
 * Icon shown in a taskbar balloon tip, with None for no icon.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
	public enum BalloonIcon
	{
		None,
		Info,
		Warning,
		Error
	}
}
