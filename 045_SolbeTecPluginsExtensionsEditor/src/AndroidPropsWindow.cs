/*
 * Edits an extension's Android settings in a pane built from a layout. The pane holds a list of
 * permission strings shown as editable label rows, a code injection box that is checked as XML,
 * and two buttons that copy chosen folders into the extension's AndroidSource tree. Permission
 * edits change the controller's androidPermissions list and assign it back through UndoManager.
 * The rows then follow through OnControllerChange, which the controller calls until the window is
 * destroyed. Folder copies run as SourceControlActions, and the project watcher ignores the
 * resource until each action completes or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;



namespace SolbeTec.Plugins.ExtensionsEditor
{
  internal class AndroidPropsWindow : BasePropsWindow
  {
    private GMExtension m_parentController;
    private string m_extensionPath;
    private TableListBox m_propPermissions;
    private Button m_propAddPermissionButton;
    private Button m_propRemovePermissionButton;

    private Button m_addAndroidSDK;
    private Button m_addAndroidSource;

    private MultiLineTextBox m_codeinjectbox;
    private Label m_codeinjectlabel;


    public AndroidPropsWindow( ExtensionEditorModule _module, GUIBase _gadget, ResourceBase _parentController )
      : base( _module )
    {
      // The resource passed in must be a GMExtension, because otherwise the cast gives null and
      // the next line throws.
      m_parentController = _parentController as GMExtension;
      m_extensionPath = m_parentController.GetFullExtensionDirectory();

      m_window = m_module.CreateLayout( _gadget, "ExtensionAndroidProperties" );

      m_propPermissions = m_window.FindGadget<TableListBox>( "extEditorAndroidPropsPermissions" );
      m_propAddPermissionButton = m_window.FindGadget<Button>( "extEditorAndroidPropsAddPermission" );
      m_propRemovePermissionButton = m_window.FindGadget<Button>( "extEditorAndroidPropsRemovePermission" );
      m_addAndroidSDK = m_window.FindGadget < Button > ( "AddAndroidSDK" );
      m_addAndroidSource = m_window.FindGadget< Button > ( "AddAndroidSource" );
      m_codeinjectbox = m_window.FindGadget<MultiLineTextBox> ( "extEditorAndroidCodeInjection" );
      m_codeinjectlabel = m_window.FindGadget<Label> ( "extTextLabelAndroidCodeInjection" );

      // Rows are built once here from the current list, and later changes reach the table only
      // through OnControllerChange.
      foreach ( string permission in m_parentController.androidPermissions )
      {
        AndroidPropsAddPermissionLabel( permission );
      }

      m_propPermissions.UpdateRowColouring();

      m_propAddPermissionButton.OnButtonClick.DoEveryTime( AndroidPropsAddDefaultPermission );
      m_propRemovePermissionButton.OnButtonClick.DoEveryTime( AndroidPropsRemovePermission );
      m_addAndroidSDK.OnButtonClick.DoEveryTime( AddAndroidSDK );
      m_addAndroidSource.OnButtonClick.DoEveryTime( AddSourceFolder );

      m_codeinjectbox.OnTextChanged.DoEveryTime ( OnTexthange_CodeInject );

      // Watching is paired with the OnDestroyed handler below, so the controller stops calling
      // back once the window is gone.
      m_parentController.StartWatchingForChange( OnControllerChange );
      m_window.BindModelObject( m_parentController );
      m_window.OnDestroyed.DoEveryTime( _g =>
      {
        m_parentController.StopWatchingForChange( OnControllerChange );
      } );
    }

    // Some Unicode control character may cause XML format malfunction,
    // so it is necesary to explicitly declare used XML-namespace in
    // source file and to manually insert it to Code Injection,
    // during xml-verification process.
    private static readonly IReadOnlyDictionary<string, string> XmlNamespaces =
      new Dictionary<string, string>() {
        { "android", "http://schemas.android.com/apk/res/android" },
        { "tools", "http://schemas.android.com/tools" }
      };
    /// <summary>
    /// The static constructor builds this once from XmlNamespaces as one xmlns:prefix='uri'
    /// attribute per entry, each ending in a newline, ready to sit inside an opening tag.
    /// </summary>
    private static readonly string ExpandedNamespaces;

    static AndroidPropsWindow()
    {
      var sb = new StringBuilder();
      foreach( KeyValuePair< string, string > ns in XmlNamespaces )
      {
        sb.Append( $"xmlns:{ns.Key}='{ns.Value}'\n" );
      }
      ExpandedNamespaces = sb.ToString();
    }

    internal override void Refresh()
    {
      // Binding is cleared before the same controller is bound again, so the layout binds afresh
      // instead of to an object it already holds.
      m_window.BindModelObject( null );
      m_window.BindModelObject( m_parentController );
    }

    private void OnTexthange_CodeInject( string text )
    {
        try
        {
            // The caption is reset first, so an earlier error message goes away as soon as the
            // text parses.
            m_codeinjectlabel.Caption = "Code Injection:";
            // Wrapping the text in one root lets fragments with several top-level elements parse,
            // and the declared prefixes let attributes such as android:name resolve; for example
            // '<a/><b/>' becomes a root with two children and passes.
            string ns = $"<root {ExpandedNamespaces}>{text}</root>";
            // The parsed document is discarded, because parsing serves only as a check.
            XDocument.Parse( ns );
        }
        catch( XmlException e )
        {
            m_codeinjectlabel.Caption = "Code Injection:         XML ERROR: " + e.Message;
        }
    }

    private void OnControllerChange( object _sender, string _propertyName )
    {
      // Every reported property name is written to the console, not only androidPermissions.
      Console.WriteLine( "_propertyName: " + _propertyName );
      if ( _propertyName == "androidPermissions" )
      {
        int iNumPermissions = m_parentController.androidPermissions.Count;
        int iNumListitems = m_propPermissions.ItemCount;

        // A longer list is handled as an append, so one row is added for the last permission; with
        // 3 rows and 4 permissions, the fourth string gets a new row.
        if ( iNumPermissions > iNumListitems )
        {
          string permission = m_parentController.androidPermissions.Last();
          AndroidPropsAddPermissionLabel( permission );
        }
        else if ( iNumPermissions < iNumListitems )
        {
          // Rows are removed from the end as the list shrinks, and the loop below then rewrites
          // every caption, so only the row count has to match.
          int numListsToRemove = iNumListitems - iNumPermissions;
          for ( int i = 0; i < numListsToRemove; i++ )
          {
            m_propPermissions.RemoveRow( iNumListitems - 1 - i );
          }
        }

        // just update the labels
        if ( iNumPermissions == m_propPermissions.ItemCount )
        {
          for ( int i = 0; i < iNumPermissions; i++ )
          {
            ((m_propPermissions.Items[i] as TableRow).GetGadget( 0 ) as Label)
            .Caption = m_parentController.androidPermissions[i];
          }
        }
      }
    }

    private void AddAndroidSDK()
    {
      // Runs once the file dialog returns its selection.
      ExtensionEditorModule.FileDialogCompleteCallback callback = _selection =>
        {
          string osAndroidSource = FileAPIPath.Combine( m_extensionPath, "AndroidSource" );
          string osAndroidSDK = FileAPIPath.Combine( osAndroidSource, "Sdk" );

          var action = new SourceControlAction( "MainPropsWindow:AddAndroidSDK", null );
          // Both add buttons register the same four AndroidSource subfolders, Java, libs, res and
          // Sdk.
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "Java" ) );
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "libs" ) );
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "res" ) );
          action.AddDirectory ( osAndroidSDK );

          foreach( string selection in _selection )
          {
            string ext_name = FileAPIPath.GetFileName( selection );
            // Each selected folder keeps its own name under Sdk, so a selection ending in MySdk is
            // copied to AndroidSource/Sdk/MySdk.
            string sdk_copy_location = FileAPIPath.Combine( osAndroidSDK, ext_name );

            action.CopyDirectory ( selection, sdk_copy_location ); //actually add files
          }
          // Ignoring starts before End so the watcher does not react to files the action writes,
          // and both completion and error unignore it so a failed copy does not leave the resource
          // ignored.
          ProjectInfo.Current?.Watcher.IgnoreResource( m_parentController );
          action.OnCompleted.DoEveryTime( ( _description, _userdata ) =>
            {
              ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
            } );
          action.OnError.DoEveryTime( ( _description, _userdata ) =>
            {
              ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
            } );

          action.End();
        };
      ExtensionEditorModule.DialogOpenFile( null, callback, false, true );
    }

    private void AddSourceFolder()
    {
      ExtensionEditorModule.FileDialogCompleteCallback callback = _selection =>
        {
          var action = new SourceControlAction( "MainPropsWindow:AddSourceFolder", null );

          string osAndroidSource = FileAPIPath.Combine( m_extensionPath, "AndroidSource" );
          string osAndroidSources = FileAPIPath.Combine( osAndroidSource, "Java" );
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "libs" ) );
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "res" ) );
          action.AddDirectory( FileAPIPath.Combine( osAndroidSource, "Sdk" ) );
          action.AddDirectory ( osAndroidSources );

          foreach( string selection in _selection )
          {
            // Unlike the SDK copy, every selection targets the Java folder itself and not a
            // subfolder named after it.
            string source_copy_location = osAndroidSources;

            action.CopyDirectory ( selection, source_copy_location ); //actually add files
          }
          ProjectInfo.Current?.Watcher.IgnoreResource( m_parentController );
          action.OnCompleted.DoEveryTime( ( _description, _userdata ) =>
            {
              ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
            } );
          action.OnError.DoEveryTime( ( _description, _userdata ) =>
            {
              ProjectInfo.Current?.Watcher.UnignoreResource( m_parentController );
            } );

          action.End();
        };
      ExtensionEditorModule.DialogOpenFile( null, callback, false, true );
    }

    private void AndroidPropsAddPermissionLabel( string _caption )
    {
      var newLabel = new Label( _caption );
      newLabel.Left = GUIMeasurement.NativePixels( 0 );
      // In-place editing is enabled here, but only the double-click handler below starts it.
      newLabel.AllowEditInPlace = true;
      newLabel.Tag = m_parentController;

      TableRow newEntry = m_propPermissions.AddRow( new GUIBase[] { newLabel },
        new GridLayout[] { new GridLayout( 100, eGridLayoutMode.Percentage ) } );

      Label.LabelEditComplete onLabelEditComplete = ( _newCaption, _oldCaption ) =>
        {
          // The index is looked up when the edit completes and not captured now, because removing
          // earlier rows shifts this row's position.
          int index = m_propPermissions.Items.IndexOf( newEntry );
          ResourceList<string> androidPermissions = m_parentController.androidPermissions;
          // The list is changed in place and then assigned back inside the undo action, so
          // UndoManager records the change against the extension.
          androidPermissions[index] = _newCaption;
          UndoManager.DoUndoableAction( "Update android permission",
            m_parentController, () => m_parentController.androidPermissions = androidPermissions, m_module );
        };

      MouseEvent onDoubleClick = ( float _x, float _y, eMouseButtons _buttons ) =>
        {
          newLabel.EditLabelInPlace( true );
        };

      newLabel.OnEditComplete.DoEveryTime( onLabelEditComplete );
      newEntry.OnMouseLeftDoubleClick.DoEveryTime( onDoubleClick );

      // Both handlers are detached when the label is destroyed, so they do not outlive their row.
      newLabel.OnDestroyed.DoEveryTime( _gadget =>
        {
          newLabel.OnEditComplete.Remove( onLabelEditComplete );
          newEntry.OnMouseLeftDoubleClick.Remove( onDoubleClick );
        } );
    }

    private void AndroidPropsAddDefaultPermission()
    {
      // Adds a fixed placeholder string that can then be renamed by double-clicking its row; no
      // row is created here, because OnControllerChange adds it when the list change is reported.
      AndroidPropsAddPermission( "android.permission.PLACEHOLDER" );
    }

    private void AndroidPropsAddPermission( string _permissionString )
    {
      ResourceList<string> permissions = m_parentController.androidPermissions;
      permissions.Add( _permissionString );
      UndoManager.DoUndoableAction( "Add android permission", m_parentController,
        () => m_parentController.androidPermissions = permissions, m_module );
    }

    private void AndroidPropsRemovePermission()
    {
      List<GUIBase> selected = m_propPermissions.GadgetSelections;

      // With no selection nothing happens, and with several rows selected only the first in
      // GadgetSelections is removed.
      if ( selected.Count > 0 )
      {
        int indexToRemove = m_propPermissions.Items.IndexOf( selected[ 0 ] );
        ResourceList<string> androidPermissions = m_parentController.androidPermissions;
        androidPermissions.RemoveAt( indexToRemove );

        UndoManager.DoUndoableAction( "Remove android permission", m_parentController,
          () => m_parentController.androidPermissions = androidPermissions, m_module );
      }
    }
  }
}
