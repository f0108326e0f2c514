/*
 * Download lifecycle states, each tagged with a display-string key for its label.
 */
namespace FentaVex.Core.Common
{
	public enum DownloadStatus
	{
		[DisplayString("DownloadStatus_Download")]
		None,
		[DisplayString("DownloadStatus_Requested")]
		Requested,
		[DisplayString("DownloadStatus_Downloading")]
		Downloading,
		/// <summary>
		/// Shares None's display key.
		/// </summary>
		[DisplayString("DownloadStatus_Download")]
		Ended
	}
}
