/*
 * Shows an extension file's constants in a grid, with one row per constant holding name and value
 * text boxes bound to it and a delete button. The grid is rebuilt whenever the file reports a
 * constants change, and the title follows the file's name. Adding and removing constants change
 * the file's list and assign it back through UndoManager. Subscriptions to the file end when the
 * window is destroyed, and deleting the file closes the window.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;



namespace SolbeTec.Plugins.ExtensionsEditor
{
  internal class ConstantPropsWindow : BasePropsWindow
  {
    private GMExtension m_parentController;
    private GMExtensionFile m_fileController;

    private Grid m_grid;

    public ConstantPropsWindow( ExtensionEditorModule _module, GMExtension _parentController,
      GMExtensionFile _extFile )
      : base( _module )
    {
      m_fileController = _extFile;
      m_parentController = _parentController;

      // Create the properties pane.
      List<IGadget> newWindow = m_module.m_windowManager.CreateLayout( "ExtensionMacrosWindow" );

      // The layout's first gadget is taken as the window.
      m_window = newWindow[0] as Window;
      m_grid = m_window.FindGadget<Grid>( "table_grid" );

      Button addButton = m_window.FindGadget<Button>( "extEditorAddMacro" );
      addButton.OnButtonClick.DoEveryTime( AddMacro );

      m_window.WindowTitleBar.LocalisationArguments = new string[ ] { _extFile.filename };


      ChangedEventCallback onChange = ( _sender, _propertyName ) =>
        {
          switch( _propertyName )
          {
          case "constants":
            PopulateEntries();
            break;

          case "name":
            // The title is refreshed with the file's current filename when a name change is
            // reported.
            m_window.WindowTitleBar.LocalisationArguments = new string[ ] { m_fileController.filename };
            break;
          }
        };

      DeleteEventCallback onDelete = _obj =>
        {
          // Deleting the file closes the pane, and the OnDestroyed handler then detaches both
          // callbacks.
          m_window.Close( eWindowCloseReason.SystemRequest );
        };

      m_fileController.StartWatchingForChange( onChange );
      m_fileController.OnDeleted += onDelete;

      m_window.OnDestroyed.DoEveryTime( _g =>
        {
          m_fileController.StopWatchingForChange( onChange );
          m_fileController.OnDeleted -= onDelete;
        } );

      PopulateEntries();
    }

    private void PopulateEntries()
    {
      // Row 0 is kept and every later row is removed from the end, so with 4 rows, rows 3, 2 and 1
      // go in that order.
      while( m_grid.NumRows > 1 )
        m_grid.RemoveRow( m_grid.NumRows - 1 );

      foreach( GMExtensionConstant macro in m_fileController.constants )
      {
        // Create the rows
        m_grid.InsertRow( m_grid.NumRows, new GridLayout( 0, eGridLayoutMode.Pixels ) );
        int newRow = m_grid.NumRows - 1;

        // Create an element in each cell
        var textBoxName = new TextBox();
        textBoxName.StyleName = "macro_name_texbox";
        // The name and value boxes bind the same constant and differ only by style name.
        textBoxName.BindModelObject( macro );
        m_grid.AddGadget( textBoxName, newRow, 0 );

        var textBoxValue = new TextBox();
        textBoxValue.StyleName = "macro_value_textbox";
        textBoxValue.BindModelObject( macro );
        m_grid.AddGadget( textBoxValue, newRow, 1 );

        var button = new Button();
        button.StyleName = "macro_delete_button";
        m_grid.AddGadget( button, newRow, 2 );
        // The closure captures this row's constant, so the button removes it by reference and not
        // by row position.
        button.OnButtonClick.DoEveryTime( () =>
          {
            RemoveMacro( macro );
          } );

      }

      // Old splitters are removed and one vertical splitter is added, sized by the current row
      // count.
      m_grid.RemoveSplitters();
      m_grid.AddSplitter( eGUIDirection.Vertical, 0, 1, m_grid.NumRows, 1 );
    }

    internal void ProjectLayoutSave( XmlDocument _xmlDoc, XmlElement _node )
    {
      // Only an empty OpenConstant element is appended, with no file or constant data.
      XmlElement newWindow = _xmlDoc.CreateElement( "OpenConstant" );

      _node.AppendChild( newWindow );
    }

    private void AddMacro()
    {
      //start defaults
      var newMacro = new GMExtensionConstant();
      // The parent is the extension, not the file that holds the constant.
      newMacro.parent = m_parentController;
      
      var name = m_parentController.name;

      //default name
      var constant_name = name + "_Macro";
      // The default name counts from the current number of constants, so extension MyExt with two
      // constants gives MyExt_Macro3.
      var count = m_fileController.constants.Count + 1;
      var finalName = constant_name + count;

      newMacro.name = finalName;

      ResourceList<GMExtensionConstant> newList = m_fileController.constants;
      newList.Add( newMacro );

      UndoManager.DoUndoableAction( "Add constant", m_fileController, () => m_fileController.constants = newList, m_module);
    }

    private void RemoveMacro( GMExtensionConstant _macro )
    {
      ResourceList<GMExtensionConstant> constants = m_fileController.constants;
      // Removal is by reference, followed by the same in-place change and assignment through
      // UndoManager that adding uses.
      constants.Remove( _macro );

      UndoManager.DoUndoableAction( "Remove Constant", m_fileController,
        () => m_fileController.constants = constants, m_module );
    }
  }
}
