/*
 * Callback type that receives the new config name when a config is popped.
 */
namespace SolbeTec.MVC
{
    internal delegate void ConfigPoppedCallback (string _newConfigName);
}
