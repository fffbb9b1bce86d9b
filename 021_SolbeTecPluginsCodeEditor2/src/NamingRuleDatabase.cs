/*
 * Holds the naming preferences: an identifier blocklist, plus one NamingRule for each kind of code
 * identifier and each kind of asset, with every property tagged by a Prefs attribute. The database
 * constructor replaces each rule's defaults with a chosen style and, for most asset kinds, a short
 * lowercase prefix. NamingRule holds a style, prefix, suffix and underscore flag, and its members
 * are tagged with Prefs attributes in the same way.
 */
using System;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.CodeEditor2;

public class NamingRuleDatabase
{
    /// <summary>
    /// Unlike the other entries this one has no intellisense argument and uses the label type; its
    /// first argument follows the property name through nameof.
    /// </summary>
    [Prefs(nameof(GM2017HelpLabel), 0, "GM2017 Help Label", "Feather_GM2017Help", ePrefType.label)]
    public bool GM2017HelpLabel {get; set;}
    /// <summary>
    /// The first argument here is a literal that differs from the property name, so renaming the
    /// property leaves it unchanged; the same holds for every rule property below.
    /// </summary>
    [Prefs("NameBlocklist", 1, "Identifier Blocklist", "Feather_NameBlocklist", "intellisense", ePrefType.text_string)]
    public string Blocklist {get; set;}
    /// <summary>
    /// The numbers run from 0 to 10 for the label, the blocklist and the code-identifier rules.
    /// Asset kinds then take 20 to 160 in steps of ten, assigned alphabetically by kind (Extension
    /// 20, Font 30, up to Timeline 150) with OtherResource last at 160, not in declaration order,
    /// so a new asset rule fits the scheme only with a number chosen the same way.
    /// </summary>
    [Prefs("InstanceVariableNameRule", 2, "Instance Variable Naming Rule", "Feather_InstanceVariable", "intellisense", ePrefType.children)]
    public NamingRule InstanceVariable {get; set;}
    [Prefs("LocalVariableNameRule", 3, "Local Variable Naming Rule", "Feather_LocalVariable", "intellisense", ePrefType.children)]
    public NamingRule LocalVariable {get; set;}
    [Prefs("ParamVariableNameRule", 4, "Function Parameter Naming Rule", "Feather_ParamVariable", "intellisense", ePrefType.children)]
    public NamingRule ParamVariable {get; set;}
    [Prefs("EnumNameRule", 5, "Enum Naming Rule", "Feather_Enum", "intellisense", ePrefType.children)]
    public NamingRule Enum {get; set;}
    [Prefs("EnumMemberNameRule", 6, "Enum Member Naming Rule", "Feather_EnumMember", "intellisense", ePrefType.children)]
    public NamingRule EnumMember {get; set;}
    [Prefs("MacroNameRule", 7, "Macro Naming Rule", "Feather_Macro", "intellisense", ePrefType.children)]
    public NamingRule Macro {get; set;}
    [Prefs("FunctionNameRule", 8, "Function Naming Rule", "Feather_Function", "intellisense", ePrefType.children)]
    public NamingRule Function {get; set;}
    [Prefs("ConstructorFunctionNameRule", 9, "Constructor Function Naming Rule", "Feather_ConstructorFunction", "intellisense", ePrefType.children)]
    public NamingRule ConstructorFunction {get; set;}
    [Prefs("AnimationCurveNameRule", 10, "Animation Curve Naming Rule", "Feather_AnimationCurve", "intellisense", ePrefType.children)]
    public NamingRule AnimationCurve {get; set;}
    [Prefs("SpriteNameRule", 130, "Sprite Naming Rule", "Feather_Sprite", "intellisense", ePrefType.children)]
    public NamingRule Sprite {get; set;}
    [Prefs("TileSetNameRule", 140, "TileSet Naming Rule", "Feather_TileSet", "intellisense", ePrefType.children)]
    public NamingRule TileSet {get; set;}
    [Prefs("SoundNameRule", 120, "Sound Naming Rule", "Feather_Sound", "intellisense", ePrefType.children)]
    public NamingRule Sound {get; set;}
    [Prefs("PathNameRule", 70, "Path Naming Rule", "Feather_Path", "intellisense", ePrefType.children)]
    public NamingRule Path {get; set;}
    [Prefs("ScriptNameRule", 90, "Script Naming Rule", "Feather_Script", "intellisense", ePrefType.children)]
    public NamingRule Script {get; set;}
    [Prefs("ShaderNameRule", 110, "Shader Naming Rule", "Feather_Shader", "intellisense", ePrefType.children)]
    public NamingRule Shader {get; set;}
    [Prefs("FontNameRule", 30, "Font Naming Rule", "Feather_Font", "intellisense", ePrefType.children)]
    public NamingRule Font {get; set;}
    [Prefs("TimelineNameRule", 150, "Timeline Naming Rule", "Feather_Timeline", "intellisense", ePrefType.children)]
    public NamingRule Timeline {get; set;}
    [Prefs("ObjectNameRule", 50, "Object Naming Rule", "Feather_Object", "intellisense", ePrefType.children)]
    public NamingRule Object {get; set;}
    [Prefs("RoomNameRule", 80, "Room Naming Rule", "Feather_Room", "intellisense", ePrefType.children)]
    public NamingRule Room {get; set;}
    [Prefs("SequenceNameRule", 100, "Sequence Naming Rule", "Feather_Sequence", "intellisense", ePrefType.children)]
    public NamingRule Sequence {get; set;}
    [Prefs("ParticleSystemNameRule", 60, "Particle System Naming Rule", "Feather_ParticleSystem", "intellisense", ePrefType.children)]
    public NamingRule ParticleSystem {get; set;}
    [Prefs("ExtensionNameRule", 20, "Extension Naming Rule", "Feather_Extension", "intellisense", ePrefType.children)]
    public NamingRule Extension {get; set;}
    [Prefs("NotesNameRule", 40, "Notes Naming Rule", "Feather_Notes", "intellisense", ePrefType.children)]
    public NamingRule Notes {get; set;}
    [Prefs("OtherResourceNameRule", 160, "Other Resource Naming Rule", "Feather_OtherResource", "intellisense", ePrefType.children)]
    public NamingRule OtherResource {get; set;}
    
    /// <summary>
    /// Every rule sets Style explicitly, so NamingRule's lowerCamelCase default is never kept here;
    /// Suffix stays empty and PreserveUnderscores false for all of them.
    /// </summary>
    public NamingRuleDatabase()
    {
        InstanceVariable = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower
        };
        // Locals and parameters get the same settings, all_lower with a leading underscore, so a
        // name such as _count follows both.
        LocalVariable = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "_"
        };
        ParamVariable = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "_"
        };
        // Enums, their members and macros share ALL_UPPER with no prefix.
        Enum = new NamingRule
        {
            Style = NamingRule.NameStyle.ALL_UPPER
        };
        EnumMember = new NamingRule
        {
            Style = NamingRule.NameStyle.ALL_UPPER
        };
        Macro = new NamingRule
        {
            Style = NamingRule.NameStyle.ALL_UPPER
        };
        Function = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower
        };
        // Constructor functions and scripts take UpperCamelCase, unlike plain functions, which are
        // all_lower.
        ConstructorFunction = new NamingRule
        {
            Style = NamingRule.NameStyle.UpperCamelCase
        };
        // Asset prefixes from here on are short lowercase tags ending in an underscore; for
        // example Sprite gets spr_ and Object gets obj_.
        AnimationCurve = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "ac_"
        };
        Sprite = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "spr_"
        };
        TileSet = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "ts_"
        };
        Sound = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "snd_"
        };
        Path = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "pth_"
        };
        Script = new NamingRule
        {
            Style = NamingRule.NameStyle.UpperCamelCase
        };
        Shader = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "sh_"
        };
        Font = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "fnt_"
        };
        Timeline = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "tl_"
        };
        Object = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "obj_"
        };
        Room = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "rm_"
        };
        Sequence = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "seq_"
        };
        ParticleSystem = new NamingRule
        {
            Style = NamingRule.NameStyle.all_lower,
            Prefix = "ps_"
        };
        // Extensions, notes and other resources are left Unconstrained with no prefix.
        Extension = new NamingRule
        {
            Style = NamingRule.NameStyle.Unconstrained
        };
        Notes = new NamingRule
        {
            Style = NamingRule.NameStyle.Unconstrained
        };
        OtherResource = new NamingRule() 
        {
            Style = NamingRule.NameStyle.Unconstrained
        };
        
        Blocklist = "";
    }
}

/// <summary>
/// Groups the settings of one rule; its Prefs attributes carry no numeric argument, unlike those in
/// NamingRuleDatabase.
/// </summary>
public class NamingRule
{
    /// <summary>
    /// Unconstrained has the value 0, so default(NameStyle) is Unconstrained, while a new
    /// NamingRule starts at lowerCamelCase; each member name spells out the case it stands for.
    /// </summary>
    public enum NameStyle
    {
        Unconstrained,
        UpperCamelCase,
        lowerCamelCase,
        ALL_UPPER,
        all_lower
    }

    [Prefs("NameStyle", "Naming Style", "Feather_NamingStyle", "intellisense", ePrefType.Enum)]
    public NameStyle Style { get; set; }
    [Prefs(nameof(Prefix), "Prefix", "Feather_NamingPrefix", "intellisense", ePrefType.text_string)]
    public string Prefix { get; set; }
    [Prefs(nameof(Suffix), "Suffix", "Feather_NamingSuffix", "intellisense", ePrefType.text_string)]
    public string Suffix { get; set; }
    [Prefs(nameof(PreserveUnderscores), "PreserveUnderscores", "Feather_NamingPreserveUnderscores", "intellisense", ePrefType.boolean)]
    public bool PreserveUnderscores { get; set; }

    /// <summary>
    /// Prefix and Suffix start empty rather than null, so a rule built with only Style set, as in
    /// NamingRuleDatabase, still has both strings.
    /// </summary>
    public NamingRule()
    {
        Prefix = "";
        Suffix = "";
        Style = NameStyle.lowerCamelCase;
        PreserveUnderscores = false;
    }
}
