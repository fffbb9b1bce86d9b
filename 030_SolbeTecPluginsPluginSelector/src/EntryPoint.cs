/*
 * Registers a plugin that exposes a "manage_plugins" command and a developer-only global shortcut
 * for it, and supplies a scrolling gadget that lists every plugin bundle known to PluginManager.
 * The gadget builds a three-level tree: a BundleEntry row per bundle holds PluginEntry rows for
 * its plugins, and each of those holds AssemblyEntry rows for the plugin's required assemblies.
 * Every row is built from a named layout and takes a dark or light CSS colour by its row index.
 * Clicking a bundle or plugin header expands or collapses its body, and heights are recomputed
 * from plugin up to bundle in 28-pixel steps. A checkbox per bundle loads or unloads it, or in
 * safe or manual startup mode records the choice in the user plugin file, while bundle add,
 * remove, load and unload events keep rows and checkboxes current until the gadget is destroyed.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.Loading;

namespace SolbeTec.Plugins.PluginSelector
{
    /// <summary>
    /// Plugin entry point that publishes the plugin-manager command and owns the single global
    /// shortcut that opens it.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "PluginSelector";

        public string FeatureFlag => "";

        /// <summary>
        /// Builds the command list and registers the shortcut; the shortcut lives in a static
        /// field, so repeated calls reuse it rather than registering a second one.
        /// </summary>
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // Local helper that binds a hotkey name to running a named command with the given
            // arguments through Command.execute when the shortcut fires.
            Shortcut CreateShortcut (string hotkeyName, string function, params object[] args)
            {
                return RegisterGlobalShortcut(hotkeyName, () => Command.execute(function, args));
            }

            pluginCommands = new List<PluginFunction>();
            // The command is exposed as "manage_plugins" and is served by calling "create" on
            // PluginSelectorModule; the shortcut below invokes it by that same name.
            pluginCommands.Add(new PluginFunction("yy_manage_plugins", "manage_plugins", "Manage all plugins", "create", typeof(PluginSelectorModule)));


            // Only registers when no shortcut is held yet, which keeps the shortcut from being
            // registered twice across Initialise calls.
            if (OpenShortcut == null)
            {
                if ((OpenShortcut = CreateShortcut("Manage Plugins", "manage_plugins")) != null)
                {
                    // The shortcut is flagged developer-only.
                    OpenShortcut.IsDeveloperOnly = true;
                }
            }
        }

        /// <summary>
        /// Unregisters the shortcut and clears the static field so a later Initialise registers a
        /// fresh one.
        /// </summary>
        public void Unload()
        {
            if(OpenShortcut != null)
            {
                KeyboardShortcutManager.UnregisterShortcut(OpenShortcut);
                OpenShortcut = null;
            }
        }

        /// <summary>
        /// Wraps the action in a GlobalShortcut, hands it to KeyboardShortcutManager and returns it
        /// so the caller can unregister it later.
        /// </summary>
        internal static Shortcut RegisterGlobalShortcut(string hotkeyName, Action action)
        {
            GlobalShortcut shortcut = new GlobalShortcut(hotkeyName, action);
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        /// <summary>
        /// Static, so it is shared by every EntryPoint instance; Initialise sets it and Unload
        /// clears it.
        /// </summary>
        private static Shortcut OpenShortcut;
    }

    // Gadget that displays files associated with plugin - can get many different plugins at once
    public class PluginEditorGadget : ScrollPanel
    {
        /// <summary>
        /// Rebuilds the whole list on creation: the shared entry list is cleared, available plugins
        /// are rescanned, one row is added per bundle in name order, and event handlers are
        /// attached for the gadget's lifetime.
        /// </summary>
        public PluginEditorGadget()
        {
            // reload all plugins
            BundleEntries.Clear();
            CorePlugins.CorePlugins.RefreshAvailablePlugins();

            ScrollPanelFlags = eScrollPanelFlags.Vertical;

            m_outerGrid.GridResizeMode = eGridResizeMode.SEPARATORS;
            // Puts 4 pixels between consecutive bundle rows.
            m_outerGrid.RowSpacing = new GUIAlignmentInput(4.0f, eGUIAlignmentMode.PIXEL);

            // Sorting by name only fixes the initial order; bundles reported later by
            // OnBundleAdded are appended at the end.
            foreach (GmBundle bundle in PluginManager.Bundles.OrderBy(bundle => bundle.Name))
            {
                AddBundle(bundle);
            }
            // Inset of 24 pixels from the right edge of the scroll panel.
            m_outerGrid.Right = new GUIAlignmentInput(24.0f, eGUIAlignmentMode.PIXEL);
            m_outerGrid.Top = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.PIXEL);
            AddChildGadget(m_outerGrid, -1);

            m_outerGrid.GUIFlags |= eGUIFlags.TICKABLE;

            // Rows and checkboxes follow later changes to the plugin set; load and unload events
            // refresh every checkbox, not just the bundle concerned.
            CorePlugins.CorePlugins.OnBundleAdded += AddBundle;
            CorePlugins.CorePlugins.OnBundleRemoved += RemoveBundle;
            CorePlugins.CorePlugins.OnBundleLoaded += DetermineCheckboxes;
            CorePlugins.CorePlugins.OnBundleUnloaded += DetermineCheckboxes;

            // Detaches the same handlers when the gadget is destroyed so the static CorePlugins
            // events stop calling into a dead gadget.
            OnDestroyed.DoOnce((GUIBase _) =>
            {
                CorePlugins.CorePlugins.OnBundleAdded -= AddBundle;
                CorePlugins.CorePlugins.OnBundleRemoved -= RemoveBundle;
                CorePlugins.CorePlugins.OnBundleLoaded -= DetermineCheckboxes;
                CorePlugins.CorePlugins.OnBundleUnloaded -= DetermineCheckboxes;
            });

            // In any startup mode other than NORMAL, the window title gets a " - SAFE MODE"
            // suffix.
            if(PluginManager.StartupLoadMode != PluginManager.eStartupLoad.NORMAL)
            {
                // Deferred to the next post-layout pass, run once, because the parent window is
                // looked up through GetParentWindow there rather than here in the constructor.
                WindowManager.OnPostLayout.DoOnce(
                    () => {
                        var window = GetParentWindow();
                        if (window != null) { window.Title = window.Title + " - SAFE MODE"; };
                    }); ;
            }
        }

        /// <summary>
        /// Handler for bundle load and unload events; ignores which bundle changed and re-evaluates
        /// every entry's checkbox.
        /// </summary>
        private void DetermineCheckboxes(GmBundle _)
        {
            foreach (BundleEntry entry in BundleEntries)
            {
                entry.DetermineCheckbox();
            }
        }

        /// <summary>
        /// Appends a row to the outer grid and builds a BundleEntry in its cell. The colour
        /// alternates by the new row's index: index 0 gives BundleGridDark, index 1
        /// BundleGridLight, index 2 dark again.
        /// </summary>
        private void AddBundle(GmBundle bundle)
        {
            m_outerGrid.InsertRow(m_outerGrid.NumRows, new(1.0f));
            // Cell coordinates are column 0 of the last row, the row just inserted.
            BundleEntry entry = new(m_outerGrid[0, m_outerGrid.NumRows - 1], bundle);
            entry.Colour = (m_outerGrid.NumRows - 1) % 2 == 0 ? BundleEntry.BundleGridDark : BundleEntry.BundleGridLight;
            // The cell background matches the entry colour; setting entry.Colour also pushes it
            // down into the plugin and assembly rows already built.
            m_outerGrid[0, m_outerGrid.NumRows - 1].ContentColour = entry.Colour;
            BundleEntries.Add(entry);
        }

        /// <summary>
        /// Finds the first entry whose bundle metadata equals the removed bundle, detaches its grid
        /// from the display and drops it from the list; an unknown bundle is ignored.
        /// </summary>
        private void RemoveBundle(GmBundle bundle)
        {
            var entry = BundleEntries.FirstOrDefault(entry => entry.Metadata.Equals(bundle));
            if (entry is null)
            {
                return;
            }
            entry.OuterGrid.RemoveFromParent();
            BundleEntries.Remove(entry);
        }


        /// <summary>
        /// Shared across all gadget instances; the constructor clears it and AddBundle and
        /// RemoveBundle maintain it.
        /// </summary>
        private static List<BundleEntry> BundleEntries { get; set; } = new List<BundleEntry>();
        private static string WarningIconPath = FileAPIPath.Combine("icon_syntax_warning.png");



        private static string ErrorIconPath = FileAPIPath.Combine("icon_syntax_error.png");

        #region BundleEntry

        // Contains a header to display metadata and toggle whether files a visible
        private class BundleEntry
        {
            /// <summary>
            /// Default row colours, which CSS can override through the named keys.
            /// </summary>
            [CSS("bundle_grid_dark")]
            public static Colour BundleGridDark { get; set; } = new Colour(0xFF343434);
            [CSS("bundle_grid_light")]
            public static Colour BundleGridLight { get; set; } = new Colour(0xFF4C4444);

            private Colour colour;
            /// <summary>
            /// Setting the colour immediately repaints the bundle colour column in every plugin row
            /// and assembly row below this bundle.
            /// </summary>
            internal Colour Colour { get => colour; set { colour = value; UpdateColour(); } }
            internal GmBundle Metadata { get; private set; }
            internal Grid OuterGrid { get; set; }
            internal Grid BundleHeader { get; set; }
            internal Grid BundleBody { get; set; }
            internal List<PluginEntry> Plugins { get; set; } = new List<PluginEntry>();
            /// <summary>
            /// Tracks whether the plugin body is expanded; UpdateHeight reads it to choose between
            /// the full height and zero.
            /// </summary>
            public bool Open { get; private set; }


            public BundleEntry(IGadget g, GmBundle bundleMetadata)
            {
                Metadata = bundleMetadata;
                AddBundleEntry(g, bundleMetadata);
            }

            /// <summary>
            /// Expects the cell to be a ScrollPanel and throws otherwise; the header is expected to
            /// be the last child that the layout adds to row 0 of the new grid.
            /// </summary>
            private void AddBundleEntry(IGadget g, GmBundle bundleMetadata)
            {
                if (g is not ScrollPanel scrollPanelHolder)
                {
                    throw new Exception("Error with layouts somewhere");
                }
                OuterGrid = new Grid(1, 0, "grid_container");
                OuterGrid.GridResizeMode = eGridResizeMode.SEPARATORS;
                OuterGrid.InsertRow(0, new GridLayout(1.0f));

                LayoutID layoutKey = LayoutManager.RetrieveLayoutID("bundle_entry_header");
                LayoutManager.AddLayout(OuterGrid[0, 0], layoutKey);

                BundleHeader = OuterGrid[0, 0].ChildGadgets.LastOrDefault() as Grid;
                if (BundleHeader == null)
                {
                    throw new Exception("Error with layouts somewhere");
                }

                // Must exist before AddPlugins, because each PluginEntry constructor closes its
                // own body and calls back into UpdateHeight, which sets this grid's height.
                BundleBody = new Grid(1, 0, "grid_container");

                AddPlugins(bundleMetadata);

                SetHeaderData(bundleMetadata);

                // Row 1 holds the body and is sized in pixels, so UpdateHeight's pixel heights
                // govern how much of it shows.
                OuterGrid.InsertRow(1, new GridLayout(1.0f, eGridLayoutMode.Pixels, true));
                OuterGrid[0, 1].AddChildGadget(BundleBody);

                // Bundles start collapsed with a body height of 0.
                CloseBody();

                BundleHeader.GUIFlags |= eGUIFlags.TICKABLE;
                // A mouse press anywhere on the header toggles the body.
                BundleHeader.OnMouseDown.DoEveryTime(OnMouseDown);

                scrollPanelHolder.AddChildGadget(OuterGrid);

                // Runs last, after the header exists and the grid is attached, so the checkbox
                // state reflects whether the bundle is loaded right now.
                DetermineCheckbox();
            }

            /// <summary>
            /// Fills the header controls from the bundle metadata and wires the load checkbox to
            /// OnCheckboxUpdated with this bundle.
            /// </summary>
            private void SetHeaderData(GmBundle bundleMetadata)
            {
                // Caption reads as name, a dash, then the version, for example "Tools - 1.2".
                BundleHeader.FindGadget<Label>("bundle_name", true).Caption = $"{bundleMetadata.Name} - {bundleMetadata.Version.ToString()}";
                TextBox description = BundleHeader.FindGadget<TextBox>("bundle_description", true);
                // A null or empty description shows the placeholder in italic; the box is made
                // read-only either way.
                description.Text = String.IsNullOrEmpty(bundleMetadata.Description) ? "No description given" : bundleMetadata.Description;
                if(String.IsNullOrEmpty(bundleMetadata.Description))
                {
                    description.FontStyleName = "Italic";
                }
                description.DisableInput = true;
                var icon = BundleHeader.FindGadget<Button>("bundle_open_metadata", true);
                icon.FontIcon = new global::Graphics.IconTTF("general_icon_font", "icon_gen_record_keys");
                var dependencyIcon = BundleHeader.FindGadget<Image>("bundle_dependencies", true);
                var isLoaded = bundleMetadata.IsLoaded;
                var checkbox = BundleHeader.FindGadget<CheckBox>("bundle_load", true);
                checkbox.OnUpdated.DoEveryTime((bool state) => OnCheckboxUpdated(state, bundleMetadata));
            }
            /// <summary>
            /// Adds one row per plugin in the bundle, alternating PluginGridDark and
            /// PluginGridLight by row index in the same way as bundle rows.
            /// </summary>
            private void AddPlugins(GmBundle bundleMetadata)
            {
                foreach (GmPlugin plugin in bundleMetadata.Plugins)
                {
                    BundleBody.InsertRow(BundleBody.NumRows, new(1.0f));
                    PluginEntry entry = new PluginEntry(this, BundleBody[0, BundleBody.NumRows - 1], plugin);
                    entry.Colour = (BundleBody.NumRows - 1) % 2 == 0 ? PluginEntry.PluginGridDark : PluginEntry.PluginGridLight;
                    BundleBody[0, BundleBody.NumRows - 1].ContentColour = entry.Colour;
                    Plugins.Add(entry);
                }
            }

            /// <summary>
            /// Syncs the checkbox with the loaded state. A loaded bundle is ticked and is
            /// deactivated when CorePlugins.UnloadPluginBundle with a second argument of true
            /// reports false; an unloaded bundle is unticked and is deactivated when the matching
            /// load call is not a success.
            /// </summary>
            internal void DetermineCheckbox()
            {
                CheckBox checkbox = BundleHeader.FindGadget<CheckBox>("bundle_load", true);
                if (checkbox == null)
                {
                    // A missing checkbox or metadata asserts and leaves the checkbox untouched.
                    NorraVio.Assert(false, "Could not find checkbox");
                    return;
                }
                if (Metadata == null)
                {
                    NorraVio.Assert(false, "Tag is not a GmBundle");
                    return;
                }
                if (PluginManager.LoadedBundles.Contains(Metadata))
                {
                    checkbox.SetChecked(true);
                    checkbox.Deactivated = !CorePlugins.CorePlugins.UnloadPluginBundle(Metadata, true);
                }
                else
                {
                    checkbox.SetChecked(false);
                    checkbox.Deactivated = !CorePlugins.CorePlugins.LoadPluginBundle(Metadata, true).IsSuccess;
                }
            }

            /// <summary>
            /// Reacts to the user ticking or unticking the bundle. In SAFE or MANUAL startup mode,
            /// for a bundle absent from BundlesLoadedAtStartup, the choice is only added to or
            /// removed from UserLoadCollection and saved to the user plugin file, then the method
            /// returns; in every other case the bundle is loaded or unloaded at once.
            /// </summary>
            private void OnCheckboxUpdated(bool state, GmBundle bundle)
            {
                bool inSafeLoadMode = PluginManager.StartupLoadMode == PluginManager.eStartupLoad.SAFE || PluginManager.StartupLoadMode == PluginManager.eStartupLoad.MANUAL;
                // True when no startup-loaded bundle equals this one.
                bool isStartupBundle = !PluginManager.BundlesLoadedAtStartup.Any(startupBundle => startupBundle.Equals(bundle));

                if (inSafeLoadMode && isStartupBundle)
                {
                    if (state)
                    {
                        PluginManager.UserLoadCollection.Add(PluginToLoad.FromBundle(bundle));
                    }
                    else
                    {
                        PluginManager.UserLoadCollection.Remove(PluginToLoad.FromBundle(bundle));
                    }
                    PluginManager.TrySaveUserPluginFile(PluginManager.UserPluginFilePath, PluginManager.UserLoadCollection);
                    return;
                }
                if (state)
                {
                    // Uses Metadata, which the constructor set to the same bundle passed in from
                    // SetHeaderData.
                    PluginManager.LoadPluginBundle(Metadata);
                }
                else
                {
                    PluginManager.UnloadPluginBundle(Metadata);
                }
            }

            private void OnMouseDown (float _mousex, float _mousey, eMouseButtons _buttons)
            {
                TogglePluginBody();
            }

            /// <summary>
            /// Flips Open and then applies it; OpenBody and CloseBody set Open themselves as well,
            /// so they can also be called directly.
            /// </summary>
            private void TogglePluginBody()
            {
                Open = !Open;
                if (Open)
                {
                    OpenBody();
                }
                else
                {
                    CloseBody();
                }
            }

            internal void OpenBody()
            {
                // Enabling the body and setting Open come before UpdateHeight, which reads Open to
                // choose the height.
                BundleBody.RequestDisabled = false;
                Open = true;
                UpdateHeight();
            }

            internal void CloseBody()
            {
                BundleBody.RequestDisabled = true;
                Open = false;
                UpdateHeight();
            }

            /// <summary>
            /// Expanded height is 28 pixels per plugin plus 28 per assembly of each expanded
            /// plugin. Example: 3 plugins with one expanded that has 2 assemblies gives 28×3 + 28×2
            /// = 140 pixels; collapsed gives 0.
            /// </summary>
            internal void UpdateHeight()
            {
                if (Open)
                {
                    int numPlugins = Plugins.Count;
                    List<AssemblyEntry> assemblies = new List<AssemblyEntry>();
                    foreach (PluginEntry entry in Plugins)
                    {
                        if (entry.Open)
                        {
                            assemblies.AddRange(entry.Assemblies);
                        }
                    }
                    int numAssemblies = assemblies.Count;
                    BundleBody.Height = new GUIAlignmentInput(PLUGIN_HEIGHT * numPlugins + ASSEMBLY_HEIGHT * numAssemblies, eGUIAlignmentMode.PIXEL);
                }
                else
                {
                    BundleBody.Height = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.PIXEL);
                }
            }

            /// <summary>
            /// Skips when no colour is set; otherwise each plugin repaints its bundle colour column
            /// and then forwards both colours to its assembly rows.
            /// </summary>
            internal void UpdateColour()
            {
                if (Colour == null)
                {
                    return;
                }
                foreach (PluginEntry plugin in Plugins)
                {
                    plugin.ColourUpdated(Colour);
                    plugin.UpdateColour();
                }
            }

        }
        #endregion BundleEntry

        #region PluginEntry

        // Contains a header to display metadata and hold assemblies
        private class PluginEntry
        {
            [CSS("plugin_grid_dark")]
            public static Colour PluginGridDark { get; set; } = new Colour(0xFF444444);
            [CSS("plugin_grid_light")]
            public static Colour PluginGridLight { get; set; } = new Colour(0xFF4C4C4C);

            /// <summary>
            /// Set by BundleEntry.AddPlugins after construction; UpdateColour does nothing while it
            /// is null.
            /// </summary>
            internal Colour Colour { get; set; }
            private Grid OuterGrid { get; set; }
            private Grid PluginHeader { get; set; }
            private Grid PluginBody { get; set; }
            /// <summary>
            /// Back reference used to resize the bundle body whenever this plugin expands or
            /// collapses.
            /// </summary>
            private BundleEntry ParentEntry { get; set; }
            internal GmPlugin Metadata { get; private set; }
            internal List<AssemblyEntry> Assemblies { get; set; } = new List<AssemblyEntry>();
            public bool Open{ get; private set; }

            public PluginEntry(BundleEntry parentEntry, IGadget g, GmPlugin bundleMetadata)
            {
                ParentEntry = parentEntry;
                Metadata = bundleMetadata;
                AddPluginEntry(g);
            }

            /// <summary>
            /// Expects the cell to be a GUIBase and throws otherwise; as in BundleEntry, the header
            /// is the last child the layout adds to row 0.
            /// </summary>
            private void AddPluginEntry(IGadget g)
            {
                if (g is not GUIBase gadget)
                {
                    throw new Exception("Error with layouts somewhere");
                }
                OuterGrid = new Grid(1, 0, "grid_container");
                OuterGrid.GridResizeMode = eGridResizeMode.SEPARATORS;
                OuterGrid.InsertRow(0, new GridLayout(1.0f, eGridLayoutMode.Pixels, true));

                LayoutID layoutKey = LayoutManager.RetrieveLayoutID("plugin_entry_header");
                LayoutManager.AddLayout(OuterGrid[0, 0], layoutKey);

                PluginHeader = OuterGrid[0, 0].ChildGadgets.LastOrDefault() as Grid;
                if (PluginHeader == null)
                {
                    throw new Exception("Error with layouts somewhere");
                }

                // Created before AddAssemblies, which inserts rows into it.
                PluginBody = new Grid(1, 0, "grid_container");

                AddAssemblies();

                SetHeaderData();

                OuterGrid.InsertRow(1, new GridLayout(1.0f, eGridLayoutMode.Pixels, true));
                OuterGrid[0, 1].AddChildGadget(PluginBody);

                // Starts collapsed; this calls ParentEntry.UpdateHeight, so the parent's body grid
                // must already exist.
                CloseBody();

                PluginHeader.GUIFlags |= eGUIFlags.TICKABLE;
                PluginHeader.OnMouseDown.DoEveryTime(OnMouseDown);
                // Pins the header to the top of its cell.
                PluginHeader.Top = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.PIXEL);

                gadget.AddChildGadget(OuterGrid);
            }

            private void SetHeaderData()
            {
                PluginHeader.FindGadget<Label>("plugin_name", true).Caption = Metadata.Name;
            }

            /// <summary>
            /// Adds one row per required assembly, alternating AssemblyGridDark and
            /// AssemblyGridLight by row index.
            /// </summary>
            private void AddAssemblies()
            {
                foreach (GmAssembly assembly in Metadata.RequiredAssemblies)
                {
                    // Rows are laid out in pixels with ASSEMBLY_HEIGHT, matching the
                    // parent heights, which treat the same constant as pixels.
                    PluginBody.InsertRow(PluginBody.NumRows, new(ASSEMBLY_HEIGHT, eGridLayoutMode.Pixels, true));
                    AssemblyEntry entry = new AssemblyEntry(this, PluginBody[0, PluginBody.NumRows - 1], assembly);
                    entry.Colour = (PluginBody.NumRows - 1)%2 == 0 ? AssemblyEntry.AssemblyGridDark : AssemblyEntry.AssemblyGridLight;
                    PluginBody[0, PluginBody.NumRows - 1].ContentColour = entry.Colour;
                    Assemblies.Add(entry);
                }
              
            }

            private void OnMouseDown(float _mousex, float _mousey, eMouseButtons _buttons)
            {
                ToggleBody();
            }

            private void ToggleBody()
            {
                Open = !Open;
                if (Open)
                {
                    OpenBody();
                }
                else
                {
                    CloseBody();
                }
            }

            /// <summary>
            /// Open is set first because ParentEntry.UpdateHeight counts only expanded plugins'
            /// assemblies. This body becomes 28 pixels per assembly, for example 3 assemblies give
            /// 84 pixels.
            /// </summary>
            internal void OpenBody()
            {
                Open = true;
                ParentEntry.UpdateHeight();
                PluginBody.Height = new GUIAlignmentInput(ASSEMBLY_HEIGHT * Assemblies.Count, eGUIAlignmentMode.PIXEL);
                PluginBody.RequestDisabled = false;
            }

            /// <summary>
            /// Mirror of OpenBody: marks the plugin closed, shrinks the parent by this plugin's
            /// assemblies, and collapses this body to 0.
            /// </summary>
            internal void CloseBody()
            {
                Open = false;
                ParentEntry.UpdateHeight();
                PluginBody.Height = new GUIAlignmentInput(0.0f, eGUIAlignmentMode.PIXEL);
                PluginBody.RequestDisabled = true;
            }

            /// <summary>
            /// Needs both the bundle and the plugin colour; each assembly row receives the pair.
            /// </summary>
            internal void UpdateColour()
            {
                if (ParentEntry.Colour == null || Colour == null)
                {
                    return;
                }

                foreach (AssemblyEntry assembly in Assemblies)
                {
                    assembly.ColourUpdated(ParentEntry.Colour, Colour);
                }
            }

            /// <summary>
            /// Paints this header's bundle colour column with the bundle's colour so the row shows
            /// which bundle it belongs to.
            /// </summary>
            internal void ColourUpdated(Colour colour)
            {
                StackPanel column = PluginHeader.FindGadget<StackPanel>("bundle_colour_column", true);
                column.ContentColour = colour; 
            }
        }
        #endregion PluginEntry

        #region AssemblyEntry

        // Displays data about an assembly
        private class AssemblyEntry
        {
            [CSS("assembly_grid_dark")]
            public static Colour AssemblyGridDark { get; set; } = new Colour(0xFF5C5A5A);
            [CSS("assembly_grid_light")]
            public static Colour AssemblyGridLight { get; set; } = new Colour(0xFF848484);

            internal Colour Colour { get; set; }
            private PluginEntry ParentEntry { get; set; }
            internal GmAssembly Metadata { get; private set; }
            private Grid OuterGrid { get; set; }
            private Grid PluginAssembly { get; set; }


            public AssemblyEntry(PluginEntry parentEntry, IGadget g, GmAssembly assemblyMetadata)
            {
                ParentEntry = parentEntry;
                Metadata = assemblyMetadata;
                AddAssemblyEntry(g);
            }

            /// <summary>
            /// Unlike the other entries, the layout is added straight into the given cell with no
            /// wrapping grid; the last child the layout adds is taken as the row's grid, and the
            /// method throws if that is missing.
            /// </summary>
            private void AddAssemblyEntry(IGadget g)
            {
                if(g is not GUIBase gadget)
                {
                    throw new Exception("Error with layouts somewhere");
                }

                LayoutID layoutKey = LayoutManager.RetrieveLayoutID("plugin_assembly_entry");
                LayoutManager.AddLayout(g, layoutKey);

                PluginAssembly = gadget.ChildGadgets.LastOrDefault() as Grid;
                if (PluginAssembly == null)
                {
                    throw new Exception("Error with layouts somewhere");
                }

                SetAssemblyData();
            }

            /// <summary>
            /// Shows the name and the path in a read-only text box, and sets the version label to
            /// an empty caption.
            /// </summary>
            private void SetAssemblyData()
            {
                PluginAssembly.FindGadget<Label>("plugin_assembly_name", true).Caption = Metadata.Name;
                TextBox path = PluginAssembly.FindGadget<TextBox>("plugin_assembly_path", true);
                path.Text = Metadata.Path;
                path.DisableInput = true;
                PluginAssembly.FindGadget<Label>("plugin_assembly_version", true).Caption = $"";
           
            }

            /// <summary>
            /// Paints the two ancestry columns, one with the bundle colour and one with the plugin
            /// colour, so nested rows carry their parents' stripes.
            /// </summary>
            internal void ColourUpdated(Colour bundleColour, Colour pluginColour)
            {
                StackPanel column = PluginAssembly.FindGadget<StackPanel>("bundle_colour_column", true);
                column.ContentColour = bundleColour;
                column = PluginAssembly.FindGadget<StackPanel>("plugin_colour_column", true);
                column.ContentColour = pluginColour;
            }
        }

        #endregion AssemblyEntry

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor body adds bundle
        /// rows to it.
        /// </summary>
        private Grid m_outerGrid = new(1, 0, "grid_container");
        private const int BUNDLE_HEIGHT = 28;
        /// <summary>
        /// Pixel heights used by BundleEntry.UpdateHeight and PluginEntry.OpenBody and for assembly
        /// row layout, so all three must agree for rows to fit.
        /// </summary>
        private const int PLUGIN_HEIGHT = 28;
        private const int ASSEMBLY_HEIGHT = 28;
    }
}
