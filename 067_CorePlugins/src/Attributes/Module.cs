namespace CorePlugins.Attributes
{
    /// <summary>
    /// Marks a class as an IDE module: a name and a description. Its public methods carrying
    /// PluginFunction are the commands and events it answers to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class Module : Attribute
    {
        public string Name { get; }
        public string Description { get; }

        public Module(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
