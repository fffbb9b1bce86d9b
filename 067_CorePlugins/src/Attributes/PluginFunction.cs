namespace CorePlugins.Attributes
{
    public enum PluginFunctionType
    {
        Command,
        Function
    }

    /// <summary>
    /// A function a plugin offers the IDE: returned from IPlugin.Initialise, or put on a module
    /// method. function is its id; method the command or event name it answers; category is
    /// "create" (make an instance of pType), "command" or "function".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PluginFunction : Attribute
    {
        public string function;
        public string method;
        public string description;
        public string category;
        public object pType;

        public PluginFunction(string function, string method = null, string description = null, string category = "function", object pType = null)
        {
            this.function = function;
            this.method = method;
            this.description = description;
            this.category = category;
            this.pType = pType;
        }

        public PluginFunction(string function, string method, string description, PluginFunctionType category)
            : this(function, method, description, category.ToString().ToLowerInvariant())
        {
        }
    }
}
