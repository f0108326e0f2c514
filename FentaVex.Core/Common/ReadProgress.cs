/*
 * Reading-progress states, each tagged with a display-string key; Readed uses the HasRead key.
 */
namespace FentaVex.Core.Common
{
	public enum ReadProgress
	{
		[DisplayString("ReadProgress_Unread")]
		Unread,
		[DisplayString("ReadProgress_Reading")]
		Reading,
		[DisplayString("ReadProgress_HasRead")]
		Readed
	}
}
