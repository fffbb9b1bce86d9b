// Stand-in for the Feather GML engine: the built-in language (functions, variables, constants,
// enums, structs). It holds the names the language itself defines; the runtime's own definitions
// are not read (their file and its format are nowhere in the tree).
using System.Text.RegularExpressions;
using DalroMex.Feather.GML;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather
{
    public sealed class LanguageSpec
    {
        private static readonly Regex ArgumentLiteral = new(@"^argument(\d+)?$", RegexOptions.Compiled);

        public static LanguageSpec Spec { get; private set; } = new();

        public static event EventHandler OnSpecChanged;

        private readonly Dictionary<string, GMLSpecVariable> variables = new();
        private readonly Dictionary<string, GMLSpecConstant> constants = new();

        private LanguageSpec()
        {
            foreach (string name in new[] { "self", "other", "global", "all", "noone" })
                constants[name] = new GMLSpecConstant(name, "", false, GmlType.Any);
            foreach (string name in new[] { "true", "false" })
                constants[name] = new GMLSpecConstant(name, "", false, GmlType.Bool);
            constants["undefined"] = new GMLSpecConstant("undefined", "", false, GmlType.Undefined);
            constants["pi"] = new GMLSpecConstant("pi", "", false, GmlType.Real);
            variables["argument"] = new GMLSpecVariable("argument", "The arguments of the current function", false, new GmlType(eGmlType.Array), true);
            variables["argument_count"] = new GMLSpecVariable("argument_count", "The number of arguments passed", false, GmlType.Real, true);
            for (int i = 0; i < 16; i++)
                variables["argument" + i] = new GMLSpecVariable("argument" + i, $"Argument {i} of the current function", false, GmlType.Any, true);
        }

        /// <summary>Builds the spec anew (the language's own names) and tells its listeners.</summary>
        public static void SyncLanguageSpecWithRuntime(string runtimeDirectory, string runtimeVersion, IEnumerable<string> platforms)
        {
            Spec = new LanguageSpec();
            OnSpecChanged?.Invoke(null, EventArgs.Empty);
        }

        public bool TryGetVariable(string name, out GMLSpecVariable value) => variables.TryGetValue(name ?? "", out value);
        public bool TryGetConstant(string name, out GMLSpecConstant value) => constants.TryGetValue(name ?? "", out value);

        // The language itself defines no functions, enums or structs: those come from the runtime's definitions.
        public bool TryGetFunction(string name, out GMLSpecFunction value) { value = null; return false; }
        public bool TryGetEnumeration(string name, out GMLSpecEnumeration value) { value = null; return false; }
        public bool TryGetStructure(string name, out GMLSpecStructure value) { value = null; return false; }

        public bool IsArgumentLiteral(string name) => name != null && ArgumentLiteral.IsMatch(name);

        /// <summary>
        /// Whether a built-in variable can be named here: instance variables (x, sprite_index...) only
        /// where self is an object or unknown, the argument variables only inside functions or
        /// scripts; global built-ins everywhere.
        /// </summary>
        public bool IsVariableVisibleIn(string name, ResourceContext self, ResourceContext local)
        {
            if (!TryGetVariable(name, out GMLSpecVariable variable)) return false;
            if (IsArgumentLiteral(name) || name == "argument_count")
                return local == null || local.Type is ContextType.Function or ContextType.Script;
            if (!variable.Instance) return true;
            return self == null || self.Type is ContextType.Object or ContextType.Event;
        }
    }
}

namespace DalroMex.Feather.GML
{
    public sealed class GMLSpecFunctionParameter
    {
        public string Name { get; }
        public GmlCompositeType Type { get; }
        public bool Optional { get; }
        public string Description { get; }
        public GmlCompositeType ToRuntimeType() => Type;
    }

    public sealed class GMLSpecFunction
    {
        public string Name { get; }
        public string Description { get; }
        public bool Deprecated { get; }
        public GmlCompositeType ReturnType { get; }
        public List<GMLSpecFunctionParameter> Parameters { get; } = new();
        /// <summary>-1 for a function that takes any number of arguments.</summary>
        public int MaxArguments { get; }
        public GmlType GetReturnRuntimeType() => ReturnType.AsSingleOrDefault(GmlType.Any);
    }

    public sealed class GMLSpecVariable
    {
        public string Name { get; }
        public string Description { get; }
        public bool Deprecated { get; }
        public GmlType Type { get; }
        /// <summary>An instance variable (of every object), as opposed to a global one.</summary>
        public bool Instance { get; }
        public GMLSpecVariable(string name, string description, bool deprecated, GmlType type, bool instance) { Name = name; Description = description; Deprecated = deprecated; Type = type; Instance = instance; }
        public GmlType ToRuntimeType() => Type;
    }

    public sealed class GMLSpecConstant
    {
        public string Name { get; }
        public string Description { get; }
        public bool Deprecated { get; }
        public GmlType BackingType { get; }
        public GMLSpecConstant(string name, string description, bool deprecated, GmlType backingType) { Name = name; Description = description; Deprecated = deprecated; BackingType = backingType; }
        public GmlType ToRuntimeType() => BackingType;
    }

    public sealed class GMLSpecEnumerationMember
    {
        public string Name { get; }
        public string Description { get; }
    }

    public sealed class GMLSpecEnumeration
    {
        public string Name { get; }
        public bool Deprecated { get; }
        public List<GMLSpecEnumerationMember> Members { get; } = new();

        /// <summary>The enum as a value: a struct whose fields are the members.</summary>
        public GmlType ToGmlType(ResourceContext context)
        {
            var enumContext = new ResourceContext(ContextType.Enumeration, null, context?.Project, Name);
            foreach (GMLSpecEnumerationMember m in Members)
                enumContext.Meta.InstanceVariables[m.Name] = new GmlVariable(m.Name, GmlType.Real, enumContext);
            return new GmlType(eGmlType.StructValue, enumContext);
        }
    }

    public sealed class GMLSpecStructureField
    {
        public string Name { get; }
        public string Description { get; }
    }

    public sealed class GMLSpecStructure
    {
        public string Name { get; }
        public List<GMLSpecStructureField> Fields { get; } = new();
    }
}
