/*
 * Pairs a lint code and message with a lint type. The type is read and written by reflection on a
 * property of another object, so Type always shows that object's current value, and setting it
 * changes that object.
 */
using System;
using System.Reflection;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed class LintMessageMetadata
{
    private readonly PropertyInfo typeProperty;
    private readonly object lintDatabase;

    public string Code { get; }
    public string Message { get; }
    public LintType Type
    {
        get => (LintType)typeProperty.GetValue(lintDatabase)!;
        set => typeProperty.SetValue(lintDatabase, value);
    }

    public LintMessageMetadata(string code, string message, PropertyInfo typeProperty, object lintDatabase)
    {
        Code = code ?? throw new ArgumentNullException(nameof(code));
        Message = message ?? throw new ArgumentNullException(nameof(message));
        this.typeProperty = typeProperty ?? throw new ArgumentNullException(nameof(typeProperty));
        this.lintDatabase = lintDatabase ?? throw new ArgumentNullException(nameof(lintDatabase));
    }
}
