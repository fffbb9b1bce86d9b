// Stand-in for the Feather GML engine: the static types it infers for GML values.
using DalroMex.Feather.GML.Lexer;

namespace DalroMex.Feather.Rule.Compiler;

public enum eGmlType
{
    Unknown,
    Any,
    Undefined,
    Bool,
    Real,
    Int64,
    String,
    Array,
    Struct,
    StructValue,
    ObjectValue,
    Instance,
    Function,
    Script,
    Constructor,
    Asset,
    Identifier,
    Constant,
}

/// <summary>
/// A type: its kind, an optional specifier (a built-in function's name, "Instance", an asset kind, a
/// collection's name), the context it refers to (a function, struct, object or enum), and for
/// collections the element type. Two types are equal when kind and specifier are.
/// </summary>
public sealed class GmlType
{
    public static readonly GmlType Unknown = new(eGmlType.Unknown);
    public static readonly GmlType Any = new(eGmlType.Any);
    public static readonly GmlType Undefined = new(eGmlType.Undefined);
    public static readonly GmlType Bool = new(eGmlType.Bool);
    public static readonly GmlType Real = new(eGmlType.Real);
    public static readonly GmlType String = new(eGmlType.String);
    public static readonly GmlType Asset = new(eGmlType.Asset);
    public static readonly GmlType Instance = new(eGmlType.ObjectValue, "Instance");
    public static readonly GmlType ObjectAsset = new(eGmlType.Asset, "GMObject");
    public static readonly GmlType ScriptAsset = new(eGmlType.Asset, "GMScript");
    public static readonly GmlType DsList = new(eGmlType.Array, "ds_list");
    public static readonly GmlType DsMap = new(eGmlType.Array, "ds_map");
    public static readonly GmlType DsGrid = new(eGmlType.Array, "ds_grid");
    /// <summary>"Whatever the argument is": an unresolved value that takes the type it is used as.</summary>
    public static readonly GmlType ArgumentIdentity = new(eGmlType.Any, "ArgumentIdentity");
    /// <summary>"An array of whatever the argument is": a return type inferred from the arguments.</summary>
    public static readonly GmlType ArrayArgIdentity = new(eGmlType.Array, "ArgumentIdentity");

    public eGmlType Type { get; }
    public string Specifier { get; }
    public ResourceContext Context { get; }
    public GmlType ElementType { get; }

    public GmlType(eGmlType type) => Type = type;

    public GmlType(eGmlType type, string specifier) : this(type) => Specifier = specifier;

    public GmlType(eGmlType type, ResourceContext context) : this(type) => Context = context;

    public GmlType(eGmlType type, string specifier, ResourceContext context) : this(type, specifier) => Context = context;

    public GmlType(eGmlType type, GmlType elementType, ResourceContext context) : this(type, context) => ElementType = elementType;

    /// <summary>The same collection with another element type.</summary>
    public GmlType(GmlType collection, GmlType elementType) : this(collection.Type, collection.Specifier, collection.Context) => ElementType = elementType;

    public static implicit operator GmlType(eGmlType type) => type switch
    {
        eGmlType.Any => Any,
        eGmlType.Unknown => Unknown,
        eGmlType.Undefined => Undefined,
        _ => new GmlType(type),
    };

    public static bool operator ==(GmlType a, GmlType b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a is null || b is null) return false;
        return a.Type == b.Type && a.Specifier == b.Specifier;
    }

    public static bool operator !=(GmlType a, GmlType b) => !(a == b);

    public override bool Equals(object obj) => obj is GmlType t && this == t;

    public override int GetHashCode() => HashCode.Combine(Type, Specifier);

    public static bool IsCollectionType(GmlType type) => type is { Type: eGmlType.Array };

    /// <summary>Whether values of the two types can be compared when the game runs (same kind, or either unknown).</summary>
    public static bool IsLegallyComparableAtRuntime(bool strict, GmlType a, GmlType b)
    {
        if (a is null || b is null) return !strict;
        if (a.Type is eGmlType.Any or eGmlType.Unknown || b.Type is eGmlType.Any or eGmlType.Unknown) return true;
        if (a.Type is eGmlType.Real or eGmlType.Int64 or eGmlType.Bool && b.Type is eGmlType.Real or eGmlType.Int64 or eGmlType.Bool) return true;
        return a.Type == b.Type;
    }

    /// <summary>The type of "left op right" for the arithmetic, bitwise and ?? operators.</summary>
    public static GmlType GetTypeForBinaryOperation(TokenType op, GmlType left, GmlType right)
    {
        if (op == TokenType.NullCoalesce)
            return left is null || left.Type is eGmlType.Undefined ? right : left;
        if (left is null) return right.Type is eGmlType.Any or eGmlType.Unknown ? Any : right;
        if (op == TokenType.Addition && (left.Type == eGmlType.String || right.Type == eGmlType.String)) return String;
        switch (op)
        {
            case TokenType.BitwiseAnd:
            case TokenType.BitwiseOr:
            case TokenType.BitwiseXOr:
            case TokenType.BitShiftLeft:
            case TokenType.BitShiftRight:
            case TokenType.Div:
                return left.Type == eGmlType.Int64 || right.Type == eGmlType.Int64 ? new GmlType(eGmlType.Int64) : Real;
        }
        if (left.Type is eGmlType.Any or eGmlType.Unknown || right.Type is eGmlType.Any or eGmlType.Unknown) return Any;
        if (left.Type == eGmlType.Int64 && right.Type == eGmlType.Int64 && op != TokenType.Division) return left;
        return Real;
    }

    public override string ToString()
    {
        string name = Type switch
        {
            eGmlType.ObjectValue when Specifier == "Instance" => Context?.Name is { } objectName ? $"Id.Instance<{objectName}>" : "Id.Instance",
            eGmlType.StructValue => Context?.Name is { } structName && !structName.StartsWith("anon_struct_") ? $"Struct.{structName}" : "Struct",
            eGmlType.Array when Specifier is not null && Specifier != "ArgumentIdentity" => Specifier,
            eGmlType.Array => ElementType is null ? "Array" : $"Array<{ElementType}>",
            eGmlType.Asset => Specifier is null ? "Asset" : $"Asset.{Specifier}",
            eGmlType.Function or eGmlType.Script => "Function",
            _ => Type.ToString(),
        };
        return name;
    }
}

/// <summary>A type that may be one of several (a parameter documented as "Real|String").</summary>
public sealed class GmlCompositeType
{
    public static readonly GmlCompositeType ArgumentIdentity = new(GmlType.ArgumentIdentity);

    public IReadOnlyList<GmlType> Types { get; }

    public int Count => Types.Count;

    public GmlCompositeType(params GmlType[] types) => Types = types;

    public GmlCompositeType(IEnumerable<GmlType> types) => Types = types.ToArray();

    public static implicit operator GmlCompositeType(GmlType type) => type is null ? null : new GmlCompositeType(type);

    public static implicit operator GmlCompositeType(eGmlType type) => new GmlCompositeType((GmlType)type);

    public bool IsOnly(eGmlType type) => Types.Count == 1 && Types[0].Type == type;

    public bool IsAny(GmlType type) => Types.Any(t => t == type);

    public GmlType AsSingleOrDefault(GmlType fallback) => Types.Count == 1 ? Types[0] : fallback;

    public bool TryGetType(eGmlType type, out GmlType found)
    {
        found = Types.FirstOrDefault(t => t.Type == type);
        return found is not null;
    }

    public override string ToString() => string.Join(" OR ", Types);
}

/// <summary>A named value in a scope: where it is declared (token, context) and its type.</summary>
public sealed class GmlVariable
{
    public string Identifier { get; }
    public GmlType Type { get; internal set; }
    /// <summary>The context (scope) the variable belongs to.</summary>
    public ResourceContext Context { get; internal set; }
    /// <summary>The token that declares it (its first assignment); null for built-ins.</summary>
    public Token Token { get; internal set; }

    public GmlVariable(string identifier, GmlType type, ResourceContext context)
    {
        Identifier = identifier;
        Type = type;
        Context = context;
    }

    public GmlVariable(string identifier, GmlType type, ResourceContext context, Token token) : this(identifier, type, context) => Token = token;

    public override string ToString() => $"{Identifier}: {Type}";
}
