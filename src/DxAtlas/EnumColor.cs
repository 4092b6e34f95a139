/*
 * Colors for the atlas, packed with red in the low byte and blue in the third byte, so clRed is
 * 255 and clBlue is 0xFF0000.
 */
using System;
using System.Runtime.InteropServices;

namespace DxAtlas
{
	[Guid("9FCD14B5-E441-4AB6-9A5C-FDB3A7F05DF8")]
	public enum EnumColor
	{
		clBlack = 0,
		clMaroon = 128,
		clGreen = 32768,
		clOlive = 32896,
		clNavy = 8388608,
		clPurple = 8388736,
		clTeal = 8421376,
		clGray = 8421504,
		clSilver = 12632256,
		clRed = 255,
		clLime = 65280,
		clYellow = 65535,
		clBlue = 16711680,
		clFuchsia = 16711935,
		clAqua = 16776960,
		/// <summary>
		/// Shares clSilver's value, so the two names are one number.
		/// </summary>
		clLtGray = 12632256,
		clDkGray = 8421504,
		clWhite = 16777215,
		clBtnFace = -2147483633,
		clBtnShadow = -2147483632,
	}
}
