/*
 * Runs an ICommand only when CanExecute passes for the same parameter, otherwise does nothing.
 */
using System.Windows.Input;

namespace FentaVex.Core.Helpers
{
	public static  class CommandExtension
	{
		public static void TryExecute(this ICommand command, object parameter = null)
		{
			if(command.CanExecute(parameter))
			{
				command.Execute(parameter);
			}
		}
	}
}
