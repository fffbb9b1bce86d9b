#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace WeldeNix.ProjectTool
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Form designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.ctmVars = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fSolutinOrProjectFileNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.yYearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mMonthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dDayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hHourToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mMinuteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sSecondToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.rbnSln = new System.Windows.Forms.RadioButton();
            this.rbnProj = new System.Windows.Forms.RadioButton();
            this.comboBoxProjects = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageFiles = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeViewFiles = new System.Windows.Forms.TreeView();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tssLabelPath = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabPageBackup = new System.Windows.Forms.TabPage();
            this.labelWait = new System.Windows.Forms.Label();
            this.checkBoxDiffBackup = new System.Windows.Forms.CheckBox();
            this.buttonVars = new System.Windows.Forms.Button();
            this.textBoxBaseDate = new System.Windows.Forms.TextBox();
            this.textBoxTemplate = new System.Windows.Forms.TextBox();
            this.buttonBackup = new System.Windows.Forms.Button();
            this.textBoxBuckupName = new System.Windows.Forms.TextBox();
            this.labelTemplate = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPageStatis = new System.Windows.Forms.TabPage();
            this.dataGridViewResult = new System.Windows.Forms.DataGridView();
            this.FileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Lines = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Chars = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPageBuild = new System.Windows.Forms.TabPage();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.buttonBuild = new System.Windows.Forms.Button();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.buttonSync = new System.Windows.Forms.Button();
            this.textBoxSyncLog = new System.Windows.Forms.TextBox();
            this.fbProject = new WeldeNix.CodeLib.FolderBrowser();
            this.fbBackup = new WeldeNix.CodeLib.FolderBrowser();
            this.fbFramework = new WeldeNix.CodeLib.FolderBrowser();
            this.folderBrowserSyncSrc = new WeldeNix.CodeLib.FolderBrowser();
            this.folderBrowserSyncDest = new WeldeNix.CodeLib.FolderBrowser();
            this.ctmVars.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageFiles.SuspendLayout();
            this.panel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tabPageBackup.SuspendLayout();
            this.tabPageStatis.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewResult)).BeginInit();
            this.tabPageBuild.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "dir.png");
            this.imageList1.Images.SetKeyName(1, "diro.png");
            this.imageList1.Images.SetKeyName(2, "cs.png");
            this.imageList1.Images.SetKeyName(3, "default.ico");
            this.imageList1.Images.SetKeyName(4, ".dll");
            // 
            // ctmVars
            // 
            this.ctmVars.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fSolutinOrProjectFileNameToolStripMenuItem,
            this.yYearToolStripMenuItem,
            this.mMonthToolStripMenuItem,
            this.dDayToolStripMenuItem,
            this.hHourToolStripMenuItem,
            this.mMinuteToolStripMenuItem,
            this.sSecondToolStripMenuItem});
            this.ctmVars.Name = "ctmVars";
            this.ctmVars.ShowImageMargin = false;
            this.ctmVars.Size = new System.Drawing.Size(236, 158);
            // 
            // fSolutinOrProjectFileNameToolStripMenuItem
            // 
            this.fSolutinOrProjectFileNameToolStripMenuItem.Name = "fSolutinOrProjectFileNameToolStripMenuItem";
            this.fSolutinOrProjectFileNameToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.fSolutinOrProjectFileNameToolStripMenuItem.Text = "$F - Solutin or project file name";
            this.fSolutinOrProjectFileNameToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // yYearToolStripMenuItem
            // 
            this.yYearToolStripMenuItem.Name = "yYearToolStripMenuItem";
            this.yYearToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.yYearToolStripMenuItem.Text = "$Y - Year";
            this.yYearToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // mMonthToolStripMenuItem
            // 
            this.mMonthToolStripMenuItem.Name = "mMonthToolStripMenuItem";
            this.mMonthToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.mMonthToolStripMenuItem.Text = "$M - Month";
            this.mMonthToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // dDayToolStripMenuItem
            // 
            this.dDayToolStripMenuItem.Name = "dDayToolStripMenuItem";
            this.dDayToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.dDayToolStripMenuItem.Text = "$D - Day";
            this.dDayToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // hHourToolStripMenuItem
            // 
            this.hHourToolStripMenuItem.Name = "hHourToolStripMenuItem";
            this.hHourToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.hHourToolStripMenuItem.Text = "$h - Hour";
            this.hHourToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // mMinuteToolStripMenuItem
            // 
            this.mMinuteToolStripMenuItem.Name = "mMinuteToolStripMenuItem";
            this.mMinuteToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.mMinuteToolStripMenuItem.Text = "$m - Minute";
            this.mMinuteToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // sSecondToolStripMenuItem
            // 
            this.sSecondToolStripMenuItem.Name = "sSecondToolStripMenuItem";
            this.sSecondToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.sSecondToolStripMenuItem.Text = "$s - Second";
            this.sSecondToolStripMenuItem.Click += new System.EventHandler(this.templateMenuItemClick);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.rbnSln);
            this.splitContainer2.Panel1.Controls.Add(this.rbnProj);
            this.splitContainer2.Panel1.Controls.Add(this.fbProject);
            this.splitContainer2.Panel1.Controls.Add(this.comboBoxProjects);
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer2.Size = new System.Drawing.Size(557, 401);
            this.splitContainer2.SplitterDistance = 74;
            this.splitContainer2.TabIndex = 5;
            // 
            // rbnSln
            // 
            this.rbnSln.AutoSize = true;
            this.rbnSln.Checked = true;
            this.rbnSln.Location = new System.Drawing.Point(458, 45);
            this.rbnSln.Name = "rbnSln";
            this.rbnSln.Size = new System.Drawing.Size(71, 16);
            this.rbnSln.TabIndex = 5;
            this.rbnSln.TabStop = true;
            this.rbnSln.Text = "解决方案";
            this.rbnSln.UseVisualStyleBackColor = true;
            // 
            // rbnProj
            // 
            this.rbnProj.AutoSize = true;
            this.rbnProj.Location = new System.Drawing.Point(373, 45);
            this.rbnProj.Name = "rbnProj";
            this.rbnProj.Size = new System.Drawing.Size(47, 16);
            this.rbnProj.TabIndex = 5;
            this.rbnProj.Text = "项目";
            this.rbnProj.UseVisualStyleBackColor = true;
            // 
            // comboBoxProjects
            // 
            this.comboBoxProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProjects.FormattingEnabled = true;
            this.comboBoxProjects.Location = new System.Drawing.Point(81, 41);
            this.comboBoxProjects.Name = "comboBoxProjects";
            this.comboBoxProjects.Size = new System.Drawing.Size(235, 20);
            this.comboBoxProjects.TabIndex = 3;
            this.comboBoxProjects.SelectedIndexChanged += new System.EventHandler(this.comboBoxProjects_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "选择项目：";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageFiles);
            this.tabControl1.Controls.Add(this.tabPageBackup);
            this.tabControl1.Controls.Add(this.tabPageStatis);
            this.tabControl1.Controls.Add(this.tabPageBuild);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(557, 323);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
            // 
            // tabPageFiles
            // 
            this.tabPageFiles.Controls.Add(this.panel1);
            this.tabPageFiles.Controls.Add(this.statusStrip1);
            this.tabPageFiles.Location = new System.Drawing.Point(4, 22);
            this.tabPageFiles.Name = "tabPageFiles";
            this.tabPageFiles.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFiles.Size = new System.Drawing.Size(549, 297);
            this.tabPageFiles.TabIndex = 2;
            this.tabPageFiles.Text = "文件";
            this.tabPageFiles.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(543, 269);
            this.panel1.TabIndex = 3;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeViewFiles);
            this.splitContainer1.Size = new System.Drawing.Size(543, 269);
            this.splitContainer1.SplitterDistance = 341;
            this.splitContainer1.TabIndex = 1;
            // 
            // treeViewFiles
            // 
            this.treeViewFiles.CheckBoxes = true;
            this.treeViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewFiles.ImageIndex = 0;
            this.treeViewFiles.ImageList = this.imageList1;
            this.treeViewFiles.Location = new System.Drawing.Point(0, 0);
            this.treeViewFiles.Name = "treeViewFiles";
            this.treeViewFiles.SelectedImageIndex = 0;
            this.treeViewFiles.Size = new System.Drawing.Size(341, 269);
            this.treeViewFiles.TabIndex = 0;
            this.treeViewFiles.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFiles_AfterCollapse);
            this.treeViewFiles.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFiles_AfterSelect);
            this.treeViewFiles.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFiles_AfterExpand);
            // 
            // statusStrip1
            // 
            this.statusStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tssLabelPath});
            this.statusStrip1.Location = new System.Drawing.Point(3, 272);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(543, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tssLabelPath
            // 
            this.tssLabelPath.Name = "tssLabelPath";
            this.tssLabelPath.Size = new System.Drawing.Size(0, 17);
            // 
            // tabPageBackup
            // 
            this.tabPageBackup.Controls.Add(this.labelWait);
            this.tabPageBackup.Controls.Add(this.checkBoxDiffBackup);
            this.tabPageBackup.Controls.Add(this.buttonVars);
            this.tabPageBackup.Controls.Add(this.textBoxBaseDate);
            this.tabPageBackup.Controls.Add(this.textBoxTemplate);
            this.tabPageBackup.Controls.Add(this.buttonBackup);
            this.tabPageBackup.Controls.Add(this.textBoxBuckupName);
            this.tabPageBackup.Controls.Add(this.labelTemplate);
            this.tabPageBackup.Controls.Add(this.label2);
            this.tabPageBackup.Controls.Add(this.fbBackup);
            this.tabPageBackup.Location = new System.Drawing.Point(4, 22);
            this.tabPageBackup.Name = "tabPageBackup";
            this.tabPageBackup.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageBackup.Size = new System.Drawing.Size(549, 297);
            this.tabPageBackup.TabIndex = 0;
            this.tabPageBackup.Text = "备份";
            this.tabPageBackup.UseVisualStyleBackColor = true;
            // 
            // labelWait
            // 
            this.labelWait.AutoSize = true;
            this.labelWait.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.labelWait.Location = new System.Drawing.Point(147, 192);
            this.labelWait.Name = "labelWait";
            this.labelWait.Size = new System.Drawing.Size(101, 12);
            this.labelWait.TabIndex = 9;
            this.labelWait.Text = "正在创建备份 ...";
            this.labelWait.Visible = false;
            // 
            // checkBoxDiffBackup
            // 
            this.checkBoxDiffBackup.AutoSize = true;
            this.checkBoxDiffBackup.Location = new System.Drawing.Point(20, 105);
            this.checkBoxDiffBackup.Name = "checkBoxDiffBackup";
            this.checkBoxDiffBackup.Size = new System.Drawing.Size(144, 16);
            this.checkBoxDiffBackup.TabIndex = 4;
            this.checkBoxDiffBackup.Text = "创建差异备份，相对于";
            this.checkBoxDiffBackup.UseVisualStyleBackColor = true;
            // 
            // buttonVars
            // 
            this.buttonVars.Location = new System.Drawing.Point(293, 68);
            this.buttonVars.Name = "buttonVars";
            this.buttonVars.Size = new System.Drawing.Size(44, 23);
            this.buttonVars.TabIndex = 3;
            this.buttonVars.Text = "变量";
            this.buttonVars.UseVisualStyleBackColor = true;
            this.buttonVars.Click += new System.EventHandler(this.buttonVars_Click);
            // 
            // textBoxBaseDate
            // 
            this.textBoxBaseDate.Location = new System.Drawing.Point(170, 100);
            this.textBoxBaseDate.Name = "textBoxBaseDate";
            this.textBoxBaseDate.Size = new System.Drawing.Size(117, 21);
            this.textBoxBaseDate.TabIndex = 5;
            // 
            // textBoxTemplate
            // 
            this.textBoxTemplate.Location = new System.Drawing.Point(122, 70);
            this.textBoxTemplate.Name = "textBoxTemplate";
            this.textBoxTemplate.Size = new System.Drawing.Size(165, 21);
            this.textBoxTemplate.TabIndex = 2;
            // 
            // buttonBackup
            // 
            this.buttonBackup.Location = new System.Drawing.Point(360, 135);
            this.buttonBackup.Name = "buttonBackup";
            this.buttonBackup.Size = new System.Drawing.Size(75, 23);
            this.buttonBackup.TabIndex = 8;
            this.buttonBackup.Text = "备份";
            this.buttonBackup.UseVisualStyleBackColor = true;
            this.buttonBackup.Click += new System.EventHandler(this.buttonBackup_Click);
            // 
            // textBoxBuckupName
            // 
            this.textBoxBuckupName.Location = new System.Drawing.Point(98, 137);
            this.textBoxBuckupName.Name = "textBoxBuckupName";
            this.textBoxBuckupName.Size = new System.Drawing.Size(249, 21);
            this.textBoxBuckupName.TabIndex = 7;
            // 
            // labelTemplate
            // 
            this.labelTemplate.AutoSize = true;
            this.labelTemplate.Location = new System.Drawing.Point(15, 73);
            this.labelTemplate.Name = "labelTemplate";
            this.labelTemplate.Size = new System.Drawing.Size(101, 12);
            this.labelTemplate.TabIndex = 1;
            this.labelTemplate.Text = "备份文件名模板：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 142);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "备份文件名：";
            // 
            // tabPageStatis
            // 
            this.tabPageStatis.Controls.Add(this.dataGridViewResult);
            this.tabPageStatis.Location = new System.Drawing.Point(4, 22);
            this.tabPageStatis.Name = "tabPageStatis";
            this.tabPageStatis.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStatis.Size = new System.Drawing.Size(549, 297);
            this.tabPageStatis.TabIndex = 1;
            this.tabPageStatis.Text = "统计";
            this.tabPageStatis.UseVisualStyleBackColor = true;
            // 
            // dataGridViewResult
            // 
            this.dataGridViewResult.AllowUserToAddRows = false;
            this.dataGridViewResult.AllowUserToDeleteRows = false;
            this.dataGridViewResult.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewResult.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.FileName,
            this.Lines,
            this.Chars});
            this.dataGridViewResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewResult.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridViewResult.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewResult.Name = "dataGridViewResult";
            this.dataGridViewResult.ReadOnly = true;
            this.dataGridViewResult.RowHeadersVisible = false;
            this.dataGridViewResult.RowTemplate.Height = 23;
            this.dataGridViewResult.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridViewResult.ShowEditingIcon = false;
            this.dataGridViewResult.Size = new System.Drawing.Size(543, 291);
            this.dataGridViewResult.TabIndex = 0;
            // 
            // FileName
            // 
            this.FileName.HeaderText = "File";
            this.FileName.Name = "FileName";
            this.FileName.ReadOnly = true;
            // 
            // Lines
            // 
            this.Lines.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Lines.HeaderText = "Lines";
            this.Lines.Name = "Lines";
            this.Lines.ReadOnly = true;
            this.Lines.Width = 60;
            // 
            // Chars
            // 
            this.Chars.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Chars.HeaderText = "Chars";
            this.Chars.Name = "Chars";
            this.Chars.ReadOnly = true;
            this.Chars.Width = 60;
            // 
            // tabPageBuild
            // 
            this.tabPageBuild.Controls.Add(this.textBoxLog);
            this.tabPageBuild.Controls.Add(this.buttonBuild);
            this.tabPageBuild.Controls.Add(this.fbFramework);
            this.tabPageBuild.Location = new System.Drawing.Point(4, 22);
            this.tabPageBuild.Name = "tabPageBuild";
            this.tabPageBuild.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageBuild.Size = new System.Drawing.Size(549, 297);
            this.tabPageBuild.TabIndex = 3;
            this.tabPageBuild.Text = "编译";
            this.tabPageBuild.UseVisualStyleBackColor = true;
            // 
            // textBoxLog
            // 
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBoxLog.Location = new System.Drawing.Point(3, 111);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(543, 183);
            this.textBoxLog.TabIndex = 2;
            // 
            // buttonBuild
            // 
            this.buttonBuild.Location = new System.Drawing.Point(15, 68);
            this.buttonBuild.Name = "buttonBuild";
            this.buttonBuild.Size = new System.Drawing.Size(75, 23);
            this.buttonBuild.TabIndex = 1;
            this.buttonBuild.Text = "编译";
            this.buttonBuild.UseVisualStyleBackColor = true;
            this.buttonBuild.Click += new System.EventHandler(this.buttonBuild_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitContainer3);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(549, 297);
            this.tabPage1.TabIndex = 4;
            this.tabPage1.Text = "同步";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(3, 3);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.folderBrowserSyncSrc);
            this.splitContainer3.Panel1.Controls.Add(this.buttonSync);
            this.splitContainer3.Panel1.Controls.Add(this.folderBrowserSyncDest);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.textBoxSyncLog);
            this.splitContainer3.Size = new System.Drawing.Size(543, 291);
            this.splitContainer3.SplitterDistance = 145;
            this.splitContainer3.TabIndex = 3;
            // 
            // buttonSync
            // 
            this.buttonSync.Location = new System.Drawing.Point(207, 99);
            this.buttonSync.Name = "buttonSync";
            this.buttonSync.Size = new System.Drawing.Size(109, 23);
            this.buttonSync.TabIndex = 1;
            this.buttonSync.Text = "执行同步";
            this.buttonSync.UseVisualStyleBackColor = true;
            this.buttonSync.Click += new System.EventHandler(this.buttonSync_Click);
            // 
            // textBoxSyncLog
            // 
            this.textBoxSyncLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSyncLog.Location = new System.Drawing.Point(0, 0);
            this.textBoxSyncLog.Multiline = true;
            this.textBoxSyncLog.Name = "textBoxSyncLog";
            this.textBoxSyncLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxSyncLog.Size = new System.Drawing.Size(543, 142);
            this.textBoxSyncLog.TabIndex = 2;
            // 
            // fbProject
            // 
            this.fbProject.ButtonText = "选取";
            this.fbProject.Caption = "项目路径：";
            this.fbProject.FolderPath = "";
            this.fbProject.Location = new System.Drawing.Point(10, 4);
            this.fbProject.Name = "fbProject";
            this.fbProject.ReadOnly = false;
            this.fbProject.Size = new System.Drawing.Size(522, 30);
            this.fbProject.TabIndex = 0;
            this.fbProject.FolderPathChanged += new System.EventHandler(this.fbProject_FolderPathChanged);
            // 
            // fbBackup
            // 
            this.fbBackup.ButtonText = "选取";
            this.fbBackup.Caption = "备份路径：";
            this.fbBackup.FolderPath = "";
            this.fbBackup.Location = new System.Drawing.Point(8, 24);
            this.fbBackup.Name = "fbBackup";
            this.fbBackup.ReadOnly = false;
            this.fbBackup.Size = new System.Drawing.Size(522, 30);
            this.fbBackup.TabIndex = 0;
            // 
            // fbFramework
            // 
            this.fbFramework.ButtonText = "选取";
            this.fbFramework.Caption = "Framework:";
            this.fbFramework.FolderPath = "";
            this.fbFramework.Location = new System.Drawing.Point(8, 21);
            this.fbFramework.Name = "fbFramework";
            this.fbFramework.ReadOnly = false;
            this.fbFramework.Size = new System.Drawing.Size(529, 30);
            this.fbFramework.TabIndex = 0;
            // 
            // folderBrowserSyncSrc
            // 
            this.folderBrowserSyncSrc.ButtonText = "选取";
            this.folderBrowserSyncSrc.Caption = "同步来源:";
            this.folderBrowserSyncSrc.FolderPath = "";
            this.folderBrowserSyncSrc.Location = new System.Drawing.Point(16, 3);
            this.folderBrowserSyncSrc.Name = "folderBrowserSyncSrc";
            this.folderBrowserSyncSrc.ReadOnly = false;
            this.folderBrowserSyncSrc.Size = new System.Drawing.Size(513, 30);
            this.folderBrowserSyncSrc.TabIndex = 0;
            // 
            // folderBrowserSyncDest
            // 
            this.folderBrowserSyncDest.ButtonText = "选取";
            this.folderBrowserSyncDest.Caption = "同步目标:";
            this.folderBrowserSyncDest.FolderPath = "";
            this.folderBrowserSyncDest.Location = new System.Drawing.Point(16, 48);
            this.folderBrowserSyncDest.Name = "folderBrowserSyncDest";
            this.folderBrowserSyncDest.ReadOnly = false;
            this.folderBrowserSyncDest.Size = new System.Drawing.Size(513, 30);
            this.folderBrowserSyncDest.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 401);
            this.Controls.Add(this.splitContainer2);
            this.Name = "Form1";
            this.Text = "项目工具";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ctmVars.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageFiles.ResumeLayout(false);
            this.tabPageFiles.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabPageBackup.ResumeLayout(false);
            this.tabPageBackup.PerformLayout();
            this.tabPageStatis.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewResult)).EndInit();
            this.tabPageBuild.ResumeLayout(false);
            this.tabPageBuild.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.Panel2.PerformLayout();
            this.splitContainer3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private WeldeNix.CodeLib.FolderBrowser fbProject;
        private WeldeNix.CodeLib.FolderBrowser fbBackup;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageBackup;
        private System.Windows.Forms.TabPage tabPageStatis;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxProjects;
        private System.Windows.Forms.TextBox textBoxBuckupName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonBackup;
        private System.Windows.Forms.TabPage tabPageFiles;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeViewFiles;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tssLabelPath;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.DataGridView dataGridViewResult;
        private System.Windows.Forms.TabPage tabPageBuild;
        private WeldeNix.CodeLib.FolderBrowser fbFramework;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.Button buttonBuild;
        private System.Windows.Forms.RadioButton rbnSln;
        private System.Windows.Forms.RadioButton rbnProj;
        private System.Windows.Forms.DataGridViewTextBoxColumn FileName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Lines;
        private System.Windows.Forms.DataGridViewTextBoxColumn Chars;
        private System.Windows.Forms.Label labelTemplate;
        private System.Windows.Forms.TextBox textBoxTemplate;
        private System.Windows.Forms.Button buttonVars;
        private System.Windows.Forms.ContextMenuStrip ctmVars;
        private System.Windows.Forms.ToolStripMenuItem fSolutinOrProjectFileNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem yYearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mMonthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dDayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hHourToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mMinuteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sSecondToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBoxDiffBackup;
        private System.Windows.Forms.TextBox textBoxBaseDate;
        private System.Windows.Forms.Label labelWait;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private WeldeNix.CodeLib.FolderBrowser folderBrowserSyncSrc;
        private System.Windows.Forms.Button buttonSync;
        private WeldeNix.CodeLib.FolderBrowser folderBrowserSyncDest;
        private System.Windows.Forms.TextBox textBoxSyncLog;
    }
}
