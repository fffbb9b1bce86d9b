/*
 * Lets the user pick a folder, choose a project or solution found in it, and work with it on five
 * tabs: a checkable file tree, zip backup, line and character counts, building, and folder sync.
 * Control values are tied to named settings at construction and saved when the form closes. Each
 * tab fills itself lazily when selected and its content is empty. Picking another project empties
 * every tab, so the next visit reloads. Backup reads the checked nodes of the file tree, building
 * the tree first if it was never shown.
 */
#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using WeldeNix.CodeLib;
using Microsoft.Build.Framework;

#endregion

namespace WeldeNix.ProjectTool
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Controls must exist before LoadSettings ties them to settings, so this call comes
            // first.
            InitializeComponent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            Settings s = Settings.Default;

            s.Set(this.fbProject, "FolderPath", "ProjectPath");
            s.Set(this.fbBackup, "FolderPath", "BackupPath");
            s.Set(this.comboBoxProjects, "SelectedItem", "CurrentProject");
            s.Set(this.checkBoxDiffBackup, "Checked", "CreateDiffBackup");
            s.Set(this.textBoxTemplate, "Text", "ArchiveFileNameTemplate");
            s.Set(this.fbFramework, "FolderPath", "FrameworkPath");
            s.Set(this.folderBrowserSyncSrc, "FolderPath", "SyncSourceFolder");
            s.Set(this.folderBrowserSyncDest, "FolderPath", "SyncDestinationFolder");

            // Settings are written only here, on closing, so values changed during the session
            // persist only if the form closes normally.
            this.FormClosing += delegate(object a, FormClosingEventArgs b) { Settings.Default.Save(); };
        }

        private void fbProject_FolderPathChanged(object sender, EventArgs e)
        {
            this.comboBoxProjects.Items.Clear();

            // The combo stays empty if the new folder is missing or holds no matching files.
            LoadProjectList();
        }

        private void LoadProjectList()
        {
            // Load all the project files.
            string folder = fbProject.FolderPath;
            if (!Directory.Exists(folder)) return;

            List<string> list;
            // The radio buttons have no handler, so switching them takes effect only at the next
            // folder change.
            if (rbnProj.Checked)
            {
                list = ProjectFile.LoadProjectList(folder);
            }
            else
            {
                list = ProjectFile.LoadSolutionList(folder);
            }
            if (list.Count > 0)
            {
                this.comboBoxProjects.Items.Clear();
                foreach (string item in list)
                {
                    this.comboBoxProjects.Items.Add(item);
                }
            }
        }

        private void comboBoxProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Emptying the tree, name and grid is what makes UpdateTabpage and the other tabs
            // reload for the new project.
            ClearAll();

            UpdateTabpage(this.tabControl1.SelectedTab);
        }

        private void ClearAll()
        {
            this.treeViewFiles.Nodes.Clear();
            this.textBoxBuckupName.Text = "";
            this.dataGridViewResult.Rows.Clear();
        }

        private void UpdateTabpage(TabPage selectedPage)
        {
            // This check comes before the selection test because GetAllFiles falls back to
            // scanning the folder when no project is chosen. A non-empty grid means counts are
            // computed once per project.
            if (selectedPage == tabPageStatis && (dataGridViewResult.Rows.Count == 0))
            {
                CountLinesAndChars();
            }
            if (this.comboBoxProjects.SelectedItem == null) return;

            // Load the files tree.
            if (selectedPage == this.tabPageFiles)
            {
                if (treeViewFiles.Nodes.Count == 0)
                {
                    LoadFiles();
                }
            }

            // Auto generate the backup file name.
            if (selectedPage == this.tabPageBackup)
            {
                if (textBoxBuckupName.Text == "")
                {
                    GenBackupFileName();
                }
                if (textBoxBaseDate.Text == "")
                {
                    // Defaults to one month ago in the current culture's short date format;
                    // DoBackup reads it back with DateTime.Parse, so edited text must parse in
                    // that culture.
                    textBoxBaseDate.Text = DateTime.Now.AddMonths(-1).ToShortDateString();
                }
            }
        }

        private void LoadFiles()
        {
            if (this.comboBoxProjects.SelectedItem == null) return;

            string folder = fbProject.FolderPath;
            string caption = this.comboBoxProjects.SelectedItem.ToString();
            IEnumerable<string> files = GetAllFiles();

            this.treeViewFiles.Nodes.Clear();
            // The root's key is the caption, which DoBackup uses to find this node again via
            // Nodes[project].
            TreeNode rootNode = this.treeViewFiles.Nodes.Add(caption, caption);
            rootNode.Checked = true;
            foreach (string f in files)
            {
                // A relative path such as "Properties\AssemblyInfo.cs" becomes root → Properties →
                // AssemblyInfo.cs. Only the leaf gets the path as its Tag.
                string[] secs = f.Split(new char[] { '\\' });
                TreeNode node = AddTreeNode(rootNode, secs);
                node.Tag = f;

                if (f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                {
                    // C#
                    node.ImageIndex = 2;
                    node.SelectedImageIndex = node.ImageIndex;
                }
                else
                {
                    // Icons are looked up on the real file, so the relative path is resolved
                    // against the project folder.
                    string fullPath = Path.GetFullPath(Path.Combine(folder, f));
                    node.ImageIndex = GetIconIndex(fullPath);
                    node.SelectedImageIndex = node.ImageIndex;
                }
            }
            rootNode.Expand();
        }

        /// <summary>
        /// With a selection, reads the .csproj or .sln named after the combo item in the project
        /// folder. Without one, scans the folder for code files, or returns an empty list if the
        /// folder is missing.
        /// </summary>
        private IEnumerable<string> GetAllFiles()
        {
            string folder = fbProject.FolderPath;
            if (comboBoxProjects.SelectedItem != null)
            {
                string project = comboBoxProjects.SelectedItem.ToString();
                // 项目文件
                if (rbnProj.Checked)
                {
                    string fileName = Path.Combine(folder, project + ".csproj");
                    return Project.Load( fileName ).GetFileList();
                }
                // 解决方案文件
                string slnFile = Path.Combine(folder, project + ".sln");
                Solution sln = Solution.Load( slnFile );
                return sln.GetFileList();
            }

            if (Directory.Exists(folder))
            {
                return ProjectFile.GetCodeFiles(folder);
            }
            return new List<string>();
        }

        /// <summary>
        /// Caches one icon per extension in imageList1, keyed by the extension. The first existing
        /// file of an extension supplies the icon that all later files of that extension share. A
        /// missing file gets index 3 and nothing is cached.
        /// </summary>
        int GetIconIndex(string file)
        {
            string ext = Path.GetExtension(file);
            if (!this.imageList1.Images.ContainsKey(ext))
            {
                if (File.Exists(file))
                {
                    // Now use native API to get it.
                    System.Drawing.Icon icon = ExtractIcon.GetIcon(file, true);
                    this.imageList1.Images.Add(ext, icon);
                }
                else
                {
                    return 3;
                }
            }
            return this.imageList1.Images.IndexOfKey(ext);
        }

        /// <summary>
        /// 向树增加路径的函数
        /// </summary>
        /// <param name="secs">要增加的路径</param>
        private static TreeNode AddTreeNode(TreeNode node, string[] secs)
        {
            // Nodes are keyed by path segment, so files in the same folder share one folder node.
            // Every node on the path is checked, and the deepest one is returned.
            TreeNode parent = node;
            foreach (string sec in secs)
            {
                if (!parent.Nodes.ContainsKey(sec))
                {
                    parent.Nodes.Add(sec, sec);
                }
                parent = parent.Nodes[sec];
                parent.Checked = true;
            }
            return parent;
        }

        private void treeViewFiles_AfterSelect(object sender, TreeViewEventArgs e)
        {
            tssLabelPath.Text = e.Node.FullPath;
        }

        private void treeViewFiles_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Only nodes with children switch between the closed (0) and open (1) folder images;
            // leaves keep their file icon.
            if (e.Node.Nodes.Count > 0)
            {
                e.Node.ImageIndex = 0;
                e.Node.SelectedImageIndex = 0;
            }
        }

        private void treeViewFiles_AfterExpand(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Nodes.Count > 0)
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            UpdateTabpage(e.TabPage);
        }

        private void GenBackupFileName()
        {
            string project = this.comboBoxProjects.SelectedItem.ToString();
            // Refreshes the template text through the settings before reading it.
            Settings.Default.UpdateControl(textBoxTemplate);
            string template = textBoxTemplate.Text;
            if (template == string.Empty)
            {
                // With no template the name is just the project plus ".zip".
                textBoxBuckupName.Text = project + ".zip";
                return;
            }

            DateTime now = DateTime.Now;
            // Replacement is case-sensitive, so $M (month) and $m (minute) stay distinct. For
            // example, template "$F-$h$m", project "App" and time 9:05 give "App-0905.zip".
            string strFileName = template
                .Replace("$F", project)
                .Replace("$Y", now.Year.ToString())
                .Replace("$M", now.Month.ToString("D2"))
                .Replace("$D", now.Day.ToString("D2"))
                .Replace("$h", now.Hour.ToString("D2"))
                .Replace("$m", now.Minute.ToString("D2"))
                .Replace("$s", now.Second.ToString("D2"));
            strFileName += ".zip";

            textBoxBuckupName.Text = strFileName;
        }

        private void buttonBackup_Click(object sender, EventArgs e)
        {
            if (this.comboBoxProjects.SelectedItem == null) return;

            this.labelWait.Visible = true;
            this.buttonBackup.Enabled = false;
            // The backup runs on the UI thread, so pending messages are pumped here to paint the
            // label and disabled button first.
            Application.DoEvents();

            try
            {
                DoBackup();
            }
            finally
            {
                this.labelWait.Visible = false;
                this.buttonBackup.Enabled = true;
            }

            // Reached only if DoBackup returns normally; an exception skips this message after the
            // finally block restores the controls.
            MessageBox.Show("Backup finished!");
        }

        private void DoBackup()
        {
            string project = this.comboBoxProjects.SelectedItem.ToString();
            // If the Files tab was never opened, the tree is built here with every node checked,
            // so the backup includes all files.
            if (this.treeViewFiles.Nodes.Count == 0) LoadFiles();
            TreeNode projectNode = this.treeViewFiles.Nodes[project];
            List<string> checkedFiles = GetCheckedFiles(projectNode);

            string backupFile = Path.Combine(fbBackup.FolderPath, textBoxBuckupName.Text);
            string srcFolder = fbProject.FolderPath;
            if (checkBoxDiffBackup.Checked)
            {
                // Throws if the base date text does not parse.
                DateTime baseDate = DateTime.Parse(this.textBoxBaseDate.Text);
                ProjectFile.Backup(backupFile, srcFolder, checkedFiles, baseDate);
            }
            else // full backup
            {
                ProjectFile.Backup(backupFile, srcFolder, checkedFiles);
            }
        }

        /// <summary>
        /// Walks the tree recursively. An unchecked folder node excludes all its descendants,
        /// whatever their own check state, because TreeView does not pass checks between parent and
        /// child. Folder nodes are never added themselves, only tagged leaves.
        /// </summary>
        private List<string> GetCheckedFiles(TreeNode node)
        {
            List<string> temp = new List<string>();
            foreach (TreeNode item in node.Nodes)
            {
                if (item.Checked)
                {
                    if (item.Nodes.Count > 0)
                    {
                        temp.AddRange(GetCheckedFiles(item));
                    }
                    else if (item.Tag != null)
                    {
                        temp.Add((string)item.Tag);
                    }
                }
            }
            return temp;
        }

        private void CountLinesAndChars()
        {
            string folder = fbProject.FolderPath;
            if (!Directory.Exists(folder)) return;

            List<FileItem> list = ProjectFile.CountCodeFiles(folder, GetAllFiles());

            this.dataGridViewResult.Rows.Clear();
            foreach (FileItem item in list)
            {
                int index = this.dataGridViewResult.Rows.Add();
                DataGridViewRow row = this.dataGridViewResult.Rows[index];

                FillDgvRow(row, item);
            }
        }

        /// <summary>
        /// Copies each public field of FileItem into the grid cell whose column has the same name,
        /// so field names must match the column names FileName, Lines and Chars.
        /// </summary>
        private void FillDgvRow(DataGridViewRow row, FileItem item)
        {
            foreach (FieldInfo fi in typeof(FileItem).GetFields())
            {
                row.Cells[fi.Name].Value = fi.GetValue(item);
            }
        }

        private void buttonBuild_Click(object sender, EventArgs e)
        {
            if (comboBoxProjects.SelectedItem != null)
            {
                string folder = fbProject.FolderPath;
                string project = comboBoxProjects.SelectedItem.ToString();
                if (rbnProj.Checked)
                {
                    string fileName = Path.Combine(folder, project + ".csproj");
                    BuildProject(fileName);
                }
                else
                {
                    string slnFile = Path.Combine(folder, project + ".sln");
                    // Each project path listed in the solution is taken as relative to the
                    // selected folder. The projects build one after another on the UI thread.
                    Solution sln = Solution.Load(slnFile);
                    // build all projects in it.
                    foreach (string projFile in sln.ProjectsFiles)
                    {
                        BuildProject(Path.Combine(folder, projFile));
                    }
                }
            }
        }

        private void BuildProject(string projectfile)
        {
            string framework = fbFramework.FolderPath;
            string outcome = ProjectFile.BuildProject(framework, projectfile);
            string name = Path.GetFileNameWithoutExtension( projectfile );
            // "{0:T}" is the long time pattern, giving a line such as "14:03:07 App <outcome>".
            string msg = string.Format("{0:T} {1} {2}\r\n", DateTime.Now, name, outcome);
            textBoxLog.AppendText( msg );
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.LoadUIText();

            Form1_Show(sender, e);
            // The designer subscribed fbProject_FolderPathChanged earlier, and handlers run in
            // subscription order. So after each folder change the list is reloaded first, then its
            // first entry is selected.
            this.fbProject.FolderPathChanged += Form1_Show;
        }

        void Form1_Show(object sender, EventArgs e)
        {
            // Selecting index 0 raises SelectedIndexChanged, which loads the current tab for that
            // project.
            if (comboBoxProjects.Items.Count > 0 && comboBoxProjects.SelectedIndex == -1)
            {
                comboBoxProjects.SelectedIndex = 0;
            }
        }

        private void LoadUIText()
        {
            if (Settings.Default.Language == null)
                Settings.Default.Language = "English";

            string lang = Settings.Default.Language;
            // Chinese is the text built into the designer, so only other languages load text:
            // first from a file beside the application, else from an embedded resource.
            if (lang != "Chinese")
            {
                string file = WinApp.AppPath + lang + ".txt";
                if (File.Exists(file))
                {
                    UIText.Load(this, file);
                }
                else
                {
                    file = "WeldeNix.ProjectTool." + lang + ".txt";
                    StreamReader sr = Resource.GetStreamReader(file);
                    if (sr != null)
                        UIText.Read(this, sr);
                }

                // The new text changes the widths of the auto-sized label and checkbox, so the
                // controls beside them are moved to keep clear of them.
                textBoxTemplate.Left = labelTemplate.Right + 4;
                buttonVars.Left = textBoxTemplate.Right + 2;
                textBoxBaseDate.Left = checkBoxDiffBackup.Right + 4;
            }
        }

        private void buttonVars_Click(object sender, EventArgs e)
        {
            this.ctmVars.Show(this.buttonVars,
                new System.Drawing.Point(this.buttonVars.Width, 0),
                ToolStripDropDownDirection.BelowRight);
        }

        private void templateMenuItemClick(object sender, EventArgs e)
        {
            ToolStripDropDownItem mi = sender as ToolStripDropDownItem;
            // The first two characters of each menu item's text are its variable code.
            string item = mi.Text.Substring(0, 2); // "$Y - Year" to "$Y"
            textBoxTemplate.Text += item;

            textBoxTemplate.Focus();
            // Moves the caret to the end so the user can keep typing after the inserted variable.
            textBoxTemplate.SelectionStart = textBoxTemplate.Text.Length;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick toggles the label, making it blink.
            labelWait.Visible = !labelWait.Visible;
            Application.DoEvents();
        }

        private void buttonSync_Click(object sender, EventArgs e)
        {
            string folderA = folderBrowserSyncSrc.FolderPath;
            string folderB = folderBrowserSyncDest.FolderPath;
            DirectoryHelper.SynchronizeTwoFolders(folderA, folderB, new TextBoxLogger(this.textBoxSyncLog));
        }
    }
}
