// Stand-in for the Feather GML engine: the built-in language (functions, variables, constants,
// enums, structs) read from the runtime's GmlSpec.xml, plus the names the language itself defines.
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.LanguageSpec;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather
{
    public sealed class LanguageSpec
    {
        private static readonly Regex ArgumentLiteral = new(@"^argument(\d+)?$", RegexOptions.Compiled);

        public static LanguageSpec Spec { get; private set; } = new(null);

        public static event EventHandler OnSpecChanged;

        private readonly Dictionary<string, GMLSpecFunction> functions = new();
        private readonly Dictionary<string, GMLSpecVariable> variables = new();
        private readonly Dictionary<string, GMLSpecConstant> constants = new();
        private readonly Dictionary<string, GMLSpecEnumeration> enumerations = new();
        private readonly Dictionary<string, GMLSpecStructure> structures = new();

        private LanguageSpec(XDocument spec)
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
            if (spec != null) GmlSpecReader.Read(spec, functions, variables, constants, enumerations, structures);
        }

        /// <summary>Loads GmlSpec.xml from the runtime folder (the root, then bin/); keeps the language's own names when there is none.</summary>
        public static void SyncLanguageSpecWithRuntime(string runtimeDirectory, string runtimeVersion, IEnumerable<string> platforms)
        {
            XDocument doc = null;
            if (!string.IsNullOrEmpty(runtimeDirectory))
            {
                foreach (string candidate in new[] { Path.Combine(runtimeDirectory, "GmlSpec.xml"), Path.Combine(runtimeDirectory, "bin", "GmlSpec.xml") })
                {
                    if (File.Exists(candidate)) { doc = XDocument.Load(candidate); break; }
                }
            }
            Spec = new LanguageSpec(doc);
            OnSpecChanged?.Invoke(null, EventArgs.Empty);
        }

        public bool TryGetFunction(string name, out GMLSpecFunction value) => functions.TryGetValue(name ?? "", out value);
        public bool TryGetVariable(string name, out GMLSpecVariable value) => variables.TryGetValue(name ?? "", out value);
        public bool TryGetConstant(string name, out GMLSpecConstant value) => constants.TryGetValue(name ?? "", out value);
        public bool TryGetEnumeration(string name, out GMLSpecEnumeration value) => enumerations.TryGetValue(name ?? "", out value);
        public bool TryGetStructure(string name, out GMLSpecStructure value) => structures.TryGetValue(name ?? "", out value);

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
        public GMLSpecFunctionParameter(string name, GmlCompositeType type, bool optional, string description) { Name = name; Type = type; Optional = optional; Description = description; }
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
        public int MaxArguments { get; internal set; }
        public GMLSpecFunction(string name, string description, bool deprecated, GmlCompositeType returnType) { Name = name; Description = description; Deprecated = deprecated; ReturnType = returnType; }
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
        public GMLSpecEnumerationMember(string name, string description) { Name = name; Description = description; }
    }

    public sealed class GMLSpecEnumeration
    {
        public string Name { get; }
        public bool Deprecated { get; }
        public List<GMLSpecEnumerationMember> Members { get; } = new();
        public GMLSpecEnumeration(string name, bool deprecated) { Name = name; Deprecated = deprecated; }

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
        public GMLSpecStructureField(string name, string description) { Name = name; Description = description; }
    }

    public sealed class GMLSpecStructure
    {
        public string Name { get; }
        public List<GMLSpecStructureField> Fields { get; } = new();
        public GMLSpecStructure(string name) => Name = name;
    }
}

namespace DalroMex.Feather.GML.LanguageSpec
{
    /// <summary>Reads a GmlSpec.xml document (Functions, Variables, Constants, Enumerations, Structures).</summary>
    public static class GmlSpecReader
    {
        private static string Attr(XElement e, string name) => e.Attribute(name)?.Value;
        private static bool Flag(XElement e, string name) => string.Equals(Attr(e, name), "true", StringComparison.OrdinalIgnoreCase);

        public static GmlCompositeType ParseType(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return GmlType.Any;
            return new GmlCompositeType(text.Split('|').Select(t => t.Trim() switch
            {
                "Real" => GmlType.Real,
                "String" => GmlType.String,
                "Bool" => GmlType.Bool,
                "Undefined" => GmlType.Undefined,
                "Int64" => new GmlType(eGmlType.Int64),
                "Function" => new GmlType(eGmlType.Function),
                "Struct" => new GmlType(eGmlType.StructValue),
                var s when s.StartsWith("Array") => new GmlType(eGmlType.Array),
                var s when s.StartsWith("Id.Instance") => GmlType.Instance,
                var s when s.StartsWith("Asset.") => new GmlType(eGmlType.Asset, s[6..]),
                var s when s.StartsWith("Constant") => new GmlType(eGmlType.Constant, s),
                _ => GmlType.Any,
            }));
        }

        public static void Read(XDocument doc, Dictionary<string, GMLSpecFunction> functions, Dictionary<string, GMLSpecVariable> variables,
            Dictionary<string, GMLSpecConstant> constants, Dictionary<string, GMLSpecEnumeration> enumerations, Dictionary<string, GMLSpecStructure> structures)
        {
            foreach (XElement f in doc.Descendants("Function"))
            {
                var function = new GMLSpecFunction(Attr(f, "Name"), f.Element("Description")?.Value.Trim(), Flag(f, "Deprecated"), ParseType(Attr(f, "ReturnType")));
                foreach (XElement p in f.Elements("Parameter"))
                    function.Parameters.Add(new GMLSpecFunctionParameter(Attr(p, "Name"), ParseType(Attr(p, "Type")), Flag(p, "Optional"), p.Value.Trim()));
                function.MaxArguments = int.TryParse(Attr(f, "MaxArguments"), out int max) ? max : Attr(f, "MaxArguments") != null ? -1 : function.Parameters.Count;
                if (function.Name != null) functions[function.Name] = function;
            }
            foreach (XElement v in doc.Descendants("Variable"))
                if (Attr(v, "Name") is { } name)
                    variables[name] = new GMLSpecVariable(name, v.Value.Trim(), Flag(v, "Deprecated"), ParseType(Attr(v, "Type")).AsSingleOrDefault(GmlType.Any), Flag(v, "Instance"));
            foreach (XElement c in doc.Descendants("Constant"))
                if (Attr(c, "Name") is { } name)
                    constants[name] = new GMLSpecConstant(name, c.Value.Trim(), Flag(c, "Deprecated"), ParseType(Attr(c, "Type")).AsSingleOrDefault(GmlType.Any));
            foreach (XElement e in doc.Descendants("Enumeration"))
            {
                var enumeration = new GMLSpecEnumeration(Attr(e, "Name"), Flag(e, "Deprecated"));
                foreach (XElement m in e.Elements("Member")) enumeration.Members.Add(new GMLSpecEnumerationMember(Attr(m, "Name"), m.Value.Trim()));
                if (enumeration.Name != null) enumerations[enumeration.Name] = enumeration;
            }
            foreach (XElement s in doc.Descendants("Structure"))
            {
                var structure = new GMLSpecStructure(Attr(s, "Name"));
                foreach (XElement field in s.Elements("Field")) structure.Fields.Add(new GMLSpecStructureField(Attr(field, "Name"), field.Value.Trim()));
                if (structure.Name != null) structures[structure.Name] = structure;
            }
        }
    }
}
