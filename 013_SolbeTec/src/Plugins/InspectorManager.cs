using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace SolbeTec.Inspector
{
    /// <summary>The inspector window: shows a resource's properties (the inspector plugin answers open_inspector).</summary>
    public static class InspectorManager
    {
        public static void OpenInspector(ResourceBase _resource, bool _focus)
        {
            if (Command.IsKnown("open_inspector"))
                Command.execute("open_inspector", _resource, _focus);
        }

        /// <summary>Shows the resource alone in the inspector (when it is open).</summary>
        public static void InspectSingle(ResourceBase _resource) => OpenInspector(_resource, false);
    }
}
