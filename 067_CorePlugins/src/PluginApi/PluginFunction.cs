namespace CorePlugins.Attributes
{
    /// <summary>
    /// A function a plugin offers to the IDE: its id, the command or event name it answers to
    /// (method), a description, its category ("create" opens a module of Type, "command" and
    /// "function" run a method) and, for "create", the module type. Returned by
    /// IPlugin.Initialise and placed on module methods that hook commands and events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class PluginFunction : Attribute
    {
        public string function { get; }
        public string method { get; }
        public string description { get; }
        public string category { get; }
        public Type type { get; }

        public PluginFunction(string function, string method, string description, string category, Type type = null)
        {
            this.function = function;
            this.method = method;
            this.description = description;
            this.category = category;
            this.type = type;
        }
    }
}
