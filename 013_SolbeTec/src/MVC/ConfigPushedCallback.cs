/*
 * Callback type that receives the new config name when a config is pushed.
 */
namespace SolbeTec.MVC
{
    internal delegate void ConfigPushedCallback (string _newConfigName);
}
