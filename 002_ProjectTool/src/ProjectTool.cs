using System;
using System.IO;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace ProjectTool
{
    // This Plugin drives things that ProjectTool can convert.
    [Module("ProjectToolPopup", "Plugin to drive ProjectTool")]
    public class ProjectTool : IProvideIDE, IDisposable, IShortcutContext
    {
        // Properties
        //

        public static ProjectToolPreferences Preferences { get; private set; } = new ProjectToolPreferences();

        // Members
        //

        private static ModulePackage mIde;
        private static Window mWindow = null;
        private static ComboBox mFormatList;
        private static Button mConvert;
        //
        private static FileInputGadget mSource;
        private static FileOutputGadget mDest;
        private static CheckBox mConvClean;
        private static CheckBox mForceVERS0;

        // Dispose Support
        //
        private bool disposed = false;

        // IProvideIDE
        //
        public ModulePackage Package
        {
            get { return mIde; }
        }

        // This Plugin will open a window, below I deal with each interaction on the page
        //

        /// <summary>
        /// Creates the tool window and hooks up its gadgets
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            // The window fields are static, so only one tool window exists at a time. A second
            // open request focuses that window and deactivates the new module instance.
            if (mWindow != null)
            {
                _ide.WindowManager.SetFocus(mWindow, true, false, false);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Set the default IDE reference
            mIde = _ide;

            // Only the first element of the created layout is used. If it is not a Window, the
            // cast gives null and the module is deactivated below.
            mWindow = mIde.WindowManager.CreateLayout("ProjectToolUI")[0] as Window;

            // Check the window, Allow normal instance to continue to load
            if (mWindow == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // Find the gadgets of the layout
            mFormatList = mWindow.FindGadget<ComboBox>("format", true);
            mConvert = mWindow.FindGadget<Button>("convert", true);
            mSource = mWindow.FindGadget<FileInputGadget>("source", true);
            mDest = mWindow.FindGadget<FileOutputGadget>("dest", true);
            mConvClean = mWindow.FindGadget<CheckBox>("CleanCONV", true);
            mForceVERS0 = mWindow.FindGadget<CheckBox>("ForceVERS0", true);

            // A pull down choosing the project format
            mFormatList.AddItem(new Label("LTS22"));
            mFormatList.AddItem(new Label("NOV23"));
            // This selects NOV23, the last item at this point, before DEFAULT is appended, so
            // NOV23 is the initial format.
            mFormatList.SelectionListBox.SelectLastItem(true);

            // DEFAULT must stay the last item. Convert treats the last index as "send no FORMAT
            // argument".
            mFormatList.AddItem(new Label("DEFAULT"));
            mConvert.OnButtonClick.DoEveryTime(Convert);

            mSource.Text = ProjectInfo.UserProject?.pathToYYP ?? "";
            mSource.SetFilterType("FileFilters_AllSupported", "*.project.gmx;*.gmz;*.gmz;*.yyz;*.yyp;*.yymp;*.yymps");

            // And the output project
            mDest.SetFilterType("FileFilter_YYP", "*.yyp");
            mDest.TextBox.OnInputComplete.DoEveryTime(Current_DestinationModified);

            mWindow.OnDestroyed.DoEveryTime(DestroyedCallback);

            // show the window
            IDE.WindowManager.AddWindow(mWindow, false, true, -1);
        }

        /// <summary>
        /// Converts ProjectTool arguments from the gui
        /// </summary>
        public void Convert()
        {
            if (String.IsNullOrWhiteSpace(mSource.Text))
            {
                WindowManager.OnPostLayout.DoOnce(delegate
                {
                    MessageDialog.ShowWarning("Project Tool", "ProjectTool_NoSourceProject", null, true, null, -1);
                });
                return;
            }

            // The destination may be empty only when the source is already a .yyp, which is then
            // saved in place.
            if (String.IsNullOrWhiteSpace(mDest.Text) && ".YYP" != FileIO.GetExtension(mSource.Text).ToUpper())
            {
                WindowManager.OnPostLayout.DoOnce(delegate
                {
                    MessageDialog.ShowWarning("Project Tool", "ProjectTool_NoDestinationProject", null, true, null, -1);
                });
                return;
            }

            // A destination equal to the source is cleared, so no DESTINATION argument is sent.
            if (mSource.Text == mDest.Text)
                mDest.Text = "";

            string _sourcePath = "SOURCE=\"" + mSource.Text + "\"";
            string _destPath= !String.IsNullOrWhiteSpace(mDest.Text) ? "DESTINATION=\"" + mDest.Text + "\"" : "";

            string _toolSourceType = "";
            // This is true for every item except the last (DEFAULT). With three items, index 2
            // gives 2 > 2, which is false, so FORMAT is omitted.
            if (mFormatList.SelectionListBox.ItemCount - 1 > mFormatList.GetSelectedItemIndex())
                _toolSourceType =  "FORMAT=\"" + (mFormatList.SelectionListBox.Items[mFormatList.GetSelectedItemIndex()] as Label).Caption + "\"";

            string _converts = String.Empty;
            // CLEANUP is always sent, as "True" or "False" from bool.ToString.
            _converts += " CLEANUP=" + mConvClean.Checked.ToString();
            if(mForceVERS0.Checked) _converts += " FORCEVERS0=TRUE";

            // Example: PROJECT SAVE SOURCE="a.yyz" DESTINATION="b.yyp" FORMAT="LTS22"
            // CLEANUP=True. Empty parts leave extra spaces between arguments.
            SolbeTec.Resources.ProjectTool.Run("PROJECT SAVE " + _sourcePath + " " + _destPath + " " + _toolSourceType + _converts,
                delegate(bool _success)
                {
                }, true);
        }


        // Private Members
        //
        private void Current_DestinationModified(string _value)
        {
            // A non-empty destination that does not exist, and is not already in a subfolder named
            // after the file, is moved into such a subfolder, so
            // "Out\Game.yyp" becomes "Out\Game\Game.yyp".
            if (!String.IsNullOrWhiteSpace(_value) && !FileIO.CheckFileExists(_value))
            {
                string name = Path.GetFileNameWithoutExtension(_value);
                if (Path.GetFileName(Path.GetDirectoryName(_value)) == name)
                    return;
                string folder = FileIO.FolderName(_value);
                mDest.Text = FileIO.PathCombine(new string[] { folder, name, name + ".yyp" });
            }
        }

        private void DestroyedCallback(GUIBase _instance)
        {
            // This is cleared so the next Initialise builds a new window instead of focusing a
            // destroyed one.
            mWindow = null;
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern implementation.
        /// Implementation of IDisposable.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set; nothing else is released here.
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~ProjectTool()
        {
            Dispose(false);
        }
        #endregion


    }
}
