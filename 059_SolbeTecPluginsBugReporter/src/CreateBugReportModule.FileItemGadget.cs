/*
 * A single row in the attached-files list. It is a grid with a stretching column for the file name
 * and a fixed 16-pixel column for the delete button.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
        private class FileItemGadget : Grid
        {
            public Label mLabel;
            public Button mDeleteButton;

            /// <summary>
            /// The full path is kept for duplicate checks and for AttachedFilePaths; only the name
            /// is shown. AddAttachedFiles wires the delete button.
            /// </summary>
            public string FilePath;

            public FileItemGadget(string _filePath)
            {
                FilePath = _filePath;

                GridColumnLayout = new[] { new GridLayout(1.0f, eGridLayoutMode.Star), new GridLayout(16.0f, eGridLayoutMode.Pixels) };
                Height = GUIMeasurement.DpiPixels(20);

                mLabel = new Label();
                mLabel.Left = GUIMeasurement.NativePixels(0.0f);
                var filename = FileAPIPath.GetFileName(_filePath);
                mLabel.Caption = filename;
                AddChildGadget(mLabel, 0, 0);

                mDeleteButton = new CloseButton();
                mDeleteButton.Right = GUIMeasurement.NativePixels(0.0f);
                AddChildGadget(mDeleteButton, 0, 1);
            }
        };
    }
}
