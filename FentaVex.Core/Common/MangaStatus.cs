/*
 * Publication states of a manga, each mapped to a display-string key.
 */
namespace FentaVex.Core.Common
{
	public enum MangaStatus
	{
		[DisplayString("MangaStatus_OnGoing")]
		OnGoing,
		[DisplayString("MangaStatus_Pending")]
		Pending,
		[DisplayString("MangaStatus_Completed")]
		Completed
	}
}
