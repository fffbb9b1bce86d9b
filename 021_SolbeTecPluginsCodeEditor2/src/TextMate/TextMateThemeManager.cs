using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// The colour themes: the editor's own (read-only, CodeEditor2/Themes beside the editor) and the
/// user's (Themes in the IDE's user folder). The first built-in theme is the default.
/// </summary>
public static class TextMateThemeManager
{
    private static readonly List<TextMateTheme> themes = new();

    public static WeakEventStruct<Action> OnThemesRefreshed = new();

    public static IReadOnlyList<TextMateTheme> Themes => themes;

    public static TextMateTheme Default { get; private set; }

    public static string BuiltInThemeDirectory => Path.Combine(EntryPoint.InstallDirectory, "CodeEditor2", "Themes");

    public static string UserThemeDirectory => Path.Combine(IDE.UserFolder ?? MacroExpansion.Expand("${user_directory}"), "Themes");

    public static void Initialize() => Refresh();

    /// <summary>Reads the theme files again and raises OnThemesRefreshed.</summary>
    public static void Refresh()
    {
        themes.Clear();
        foreach (var (directory, isReadonly) in new[] { (BuiltInThemeDirectory, true), (UserThemeDirectory, false) })
        {
            if (!Directory.Exists(directory))
                continue;
            foreach (var path in Directory.GetFiles(directory, "*.tmTheme").OrderBy(p => p, StringComparer.Ordinal))
            {
                try
                {
                    var theme = TextMateTheme.Load(path);
                    theme.IsReadonly = isReadonly;
                    themes.Add(theme);
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Error, $"TextMateThemeManager - cannot read theme '{path}': {e.Message}");
                }
            }
        }

        Default = themes.FirstOrDefault(t => t.IsReadonly) ?? themes.FirstOrDefault() ?? EmptyTheme();
        OnThemesRefreshed.Throw();
    }

    public static TextMateTheme GetThemeViaName(string name) => themes.FirstOrDefault(t => t.Name == name);

    /// <summary>
    /// The user's editable copy of the default theme ("NAME - Default"), written to the user folder when it is
    /// missing, or afresh when overwrite is set.
    /// </summary>
    public static TextMateTheme CreateEditableDefault(bool overwrite = false)
    {
        var name = Default.Name + " - Default";
        var existing = GetThemeViaName(name);
        if (existing != null && !overwrite)
            return existing;

        var copy = new TextMateTheme(Default) { Name = name, FilePath = existing?.FilePath };
        copy.Save();
        Refresh();
        return GetThemeViaName(name);
    }

    /// <summary>Copies a theme file into the user's theme folder and reads it.</summary>
    public static TextMateTheme AddUserThemeFromFile(string path)
    {
        var theme = TextMateTheme.Load(path);
        Directory.CreateDirectory(UserThemeDirectory);
        var target = Path.Combine(UserThemeDirectory, Path.GetFileName(path));
        File.Copy(path, target, true);
        Refresh();
        return GetThemeViaName(theme.Name);
    }

    public static void DeleteTheme(TextMateTheme theme)
    {
        if (theme.IsReadonly || theme.FilePath == null)
            return;
        File.Delete(theme.FilePath);
        Refresh();
    }

    private static TextMateTheme EmptyTheme() => new TextMateTheme("Empty");
}
