/*
 * Drives the extension editor of the started IDE through its command strings, as a user would.
 * Each test builds a fresh temporary project holding an empty extension Ext1, opens it, and edits
 * widgets either by name or by the #id fished out of the ":windows" dump with a regex. Save closes
 * the project and answers yes, so the saved Ext1.yy text can be checked on disk. Reopen then opens
 * the project again and reopens the editor, so the read-back comes from the file. Tests share the
 * one started IDE, so each helper closes whatever project the previous test left open.
 */
using System.Text.RegularExpressions;
using SolbeTec;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The extension editor (045) through the started IDE: on a project with an extension, open_extension_editor, then
/// its files, functions, constants and options edited, saved to the extension's .yy, and read back on reopening.
/// </summary>
[Collection("started IDE")]
public class ExtensionEditorTests(StartedIde ide)
{
    [Fact]
    public void AFileAddedIsCopiedIntoTheExtensionsFolderSavedAndReadBack()
    {
        string yyp = OpenProjectWithExtension();
        // The source sits in its own temp folder, so the tools.js found under extensions/Ext1 can
        // only be the editor's copy.
        string lib = Path.Combine(Directory.CreateTempSubdirectory("extsource").FullName, "tools.js");
        File.WriteAllText(lib, "function tools() {}");
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorAddFile");
        // The click opens a file picker, and :answer hands it the path.
        ide.Run($":answer {lib}");
        // Saving also closes the project, which is why the read-back below needs Reopen first.
        Save();

        string folder = Path.Combine(Path.GetDirectoryName(yyp)!, "extensions", "Ext1");
        Assert.Equal("function tools() {}", File.ReadAllText(Path.Combine(folder, "tools.js")));
        // A JavaScript file: its kind follows the older model's numbering (Dll 1 ... Other 4), JavaScript 5.
        Assert.Matches("\"filename\":\"tools.js\".*\"kind\":5", File.ReadAllText(Path.Combine(folder, "Ext1.yy")));
        Reopen(yyp);
        Assert.Contains("ListBox extEditorFiles: tools.js", ide.Run(":windows"));
    }

    [Fact]
    public void AFunctionWithItsNamesAnArgumentAndAReturnTypeIsSavedAndReadBack()
    {
        // OpenProjectWithFile leaves the editor on lib.gml, so the new function belongs to that
        // file.
        string yyp = OpenProjectWithFile();
        ide.Run(":click extEditorAddFunction");
        ide.Run(":type extEditorFunctionPropName my_add");
        ide.Run(":type extEditorFunctionPropExternalName native_add");
        // Two clicks give two rows, argument0 and argument1; the first keeps the type it was
        // created with.
        ide.Run(":click extEditorFunctionPropAddArgument");
        ide.Run(":click extEditorFunctionPropAddArgument");
        // The second argument's type picked as double.
        string argType = Regex.Match(ide.Run(":windows"), @"Label : argument1\s+(?:#\d+ GUIBase cell\s+)?#(\d+) ComboBox").Groups[1].Value;
        // The argument's type combo has no unique name, so it is addressed by the #id captured
        // above.
        ide.Run($":select #{argType} double");
        ide.Run(":select extEditorFunctionPropReturnType string");
        Save();

        string saved = File.ReadAllText(ExtensionYy(yyp));
        // Read with the read-back below, the saved args [1, 2] pair string with 1 and double with
        // 2, as returnType 1 does for string, while argCount stays 0.
        Assert.Matches(@"\{""\$GMExtensionFunction"":"""",""%Name"":""my_add"",""argCount"":0,""args"":\[\s*1,\s*2,\s*\],.*""externalName"":""native_add"",.*""kind"":2,""name"":""my_add"",.*""returnType"":1,", saved);
        Reopen(yyp);
        ide.Run(":select extEditorFunctions my_add");
        string windows = ide.Run(":windows");
        Assert.Contains("TextBox extEditorFunctionPropExternalName: native_add", windows);
        Assert.Contains("ComboBox extEditorFunctionPropReturnType: string", windows);
        Assert.Contains("TableListBox table_list: argument0 | string, argument1 | double", windows);
    }

    [Fact]
    public void AConstantAddedAndGivenAValueIsSavedAndReadBack()
    {
        string yyp = OpenProjectWithFile();
        ide.Run(":click extEditorConstants");
        ide.Run(":click extEditorAddMacro");
        // The new constant's row is two text boxes: the name, showing the default Ext1_Macro1,
        // then the value. Both ids are captured.
        var row = Regex.Match(ide.Run(":windows"), @"#(\d+) TextBox : Ext1_Macro1\s+#(\d+) TextBox :");
        ide.Run($":type #{row.Groups[1].Value} MAX_SPEED");
        ide.Run($":type #{row.Groups[2].Value} 12");
        Save();

        // CRLF is normalised first so the exact multi-line text matches on any platform. The value
        // is stored as the string "12".
        Assert.Contains("\"constants\":[\n        {\"$GMExtensionConstant\":\"\",\"%Name\":\"MAX_SPEED\",\"hidden\":false,\"name\":\"MAX_SPEED\",\"resourceType\":\"GMExtensionConstant\",\"resourceVersion\":\"2.0\",\"value\":\"12\",}", File.ReadAllText(ExtensionYy(yyp)).Replace("\r\n", "\n"));
        Reopen(yyp);
        ide.Run(":click extEditorConstants");
        Assert.Matches(@"TextBox : MAX_SPEED\s+#\d+ TextBox : 12", ide.Run(":windows"));
    }

    [Fact]
    public void AnOptionAddedNamedTypedAndGivenADefaultIsSavedAndReadBack()
    {
        string yyp = OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorOptions");
        ide.Run(":click button_add");
        ide.Run(":type expression speed");
        ide.Run(":select combo_type Boolean");
        ide.Run(":tick input");
        Save();

        // Ticking input gives the option a defaultValue of "True". The option also links back to
        // its extension by name and path.
        Assert.Matches(@"""%Name"":""speed"",""defaultValue"":""True"",.*""extensionId"":\{""link"":null,""name"":""Ext1"",""path"":""extensions/Ext1/Ext1.yy"",\},.*""optType"":0,", File.ReadAllText(ExtensionYy(yyp)));
        Reopen(yyp);
        ide.Run(":click extEditorOptions");
        string windows = ide.Run(":windows");
        Assert.Contains("TextBox expression: speed", windows);
        Assert.Contains("ComboBox combo_type: Boolean", windows);
        Assert.Contains("CheckBox input: [x]", windows);
    }

    /// <summary>An option's list extras opened and closed, its type changed to Boolean: its extras open (no list helper on them).</summary>
    [Fact]
    public void AnOptionsExtrasOpenAfterItsTypeChangesFromList()
    {
        // The option is given the List type, so its extras open the list editor before the type
        // changes.
        OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorOptions");
        ide.Run(":click button_add");
        ide.Run(":select combo_type List");
        ide.Run(":click btn_extras");
        ide.Run(":close ExtensionEditor_Option_Extras_List");
        ide.Run(":select combo_type Boolean");
        // Once the type is Boolean, opening the extras must neither fail nor leave the list window
        // in front.
        Assert.DoesNotContain("failed", ide.Run(":click btn_extras"));
        Assert.Contains("Window ExtensionEditor_Option_Extras (focused)", ide.Run(":windows"));
    }

    [Fact]
    public void OptionNamesStayUnique()
    {
        OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorOptions");
        ide.Run(":click button_add");
        ide.Run(":click button_add");
        // Two adds on an empty list give "option" and then "option1".
        string windows = ide.Run(":windows");
        // New options are numbered past the names taken; a name typed that another option has is numbered too.
        Assert.Contains("table_list: option |  |  | 0 |  | , option1 |  |  | 0 |  | ", windows);
        // Last() picks the second option's name box.
        string second = Regex.Matches(windows, @"#(\d+) TextBox expression").Last().Groups[1].Value;
        // Typing the first option's name into the second leaves it numbered as option1; a free
        // name such as speed is kept as typed.
        ide.Run($":type #{second} option");
        Assert.Contains("table_list: option |  |  | 0 |  | , option1 |  |  | 0 |  | ", ide.Run(":windows"));
        ide.Run($":type #{second} speed");
        Assert.Contains("table_list: option |  |  | 0 |  | , speed |  |  | 0 |  | ", ide.Run(":windows"));
    }

    [Fact]
    public void NewFunctionsAreNamedAfterTheirFileWithTheLowestNumberNoFunctionHas()
    {
        // Two adds give lib_function1 and lib_function2.
        OpenProjectWithFile();
        ide.Run(":click extEditorAddFunction");
        ide.Run(":click extEditorAddFunction");
        string first = Regex.Match(ide.Run(":windows"), @"#(\d+) TextBox extEditorFunctionPropName: lib_function1").Groups[1].Value;
        // Renaming the first frees the number 1, so the third add takes lib_function1 again. The
        // list keeps the order the functions were added in.
        ide.Run($":type #{first} renamed");
        ide.Run(":click extEditorAddFunction");
        Assert.Contains("ListBox extEditorFunctions: renamed, lib_function2, lib_function1", ide.Run(":windows"));
    }

    [Fact]
    public void TheAndroidPagesPermissionAndClassNameAreSavedAndReadBack()
    {
        string yyp = OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorAndroid");
        ide.Run(":click extEditorAndroidPropsAddPermission");
        // The new permission's row double-clicked: its caption is edited in place.
        string row = Regex.Match(ide.Run(":windows"), @"#(\d+) TableRow : android.permission.PLACEHOLDER").Groups[1].Value;
        // Double-clicking the row opens label_edit over it, and the next line types into that.
        ide.Run($":dclick #{row}");
        ide.Run(":type label_edit android.permission.INTERNET");
        ide.Run(":type extEditorAndroidClassName com.me.Ext1");
        Save();

        // Newlines are removed so that .* can reach from the class name to the permissions across
        // lines.
        Assert.Matches(@"""androidclassname"": ""com.me.Ext1"",.*""androidPermissions"": \[\s*""android.permission.INTERNET"",\s*\]", File.ReadAllText(ExtensionYy(yyp)).Replace("\n", ""));
        Reopen(yyp);
        ide.Run(":click extEditorAndroid");
        string windows = ide.Run(":windows");
        Assert.Contains("TableListBox extEditorAndroidPropsPermissions: android.permission.INTERNET", windows);
        Assert.Contains("TextBox extEditorAndroidClassName: com.me.Ext1", windows);
    }

    [Fact]
    public void TheIosTvosHtml5AndMacPagesKeepTheirValues()
    {
        string yyp = OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorIos");
        ide.Run(":type extEditorIosDelegateName MyAppDelegate");
        ide.Run(":click extEditorTvos");
        // On the tvOS page the class name box is also named extEditorIosClassName, and the
        // read-back looks for that name.
        ide.Run(":type extEditorIosClassName TvExt");
        ide.Run(":click extEditorHTML5");
        // Code injections that are no well-formed XML: reopened, the pages show the parse error.
        ide.Run(":type extEditorHTML5CodeInjection <script>start()");
        ide.Run(":click extEditorMac");
        ide.Run(":type extEditorMacCodeInjection <key>k");
        Save();

        string saved = File.ReadAllText(ExtensionYy(yyp));
        Assert.Contains("\"html5codeinjection\": \"<script>start()\"", saved);
        Assert.Contains("\"iosdelegatename\": \"MyAppDelegate\"", saved);
        Assert.Contains("\"maccodeinjection\": \"<key>k\"", saved);
        Assert.Contains("\"tvosclassname\": \"TvExt\"", saved);
        Reopen(yyp);
        // Each page is clicked so that its widgets appear in the windows dump checked below.
        foreach (string page in new[] { "extEditorIos", "extEditorTvos", "extEditorHTML5", "extEditorMac" })
            ide.Run($":click {page}");
        string windows = ide.Run(":windows");
        Assert.Contains("TextBox extEditorIosDelegateName: MyAppDelegate", windows);
        Assert.Contains("TextBox extEditorIosClassName: TvExt", windows);
        Assert.Contains("MultiLineTextBox extEditorHTML5CodeInjection: <script>start()", windows);
        Assert.Contains("MultiLineTextBox extEditorMacCodeInjection: <key>k", windows);
        // The parse labels show the XML error for the unclosed start tag kept in each injection.
        Assert.Contains("extEditorHTML5CodeInjectionParseLabel: The 'script' start tag", windows);
        Assert.Contains("extEditorMacCodeInjectionParseLabel: The 'key' start tag", windows);
    }

    [Fact]
    public void APlatformPageRefusesAnEmptyFrameworkPathAndShowsBadCodeInjection()
    {
        OpenProjectWithExtension();
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorIos");
        // Copying a framework (off a Mac, through the device manager's Mac) with no path typed.
        Assert.Contains("Error: Malformed framework path ''", ide.Run(":click addIosFramework"));
        // Unlike the iOS page, the Android code injection shows its XML error in its label
        // straight away, with nothing saved.
        ide.Run(":click extEditorAndroid");
        ide.Run(":type extEditorAndroidCodeInjection <meta-data>");
        Assert.Contains("Label extTextLabelAndroidCodeInjection: Code Injection:         XML ERROR: The 'meta-data' start tag", ide.Run(":windows"));
    }

    /// <summary>A new project with an empty extension Ext1, opened.</summary>
    private string OpenProjectWithExtension()
    {
        // Each call uses a new temp folder, so tests never share project files.
        string dir = Directory.CreateTempSubdirectory("extproject").FullName;
        string yyp = Path.Combine(dir, "P.yyp");
        File.WriteAllText(yyp,
            "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [],\n  \"IncludedFiles\": [],\n  \"name\": \"P\",\n  \"resources\": [\n    {\"id\":{\"name\":\"Ext1\",\"path\":\"extensions/Ext1/Ext1.yy\",},},\n  ],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}");
        Directory.CreateDirectory(Path.Combine(dir, "extensions", "Ext1"));
        File.WriteAllText(Path.Combine(dir, "extensions", "Ext1", "Ext1.yy"),
            "{\n  \"resourceType\": \"GMExtension\",\n  \"resourceVersion\": \"1.2\",\n  \"name\": \"Ext1\",\n  \"files\": [],\n  \"options\": [],\n}");
        // An open project is closed with "no" to saving, so a previous test's edits neither reach
        // disk nor stay open.
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        Assert.Contains("Opened project", ide.Run($":open \"{yyp}\""));
        return yyp;
    }

    /// <summary>The same with a GML file lib.gml added to the extension, the editor open on it.</summary>
    private string OpenProjectWithFile()
    {
        // The file goes through the same picker as in the first test, leaving the editor open with
        // lib.gml added.
        string yyp = OpenProjectWithExtension();
        string lib = Path.Combine(Directory.CreateTempSubdirectory("extsource").FullName, "lib.gml");
        File.WriteAllText(lib, "// lib");
        ide.Run("open_extension_editor @Ext1");
        ide.Run(":click extEditorAddFile");
        ide.Run($":answer {lib}");
        return yyp;
    }

    /// <summary>
    /// This is the extension's .yy under the project folder, where the assertions read the saved
    /// editor state.
    /// </summary>
    private static string ExtensionYy(string _yyp) => Path.Combine(Path.GetDirectoryName(_yyp)!, "extensions", "Ext1", "Ext1.yy");

    /// <summary>
    /// Closing the project with "yes" to saving is the save; the assertion checks the IDE reported
    /// it.
    /// </summary>
    private void Save() => Assert.Contains("Project saved", ide.Run("close_project_ss") + ide.Run(":answer yes"));

    private void Reopen(string _yyp)
    {
        Assert.Contains("Opened project", ide.Run($":open \"{_yyp}\""));
        // Checks the extension editor went away with the closed project, so the values read back
        // come from the reloaded file.
        Assert.DoesNotContain("ExtensionMainProperties", ide.Run(":windows"));
        ide.Run("open_extension_editor @Ext1");
    }
}
