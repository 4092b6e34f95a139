/*
 * Kinds of atlas map layer, numbered from 1, so the default zero is no named kind.
 */
using System;
using System.Runtime.InteropServices;

namespace DxAtlas
{
	[Guid("B0164F53-7A6B-46B6-B416-2167440D0376")]
	public enum EnumLayerKind
	{
		LK_POINTS = 1,
		LK_LINES = 2,
		LK_AREAS = 3,
		LK_LABELS = 4,
		LK_GLYPHS = 5,
	}
}
