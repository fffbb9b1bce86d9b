/*
 * Builds and drives the property editor for one extension function inside a tab. The constructor
 * loads a layout, picks out its gadgets, fills them from the function object and wires gadget
 * events back to it. Edits to return type, arguments and variable-argument state go through
 * UndoManager.DoUndoableAction. The function's change notifications come back through
 * OnControllerChange to refresh the gadgets, and m_handlingControllerOnChange is raised meanwhile
 * so callbacks set off by that refresh do not record a new undo step. The change watch and the
 * delete callback are removed when the root gadget is destroyed.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using Gadgets = SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class FunctionPropsPanel
    {
        /// <summary>
        /// The function being edited; the owning window reads it to match tabs to functions.
        /// </summary>
        public GMExtensionFunction m_controller;
        /// <summary>
        /// Set by the owning window after construction, not by the constructor;
        /// CheckInvalidArguments reads its proxy file list.
        /// </summary>
        public GMExtensionFile m_fileController;
        private ExtensionEditorModule m_module;

        private TabItem m_parentTab;

        private Grid m_informationTable;
        private ComboBox m_propReturnType;
        private Button m_propAddArgument;
        private Button m_propRemoveArgument;
        private CheckBox m_propVarArgsCheckbox;
        private TableGadget m_argsTable;
        private TextBox m_functionNameTextbox;
        readonly private CheckBox m_propHiddenCheckbox;

        public GUIBase RootGadget;

        /// <summary>
        /// True only while OnControllerChange is updating gadgets. The return-type and
        /// variable-argument callbacks check it so that refreshing from the model does not push the
        /// value back as a new undoable action.
        /// </summary>
        private bool m_handlingControllerOnChange = false;

        public FunctionPropsPanel(ExtensionEditorModule _module, GMExtensionFunction _func, TabItem _tab)
        {
            m_module = _module;
            m_controller = _func;
            m_parentTab = _tab;

            // The first gadget of the created layout is taken as the window. Only its
            // "extFunctionGrid" subtree is kept as RootGadget, which the owner adds to the tab
            // panel.
            Window window = m_module.m_windowManager.CreateLayout( "ExtensionFunctionProperties" )[ 0 ] as Window;
            GUIBase panelRootGadget = window.FindGadget( "extFunctionGrid" );
            m_informationTable = panelRootGadget.FindGadget<Grid>( "extFunctionDefinition" );
            m_propReturnType = panelRootGadget.FindGadget<ComboBox>( "extEditorFunctionPropReturnType" );
            m_propAddArgument = panelRootGadget.FindGadget<Button>( "extEditorFunctionPropAddArgument" );
            m_propRemoveArgument = panelRootGadget.FindGadget<Button>( "extEditorFunctionPropRemoveArgument" );
            m_propVarArgsCheckbox = panelRootGadget.FindGadget<CheckBox>( "extEditorFunctionPropVarArgs" );
            m_argsTable = panelRootGadget.FindGadget<TableGadget>( "extEditorFunctionArgumentsTable" );
            m_functionNameTextbox = panelRootGadget.FindGadget<TextBox>( "extEditorFunctionPropName" );
            m_propHiddenCheckbox = panelRootGadget.FindGadget<CheckBox>( "extEditorFunctionPropHidden" );

            RootGadget = panelRootGadget;

            _tab.Label = m_controller.name;

            ListBox selectionListBox = m_propReturnType.SelectionListBox;
            if (selectionListBox != null)
            {
                // Tags carry the type codes that OnReturnTypeChange reads back: item 0 gets
                // STRING_TAG (1) and item 1 gets DOUBLE_TAG (2).
                selectionListBox.GetListItem( 0 ).Tag = STRING_TAG;
                selectionListBox.GetListItem( 1 ).Tag = DOUBLE_TAG;
            }

            // returnType is 1-based while list items are 0-based, so type 1 shows item 0 and type
            // 2 shows item 1.
            m_propReturnType.SetDisplayGadget( m_propReturnType.SelectionListBox.GetListItem( m_controller.returnType - 1 ) );

            m_argsTable.SetHeadings( new string[] { "ExtensionEditor_Key", "ExtensionEditor_Value" } );
            for (int i = 0; i < m_controller.args.Count; i++)
            {
                FunctionPropsAddArgument( i, m_controller.args[ i ] );
            }

            // Only Gml and Js kinds can toggle variable arguments; every other kind gets a
            // disabled checkbox.
            switch (( MainPropsWindow.ExtensionKind ) (m_controller.kind))
            {
            case MainPropsWindow.ExtensionKind.Gml:
            case MainPropsWindow.ExtensionKind.Js:
                // An argCount of -1 marks variable arguments.
                m_propVarArgsCheckbox.Checked = m_controller.argCount == -1;
                m_propVarArgsCheckbox.OnUpdated.DoEveryTime( ( bool _checked ) =>
                {
                    if (!m_handlingControllerOnChange)
                    {
                        UndoManager.DoUndoableAction( "Toggle variable arguments", m_controller, () =>
                        {
                            // Unchecking sets argCount back to the number of listed arguments,
                            // e.g. three args give argCount 3.
                            m_controller.argCount = _checked ? -1 : m_controller.args.Count;
                        }, m_module );
                    }
                } );
                break;
            default:
                m_propVarArgsCheckbox.RequestDisabled = true;
                break;
            }

            m_propHiddenCheckbox.Checked = m_controller.hidden;
            m_propHiddenCheckbox.OnUpdated.DoEveryTime((bool _checked) =>
            {
                m_controller.hidden = _checked;
            });

            m_propAddArgument.OnButtonClick.DoEveryTime( AddArgument );
            m_propRemoveArgument.OnButtonClick.DoEveryTime( RemoveSelectedArgument );
            m_propReturnType.OnSelectionChange.DoEveryTime( OnReturnTypeChange );

            // From here on, model changes reach OnControllerChange until the root gadget is
            // destroyed.
            m_controller.StartWatchingForChange( OnControllerChange );

            // Context menu

            m_argsTable.AddMouseDownCallback( 
                (float _x, float _y, eMouseButtons _buttons ) =>
                { 
                    if (_buttons == eMouseButtons.Right)
                    {
                        ShowContextMenu();
                    }
                } );

            // Unhooks the selection handler when the combo box is destroyed.
            m_propReturnType.OnDestroyed.DoEveryTime( (GUIBase _) =>
                {
                    m_propReturnType.OnSelectionChange.Remove( OnReturnTypeChange );
                } );

            // Closes this panel's tab when the function is deleted. It is kept in a local so the
            // same delegate can be unsubscribed below.
            DeleteEventCallback onDelete = ( object _obj ) =>
            {
                if (m_parentTab != null)
                {
                    m_parentTab.TabControlGadget.CloseTab( m_parentTab );
                }
            };
            m_controller.OnDeleted += onDelete;

            // Pairs with StartWatchingForChange and the OnDeleted subscription above, releasing
            // both when the gadgets are torn down.
            RootGadget.OnDestroyed.DoEveryTime( (GUIBase _g) =>
                {
                    m_controller.StopWatchingForChange( OnControllerChange );
                    m_controller.OnDeleted -= onDelete;
                }
            );

            // Setup databinding
            RootGadget.BindModelObject( m_controller );
        }

        public void UpdateLayout()
        {
        }

        /// <summary>
        /// Appends a string-typed argument (STRING_TAG) to the list read from the function, assigns
        /// the list back as an undoable action, then runs the mixed-type check.
        /// </summary>
        private void AddArgument()
        {
            ResourceList<int> newArgs = m_controller.args;
            newArgs.Add( STRING_TAG );
            UndoManager.DoUndoableAction( "Add argument", m_controller, ()=>
            {
                m_controller.args = newArgs;
            }, m_module );
            CheckInvalidArguments( newArgs );
        }

        /// <summary>
        /// Walks the rows from last to first so removing by index does not shift rows not yet
        /// visited. Row i is taken to match argument i, since the table is built in argument order.
        /// E.g. with rows 0..3 and rows 1 and 3 selected, index 3 is removed, then index 1.
        /// </summary>
        private void RemoveSelectedArgument()
        {
            List<Gadgets.TableRow> rows = m_argsTable.GetRows();
            List<Gadgets.TableRow> selectedRows = m_argsTable.GetSelectedRows();
            ResourceList<int> newArgs = m_controller.args;

            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (selectedRows.Contains( rows[ i ] ))
                {
                    newArgs.RemoveAt( i );
                }
            }

            // The label is plural when more than one row is selected.
            UndoManager.DoUndoableAction( selectedRows.Count > 1 ? "Remove arguments" : "Remove argument", m_controller, () =>
            {
                m_controller.args = newArgs;
            }, m_module );
        }

        private void OnReturnTypeChange(GUIBase _selection)
        {
            if (!m_handlingControllerOnChange)
            {
                // The selected item's Tag holds the type code set at construction, 1 or 2.
                int newReturnType = ( int ) ( ( Label ) _selection ).Tag;
                // Reselecting the same type records no undo step.
                if (newReturnType != m_controller.returnType)
                {
                    UndoManager.DoUndoableAction( "Toggle return type", m_controller, () =>
                    {
                        m_controller.returnType = newReturnType;
                    }, m_module );
                }
            }
        }

        /// <summary>
        /// Handles property-change notifications from the function, keeping the tab label, argument
        /// table, return-type box and variable-argument checkbox in step with the model. Any other
        /// property name only sets and clears the flag.
        /// </summary>
        void OnControllerChange( object _sender, string _propertyName )
        {
            m_handlingControllerOnChange = true;
            switch (_propertyName)
            {
                case nameof(GMExtensionFunction.name):
                    m_parentTab.Label = m_controller.name;
                    break;
                case nameof(GMExtensionFunction.args):
                    // Rebuilds the whole table so each row's index-based name and callback match
                    // the new list.
                    m_argsTable.ClearContents();

                    for (int i = 0; i < m_controller.args.Count; i++)
                    {
                        FunctionPropsAddArgument( i, m_controller.args[ i ] );
                    }

                    break;
                case nameof(GMExtensionFunction.returnType):
                    m_propReturnType.SetDisplayGadget( m_propReturnType.SelectionListBox.GetListItem( m_controller.returnType - 1 ) );
                    break;
                case nameof(GMExtensionFunction.argCount):
                    m_propVarArgsCheckbox.Checked = m_controller.argCount == -1;
                    break;
            }

            m_handlingControllerOnChange = false;
        }

        /// <summary>
        /// Adds one table row: a non-interactive "argumentN" label and a type combo box. A change
        /// in that box writes the chosen tag into slot _index of the args list as an undoable
        /// action, then runs the mixed-type check.
        /// </summary>
        private void FunctionPropsAddArgument(int _index, int _value )
        {
            Label label = new Label( "argument" + _index );
            label.HandleMouseEvents = false;

            ComboBox argType = CreateArgumentTypeComboBox( _value, (GUIBase _selection) =>
            {
                Label label = ( Label ) _selection;
                ResourceList<int> newArgs = m_controller.args;
                // _index is captured when the row is built; the table is rebuilt whenever args
                // changes, so the captured index stays in step with the list.
                newArgs[ _index ] = ( int ) ( label.Tag );
                UndoManager.DoUndoableAction( "Add argument", m_controller, () =>
                    {
                        m_controller.args = newArgs;
                    }, m_module );
                CheckInvalidArguments( newArgs );
            } );

            m_argsTable.AddRow( new GUIBase[] { label, argType }, null, true );
        }

        /// <summary>
        /// Warns when a function has more than four arguments of differing types. The check is
        /// skipped when kind is not 1 and the file has no proxy files. E.g. five args [1,1,2,1,1]
        /// warn, while four mixed args or five identical ones do not.
        /// </summary>
        private void CheckInvalidArguments( IReadOnlyList<int> _list )
        {
            if (1 != (m_controller.kind) && 0 >= m_fileController.ProxyFiles.Count)
            {
                return;
            }

            if (_list.Count > 4)
            {
                int firstArgType = _list[ 0 ];
                for (int i = 1; i < _list.Count; ++i)
                {
                    if (_list[ i ] != firstArgType)
                    {
                        // Deferred until after the next layout pass; the break after the first
                        // mismatch queues just one warning.
                        WindowManager.OnPostLayout.DoOnce( () => MessageDialog.ShowWarning(
                            "Extension_Error",
                            "ExtensionFunction_4DiffArgs",
                            new string[] { m_controller.name },
                            true ) );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses each selected row's index back out of its "argumentN" caption and sorts the
        /// indices in descending order so earlier removals do not shift later ones. It then assigns
        /// the list straight to the controller, without an undo step.
        /// </summary>
        private void FunctionPropsRemoveArgument(GMExtensionFunction _controller)
        {
            List<Gadgets.TableRow> selectedRows = m_argsTable.GetSelectedRows();
            if (selectedRows != null)
            {
                List<int> keys = new List<int>();
                foreach (Gadgets.TableRow row in selectedRows)
                {
                    Gadgets.Label funcCaptionLabel = row.GetGadget( 0 ) as Gadgets.Label;
                    if (funcCaptionLabel != null)
                    {
                        // Drops the eight characters of "argument", e.g. "argument12" yields 12.
                        string keyStr = funcCaptionLabel.Caption.Substring( 8 ); // "argument"
                        int keyInt = int.Parse( keyStr );
                        keys.Add( keyInt );
                    }
                }

                // Orders the indices from high to low, e.g. [1,3,2] becomes [3,2,1].
                keys.Sort( (int x, int y) => { return x < y ? 1 : -1; } );

                ResourceList<int> funcArgs = _controller.args;
                foreach (int num in keys)
                {
                    funcArgs.RemoveAt( num );
                }
                _controller.args = funcArgs;
            }
        }

        /// <summary>
        /// Type codes used both as list-item tags and as the stored argument and return types.
        /// </summary>
        private static int STRING_TAG = 1;
        private static int DOUBLE_TAG = 2;
        private ComboBox CreateArgumentTypeComboBox(long _argType, ComboBoxSelectionChange _onChange)
        {
            ComboBox argType = new ComboBox();

            Label argTypeString = new Label( "string" );
            Label argTypeDouble = new Label( "double" );
            argTypeString.Tag = STRING_TAG;
            argTypeDouble.Tag = DOUBLE_TAG;
            argType.AddItem( argTypeString );
            argType.AddItem( argTypeDouble );

            // Any code other than 1 shows as double.
            argType.SetDisplayGadget( _argType == 1L ? argTypeString : argTypeDouble );
            argType.OnSelectionChange.DoEveryTime( _onChange );

            return argType;
        }

        /// <summary>
        /// Right-click menu for the argument table; the remove entry is added only when at least
        /// one row is selected.
        /// </summary>
        private void ShowContextMenu()
        {
            ContextMenu dropDownMenu = new ContextMenu();
            dropDownMenu.AddEntry( Language.GetString( "ExtensionEditor_AddArgument" ),
                AddArgument );
            if (m_argsTable.GetSelectedRows().Count != 0)
            {
                dropDownMenu.AddEntry( Language.GetString( "ExtensionEditor_RemoveSelected" ),
                    RemoveSelectedArgument );
            }
            dropDownMenu.ActivateMenuAtMousePos( m_argsTable );
        }

        /// <summary>
        /// Removes the selected arguments only when the argument table's window is the active one,
        /// and returns whether the key was handled.
        /// </summary>
        internal bool DeleteKeyPressed()
        {
            if (m_module.m_windowManager.ActiveWindow == m_argsTable.GetParentWindow())
            {
                RemoveSelectedArgument();
                return true;
            }
            return false;
        }
        internal void SelectFunctionName()
        {
            m_module.m_windowManager.SetFocus( m_functionNameTextbox );
            m_functionNameTextbox.SelectAll();
        }
    }
}
