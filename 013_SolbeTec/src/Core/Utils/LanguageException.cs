/*
 * Exception whose message is the given text prefixed with "Error: ".
 */
using System;

namespace SolbeTec.Core.Utils
{
	public class LanguageException : Exception
	{
		public LanguageException(string _text) :
			base(string.Format("Error: {0}", _text))
		{

		}
	}
}
