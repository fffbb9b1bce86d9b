/*
 * Opens a single debug-info window for the IDE and refreshes it every process tick. Each tick
 * marks a render panel for redraw and stores a frame-rate sample. The panel's render callback then
 * builds one text block and draws it: image and texture manager info, GUIStyle liveness counts,
 * FPS, sleep stats, mouse position per desktop, and details of the focused gadget and window.
 * Focus changes move a translucent green bounds overlay from the previously tracked gadget to the
 * newly focused one. The window is held in a static field, so a repeat Initialise only refocuses
 * it, and destroying it unhooks the handlers and deactivates the module. EntryPoint exposes an
 * "open_debug_info" command that creates the module, plus a developer-only global hotkey that runs
 * that command.
 */
using Core;
using Core.CoreOS;
using Core.CoreOS.FileAPI;
using CorePlugins;
using Log = SolbeTec.Core.Utils.Log;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.DebugInfo.Hotkeys;
using SolbeTec.Resources;
using SolbeTec.TextEditor;

namespace SolbeTec.Plugins.DebugInfo
{
    [Module("Debug Info", "Shows some simple IDE debug information")]
    public class DebugInfoModule : IProvideIDE, System.IDisposable, IShortcutContext
    {
        /// <summary>
        /// Static, so it is shared by every module instance and at most one debug window exists at
        /// a time; the window's OnDestroyed handler sets it back to null.
        /// </summary>
        private static Window m_window;
        private ModulePackage m_ide;
        private FontTTF m_debugFont;
        private GUIBase m_renderPanel;
        /// <summary>
        /// Set by the "check_count" checkbox; while true, the render appends gadget counts for the
        /// active gadget and window.
        /// </summary>
        private bool m_trackGadgetCount;
        /// <summary>
        /// The gadget that carries the bounds overlay when it is enabled. It is left unchanged when
        /// focus lands on the select-parent button or the show-bounds checkbox.
        /// </summary>
        private GUIBase m_activeGadget;
        private CheckBox m_showBoundsCheckbox;
        private CheckBox m_showDimensionsCheckbox;
        private Button m_selectParentBtn;
        /// <summary>
        /// Both shortcut fields are cleared on each focus change, and the render adds a line for
        /// each only while it is non-null.
        /// </summary>
        private GUIBase m_shortcutGadget;
        private IProvideIDE m_shortcutModule;
        /// <summary>
        /// Kept so the OnProcess handler can be removed when the window is destroyed.
        /// </summary>
        private SystemWeakEventRegistration<ProcessEvent> m_registration_EnsureRender;

        public ModulePackage Package { get => m_ide; }

        /// <summary>
        /// Native entry point called by the "crash_button" handler through DebugInfo_Die.
        /// </summary>
        [DllImport("IDENativeLib")]
        public static extern void DieDieDie();

        /// <summary>
        /// Wired to "unstable_button", so this exception leaves the click handler uncaught.
        /// </summary>
        private static void TestUnstableError()
        {
            throw new System.Exception("** Test Unstable Error ** ");
        }

        /// <summary>
        /// Any managed exception from the native call is caught and logged, for example the
        /// DllNotFoundException .NET throws when the library cannot be loaded.
        /// </summary>
        private static void DebugInfo_Die()
        {
            Log.WriteLine(eLog.Default, "Crash Test....");
            try
            {
                DieDieDie();
            }
            catch (System.Exception _e)
            {
                Log.WriteLine(eLog.Default, "DebugInfo_Die(): {0}", _e.Message);
            }
        }

        /// <summary>
        /// Does not throw directly: it passes crashTick to Command.add under the name "ide_tick",
        /// so the exception happens only when that command runs.
        /// </summary>
        private static void DebugInfo_DieManaged()
        {
            Command.add(crashTick, "ide_tick", "run the crash tick", "run the crash tick");
        }

        private static void crashTick()
        {
            throw new System.Exception("** DebugInfo test managed crash ***");
        }

        public void Initialise(ModulePackage _ide)
        {
            // A second activation while the window exists just brings it to front and deactivates
            // this new instance. It returns before m_ide is set, so that instance holds no state.
            if (m_window != null)
            {
                // bring to front
                _ide.WindowManager.SetFocus(m_window, true, false);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            m_ide = _ide;

            // Only the first created layout element is used; if it is not a Window, the module
            // deactivates itself.
            m_window = m_ide.WindowManager.CreateLayout("DebugInfo")[0] as Window;
            if (m_window == null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }
            m_ide.WindowManager.AddWindow(m_window);

            // Each optional gadget is looked up by name and null-checked, so a layout without it
            // simply skips that wiring.
            CheckBox countCheck = m_window.FindGadget<CheckBox>("check_count", true);
            if (countCheck != null)
            {
                // Forces a window redraw so the gadget-count lines appear or vanish at once.
                countCheck.OnUpdated.DoEveryTime((bool _checked) =>
                {
                    m_trackGadgetCount = _checked;
                    m_window.RequireRender = true;
                });
            }

            Button crashTest = m_window.FindGadget<Button>("crash_button", true);
            if (crashTest != null)
            {
                crashTest.OnButtonClick.DoEveryTime(DebugInfo_Die);
            }

            Button crashTest2 = m_window.FindGadget<Button>("crash_button2", true);
            if (crashTest2 != null)
            {
                crashTest2.OnButtonClick.DoEveryTime(DebugInfo_DieManaged);
            }

            Button unstableTest = m_window.FindGadget<Button>("unstable_button", true);
            if (unstableTest != null)
            {
                unstableTest.OnButtonClick.DoEveryTime(TestUnstableError);
            }

            ComboBox skinSelect = m_window.FindGadget<ComboBox>("skin_select", true);
            Button skinSelectBtn = m_window.FindGadget<Button>("skin_button", true);

            if (skinSelect != null)
            {
                UpdateSkinList(skinSelect);

                if (skinSelectBtn != null)
                {
                    // If the selected skin differs from the saved Skin preference, the handler
                    // sets IDE.IsDevSkinReload and writes the new name. Otherwise it reloads the
                    // current skin directly through the expanded ${current_skin} macro.
                    skinSelectBtn.OnButtonClick.DoEveryTime(
                        () =>
                        {
                            if (skinSelect.SelectionListBox.SelectedCaption() != PreferencesManager.Get<string>("machine.General Settings.Skin", false))
                            {
                                IDE.IsDevSkinReload = true;
                                PreferencesManager.Set("machine.General Settings.Skin", skinSelect.SelectionListBox.SelectedCaption());
                            }
                            else
                            {
                                IDE.ReloadSkin(MacroExpansion.Expand("${current_skin}"));
                            }                            
                        });
                }
            }

            // The window is laid out and docked in the right dock only when a project is open.
            if (ProjectInfo.Current != null)
            {
                m_window.UpdateLayout();
                m_ide.WindowManager.GetDock(eDockContainerType.RightDockContainer).DockGadget(m_window);
            }

            m_renderPanel = m_window.FindGadget("rpanel");
            // The panel's client render is where the debug text gets drawn.
            m_renderPanel.OnClientRender.DoEveryTime(DebugInfo_Render);

            // focus change and process ticks trigger a render
            WindowManager.OnFocusChange.DoEveryTime(OnFocusGadgetChanged);
            m_registration_EnsureRender = WindowManager.OnProcess.DoEveryTime(EnsureRender);

            // Clearing the static lets the next Initialise build a fresh window. The overlay is
            // removed from the tracked gadget before the reference is dropped, so no
            // RenderGadgetBounds hook is left behind. The focus and process handlers are then
            // unhooked.
            m_window.OnDestroyed.DoEveryTime((GUIBase s) =>
            {
                m_window = null;
                UpdateFocusGadgetDebugBounds(m_activeGadget, false);
                m_activeGadget = null;
                m_registration_EnsureRender?.Remove();
                WindowManager.OnFocusChange.Remove(OnFocusGadgetChanged);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            });

            // The debug text uses the IDE's default font settings.
            m_debugFont = FontManager.GetFont(IDE.DefaultFont, IDE.DefaultFontSize, IDE.DefaultFontStyle, IDE.DefaultFontStyleAA, IDE.DefaultFontStyleName, true);

            m_showBoundsCheckbox = m_window.FindGadget<CheckBox>("show_bounds_checkbox", true);
            if (m_showBoundsCheckbox != null)
            {
                // Toggles the overlay only on the currently tracked gadget.
                m_showBoundsCheckbox.OnUpdated.DoEveryTime(_checked =>
                {
                    UpdateFocusGadgetDebugBounds(m_activeGadget, _checked);
                });
            }

            m_selectParentBtn = m_window.FindGadget<Button>("select_parent_btn", true);
            if (m_selectParentBtn != null)
            {
                m_selectParentBtn.OnButtonClick.DoEveryTime(OnSelectParentClicked);
            }
            // No handler is attached; the render reads its Checked state each frame.
            m_showDimensionsCheckbox = m_window.FindGadget<CheckBox>("show_dimensions_checkbox", true);
        }

        /// <summary>
        /// Fills the skin combo box with built-in skins first, then user skins, and selects the
        /// saved one. Each wait() blocks until its callback has run, so the second listing can
        /// extend the array produced by the first.
        /// </summary>
        void UpdateSkinList(ComboBox skin_select_list)
        {
            // Fallback list; the first directory callback replaces it with the entries of
            // ${skin_path}.
            string[] skins = new string[] { "Dark" };

            FileSystem.GetDirectoryEntries("${skin_path}", "*", SearchOption.TopDirectoryOnly,
                (_res, _ud) =>
                {
                    skins = (_res) as string[];
                    for (int i = 0; i < skins.Length; i++)
                    {
                        // Only the last path component is kept as the skin name.
                        skins[i] = Path.GetFileName(skins[i]);
                    }
                }).wait();

            FileSystem.GetDirectoryEntries("${user_skin_path}", "*", SearchOption.TopDirectoryOnly,
                (_res, _ud) =>
                {
                    string[] ins = (_res) as string[];
                    int originalLength = skins.Length;
                    // The array is grown in place, e.g. two built-in skins plus one user skin
                    // resizes from 2 to 3 and puts the user skin at index 2.
                    Array.Resize(ref skins, originalLength + ins.Length);
                    for (int i = 0; i < ins.Length; i++)
                    {
                        skins[originalLength + i] = Path.GetFileName(ins[i]);
                    }
                }).wait();

            skin_select_list.SelectionListBox.AddList(skins, false);
            // Selects the list item whose caption matches the stored Skin preference.
            skin_select_list.SelectionListBox.SelectSingleListItem(PreferencesManager.Get<string>("machine.General Settings.Skin", false));
        }

        /// <summary>
        /// Clicking the select-parent button or the bounds checkbox would itself move focus.
        /// Ignoring those two keeps m_activeGadget on the gadget being inspected.
        /// </summary>
        void OnFocusGadgetChanged(GUIBase _activegadget, GUIBase _activewindow)
        {
            // select parent clicking focus change
            if (_activegadget == m_selectParentBtn
                || _activegadget == m_showBoundsCheckbox)
            {
                return;
            }

            // The overlay is removed from the old gadget before the new one gets it, following the
            // bounds checkbox state.
            UpdateFocusGadgetDebugBounds(m_activeGadget, false);
            m_activeGadget = _activegadget;
            UpdateFocusGadgetDebugBounds(m_activeGadget, m_showBoundsCheckbox.Checked);
            m_shortcutGadget = null;
            m_shortcutModule = null;
        }

        /// <summary>
        /// Adds or removes RenderGadgetBounds on the gadget's OnPostRender and requests a redraw,
        /// so the change shows immediately; a null gadget is ignored.
        /// </summary>
        void UpdateFocusGadgetDebugBounds(GUIBase _gadget, bool _enabled)
        {
            if (_gadget == null)
            {
                return;
            }

            if (_enabled)
            {
                _gadget.OnPostRender.DoEveryTime(RenderGadgetBounds);
            }
            else
            {
                _gadget.OnPostRender.Remove(RenderGadgetBounds);
            }
            _gadget.RequireRender = true;
        }

        /// <summary>
        /// Asks the window manager to focus the tracked gadget's parent; m_activeGadget itself is
        /// not changed here.
        /// </summary>
        void OnSelectParentClicked()
        {
            if (m_activeGadget != null && m_activeGadget.parent != null)
            {
                m_ide.WindowManager.SetFocus(m_activeGadget.parent);
            }
        }

        void RenderGadgetBounds(System.TimeSpan _deltatime, rect _contentArea)
        {
            // Fills the gadget's content area with green at 20% alpha after the gadget has
            // rendered.
            Scene.DrawQuad(_contentArea.x, _contentArea.y, _contentArea.w, _contentArea.h, new Colour(0, 1f, 0, 0.2f), null);
        }

        /// <summary>
        /// Rolling history of per-tick FPS samples, capped at 128 entries by EnsureRender.
        /// </summary>
        IList<double> m_fpsrange = new List<double>(128);

        /// <summary>
        /// Runs on every process tick. While the window is visible, it requests a panel redraw and
        /// records 1/delta, e.g. a 16 ms tick adds 62.5. Once a 129th sample is added, the oldest
        /// is dropped. Minimizing clears the history, so the sampled average starts over after
        /// restore.
        /// </summary>
        void EnsureRender(System.TimeSpan _delta)
        {
            if (!m_window.Minimized)
            {
                m_renderPanel.RequireRender = true;

                m_fpsrange.Add(1.0 / _delta.TotalSeconds);
                if (m_fpsrange.Count > 128)
                {
                    m_fpsrange.RemoveAt(0);
                }
            }
            else
            {
                m_fpsrange.Clear();
            }
        }

        void DebugInfo_Render(System.TimeSpan _delta, rect _content)
        {
            if (m_debugFont != null)
            {
                // Built in two steps, e.g. SleptCount 3, FPSLoopCount 255, a slept frame and a
                // 16.7 ms delta give "3 (000000FF) * 16.7". " (B)" is appended when running on
                // battery.
                string sleeps = "";

                if (IDE.Slept)
                    sleeps += " *";
                sleeps = IDE.SleptCount.ToString() + " (" + IDE.FPSLoopCount.ToString("X8") + ")" + sleeps + " " + IDE.DeltaTime.TotalMilliseconds.ToString();

                if (global::Core.CoreOS.System.Laptop.IsRunningOnBattery)
                    sleeps += " (B)";

                string debugtext = string.Empty;

                string path = ProjectInfo.Current?.pathToYYP;

                // Image manager info is only gathered when a project path exists, using that
                // path's directory.
                if (!String.IsNullOrEmpty(path))
                {
                    var dir = FileAPIPath.GetDirectoryName(path);
                    debugtext += ImageManager.GetDebugInfo(dir);
                }

                debugtext += "\n" + Graphics.TextureManager.GetDebugInfo();

                // Works from a copied array of the created styles' weak references. It counts all
                // entries, dead ones whose target was collected, live GUIBase gadgets, and gadgets
                // with no parent.
                WeakReference<GUIStyle>[] objects = GUIStyle.CreatedStyles.Values.ToArray();
                int basicObjects=0;
                int gadgetObjects = 0;
                int deadObjects = 0;
                int orphanObjects = 0;

                foreach(var o in objects)
                {
                    ++basicObjects;
                    if (!o.TryGetTarget(out var _val))
                    {
                        ++deadObjects;
                        continue;
                    }

                    var gadget = _val as GUIBase;
                    if (gadget != null)
                    {
                        ++gadgetObjects;

                        if (gadget.parent == null)
                        {
                            ++orphanObjects;
                        }
                    }
                }
                debugtext += $"\nGuiStyles: {basicObjects} Gadgets:{gadgetObjects} orphans:{orphanObjects} dead:{deadObjects}";

                // Instantaneous FPS comes from this render's delta; the sampled figure averages
                // the tick history. Enumerable.Average throws on an empty sequence, so 0.0 is used
                // when there are no samples.
                debugtext += "\nFPS: " + (1.0 / _delta.TotalSeconds).ToString("F4");
                debugtext += "\nSampled FPS: " + (m_fpsrange.Count > 0 ? m_fpsrange.Average() : 0.0).ToString("F4");

                debugtext += "\nSleeps: " + sleeps;

                // Adds one line per desktop in depth order, with the screen mouse converted into
                // that desktop's client coordinates.
                foreach (var depth in DesktopManager.DesktopDepthOrder)
                {
                    fpoint m = DesktopManager.ScreenMouse;
                    ipoint m_local = DesktopManager.PointToClient(depth, m);
                    debugtext += "\nMouse: " + m_local.x + ", " + m_local.y + " on desktop " + depth;
                }

                // Reads the window manager's live active gadget rather than m_activeGadget, so
                // this text also follows focus onto the debug window's own controls.
                GUIBase activeGadget = m_ide.WindowManager.ActiveGadget;
                Window activeWindow = m_ide.WindowManager.ActiveWindow as Window;

                if (activeGadget != null)
                {
                    rect content = activeGadget.RelativeContentRect;
                    debugtext += "\nGadget: " + activeGadget.Type + " : " + activeGadget.GetType().Name;
                    debugtext += "\n   Style: " + activeGadget.StyleName;
                    debugtext += "\n   Content: " + content;
                    debugtext += "\n   Name: " + activeGadget.LayoutID?.Name;
                    debugtext += "\n   ID: " + activeGadget.LayoutID?.ID;

                    // The detailed geometry lines appear only when the dimensions checkbox exists
                    // and is checked.
                    if (m_showDimensionsCheckbox != null && m_showDimensionsCheckbox.Checked)
                    {
                        debugtext += "\n   Width: " + activeGadget.Width;
                        debugtext += "\n   Height: " + activeGadget.Height;
                        debugtext += "\n   Left: " + activeGadget.Left;
                        debugtext += "  Right: " + activeGadget.Right;
                        debugtext += "\n   Top: " + activeGadget.Top;
                        debugtext += "  Bottom: " + activeGadget.Bottom;
                        debugtext += $"  Margins: L:{activeGadget.MarginLeft} R:{activeGadget.MarginRight} T:{activeGadget.MarginTop} B:{activeGadget.MarginBottom}";
                        debugtext += "\n   MinWidth: " + activeGadget.MinWidth;
                        debugtext += "\n   MinHeight: " + activeGadget.MinHeight;
                        debugtext += "\n   MaxWidth: " + activeGadget.MaxWidth + " MaxHeight: " + activeGadget.MaxHeight;
                        debugtext += "\n   RelativeClipRect: " + activeGadget.RelativeClipRect;
                        debugtext += "\n   AbsoluteContentRect: " + activeGadget.AbsoluteContentRect;
                        debugtext += "\n   AbsoluteClipRect: " + activeGadget.AbsoluteClipRect;
                    }

                    if (m_trackGadgetCount)
                        debugtext += "\n   Gadget#: " + GUIBase.GetGadgetCount(activeGadget);
                }

                if (activeWindow != null)
                {
                    rect content = activeWindow.RelativeContentRect;
                    debugtext += "\nWindow: " + activeWindow.Title;
                    debugtext += "\n   Style: " + activeWindow.StyleName;
                    debugtext += "\n   Content: " + content;
                    debugtext += "\n   Name: " + activeWindow.LayoutID?.Name;
                    debugtext += "\n   ID: " + activeWindow.LayoutID?.ID;
                    debugtext += "\n   Left: " + activeWindow.Left;
                    debugtext += "  Right: " + activeWindow.Right;
                    debugtext += "\n   Top: " + activeWindow.Top;
                    debugtext += "  Bottom: " + activeWindow.Bottom;

                    if (m_trackGadgetCount)
                        debugtext += "\n   Gadget#: " + GUIBase.GetGadgetCount(activeWindow);
                }

                if (m_shortcutGadget != null)
                {
                    debugtext += "\nShortcut Gadget: " + m_shortcutGadget.Type + " : " + activeGadget.GetType().Name;
                }

                if (m_shortcutModule != null)
                {
                    debugtext += "\nShortcut Module: " + m_shortcutModule.ToString();
                }

                TextRenderer.DrawText(debugtext, _content.x, _content.y, m_debugFont.FontForCurrentDPI(), eFontAlign.Top, eFontAlign.Left);
            }
        }

        private bool disposed = false;

        /// <summary>
        /// Standard dispose pattern: Dispose(bool) only sets the disposed flag, and
        /// SuppressFinalize skips the finalizer after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        // Destructor
        ~DebugInfoModule()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Plugin entry point that registers the command used to open the debug window and binds a
    /// hotkey to it.
    /// </summary>
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "DebugInfo";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();

            // The "open_debug_info" command name here is the same string the hotkey below
            // executes.
            pluginCommands.Add(new PluginFunction("yy_open_debug_info", "open_debug_info", "Open the debug info", "create",
                typeof(DebugInfo.DebugInfoModule)));

            CreateHotkey(HotkeyNames.OpenDebugInfo, "open_debug_info");
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Registers the action as a global shortcut marked developer-only.
        /// </summary>
        internal static Shortcut CreateHotkey(string hotkeyName, System.Action action)
        {
            Shortcut shortcut = new GlobalShortcut(hotkeyName, action);
            shortcut.IsDeveloperOnly = true;
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        internal static Shortcut CreateHotkey(string hotkeyName, string function, params object[] args)
        {
            // The closure captures the command name and argument array, so every press runs
            // Command.execute with the same values.
            System.Action action = new System.Action(() =>
            {
                Command.execute(function, args);
            });

            return CreateHotkey(hotkeyName, action);
        }
    }
}

namespace SolbeTec.Plugins.DebugInfo.Hotkeys
{
    public static class HotkeyNames
    {
        /// <summary>
        /// The hotkey name EntryPoint passes to CreateHotkey for opening the debug window.
        /// </summary>
        public const string OpenDebugInfo = "Open Debug Info";
    }
}
