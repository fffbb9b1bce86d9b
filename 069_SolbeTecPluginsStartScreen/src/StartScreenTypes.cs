namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// The kinds of project the start page makes (the index of each in NewProjectPanel's table of kinds); None while
    /// no kind is chosen, Max is the count.
    /// </summary>
    public enum eTemplateType
    {
        None = -1,
        game,
        live_wallpaper,
        game_strip,
        Max,
    }

    /// <summary>The script form of a template's package: code (GML) or visual (DnD).</summary>
    public enum eProjectScriptType
    {
        GML,
        DnD,
    }

    /// <summary>Which templates the new-project panel lists (the filter combo's items, in order).</summary>
    public enum eTemplateFilter
    {
        ShowAll,
        Official,
        User,
    }

    /// <summary>How the recent projects are shown.</summary>
    public enum eListStyle
    {
        List,
        Grid,
    }
}
