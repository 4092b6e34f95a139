/*
 * Map projections for the atlas; zero, the default, is rectangular.
 */
using System;
using System.Runtime.InteropServices;

namespace DxAtlas
{
	[Guid("08EBC354-C6AF-46B0-8B00-9DF7CA7242FA")]
	public enum EnumProjection
	{
		PRJ_RECTANGULAR = 0,
		PRJ_AZIMUTHAL = 1,
		PRJ_GLOBE = 2,
	}
}
