/*
 * Delegate type that receives a language name as a string.
 */
namespace SolbeTec.Core.Utils
{
  public delegate void LanguageChanged(string _language);
}
