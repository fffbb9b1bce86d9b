/*
 * Lays out its three child controls by hand and keeps the path only in the text box. The
 * FolderPath property, typing and the dialog therefore all change the same text, and all raise
 * FolderPathChanged through TextChanged. Layout is recomputed whenever the control or the label
 * changes size.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WeldeNix.CodeLib
{
    /// <summary>
    /// A caption, a text box holding a folder path and a button that picks the folder in a dialog.
    /// FolderPathChanged is raised whenever the path changes, typed or picked.
    /// </summary>
    public class FolderBrowser : UserControl
    {
        private readonly Label label = new Label();
        private readonly TextBox textBox = new TextBox();
        private readonly Button button = new Button();

        public event EventHandler FolderPathChanged;

        public FolderBrowser()
        {
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(0, 7);
            textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            button.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            button.Size = new System.Drawing.Size(60, 23);
            textBox.TextChanged += delegate(object sender, EventArgs e)
            {
                if (FolderPathChanged != null) FolderPathChanged(this, EventArgs.Empty);
            };
            button.Click += delegate(object sender, EventArgs e) { Browse(); };
            // The label sizes itself to its caption, so a new caption moves and narrows the text
            // box.
            label.SizeChanged += delegate(object sender, EventArgs e) { Arrange(); };
            Controls.Add(label);
            Controls.Add(textBox);
            Controls.Add(button);
        }

        [DefaultValue("")]
        public string FolderPath
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public string Caption
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public string ButtonText
        {
            get { return button.Text; }
            set { button.Text = value; }
        }

        public bool ReadOnly
        {
            get { return textBox.ReadOnly; }
            set { textBox.ReadOnly = value; }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Arrange();
        }

        private void Arrange()
        {
            button.Location = new System.Drawing.Point(Width - button.Width, 3);
            textBox.Location = new System.Drawing.Point(label.Right + 4, 4);
            // The text box fills the gap between label and button with 4-pixel spaces and is never
            // narrower than 20. With Width 300, a 60-wide button and label.Right at 50, the button
            // starts at 240, the box at 54, and its width is 240 - 4 - 54 = 182.
            textBox.Width = Math.Max(20, button.Left - 4 - textBox.Left);
        }

        private void Browse()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current path, and cancelling leaves the path as it was.
                dialog.SelectedPath = FolderPath;
                if (dialog.ShowDialog(this) == DialogResult.OK) FolderPath = dialog.SelectedPath;
            }
        }
    }
}
