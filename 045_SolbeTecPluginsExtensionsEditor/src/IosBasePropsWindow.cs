/*
 * Provides an editor panel for an extension's iOS settings: two framework tables, a CocoaPods box,
 * a code-injection box, and buttons that copy source folders and packed frameworks into the
 * extension directory. The constructor builds the layout, fills each table from the controller's
 * entry lists and wires the buttons. Table edits never change rows directly; they build a changed
 * entry list and assign it through an undoable action on the controller. The controller's change
 * notification then calls OnControllerChanged, which resizes and refreshes the matching table.
 * Subclasses redirect the virtual list properties, property names and folder names to reuse the
 * same panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.FileAPI;
using SolbeTec.User;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml;
using Core.CoreOS;
using Gadgets = SolbeTec.GUI.Gadgets;
using SolbeTec.Core;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    internal abstract class IosBasePropsWindow : BasePropsWindow
    {
        /// <summary>
        /// The GMExtension being edited, shared by every handler; framework lists are read from it
        /// and assigned back to it.
        /// </summary>
        protected GMExtension m_parentController;
        private string m_extensionPath;

        private TableListBox m_propSystemFrameworks;
        private TableListBox m_propThirdPartyFrameworks;
        private MultiLineTextBox m_cocoaPodsTextBox;
        private TextBox m_addFrameworkText;
        private MultiLineTextBox m_codeinjectbox;
        private Gadgets.Label m_codeinjectlabel;

        /// <summary>
        /// Virtual so a subclass can point the panel at a different pair of lists; the getter and
        /// setter go straight to the controller, so the setter raises its change notification.
        /// </summary>
        protected virtual ResourceList<GMExtensionFrameworkEntry> SystemFrameworkEntries
        {
            get { return m_parentController.iosSystemFrameworkEntries; }
            set { m_parentController.iosSystemFrameworkEntries = value; }
        }

        /// <summary>
        /// Must match the property name the controller reports on change, or OnControllerChanged
        /// will not recognise edits to this list and the table will not refresh.
        /// </summary>
        protected virtual string SystemFrameWorks_PropertyName => "iosSystemFrameworkEntries";

        protected virtual ResourceList<GMExtensionFrameworkEntry> ThirdPartyFrameworkEntries
        {
            get { return m_parentController.iosThirdPartyFrameworkEntries; }
            set { m_parentController.iosThirdPartyFrameworkEntries = value; }
        }

        protected virtual string ThirdPartyFrameWorks_PropertyName => "iosThirdPartyFrameworkEntries";
        
        /// <summary>
        /// Subfolder of the extension directory that AddSourceFolder copies chosen source folders
        /// into.
        /// </summary>
        protected virtual string ExtSourceDir => "iOSSource";
        /// <summary>
        /// Subfolder that receives packed frameworks from either AddFramework path.
        /// </summary>
        protected virtual string ExtSourceFromMacDir => "iOSSourceFromMac";
        
        public IosBasePropsWindow( ExtensionEditorModule _module, GUIBase _gadget, ResourceBase _parentController )
            :base( _module )
        {
            // _parentController must be a GMExtension; otherwise the cast yields null and the next
            // line throws.
            m_parentController = _parentController as GMExtension;
            m_extensionPath    = m_parentController.GetFullExtensionDirectory();
            m_window           = _module.CreateLayout( _gadget, "ExtensionIosProperties", null );

            // Every gadget lookup passes true and assumes the named gadget exists in the
            // "ExtensionIosProperties" layout.
            m_propSystemFrameworks     = m_window.FindGadget<TableListBox>("extEditorIosSystemFrameworks", true);
            m_propThirdPartyFrameworks = m_window.FindGadget<TableListBox>("extEditorIos3rdPartyFrameworks", true);
            m_cocoaPodsTextBox         = m_window.FindGadget<MultiLineTextBox>("extEditorIosCocoaPods", true);
            m_addFrameworkText         = m_window.FindGadget<TextBox>("addIosFrameworkText", true);

            var addSourceBtn           = m_window.FindGadget<Button>("addIosSource", true);
            var addFrameWorkBtn        = m_window.FindGadget<Button>("addIosFramework", true);
            var addSystemFWButton      = m_window.FindGadget<Button>("extEditorIosAddSystemFramework", true);
            var addThirdPartyFWButton  = m_window.FindGadget<Button>("extEditorIosAdd3rdPartyFramework", true);
            var removeSystemFWButton   = m_window.FindGadget<Button>("extEditorIosRemoveSystemFramework", true);
            var removeThirdPartyFWButton = m_window.FindGadget<Button>("extEditorIosRemove3rdPartyFramework", true);
            var cocoaPodsHelpButton          = m_window.FindGadget<Button>("cocoaPodsHelpButton", true);

            m_codeinjectbox            = m_window.FindGadget<MultiLineTextBox>("extEditorIosCodeInjection", true);
            m_codeinjectlabel          = m_window.FindGadget<Gadgets.Label>("extTextLabelIosCodeInjection", true);


            // Rows are added in list order, so row i always shows entry i; the remove and edit
            // handlers rely on this to map a row position to an entry index.
            foreach( var kvp in SystemFrameworkEntries )
            {
                AddFrameworkToTable( kvp, true );
            }

            foreach ( var kvp in ThirdPartyFrameworkEntries )
            {
                AddFrameworkToTable( kvp, false );
            }

            // Colouring is applied once after all rows are added rather than once per row.
            m_propSystemFrameworks.UpdateRowColouring();
            m_propThirdPartyFrameworks.UpdateRowColouring();

            addSourceBtn.OnButtonClick.DoEveryTime( AddSourceFolder );
            addFrameWorkBtn.OnButtonClick.DoEveryTime( AddIosFramework );
            
            addSystemFWButton.OnButtonClick.DoEveryTime( () => OnAddFramework( true ) );
            addThirdPartyFWButton.OnButtonClick.DoEveryTime( () => OnAddFramework( false ) );
            removeSystemFWButton.OnButtonClick.DoEveryTime( () => OnRemoveFramework( true ) );
            removeThirdPartyFWButton.OnButtonClick.DoEveryTime( () => OnRemoveFramework( false ) );
            
            // Unsubscribing is done both when the controller is destroyed and when the window is
            // destroyed, so neither object keeps calling back into the other after it is gone.
            m_parentController.StartWatchingForChange( OnControllerChanged );
            m_parentController.OnDestroyed += ( _ ) => { m_parentController.StopWatchingForChange( OnControllerChanged ); };
			
            m_codeinjectbox.OnTextChanged.DoEveryTime(OnTexthange_CodeInject);
            
            m_window.OnDestroyed.DoEveryTime( ( GUIBase _g ) =>
            {
                m_parentController.StopWatchingForChange( OnControllerChanged );
            });


        }

        internal override void Refresh()
        {
            // Binding null first drops the old binding, so binding the same controller again makes
            // the window re-read every bound value.
            m_window.BindModelObject( null );
            m_window.BindModelObject( m_parentController );
        }


        /// <summary>
        /// Checks the text on each keystroke and only updates the label; the text itself is not
        /// changed.
        /// </summary>
        private void OnTexthange_CodeInject(string text)
        {
            try
            {
                // Wrapping in a root element lets several top-level elements parse: "<a/><b/>"
                // alone has two roots and fails, but "<root><a/><b/></root>" is valid. Plain text
                // with no tags also passes.
                XDocument de = XDocument.Parse("<root>" + text + "</root>");

                // Resets the caption so an earlier error message goes away once the XML is valid
                // again.
                m_codeinjectlabel.Caption = "Code Injection:";
            }
            catch (XmlException e)
            {
                m_codeinjectlabel.Caption = "Code Injection:         XML ERROR: " + e.Message;
            }
        }


        /// <summary>
        /// Copies each selected directory into ExtSourceDir in one source control action, so the
        /// copies are grouped together.
        /// </summary>
        private void AddSourceFolder()
        {
            ExtensionEditorModule.DialogOpenFile( null, ( List<string> _selection ) =>
            {
                SourceControlAction ssa     = new SourceControlAction( "MainPropsWindow:AddSourceFolder" );
                string              destDir = FileAPIPath.Combine( m_extensionPath, ExtSourceDir );

                ssa.AddDirectory( destDir );

                foreach ( string source in _selection )
                {
                    ssa.CopyDirectory( source, destDir );
                }
                
                // Stops the project watcher from reacting to the controller while files are
                // written. Both the completion and error handlers undo this, so the resource is
                // un-ignored whichever way the action ends.
                ProjectInfo.Current?.Watcher.IgnoreResource( m_parentController );
                
                ssa.OnCompleted.DoEveryTime( ( _1, _2 ) =>
                {
                    ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
                } );

                ssa.OnError.DoEveryTime( ( _1, _2 ) =>
                {
                    ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
                } );
                
                // Handlers are attached before End so they are already registered when the action
                // finishes.
                ssa.End(false);
                
            }, false, true );
        }

        private void AddIosFramework()
        {
            // On a Mac the framework is zipped locally; on any other OS the copy is handed to a
            // tool that targets a remote Mac.
            if (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac)
                AddFramework_Mac();
            else // Windows
                AddFramework_Windows();
        }
        /// <summary>
        /// Zips the framework folder named in the text box into /tmp, then copies the zip into
        /// ExtSourceFromMacDir and adds it to source control.
        /// </summary>
        private void AddFramework_Mac()
        {
            string path        = m_addFrameworkText.Text;

            // Example: path "/Libs/Foo.framework" gives zipfile "Foo.framework.zip" and zipPath
            // "/tmp/Foo.framework.zip".
            string zipfile = FileAPIPath.GetFileName( path ) + ".zip";
            string zipPath = "/tmp/" + zipfile;

            Process p = new Process();
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardInput  = true;
            p.StartInfo.WindowStyle            = ProcessWindowStyle.Normal;
            p.StartInfo.UseShellExecute        = false;
            p.StartInfo.CreateNoWindow         = true;
            p.StartInfo.FileName = "/bin/bash";
            // The script reads its values from positional arguments: "bash" fills $0, then $1 is
            // zipPath, $2 the framework path and $3 its file name, so paths are never spliced into
            // the script text.
            p.StartInfo.ArgumentList.Add( "-c" );
            // rm -f clears any old zip so zip -r does not add to it. The cd to the parent folder
            // makes the archive hold "./Foo.framework" relative paths, not the full absolute path.
            p.StartInfo.ArgumentList.Add( "rm -f \"$1\"; cd \"$2/..\"; zip -r \"$1\" \"./$3\"" );
            p.StartInfo.ArgumentList.Add( "bash" );
            p.StartInfo.ArgumentList.Add( zipPath );
            p.StartInfo.ArgumentList.Add( path );
            p.StartInfo.ArgumentList.Add( FileAPIPath.GetFileName( path ) );
            // Required for Exited to fire; the rest of the work runs in that handler once bash
            // ends, whatever its exit code.
            p.EnableRaisingEvents = true;
            p.Exited += ( object _sender, EventArgs e ) =>
            {
                ProjectInfo.Current?.Watcher.IgnoreResource(m_parentController);

                SourceControlAction sca = new SourceControlAction("MainPropsWindow:AddIosFramework");
                // Creates the destination folder before the copy; End(true) is used here, while
                // the later repository add uses End(false).
                sca.AddDirectory( FileAPIPath.Combine( m_extensionPath, ExtSourceFromMacDir ) );
                sca.End(true);
                string destPath = MacroExpansion.Expand( FileAPIPath.Combine( m_extensionPath, ExtSourceFromMacDir, zipfile ) );
                StudioConsole.WriteLine( "Copying temp file '" + zipPath + "' to '" + destPath + "'..." );
                // The watcher ignore set above is undone in both the failure callback and the
                // repository add's completion and error handlers, so it is lifted on every path
                // after the copy starts.
                FileSystem.CopyFile( zipPath, destPath, ( _r, _ud ) =>
                {
                    StudioConsole.WriteLine( "...complete" );
                    SourceControlAction sa = new SourceControlAction("MainPropsWindow:AddFrameworkToSourceControl");
                    
                    sa.AddToRepository( new List<string> { destPath } );
                    // The un-ignore handlers are attached to the repository add action, which is
                    // ended afterwards, so they run when it finishes.
                    sa.OnCompleted.DoEveryTime( ( _1, _2 ) =>
                    {
                        ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);

                    } );
                
                    sa.OnError.DoEveryTime( ( _1, _2 ) =>
                    {
                        ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);
                    } );
                    
                    sa.End(false);
                }, ( _r, _message, _ud ) =>
                {
                    StudioConsole.WriteLine( "...failed '" + _message + "'" );
                    ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);
                } );

            };
            StudioConsole.WriteLine("Executing command '" + p.StartInfo.FileName + " " + string.Join( " ", p.StartInfo.ArgumentList ) );
            p.Start();
            // Standard output is redirected, so it is read asynchronously here.
            p.BeginOutputReadLine();
        }
        /// <summary>
        /// Finds a Mac to build on, checks the path, then runs the igor tool's "Mac CopyFramework"
        /// command to bring the framework into ExtSourceFromMacDir.
        /// </summary>
        private void AddFramework_Windows()
        {
            string platformDevice = null;
            // Uses the tvOS device list when this instance is a TvosPropsWindow, otherwise the iOS
            // list.
            IPlatformDeviceManager manager = DeviceManager.GetPlatformDeviceManager(this is TvosPropsWindow ? "tvos" : "ios");
            // The saved settings map each device key to a dictionary of its settings; the selected
            // device is used if present, otherwise the first entry.
            var dict = manager.Save();
            Dictionary<string, object> deviceNodes = null;
            if (dict.ContainsKey(manager.SelectedDevice))
            {
                deviceNodes = dict[manager.SelectedDevice] as Dictionary<string, object>;
            }
            else if (dict.Count > 0)
            {
                deviceNodes = dict.First().Value as Dictionary<string, object>;
            }
            if (deviceNodes != null && deviceNodes.ContainsKey("hostmac"))
            {
                platformDevice = deviceNodes["hostmac"] as string;
            }
            // If no "hostmac" value is found, the Mac manager's selected device is used instead;
            // only a null result from that stops the command.
            if (String.IsNullOrEmpty(platformDevice))
            {
                platformDevice = DeviceManager.GetPlatformDeviceManager("Mac").SelectedDevice;
            }
            if (platformDevice == null)
            {
                StudioConsole.WriteLine("Error: Unable to find target Mac, check device manager settings");
                return;
            }
            string path        = m_addFrameworkText.Text;
            string zipname = FileAPIPath.GetFileName( path );
            // The path must be absolute, name a ".framework" folder and hold no double quote,
            // because it is placed inside quotes in the argument string. Example:
            // "/Libs/Foo.framework" passes; "Foo.framework" or "/Libs/Foo" is rejected.
            if (!path.StartsWith("/") || !zipname.EndsWith(".framework") || path.Contains('"'))
            {
                StudioConsole.WriteLine("Error: Malformed framework path '{0}'", path);
                return;
            }
            // Ignored only after validation succeeds, so the early returns above leave the watcher
            // unchanged.
            ProjectInfo.Current?.Watcher.IgnoreResource(m_parentController);
            // copy the proper folder. first make sure it's there!
            var destFolder = FileAPIPath.Combine(m_extensionPath, ExtSourceFromMacDir);
            SourceControlAction action = new SourceControlAction("MainPropsWindow:AddIosFramework");
            action.AddDirectory( destFolder);
            action.End(true);
            
            // Each value is wrapped in double quotes, so paths with spaces stay one argument.
            var args = string.Format("-d=\"{0}\" -uf=\"{1}\" -rp=\"{2}\" -tf=\"{3}\" -destFolder=\"{4}\" -- Mac CopyFramework",
                                        platformDevice, MacroExpansion.Expand("${user_directory}"), MacroExpansion.Expand("${runtimeLocation}"), path, destFolder);

            var stdOut = new StringBuilder();
            CmdProcess cmdProcess = new CmdProcess(MacroExpansion.Expand("${igor_path}"), args, eOutputStream.Information, true, null, stdOut);
            // A zero exit code counts as success; any other code logs a failure and un-ignores the
            // controller straight away.
            cmdProcess.OnCompletion.DoEveryTime(_exitcode =>
            {
                if (_exitcode == 0)
                {
                    // now tag the file with source control so it installs on all machines
                    var destPath = MacroExpansion.Expand(FileAPIPath.Combine(destFolder, zipname + ".zip"));
                    SourceControlAction sca = new SourceControlAction("MainPropsWindow:AddFrameworkToSourceControl");

                    sca.AddToRepository(new List<string> { destPath });
                    sca.OnCompleted.DoEveryTime((_1, _2) =>
                    {
                        ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);
                    });
                
                    sca.OnError.DoEveryTime((_1, _2) =>
                    {
                        ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);
                    });

                    sca.End(false);

                    StudioConsole.WriteLine("Copied framework to {0}", destPath);
                }
                else
                {
                    StudioConsole.WriteLine("Copy framework failed");
                    ProjectInfo.Current?.Watcher.UnignoreResource(m_parentController);
                }
            
                
            });
            cmdProcess.RunAsync( true );
        }

        /// <summary>
        /// Appends an empty entry whose parent is the controller, then assigns the list back
        /// through an undoable action so the change notification adds the table row.
        /// </summary>
        private void OnAddFramework( bool _systemFramework )
        {
            ResourceList<GMExtensionFrameworkEntry> kvps = _systemFramework ? SystemFrameworkEntries : ThirdPartyFrameworkEntries;
            string undoMessage = _systemFramework ? "Add System Framework" : "Add Third Party Framework";
            
            GMExtensionFrameworkEntry newEntry = new GMExtensionFrameworkEntry();
            newEntry.parent = m_parentController;
            kvps.Add( newEntry );

            UpdateFrameworkList( _systemFramework, kvps, undoMessage );
        }

        private void OnRemoveFramework( bool _systemFramework )
        {
            TableListBox                            list    = _systemFramework ? m_propSystemFrameworks : m_propThirdPartyFrameworks;
            ResourceList<GMExtensionFrameworkEntry> kvps    = _systemFramework ? SystemFrameworkEntries : ThirdPartyFrameworkEntries;
            string                                  undoMessage = _systemFramework ? "Remove System Framework" : "Remove Third Party Framework";
			
            // Only the first selected row is removed. Its position in the table is the entry index
            // because rows and entries are kept in the same order.
            List<GUIBase> selections = list.GadgetSelections;
            if ( selections.Count > 0 )
            {
                int index = list.Items.IndexOf( selections[0] );
                kvps.RemoveAt( index );            
                UpdateFrameworkList( _systemFramework, kvps, undoMessage );
            }
        }

        /// <summary>
        /// The list passed in has already been changed; the undoable action assigns it to the
        /// matching property, and that assignment is what triggers OnControllerChanged.
        /// </summary>
        private void UpdateFrameworkList( bool _systemFramework, ResourceList<GMExtensionFrameworkEntry> frameworks, string undoMessage )
        {
            UndoManager.DoUndoableAction( undoMessage, m_parentController, () =>
            {
                if ( _systemFramework )
                {
                    SystemFrameworkEntries = frameworks;
                }
                else
                {
                    ThirdPartyFrameworkEntries = frameworks;
                }
            }, m_module );
        }

        /// <summary>
        /// True while OnControllerChanged writes into the row gadgets, so the change events those
        /// writes raise are not treated as user edits.
        /// </summary>
        private bool m_handlingContollerChange = false;

        private void OnControllerChanged( object _sender, string _propertyName )
        {
            m_handlingContollerChange = true;
            ResourceList<GMExtensionFrameworkEntry> kvps = null;
            TableListBox list            = null;

            bool                                    systemFramework = false;

            // Any other property name leaves kvps null and the tables untouched.
            if ( _propertyName == SystemFrameWorks_PropertyName )
            {
                kvps            = SystemFrameworkEntries;
                list            = m_propSystemFrameworks;
                systemFramework = true;
            } 
            else if ( _propertyName == ThirdPartyFrameWorks_PropertyName )
            {
                kvps            = ThirdPartyFrameworkEntries;
                list            = m_propThirdPartyFrameworks;
                systemFramework = false;
            }


            if ( kvps != null )
            {
                int count = kvps.Count();
                
                // Extra rows are removed from the end, so earlier rows keep their positions.
                while ( list.ItemCount > count)
                {
                    list.RemoveRow( list.ItemCount - 1 );
                }

                // Each AddFrameworkToTable call adds one row, so this loop ends once ItemCount
                // equals count. The placeholder entry only builds the row; the loop below fills in
                // its values.
                while ( list.ItemCount < count )
                {
                    GMExtensionFrameworkEntry newEntry = new GMExtensionFrameworkEntry();
                    newEntry.parent = m_parentController;
                    
                    AddFrameworkToTable( newEntry, systemFramework );
                }

                for( int i = 0; i < count; i++ )
                {
                
                    // Column 0 holds the weak-reference checkbox and column 1 the name label,
                    // matching the order used in AddFrameworkToTable.
                    var item = list.GetRow( i );
                    var checkbox = item.GetGadget( 0 ) as CheckBox;
                    var label = item.GetGadget( 1 ) as Gadgets.Label;
            
                    GMExtensionFrameworkEntry kvp = kvps[i];
                    checkbox.Checked = kvp.weakReference;
                    label.Caption = kvp.name;
                }
            }
            
            
            m_handlingContollerChange = false;
        }

        /// <summary>
        /// Passes a slow double-click on a row on to the label in its second cell, so clicking
        /// anywhere on the row can start editing the name in place.
        /// </summary>
        private void OnSlowDoubleClick( bool _systemFramework )
        {
            List<GUIBase> selection           = (_systemFramework ? m_propSystemFrameworks : m_propThirdPartyFrameworks).GadgetSelections;
            if ( selection.Count > 0 )
            {
                Grid grid = selection[0] as Grid;
                // Proceeds only when the selected row is a Grid with exactly three cells; any
                // other selection is ignored.
                if ( grid != null && grid.GridCells.Count == 3 )
                {
                    // first column is a label
                    GUIBase gui = grid.GridCells[1];
                    if ( gui != null )
                    {
                        Gadgets.Label label = gui.Gadgets[0] as Gadgets.Label;
                        if ( label != null )
                        {
                            label.MouseSlowLeftDoubleClick( 0, 0, eMouseButtons.None );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by each row gadget's change event. The row's position gives the entry index. If
        /// the checkbox, name or embed choice differs from the stored entry, a new entry replaces
        /// it and the change goes through the undo system.
        /// </summary>
        private void OnFrameworkEditComplete( TableRow _newEntry, Gadgets.Label _label, CheckBox _checkbox, bool _systemFramework, ComboBox _listinput )
        {
            if ( !m_handlingContollerChange )
            {
                TableListBox    list = _systemFramework ? m_propSystemFrameworks : m_propThirdPartyFrameworks;
                ResourceList<GMExtensionFrameworkEntry> kvps = _systemFramework ? SystemFrameworkEntries : ThirdPartyFrameworkEntries;
                string undoMessage = _systemFramework ? "System Framework Update" : "Third Party Framework Update";

                int index = list.Items.IndexOf( _newEntry );
                
                GMExtensionFrameworkEntry kvp = kvps[index];
                // The comparison stops updates that change nothing from adding an undo step, such
                // as events raised by the edit itself.
                if ( kvp.name != _label.Caption || kvp.weakReference != _checkbox.Checked || kvp.embed != _listinput.GetSelectedItemIndex())
                {
                    // A new entry replaces the old one instead of changing it in place.
                    GMExtensionFrameworkEntry newEntry = new GMExtensionFrameworkEntry();
                    newEntry.parent        = m_parentController;
                    newEntry.name          = _label.Caption;
                    newEntry.weakReference = _checkbox.Checked;

                    newEntry.embed = _listinput.GetSelectedItemIndex();
                    kvps[index]    = newEntry;
                
                    UpdateFrameworkList( _systemFramework, kvps, undoMessage );
                }
            }
        }

        /// <summary>
        /// Builds one table row (weak-reference checkbox, editable name label, embed combo box) for
        /// an entry and hooks each gadget's change event back into OnFrameworkEditComplete.
        /// </summary>
        private void AddFrameworkToTable( GMExtensionFrameworkEntry _kvp, bool _systemFramework )
        {
            TableListBox                            list    = _systemFramework ? m_propSystemFrameworks : m_propThirdPartyFrameworks;
            
            int comboWidth = 140;
            
            CheckBox checkbox = new CheckBox();
            checkbox.Checked = _kvp.weakReference;
            checkbox.ToolTipLocalisationCaption = "ExtensionEditor_CheckForWeakRef";

            Gadgets.Label label = new Gadgets.Label(_kvp.name);
            label.AllowEditInPlace = true;

            // Items are added in this order, so the entry's embed value is a combo index: 0 do not
            // embed, 1 embed and sign, 2 embed without signing.
            Gadgets.Label dnembed = new Gadgets.Label();
            dnembed.LocalisationCaption = "FrameworkEmbed_DoNotEmbed";
            Gadgets.Label embedsign = new Gadgets.Label();
            embedsign.LocalisationCaption = "FrameworkEmbed_EmbedAndSign";
            Gadgets.Label embed = new Gadgets.Label();
            embed.LocalisationCaption = "FrameworkEmbed_EmbedWithoutSigning";

            ComboBox listinput = new ComboBox();
            listinput.Width = GUIMeasurement.DpiPixels( comboWidth );
            listinput.SelectionListBox.AddListItem(dnembed);
            listinput.SelectionListBox.AddListItem(embedsign);
            listinput.SelectionListBox.AddListItem(embed);
            listinput.SelectionListBox.SelectListItem(_kvp.embed, true);
            
            GUIBase[] contentGadgets = { checkbox, label, listinput};
            // The checkbox column is fixed at 24 pixels; the other two columns use the default
            // layout.
            GridLayout[] layout      = { new GridLayout( 24, eGridLayoutMode.Pixels ), new GridLayout(), new GridLayout() };

            TableRow newRow = list.AddRow( contentGadgets, layout );

            // The handlers capture newRow rather than an index, so the row's current position is
            // looked up when each event fires.
            checkbox.OnValueChanged.DoEveryTime( ( string _newValue ) => { OnFrameworkEditComplete( newRow, label, checkbox, _systemFramework, listinput ); } );
            label.OnEditComplete.DoEveryTime( ( string _newCaption, string _oldCaption ) => { OnFrameworkEditComplete( newRow, label, checkbox, _systemFramework, listinput ); } );
            listinput.OnSelectionChange.DoEveryTime( ( GUIBase _selection ) => { OnFrameworkEditComplete( newRow, label, checkbox, _systemFramework, listinput ); } );
            MouseEvent onSlowDoubleClick = ( float _x, float _y, eMouseButtons _buttons ) => OnSlowDoubleClick( _systemFramework );

            newRow.OnMouseSlowLeftDoubleClick.DoEveryTime( onSlowDoubleClick );
            // Removes the slow double-click handler when the row is destroyed, so the delegate
            // does not stay attached to the row's event.
            newRow.OnDestroyed.DoEveryTime( ( _ ) => { newRow.OnMouseSlowLeftDoubleClick.Remove( onSlowDoubleClick ); } );
        }
    }
}
