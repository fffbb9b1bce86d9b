/*
 * Runs each job of Form1 against a fresh demo solution, and every test follows the same path. Open
 * sets the project folder, which fills the project list and the file tree; the test then selects
 * the job's tab, clicks its button through Demo.Click, and reads the outcome from the form's
 * controls or from disk before closing the form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using WeldeNix.CodeLib;
using WeldeNix.ProjectTool;
using Xunit;

namespace WeldeNix.Tests
{
    /// <summary>Each job of the form, run from the form as a user runs it.</summary>
    public class FormTests
    {
        /// <summary>
        /// These are paths relative to the solution root, in the order the backup writes them; the
        /// differential backup expects only the first four, because readme.txt is old.
        /// </summary>
        static readonly string[] SolutionFiles = { "Demo.sln", "App\\App.csproj", "App\\Program.cs", "App\\Properties\\AssemblyInfo.cs", "App\\readme.txt" };

        static Form1 Open(string folder, bool projects = false)
        {
            Form1 form = Demo.Start();
            // The mode is set before the folder path: checked means the folder is itself a
            // project, unchecked means it holds a solution.
            Demo.Get<RadioButton>(form, "rbnProj").Checked = projects;
            Demo.Get<FolderBrowser>(form, "fbProject").FolderPath = folder;
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The walk is depth-first, with each parent before its children. Judged by the expected
        /// lists, file nodes carry their relative path as Tag and folder nodes carry none, so
        /// folder nodes are skipped.
        /// </summary>
        static IEnumerable<string> Tags(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Tag != null) yield return (string)n.Tag;
                foreach (string t in Tags(n.Nodes)) yield return t;
            }
        }

        [Theory]
        [InlineData(false, "", "Demo", new[] { "Demo.sln", "App\\App.csproj", "App\\Program.cs", "App\\Properties\\AssemblyInfo.cs", "App\\readme.txt" })]
        [InlineData(true, "App", "App", new[] { "App.csproj", "Program.cs", "Properties\\AssemblyInfo.cs", "readme.txt" })]
        public void ListsTheFilesOfAFolderAndShowsTheSelectedOnesFilesInTheTree(bool projects, string sub, string listed, string[] files)
        {
            // In the project case, the folder opened is App itself, so the paths are relative to
            // App.
            Form1 form = Open(Path.Combine(Demo.Solution(), sub), projects);

            Assert.Equal(new object[] { listed }, Demo.Get<ComboBox>(form, "comboBoxProjects").Items.Cast<object>());
            TreeView tree = Demo.Get<TreeView>(form, "treeViewFiles");
            Assert.Equal(listed, tree.Nodes[0].Text);
            Assert.Equal(files, Tags(tree.Nodes));
            // Properties shows up exactly once, as a folder node under the root.
            Assert.True(tree.Nodes[0].Nodes.Find("Properties", true).Length == 1);
            form.Close();
        }

        [Fact]
        public void BacksUpTheSelectedProjectInFullAndSinceADate()
        {
            string root = Demo.Solution(), backup = Demo.NewFolder();
            Form1 form = Open(root);
            Demo.Get<FolderBrowser>(form, "fbBackup").FolderPath = backup;
            // $F becomes the project name, so the name shown is Demo_full.zip.
            Demo.Get<TextBox>(form, "textBoxTemplate").Text = "$F_full";
            Demo.Get<CheckBox>(form, "checkBoxDiffBackup").Checked = false;
            Demo.SelectTab(form, "tabPageBackup");
            Assert.Equal("Demo_full.zip", Demo.Get<TextBox>(form, "textBoxBuckupName").Text);
            Demo.Click(form, "buttonBackup");

            Demo.Get<CheckBox>(form, "checkBoxDiffBackup").Checked = true;
            // A base date of yesterday takes the four files just written and leaves out the
            // backdated readme.txt.
            Demo.Get<TextBox>(form, "textBoxBaseDate").Text = DateTime.Now.AddDays(-1).ToShortDateString();
            Demo.Get<TextBox>(form, "textBoxBuckupName").Text = "Demo_diff.zip";
            Demo.Click(form, "buttonBackup");
            form.Close();

            Func<string, string[]> entries = name =>
            {
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(backup, name)))
                    return zip.Entries.Select(e => e.FullName.Replace('/', '\\')).ToArray();
            };
            Assert.Equal(SolutionFiles, entries("Demo_full.zip"));
            Assert.Equal(SolutionFiles.Take(4), entries("Demo_diff.zip"));
        }

        [Theory]
        [InlineData("", "'Demo.zip'")]
        [InlineData("$F_$Y-$M-$D", "'Demo_'yyyy-MM-dd'.zip'")]
        [InlineData("$h$m$s", "HHmmss'.zip'")]
        public void NamesTheBackupAfterTheTemplate(string template, string format)
        {
            Form1 form = Open(Demo.Solution());
            Demo.Get<TextBox>(form, "textBoxTemplate").Text = template;
            // The name is made when the tab is selected; the time is read on both sides, so a
            // second boundary crossed in between still matches one of the two.
            DateTime before = DateTime.Now;
            Demo.SelectTab(form, "tabPageBackup");
            DateTime after = DateTime.Now;
            string name = Demo.Get<TextBox>(form, "textBoxBuckupName").Text;
            form.Close();

            Assert.Contains(name, new[] { before.ToString(format), after.ToString(format) });
        }

        [Fact]
        public void CountsLinesAndCharactersOfTheCodeFiles()
        {
            Form1 form = Open(Demo.Solution());
            Demo.SelectTab(form, "tabPageStatis");
            DataGridView grid = Demo.Get<DataGridView>(form, "dataGridViewResult");
            string[] rows = grid.Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells["FileName"].Value + " " + r.Cells["Lines"].Value + " " + r.Cells["Chars"].Value).ToArray();
            form.Close();

            // Only the .cs files are counted. Program.cs has 4 lines and 41 characters, and
            // AssemblyInfo.cs has 1 line and 24 characters; line breaks are not counted.
            Assert.Equal(new[] { "App\\Program.cs 4 41", "App\\Properties\\AssemblyInfo.cs 1 24" }, rows);
        }

        [Theory]
        [InlineData("", "App succeeded")]
        [InlineData("oops", "App failed")]
        public void BuildsTheSelectedSolutionWithTheFrameworksMSBuild(string slip, string result)
        {
            string root = Demo.Solution();
            // A non-empty slip leaves invalid C# at the end of Program.cs, which forces a compile
            // error.
            File.AppendAllText(Path.Combine(root, "App", "Program.cs"), slip);
            Form1 form = Open(root);
            // Under Mono the framework folder (that of mscorlib) holds xbuild.exe.
            Demo.Get<FolderBrowser>(form, "fbFramework").FolderPath = Path.GetDirectoryName(typeof(object).Assembly.Location);
            Demo.SelectTab(form, "tabPageBuild");
            Demo.Click(form, "buttonBuild");
            string log = Demo.Get<TextBox>(form, "textBoxLog").Text;
            form.Close();

            Assert.Contains(result, log);
            // bin\Debug\App.exe exists only when the build succeeded.
            Assert.Equal(slip == "", File.Exists(Path.Combine(root, "App", "bin", "Debug", "App.exe")));
            if (slip != "") Assert.Contains("error CS", log);
        }

        [Fact]
        public void SynchronisesTwoFolders()
        {
            string src = Demo.Solution(), dest = Demo.NewFolder();
            Form1 form = Open(src);
            // The source is the whole demo solution and the destination is empty; tabPage1 is the
            // page that holds the sync controls.
            Demo.Get<FolderBrowser>(form, "folderBrowserSyncSrc").FolderPath = src;
            Demo.Get<FolderBrowser>(form, "folderBrowserSyncDest").FolderPath = dest;
            Demo.SelectTab(form, "tabPage1");
            Demo.Click(form, "buttonSync");
            string log = Demo.Get<TextBox>(form, "textBoxSyncLog").Text;
            form.Close();

            Assert.Equal("read me", File.ReadAllText(Path.Combine(dest, "App", "readme.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "App", "Properties", "AssemblyInfo.cs")));
            // All five files are new to the destination, so all five are copied, including the old
            // readme.txt.
            Assert.Contains("5 file(s) copied", log);
        }

        [Fact]
        public void SavesTheSettingsWhenTheFormClosesAndReadsThemAtTheNextStart()
        {
            string root = Demo.Solution();
            Form1 form = Open(root);
            Demo.Get<TextBox>(form, "textBoxTemplate").Text = "$F-$Y";
            Demo.Get<CheckBox>(form, "checkBoxDiffBackup").Checked = true;
            // The values are only typed into controls; the save happens when the form closes.
            Demo.Get<FolderBrowser>(form, "folderBrowserSyncDest").FolderPath = root + "-copy";
            form.Close();

            // The next start: settings read anew from the file.
            typeof(Settings).GetField("_default", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            form = Demo.Start();
            // The folder and the selected project come back as well, although only Open set them.
            Assert.Equal(root, Demo.Get<FolderBrowser>(form, "fbProject").FolderPath);
            Assert.Equal("Demo", Demo.Get<ComboBox>(form, "comboBoxProjects").SelectedItem);
            Assert.Equal("$F-$Y", Demo.Get<TextBox>(form, "textBoxTemplate").Text);
            Assert.True(Demo.Get<CheckBox>(form, "checkBoxDiffBackup").Checked);
            Assert.Equal(root + "-copy", Demo.Get<FolderBrowser>(form, "folderBrowserSyncDest").FolderPath);
            form.Close();
        }
    }
}
