// Stands in for the IDE shell's command entry (SolbeTec.Plugins.Attributes.Function and
// MethodContainer): one function in the command table.
using System.Reflection;

namespace SolbeTec.Plugins.Attributes
{
    /// <summary>
    /// A command table entry: its id, the command or event name it answers to, a description,
    /// its category ("create" creates a module of type; others run method) and the method.
    /// </summary>
    public class Function
    {
        public string function;
        public string name;
        public string description;
        public string category;
        public Type type;
        public MethodContainer method;

        public Function(string function, string name, string description, string category, Type type = null)
        {
            this.function = function;
            this.name = name;
            this.description = description;
            this.category = category;
            this.type = type;
        }
    }

    /// <summary>
    /// The method a function runs; Invoke passes the command's arguments to its parameters.
    /// </summary>
    public class MethodContainer
    {
        public MethodInfo Method { get; }

        /// <summary>
        /// Turns an argument into the parameter's type where the caller handed another form (the start sets it: the
        /// user's typed words to numbers, resources of the open project, earlier results); null: as handed.
        /// </summary>
        public static Func<object, Type, object> ConvertArgument { get; set; }

        public MethodContainer(MethodInfo method)
        {
            Method = method;
        }

        public object Invoke(object target, object[] args)
        {
            var parameters = Method.GetParameters();
            object[] callArgs;
            if (parameters.Length == 0)
                callArgs = null;
            else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]))
                callArgs = new object[] { args };
            else
            {
                // Missing trailing arguments take the parameter's default (or null).
                callArgs = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    callArgs[i] = i < args.Length ? (ConvertArgument?.Invoke(args[i], parameters[i].ParameterType) ?? args[i]) : (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null);
            }
            return Method.Invoke(Method.IsStatic ? null : target, callArgs);
        }
    }
}
