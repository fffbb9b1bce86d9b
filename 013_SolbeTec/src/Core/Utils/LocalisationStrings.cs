/*
 * Delegate type with no parameters and no return value.
 */
namespace SolbeTec.Core.Utils
{
    public delegate void LocalisationStringsUpdatedDelegate();
}
