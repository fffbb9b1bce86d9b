/*
 * Delegate signatures for a generic object call with arguments, language and localisation change
 * notices, and exception reports.
 */
using System;

namespace SolbeTec.Core.Utils
{
    public delegate object GenericDelegate(object p, object[] args);

    public delegate void LanguageChanged(string _language);

    public delegate void LocalisationStringsUpdatedDelegate();

    public delegate void WeakDelegateException(Exception e);
}
