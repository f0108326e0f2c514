/*
 * Logging contract of four one-letter methods, each taking a message string.
 */
namespace FentaVex.Core.Services
{
	public interface ILogger
	{
		void i(string message);
		void d(string message);
		void e(string message);
		void w(string message);
	}
}
