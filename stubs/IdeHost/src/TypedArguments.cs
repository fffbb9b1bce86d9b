// Part of the IDE start stand-in: what a typed command's words become and what it answers. A word becomes the
// parameter's type: a number, true/false, an enum's member, the open project's resource of that name, or $N, the
// N-th object an earlier command answered; @NAME is the open project's resource of that name whatever the command
// takes (as the user picks a resource in the asset browser and runs a command on it). A command's answer is shown: a value as it is, a list one item a line,
// another object as $N (kept for later commands); a command that runs on (a task) is waited for, frames running.
using System.Collections;
using System.Globalization;
using SolbeTec.Resources;

namespace IdeHost;

public partial class Ide
{
    private readonly List<object> m_results = new();

    private static object Argument(string _word)
    {
        if (_word.Length > 1 && _word[0] == '@')
            return ProjectManager.Current?.FindResourceByName(_word[1..]) ?? throw new InvalidOperationException($"The project has no resource named {_word[1..]}");
        return _word;
    }

    private object ConvertArgument(object _arg, Type _type)
    {
        if (_arg is not string text)
            return _arg;
        if (text.StartsWith('$') && int.TryParse(text[1..], out var n) && n >= 1 && n <= m_results.Count && _type.IsInstanceOfType(m_results[n - 1]))
            return m_results[n - 1];
        if (_type.IsInstanceOfType(text))
            return text;
        var type = Nullable.GetUnderlyingType(_type) ?? _type;
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        if (typeof(ResourceBase).IsAssignableFrom(type))
            return ProjectManager.Current?.FindResourceByName(text, type) ?? ProjectManager.Current?.adapter<GMProjectAdapter>().GetLicensedOptions().Find(o => type.IsInstanceOfType(o) && o.name == text) ?? throw new InvalidOperationException($"The project has no {type.Name} named {text}");
        if (typeof(IConvertible).IsAssignableFrom(type))
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        return _arg;
    }

    private void ShowResult(object _result)
    {
        if (_result is Task task)
        {
            while (!task.IsCompleted)
                RunFrames();
            task.GetAwaiter().GetResult();
            var result = task.GetType().GetProperty("Result");
            _result = result != null && result.PropertyType.Name != "VoidTaskResult" ? result.GetValue(task) : null;
        }
        switch (_result)
        {
            case null:
                break;
            case string or ValueType:
                m_out.WriteLine(_result);
                break;
            case IEnumerable items:
                foreach (var item in items)
                    m_out.WriteLine(item);
                break;
            default:
                m_results.Add(_result);
                m_out.WriteLine($"${m_results.Count}: {_result.GetType().Name}");
                break;
        }
    }
}
