using HtmlAgilityPack;
using SolbeTec.Core.Utils;
namespace SolbeTec
{
	/// <summary>
	/// Displays a message box dialog (for errors and prompts)
	/// </summary>
    public class MessageDialog
	{
		/// <summary>
		/// Displays a warning dialog
		/// </summary>
		/// <param name="_caption">the caption of the box to show</param>
		/// <param name="_message">the message to show to the user</param>
		public static void ShowWarning(string _caption, string _message)
		{
		}
	}

	/// <summary>
	/// Placeholder for a confirmation dialog
	/// </summary>
	public class ConfirmDialog
	{
	}

}
