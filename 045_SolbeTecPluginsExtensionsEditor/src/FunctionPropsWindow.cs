/*
 * Hosts a tab control of function editors for one extension file, one FunctionPropsPanel per tab,
 * with the panel stored in the tab's Tag. OpenFunctionTab brings an existing tab for a function
 * forward, or creates a panel, hands it the file and places its root gadget in a new tab. When the
 * file's function list changes, tabs whose functions are gone are closed, and removing the last
 * tab closes the window. Other members find panels through the tab Tags to list functions, save
 * the layout and route key actions.
 */
using System.Collections.Generic;
using System.Reflection.PortableExecutable;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class FunctionPropsWindow : BasePropsWindow
    {
        protected GMExtensionFile m_fileController;
        TabControl m_tabControl;

        /// <summary>
        /// Collects the function of each tab whose Tag is a panel, in tab order.
        /// </summary>
        public List<GMExtensionFunction> GetOpenFunctions()
        {
            List<GMExtensionFunction> list = new List<GMExtensionFunction>();

            for (int i = 0; i < m_tabControl.TabCount; i++)
            {
                FunctionPropsPanel panel = m_tabControl.GetTab( i ).Tag as FunctionPropsPanel;
                if (panel != null)
                {
                    list.Add( panel.m_controller );
                }
            }

            return list;
        }

        public FunctionPropsWindow(ExtensionEditorModule _module, Resources.GMExtensionFile _fileController)
            : base( _module )
        {
            m_fileController = _fileController;

            List<IGadget> gadgets = m_module.m_windowManager.CreateLayout( "ExtensionFunctionsWindow" );

            m_window = gadgets[ 0 ] as Window;
            m_tabControl = m_window.FindGadget<TabControl>( "functions_tab_control" );
            // Clears any tabs that came with the layout, so only panels added by OpenFunctionTab
            // remain.
            m_tabControl.CloseAllTabs();
            // The file name is the argument of the localised title; OnExtensionFileChanged updates
            // it when filename changes.
            m_window.WindowTitleBar.LocalisationArguments = new string[] { _fileController.filename };

            m_tabControl.OnTabRemove.DoEveryTime( (TabControl _control, TabItem _tabItem) =>
            {
                // When a tab is removed and the count is 1 or less, the window is closed with
                // reason Code.
                if (_control.TabCount <= 1)
                {
                    m_window.Close( eWindowCloseReason.Code );
                }
            } );

            m_fileController.StartWatchingForChange( OnExtensionFileChanged );
            // Stops watching the file when the window is destroyed, pairing with the watch above.
            m_window.OnDestroyed.DoEveryTime( (GUIBase _g) =>
            {
                m_fileController.StopWatchingForChange( OnExtensionFileChanged );
            } );
        }

        void OnExtensionFileChanged(object _sender, string _propertyName)
        {
            switch (_propertyName)
            {
            case nameof(GMExtensionFile.filename):
                m_window.WindowTitleBar.LocalisationArguments = new string[] { m_fileController.filename };
                break;
            // Tabs to close are gathered first and closed after the scan, so closing does not
            // shift the indices the loop is walking.
            case nameof(GMExtensionFile.functions):

                ResourceList<GMExtensionFunction> funcs = m_fileController.functions;
                List<TabItem> tabsToClose = new List<TabItem>();

                for (int i = 0; i < m_tabControl.TabCount; ++i)
                {
                    TabItem tab = m_tabControl.GetTab( i );
                    FunctionPropsPanel panel = tab.Tag as FunctionPropsPanel;
                    if (panel != null)
                    {
                        GMExtensionFunction funcId = panel.m_controller;
                        // Matches by reference, so a tab is closed only when its exact function
                        // object is no longer in the list.
                        if (funcs.Find( (GMExtensionFunction _f) => { return _f == funcId; } ) == null)
                        {
                            tabsToClose.Add( tab );
                        }
                    }
                }

                foreach (TabItem tabItem in tabsToClose)
                {
                    m_tabControl.CloseTab( tabItem );
                }

                break;
            }
        }

        /// <summary>
        /// An open tab for the same function object is brought forward instead of a second one
        /// being opened.
        /// </summary>
        public void OpenFunctionTab(Resources.GMExtensionFunction _func)
        {
            foreach (TabItem tab in m_tabControl.TabItems)
            {
                if (tab.Tag is FunctionPropsPanel panel)
                {
                    if (panel.m_controller == _func)
                    {
                        panel.UpdateLayout();
                        tab.ActivateTab();
                        return;
                    }
                }
            }

            TabItem tabItem = m_tabControl.AddTab();
            FunctionPropsPanel functionPropsPanel = new FunctionPropsPanel( m_module, _func, tabItem );

            // The panel constructor does not take the file, so it is set here; the panel's
            // mixed-type check reads it.
            functionPropsPanel.m_fileController = m_fileController;

            functionPropsPanel.UpdateLayout();

            tabItem.TabPanel.AddChildGadget( functionPropsPanel.RootGadget, -1 );

            // Every other member finds a tab's panel through this Tag.
            tabItem.Tag = functionPropsPanel;
            tabItem.AllowEditTitle = false;
            tabItem.ActivateTab();
        }

        /// <summary>
        /// Writes one "OpenFunction" element per function tab, holding the function's name in the
        /// attribute.
        /// </summary>
        internal void ProjectLayoutSave(System.Xml.XmlDocument _xmlDoc, System.Xml.XmlElement _node)
        {
            foreach (TabItem tab in m_tabControl.TabItems)
            {
                if (tab.Tag is FunctionPropsPanel panel)
                {
                    System.Xml.XmlElement layoutElement = _xmlDoc.CreateElement( "OpenFunction" );
                    layoutElement.SetAttribute( "controllerGuid", panel.m_controller.name );
                    _node.AppendChild( layoutElement );
                }
            }
        }
        /// <summary>
        /// Returns null when no tab is active or its Tag is not a panel.
        /// </summary>
        private FunctionPropsPanel GetActivePanel()
        {
            TabItem tabItem = m_tabControl.ActiveTab;
            if (tabItem != null)
            {
                return tabItem.Tag as FunctionPropsPanel;
            }
            return null;
        }
        /// <summary>
        /// The key counts as handled only if an active panel handled it.
        /// </summary>
        internal override bool DeleteKeyPressed()
        {
            FunctionPropsPanel panel = GetActivePanel();
            return (panel != null && panel.DeleteKeyPressed());
        }
        internal void SelectFunctionName()
        {
            FunctionPropsPanel panel = GetActivePanel();
            panel?.SelectFunctionName();
        }
    }
}
