// Stands in for the IDE shell's command table (SolbeTec.Plugins.Command): plugins add functions
// under a command or event name, and execute runs every function and active module method
// registered under that name.
using SolbeTec.Plugins.Attributes;

namespace SolbeTec.Plugins
{
    /// <summary>A command a menu entry runs.</summary>
    public delegate void MenuCommand();

    /// <summary>A command or event handler that takes nothing and returns nothing.</summary>
    public delegate void CommandCall_NoReturn();

    public static class Command
    {
        private class Entry
        {
            public long Id;
            public Function Function;
            public object Target;
        }

        private static long s_nextId = 1;
        private static readonly List<Entry> s_entries = new();

        // A menu entry that names a command runs it here.
        static Command() => SolbeTec.GUI.Gadgets.MenuEntry.RunCommand = _name => execute(_name);

        /// <summary>
        /// Adds a function under its name; returns the id that remove takes.
        /// </summary>
        public static long add(Function function, object target)
        {
            var entry = new Entry { Id = s_nextId++, Function = function, Target = target };
            s_entries.Add(entry);
            return entry.Id;
        }

        /// <summary>
        /// Adds a delegate under a command or event name (_function is its id); returns the id that remove takes.
        /// </summary>
        public static long add(Delegate _method, string _name, string _function = "", string _description = "", string _category = "function")
        {
            var function = new Function(_function, _name, _description, _category) { method = new MethodContainer(_method.Method) };
            return add(function, _method.Target);
        }

        /// <summary>Adds a method (static when _target is null) under a command name (_function is its id); returns its id.</summary>
        public static long add(System.Reflection.MethodInfo _method, object _target, string _function, string _name, string _description = "", string _category = "function")
        {
            var function = new Function(_function, _name, _description, _category) { method = new MethodContainer(_method) };
            return add(function, _target);
        }

        public static bool remove(long id)
        {
            return s_entries.RemoveAll(e => e.Id == id) > 0;
        }

        /// <summary>
        /// Whether anything answers to the name: a function in the table or a method of a module type.
        /// </summary>
        public static bool IsKnown(string name)
        {
            return s_entries.Any(e => e.Function.name == name || e.Function.function == name) || PluginManager.ResourceEditorManager.Handles(name);
        }

        /// <summary>
        /// Runs the methods of active modules hooked to the name (they hear a command before what it
        /// starts writes, e.g. the compile errors' clear before a run's output), then every function added
        /// under it ("create" ones create their module), then the hooked methods of the modules it created.
        /// Returns a hooked method's result, else the functions' last.
        /// </summary>
        public static object execute(string name, params object[] args)
        {
            args ??= Array.Empty<object>();
            var before = PluginManager.ResourceEditorManager.ActiveModules();
            var hooked = PluginManager.ResourceEditorManager.Execute(name, args, before);
            object result = null;
            // A copy, so a function may add or remove commands while running.
            foreach (var entry in s_entries.Where(e => e.Function.name == name || e.Function.function == name).ToList())
            {
                var function = entry.Function;
                if (function.category == "create" && function.type != null)
                    result = PluginManager.ResourceEditorManager.CreateModule(function.type, args);
                else if (function.method != null)
                    result = function.method.Invoke(entry.Target, args);
            }

            hooked = PluginManager.ResourceEditorManager.Execute(name, args, null, before) ?? hooked;
            return hooked ?? result;
        }
    }
}
