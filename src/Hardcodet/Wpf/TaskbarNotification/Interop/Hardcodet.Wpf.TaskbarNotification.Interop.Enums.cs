/*
 * Tray-icon interop enums: the mouse events the icon reports, and numeric codes for notify
 * commands, icon visibility and notify-icon versions, whose values start at zero.
 */
namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
	public enum MouseEvent
	{
		MouseMove,
		IconRightMouseDown,
		IconLeftMouseDown,
		IconRightMouseUp,
		IconLeftMouseUp,
		IconMiddleMouseDown,
		IconMiddleMouseUp,
		IconDoubleClick,
		BalloonToolTipClicked
	}

	public enum NotifyCommand
	{
		Add = 0x00,
		Modify = 0x01,
		Delete = 0x02,
		SetFocus = 0x03,
		SetVersion = 0x04
	}

	public enum IconState
	{
		Visible = 0x00,
		Hidden = 0x01
	}

	public enum NotifyIconVersion
	{
		Win95 = 0x0,
		Win2000 = 0x3,
		Vista = 0x4
	}
}
