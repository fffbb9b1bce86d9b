/*
 * An exception whose message is the localised "_Error" format string filled in with the given
 * text.
 */
using SolbeTec.Core.Utils;
using System;

namespace SolbeTec.Plugins.SettingsEditor
{
	public class SettingsTreeException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SettingsTreeException(string _text)
			: base(string.Format(Language.GetString("_Error"), _text))
		{
		}
	}
}
