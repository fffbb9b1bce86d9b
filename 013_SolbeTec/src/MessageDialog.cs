using HtmlAgilityPack;
using SolbeTec.Core.Utils;
namespace SolbeTec
{
	/// <summary>
	/// Displays a message box dialog (for errors and prompts)
	/// </summary>
    public partial class MessageDialog
	{
		/// <summary>
		/// Displays a warning dialog
		/// </summary>
		/// <param name="_caption">the caption of the box to show</param>
		/// <param name="_message">the message to show to the user</param>
		/// <param name="_args">fill the localised message's {0}, {1}... places</param>
		public static MessageDialog ShowWarning(string _caption, string _message, params string[] _args)
		{
			return Show(_caption, _message, _args);
		}

		/// <summary>
		/// Displays an error dialog
		/// </summary>
		/// <param name="_message">the message to show to the user</param>
		/// <param name="_caption">the caption of the box (the error caption when null)</param>
		/// <param name="_args">fill the localised message's {0}, {1}... places</param>
		public static MessageDialog ShowError(string _message, string _caption = null, params string[] _args)
		{
			return Show(_caption ?? "Dialog_Error", _message, _args);
		}
	}

	/// <summary>
	/// A confirmation dialog (its stand-in body: stubs/Gui/SolbeTec/ConfirmDialog.cs)
	/// </summary>
	public partial class ConfirmDialog
	{
	}

}
