/*
 * Exposes the atlas dispatch events as a .NET event, so handlers attach to MouseMoved through the
 * matching delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace DxAtlas
{
	[ComImport]
	[Guid("F636C333-0230-46AF-BBBE-8F4EC8340746")]
	[ComEventInterface(typeof(IDxAtlasEvents), typeof(IDxAtlasEvents))]
	public interface IDxAtlasEvents_Event
	{
		event IDxAtlasEvents_MouseMovedEventHandler MouseMoved;
	}
}
