/*
 * Handler signature for MouseMoved, receiving latitude and longitude as floats.
 */
using System.Runtime.InteropServices;

namespace DxAtlas
{
	public delegate void IDxAtlasEvents_MouseMovedEventHandler([In] float Latitude, [In] float Longitude);
}
