using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// A gadget that displays and manages a stack (list) of <see cref="GMExtensionOption"/>s of a <see cref="GMExtension"/>
    /// </summary>
    public class ExtensionConfigStack : StackPanel
    {
        private IWindowInterface m_interface;

        /// <summary>
        /// Static flag read by every instance: while set, ExtensionChanged ignores all
        /// option-change events from any extension.
        /// </summary>
        internal static bool IgnoreNextEventFromThisObject;
        /// <summary>
        /// Shared across all instances, so setting it would suppress change events for every stack,
        /// not just one.
        /// </summary>
        private static bool ms_ignoreEvent = false;
        private bool m_ignoreMovedEvent;
        private GMExtension m_extension;
        private bool mCompactStyle;

        /// <summary>
        /// Sets up the stack to display and manage the
        /// <see cref="GMExtensionOption"/>s of the supplied <see cref="GMExtension"/>
        /// </summary>
        /// <param name="_interface">The current window interface</param>
        /// <param name="_obj">The extension containing the options to display and edit</param>
        /// <param name="_compactStyle">Whether to use the compact or full layout</param>
        public void SetupStack(IWindowInterface _interface, GMExtension _obj, bool _compactStyle = false)
        {
            m_interface = _interface;
            m_extension = _obj;
            mCompactStyle = _compactStyle;

            // Static stacking is set before PostSetup so the first Update lays children out under
            // that mode.
            StackFlags = eStackFlags.Static;

            PostSetup();
        }

        /// <summary>
        /// Allows the config manager to change what extension this stack is
        /// configuring. Also sets up automatic updating of configs when the
        /// extension changes
        /// </summary>
        /// <param name="ext">The new extension config to display</param>
        public void ChangeExtension(GMExtension ext)
        {
            // Before SetupStack has run there is no interface to build items with, so the call is
            // ignored.
            if (m_interface == null)
                return;

            // A null or unchanged extension is ignored so the current watcher is never dropped or
            // added twice.
            if (ext != null && ext != m_extension)
            {
                // The old extension is unwatched before the switch; otherwise its changes would
                // keep rebuilding this stack.
                m_extension?.StopWatchingForChange(ExtensionChanged);
                
                m_extension = ext;
                PostSetup();
            }
            
        }


        /// <summary>
        /// Update and setup watching the extension
        /// </summary>
        private void PostSetup()
        {
            Update();
            
            // Watching starts only after the first Update, so the initial build is not triggered a
            // second time.
            m_extension?.StartWatchingForChange(ExtensionChanged);
        }

        /// <summary>
        /// Called when a property on the extension changes.
        /// Handles updating the options
        /// </summary>
        /// <param name="_sender">The extension object</param>
        /// <param name="_propertyname">The name of the property that changed</param>
        private void ExtensionChanged(object _sender, string _propertyname)
        {
            if (ms_ignoreEvent) return;

            if (IgnoreNextEventFromThisObject) return;

            // Only changes to the options collection rebuild the stack; per-option edits are
            // handled by each OptionConfigItem.
            if (_propertyname == "options")
                Update();
        }

        /// <summary>
        /// Updates the tables of options and visually updates them on screen
        /// </summary>
        private void Update()
        {
            // Set for the whole rebuild; it is cleared at the end, so an exception in between
            // leaves it set.
            m_ignoreMovedEvent = true;

            // Update assumes the extension is set; a null m_extension throws here, while a null
            // options list just yields an empty stack.
            ResourceList<GMExtensionOption> optList = m_extension.options;

            List<GUIBase> items = new List<GUIBase>();

            // Snapshot of the existing items taken before anything is added or destroyed, so
            // lookups below see the previous state.
            List<OptionConfigItem> allCurrentOptions = GetAllGadgets().OfType<OptionConfigItem>().ToList();
            
            if (optList != null)
            {
                foreach (GMExtensionOption opt in optList)
                {
                    int idx = allCurrentOptions.FindIndex(_r => _r.Option == opt);
                    if (idx != -1)
                    {
                        // already there, need to reorder, see if it was previously appended...
                        OptionConfigItem item = allCurrentOptions.FirstOrDefault(_r => _r.Option == opt);
                        // Reused items go back near their old slot, or are appended if that slot
                        // lies past the list built so far; the final sort fixes the order either
                        // way.
                        if (idx > items.Count)
                            items.Add(item);
                        else
                            items.Insert(idx, item);
                    }
                    else
                    {
                        // CreateNew returns null when the layout fails; that null is still added
                        // and would fail in the sort and AddChildGadget.
                        OptionConfigItem newOption = OptionConfigItem.CreateNew("ExtensionEditor_OptionConfigItem", m_interface, m_extension, opt, mCompactStyle);
                    
                        items.Add(newOption);
                    }
                }
            }

            // go through and destroy any that aren't in the list of options
            IEnumerable<GMExtensionOption> deadOptions = allCurrentOptions.Select(_item => _item.Option);
            
            // With no options list nothing is filtered, so every existing item counts as dead and
            // is destroyed.
            if (optList != null)
                deadOptions = deadOptions.Where(_p => !optList.Contains(_p));

            // ToList materialises the query before any Destroy runs, so the lazy Where is not
            // re-evaluated during removal.
            foreach (GMExtensionOption opt in deadOptions.ToList())
            {
                OptionConfigItem item = allCurrentOptions.FirstOrDefault(_item => _item.Option == opt);
                item?.Destroy();
            }

            // as a final step, sort the items to match their order in the actual options list
            items.Sort(SortConfigItems);

            for (int i = 0; i < items.Count; i++)
            {
                // The index is passed so children are placed in options-list order, which also
                // moves reused items.
                AddChildGadget(items[i], i);
            }
            
            RequireRender = true;

            m_ignoreMovedEvent = false;
        }

        private int SortConfigItems(GUIBase a, GUIBase b)
        {
            GMExtensionOption optA = GetStackItem(a);
            GMExtensionOption optB = GetStackItem(b);

            ResourceList<GMExtensionOption> opts = m_extension.options;

            // An option missing from the list, or a null list, gets -1 and sorts first.
            int idxA = opts?.IndexOf(optA) ?? -1;
            int idxB = opts?.IndexOf(optB) ?? -1;

            // Subtraction is safe here: both indices are list positions or -1, so it cannot
            // overflow.
            return idxA - idxB;
        }

        private static GMExtensionOption GetStackItem(GUIBase item)
        {
            OptionConfigItem sItem = item as OptionConfigItem;
            
            // Every stack item is expected to be an OptionConfigItem; any other gadget makes this
            // throw.
            return sItem.Option;
        }


        /// <inheritdoc/>
        public override void Destroy()
        {
            // Unwatching before base.Destroy stops the extension from calling back into a
            // destroyed gadget.
            m_extension?.StopWatchingForChange(ExtensionChanged);
            
            base.Destroy();
        }

        /// <summary>
        /// A single config item gadget that displays some appropriate GUI for editing the options, as well as a
        /// label for what the option is
        /// </summary>
        private class OptionConfigItem : Grid
        {
            /// <summary>
            /// The window interface for this extension
            /// </summary>
            public IWindowInterface WinInterface { get; set; }
            /// <summary>
            /// The extension that the GMExtensionOption being edited belongs to
            /// </summary>
            public GMExtension Extension { get; set; }
            /// <summary>
            /// The configuration option being edited by this gadget
            /// </summary>
            public GMExtensionOption Option
            {
                get => m_option;
                private set
                {
                    // Same option: the handler is not re-subscribed, so it is never attached
                    // twice.
                    if (m_option == value)
                        return;

                    m_option?.StopWatchingForChange(OptionChanged);
                    
                    m_option = value;

                    m_option?.StartWatchingForChange(OptionChanged);
                }
            }

            private GUIBase m_contentPanel;
            
            private Button m_buttonReset;
            private Label m_displayLabel;

            /// <summary>
            /// -1 is never a valid option type, so the first UpdateInputGadget always creates an
            /// input gadget.
            /// </summary>
            private eExtensionOptionType m_currentVarType = (eExtensionOptionType) (-1);
            private GUIBase m_inputgadget;

            private IOptionInputHelper m_inputHelper;
            private GMExtensionOption m_option;
            private GUIMeasurement cachedConfigItemHeight;

            /// <summary>
            /// Sets up the configuration if an extension contains options
            /// </summary>
            public OptionConfigItem()
            {
                HandleMouseEvents = false;

                // Gadget lookups wait until the layout exists; the child fields stay null until
                // then.
                OnLayoutCreated.DoOnce(Callback_LayoutCreated);

                // The subscription lasts until Destroy, which removes it; an item that is never
                // destroyed keeps receiving config changes.
                ProjectInfo.Current.OnActiveConfigChanged += ActiveConfigChanged;
            }

            private void ActiveConfigChanged(string _config)
            {
                // Binding to null and then back forces the input to re-read the value for the
                // newly active build configuration.
                m_inputgadget.BindModelObject(null);
                m_inputgadget.BindModelObject(Option);
            }

            /// <summary>
            /// Finds the necessary gadgets and sets them up to sync with the project info. Called when the layout of the windows is created.
            /// </summary>
            private void Callback_LayoutCreated()
            {
                m_contentPanel = FindGadget("content_panel");
                
                m_displayLabel = FindGadget<Label>("display_label");

                m_buttonReset = FindGadget<Button>("btn_reset");
                if (m_buttonReset != null)
                {
                    m_buttonReset.OnButtonClick.DoEveryTime(ResetConfigValue);
                }

                // The designed height is saved so UpdateVisibility can restore it after hiding.
                cachedConfigItemHeight = Height;
            }

            private void ResetConfigValue()
            {
                if (m_option.ExternalConfigValues == null)
                    return;

                // The value for the active configuration is dropped; if none was stored, nothing
                // is rebound, notified or saved.
                if (!m_option.ExternalConfigValues.Remove(ProjectInfo.Current.config))
                    return;

                // Rebinding makes the gadget show the fallback value now that the
                // per-configuration entry is gone.
                UnbindModelObject();
                BindModelObject(Option);
                
                // The change is raised before saving so listeners see the reset value first.
                Option.Throw_Change("value");
                
                Extension.SaveExternalConfig();
            }

            private void UpdateVisibility()
            {
                RequestDisabled = Option.hidden;

                // Hidden options collapse to zero height as well as being disabled, so they take
                // no space in the stack.
                Height = Option.hidden ? SolbeTec.GUI.GUIMeasurement.DpiPixels(0) : cachedConfigItemHeight;
            }
            
            private void OptionChanged(object _sender, string _propertyname)
            {
                switch (_propertyname)
                {
                    case "optType":
                    case "GMExtensionOption.optType":
                        // A type change rebuilds the label first, then replaces the input gadget
                        // to suit the new type.
                        Update();
                        UpdateInputGadget();
                        break;
                    case "name":
                    case "GMExtensionOption.name":
                    case "displayName":
                    case "GMExtensionOption.displayName":
                    case "defaultValue":
                    case "GMExtensionOption.defaultValue":
                        Update();
                        break;
                    case "description":
                    case "GMExtensionOption.description":
                        m_displayLabel.ToolTipCaption = Option.description;
                        break;
                    case "hidden":
                    case "GMExtensionOption.hidden":
                        UpdateVisibility();
                        break;
                }
            }

            /// <inheritdoc/>
            public override void Destroy()
            {
                m_option?.StopWatchingForChange(OptionChanged);

                if (ProjectInfo.Current != null)
                {
                    ProjectInfo.Current.OnActiveConfigChanged -= ActiveConfigChanged;
                }
                
                base.Destroy();
            }

            /// <summary>
            /// A different way to create a new <see cref="OptionConfigItem"/>. This uses the GUI designer xml file and brings them into the smaller platform
            /// specific xml configurations
            /// </summary>
            internal static OptionConfigItem CreateNew(string _layout, IWindowInterface _interface, GMExtension _extension, GMExtensionOption _option, bool _compactStyle = false)
            {
                var layout = _interface.CreateLayout(_layout);
                // The layout must produce exactly one root gadget; anything else returns null to
                // the caller.
                if (layout == null || layout.Count != 1)
                {
                    NorraVio.BreakDebugger(null);
                    Log.WriteLine(eLog.Error, "Failed to create layout ExtensionEditor_OptionStackItem");
                    return null;
                }

                OptionConfigItem item = layout[0] as OptionConfigItem;
                
                if (item == null)
                {
                    NorraVio.BreakDebugger(null);
                    Log.WriteLine(eLog.Error, "No OptionStackItem in layout ExtensionEditor_OptionStackItem");
                    return null;
                }

                item.WinInterface = _interface;
                item.Extension = _extension;
                // Option is set before any Update call, since the updates below read it.
                item.Option = _option;

                if (_compactStyle)
                {
                    item.SetCompactStyle();
                }

                // Caption, visibility and input run in this order once the layout callback has
                // found the child gadgets.
                item.Update();
                item.UpdateVisibility();
                item.UpdateInputGadget();
                
                return item;
            }

            private void SetCompactStyle()
            {
                MarginLeft = SolbeTec.GUI.GUIMeasurement.ZeroDpiPixels;

                if (Option != null && Option.optType == eExtensionOptionType.Split)
                {
                    // A compact Split option's first column is given a 100 DPI-clamped layout
                    // before it is rescaled below.
                    GridColumnLayout[0] = new GridLayout(100f, eGridLayoutMode.ClampToDPI);
                }

                float scale = DPIPixelToScreenConversion;

                var row = GridColumnLayout[0];

                // The value and mode are kept, and DPI-scaled limits of 90 and 200 are added, e.g.
                // 180 and 400 at a scale of 2.
                GridColumnLayout[0] = new GridLayout(row.value, row.mode, [90f * scale, 200f * scale]);
            }

            private void Update()
            {
                // A Split option shows its default value as a grey caption and cannot be reset.
                if (Option.optType == eExtensionOptionType.Split)
                {
                    m_displayLabel.Caption = Option.defaultValue;
                    m_displayLabel.ContentColour = new Colour("#FF888888");
                    m_buttonReset.RequestDisabled = true;
                }
                else
                {
                    // An empty or null display name falls back to the internal name.
                    m_displayLabel.Caption = String.IsNullOrEmpty(Option.displayName) ? Option.name : Option.displayName;
                    m_displayLabel.ContentColour = new Colour("#FFFFFFFF");
                    m_buttonReset.RequestDisabled = false;
                }

                DirtyLayout();
            }

            private void UpdateInputGadget()
            {
                // change the input gadget if the layout type changed
                if (m_currentVarType != Option.optType)
                {
                    if (m_inputgadget != null)
                    {
                        // The old gadget is detached before it is destroyed, so the content panel
                        // holds no dead child.
                        m_inputgadget.RemoveFromParent();
                        
                        m_inputgadget.Destroy();
                    }

                    m_currentVarType = Option.optType;
                    m_inputgadget = ExtensionOptionInputHelper.CreateInputByType(WinInterface, m_currentVarType, out m_inputHelper);

                    m_contentPanel.AddChildGadget(m_inputgadget);
                }

                // Setup and binding run on every call, even when the type is unchanged, so the
                // input follows the current option.
                m_inputHelper.Setup(WinInterface, m_inputgadget, Option, false);
                m_inputgadget.BindModelObject(Option);

                if (m_option == null)
                {
                    m_inputHelper.Revoke();
                }
                else
                {
                    m_inputHelper.Override();
                }
            }
        }
    }
}
