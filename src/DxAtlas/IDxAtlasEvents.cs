/*
 * Dispatch-based COM event interface through which the atlas reports mouse position as latitude
 * and longitude, with MouseMoved on dispatch ID 7.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DxAtlas
{
	[ComImport]
	[Guid("A4371D19-9A35-4E07-8E90-FA1D5271AFC8")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDxAtlasEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void MouseMoved([In] float Latitude, [In] float Longitude);
	}
}
