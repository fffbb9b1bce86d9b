using System;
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
		public static MessageDialog ShowError(string _message, Action actionCallback = null, params string[] args)
		{
			return Show("Dialog_Error", _message, args, actionCallback);
		}

		/// <summary>
		/// Displays a success message
		/// </summary>
		public static MessageDialog ShowSuccess(string _caption, string _message, string[] _args = null, bool _modal = false)
		{
			return Show(_caption, _message, _args);
		}

		/// <summary>
		/// Asks a yes/no question: _yes or _no runs with the user's answer
		/// </summary>
		public static ConfirmDialog ShowYesNoDialog(string _message, Action _yes, Action _no = null, string _caption = "", string _preference = null, string[] args = null)
		{
			return ConfirmDialog.ShowDialog("YesNoDialog", _result =>
			{
				if (_result == ConfirmDialog.eResult.Yes)
					_yes?.Invoke();
				else
					_no?.Invoke();
			}, _message, string.IsNullOrEmpty(_caption) ? null : _caption, _preference, true, -1, args);
		}

	    /// <summary>A success message of the caption's key (no message text).</summary>
	    public static MessageDialog ShowSuccess(string _caption) => ShowSuccess(_caption, null);
	}

	/// <summary>
	/// A confirmation dialog (its stand-in body: stubs/Gui/SolbeTec/ConfirmDialog.cs)
	/// </summary>
	public partial class ConfirmDialog
	{
	}

}
