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
		/// <param name="actionCallback">run when the user closes the box</param>
		/// <param name="args">fill the localised message's {0}, {1}... places</param>
		public static MessageDialog ShowError(string _message, System.Action actionCallback = null, params string[] args)
		{
			return Show("Dialog_Error", _message, args);
		}

		/// <summary>A warning (its arguments may be null) as a window of the desktop given; it closes with its OK button.</summary>
		public static MessageDialog ShowWarning(string _caption, string _message, string[] _args, bool _localised, System.Action _onClose, int _desktop)
		{
			return Show(_caption, _message, _args ?? System.Array.Empty<string>());
		}
	}

	/// <summary>
	/// A confirmation dialog (its stand-in body: stubs/Gui/SolbeTec/ConfirmDialog.cs)
	/// </summary>
	public partial class ConfirmDialog
	{
	}

}
