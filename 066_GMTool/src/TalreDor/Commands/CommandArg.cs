/*
 * Holds one named argument of a command: the current Value, a fixed Default and a UserDefault that
 * takes priority when the value is reset. Instances come only from the static factories, which fix
 * whether the argument is optional.
 */
namespace TalreDor.Commands;

public class CommandArg
{
    public virtual String Value { get; set; } = String.Empty;

    public virtual String Default { get; } = String.Empty;

    public String? UserDefault { get; set; }

    public String Description { get; } = String.Empty;

    public bool IsOptional { get; }

    public void Reset()
    {
        // An empty UserDefault still wins over Default; only null falls back.
        Value = UserDefault ?? Default;
    }

    protected CommandArg(String _description, bool _optional = false, String _default = "")
    {
        Default = _default;
        Description = _description;
        IsOptional = _optional;
    }

    public static CommandArg Mandatory(String _description)
    {
        return new CommandArg(_description, false);
    }

    public static CommandArg Optional(String _description)
    {
        return new CommandArg(_description, true);
    }

    public static CommandArg Optional(String _description, String _default)
    {
        return new CommandArg(_description, true, _default);
    }
}
