/*
 * Delegate type that receives an Exception and returns nothing.
 */
using System;

namespace SolbeTec.Core.Utils
{
    public delegate void WeakDelegateException(Exception e);
}
