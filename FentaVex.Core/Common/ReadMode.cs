/*
 * Reader layout modes with display-string keys; values start at 1, so zero names none.
 */
namespace FentaVex.Core.Common
{
	public enum ReadMode
	{
		[DisplayString("ReadMode_Scroll")]
		Scroll = 1,
		[DisplayString("ReadMode_LTR")]
		LTR,
		[DisplayString("ReadMode_RTL")]
		RTL,
		[DisplayString("ReadMode_Webtoon")]
		Webtoon
	}
}
