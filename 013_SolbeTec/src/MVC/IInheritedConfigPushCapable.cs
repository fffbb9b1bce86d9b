/*
 * Parameterless callback type signalling that an inherited config has been pushed.
 */
namespace SolbeTec.MVC
{
    internal delegate void InheritedConfigPushedCallback();
}
