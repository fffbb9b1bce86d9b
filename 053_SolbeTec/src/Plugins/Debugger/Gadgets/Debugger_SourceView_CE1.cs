using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.User;

using FendaRen;

using Debug = SolbeTec.Core.Utils.NorraVio;


namespace SolbeTec.Plugins.Debugger.Gadgets
	{
	/// <summary>
	/// Source view to display GML code.
	/// </summary>
	public class Debugger_SourceView_CE1 : GUIBase, IGadget, IDebugView
		{
		#region Nested classes

		/// <summary>
		/// Per-file state for one open tab, keyed in m_views by resource or subresource.
		/// </summary>
		class cSourceView
			{
			/// <summary>
			/// Tab item holding text editor instance.
			/// </summary>
			public TextDocumentTabItem TabItem;
			/// <summary>
			/// Whether or not this file has been modified between compiling and executing the game
			/// </summary>
			public bool Modified;
			}
		#endregion

		/// <summary>
		/// Minimum gap between variable lookups while hovering; moves inside this window only
		/// reposition the tooltip.
		/// </summary>
		const int TICK_HOVER_MS = 100;

		IDictionary<ResourceBase, cSourceView> m_views;
		TabControl m_tabControl;
		Label m_none;
		DocumentView m_currentDebugView;
		string m_variableValue;
		string m_expressionUnderCursor;
		PopupWindow m_window;
		StackPanel m_tipStack;
		Label m_varNameLabel;
		Label m_varValueLabel;
		bool m_windowActive;
		DateTime m_hoverTick;
		/// <summary>
		/// Tooltip text beyond this many characters is cut and ends with "...".
		/// </summary>
		const int kMaxTooltipLength = 1000;
		/// <summary>
		/// At most this many struct members are listed, followed by "..." when there are more.
		/// </summary>
		const int kMaxTooltipStructMembers = 15;
		/// <summary>
		/// Starts true because documents opened during a session are protected until the connection
		/// drops.
		/// </summary>
		bool m_areReadonly;

        /// <summary>
		/// The X offset of the mouse cursor to the tooltip window when showing the tooltip.
		/// </summary>
		[CSS("window_offset_x")]
		public GUIMeasurement WindowOffsetX { get; set; }

		/// <summary>
		/// The Y offset of the mouse cursor to the tooltip window when showing the tooltip.
		/// </summary>
		[CSS("window_offset_y")]
		public GUIMeasurement WindowOffsetY { get; set; }

		public Debugger_SourceView_CE1()
			{
			WindowOffsetX = GUIMeasurement.DpiPixels( 10 );
			WindowOffsetY = GUIMeasurement.DpiPixels( 10 );

			m_views = new Dictionary<ResourceBase, cSourceView>();

			StyleName = "debugger_source_view";

			m_window = new PopupWindow();
			m_window.StyleName = "debugger_source_popup";
			m_window.AddLayout( LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID( "Debugger_SourceView_Popup" )), null );
			m_window.LayoutCreated();

			m_tipStack = m_window.FindGadget<StackPanel>( "panel" );

			m_tipStack.OnRender.DoEveryTime( m_tipStack.RenderContent );

			m_varNameLabel = m_window.FindGadget<Label>( "var_name" );
			m_varValueLabel = m_window.FindGadget<Label>( "var_value" );

			m_hoverTick = DateTime.Now;

			DebuggerManager.OnContinue.DoEveryTime( RemoveDebugLine );
			DebuggerManager.OnRestartGame.DoEveryTime( RemoveDebugLine );

			DebuggerManager.OnViewSource.DoEveryTime( DebuggerViewSource );
			DebuggerManager.OnConnectionChanged.DoEveryTime( DebuggerConnectionChanged );
			DebuggerManager.OnJsInstancesUpdated.DoEveryTime( JsInstancesUpdated );

			AddLayout( LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID( "Debugger_SourceView" )), null );

			m_tabControl = FindGadget<TabControl>( "tab_control" );
			m_tabControl.TabItemStyle = "code_tab_item";
			m_tabControl.TabContainer.StyleName = "code_tab_container";
			m_tabControl.FocusStroke.StyleName = "code_tab_stroke_frame";
			// Clears any tabs the layout created so m_views and the tabs start in step.
			m_tabControl.CloseAllTabs();

			Button addButton = FindGadget<Button>( "add_tab" );
			if ( addButton != null )
				{
				// Files open only from the debugger, so manual tab creation is disabled.
				addButton.Deactivated = true;
				}

			m_none = FindGadget<Label>( "label_none" );

			m_areReadonly = true;

			LayoutCreated();

			// Opens the current execution location if the debugger is already stopped somewhere.
			ScriptLocation scriptLocation = DebuggerManager.GetScriptLocation();
			if ( scriptLocation != null )
				{
				DebuggerViewSource( scriptLocation );
				}
			}

		/// <summary>
		/// Reset.
		/// </summary>
		public void Reset()
			{
			}

		void DebuggerConnectionChanged( eConnectionState _connection )
			{
				if ( _connection != eConnectionState.Connected )
				{
					RemoveDebugLine();

					// Allow the user to modify the code as there is no instance running
					MakeDocumentsWritable();
				}
				else
				{
					// The user should NOT modify the code that is being debugged except under certan circumstances
					MakeDocumentsReadonly();
				}
			}
			

		void MakeDocumentsWritable()
		{
			// The flag keeps repeated connection events from touching every tab again.
			if ( !m_areReadonly )
				return;

			// There's nothing more to do when using Code Editor 2.0. At least not for now.
			if ( IDE.IsCodeEditor2Enabled )
				return;

			// If the debugger is connected then the documents we are displaying are under protection
			//	Subsequently if we disable debugging then unfreeze the documents we are currently debugging
			m_areReadonly = false;

			foreach ( cSourceView sourceView in m_views.Values )
				{
				// Allow the documents to be written to
				sourceView.TabItem.GetDocument().ReadOnly = false;

				// Display read-write icon in tab title caption
				sourceView.TabItem.EnableReadOnlyIcon( false );
				}
			}

		void MakeDocumentsReadonly()
			{
			if ( m_areReadonly )
				return;

			// If the debugger is now connected then the documents we are displaying should be under protection
			//	Subsequently if the debugger connects we should freeze the documents we are now debugging
			m_areReadonly = true;

			foreach ( cSourceView sourceView in m_views.Values )
				{
				// Ensure the documents are protected
				sourceView.TabItem.GetDocument().ReadOnly = true;

				// Display readonly icon in tab title caption
				sourceView.TabItem.EnableReadOnlyIcon( true );
				}
			}

		void TickCodeTooltip()
			{
			// Skips popup work once the IDE is shutting down.
			if ( IDE.Exiting )
				{
				return;
				}

			float dpiPixelToScreenConversion = m_window.DPIPixelToScreenConversion;
			float offsetX = WindowOffsetX != null ? GUILayout.CalculateValue( dpiPixelToScreenConversion, WindowOffsetX, 0, 0, 1 ) : 0;
			float offsetY = WindowOffsetY != null ? GUILayout.CalculateValue( dpiPixelToScreenConversion, WindowOffsetY, 0, 0, 1 ) : 0;

			float px = WindowManager.MouseX + offsetX;
			float py = WindowManager.MouseY + offsetY;

			// Three states: hide when there is no value, show when a value arrives, otherwise
			// follow the mouse.
			if ( (m_variableValue == null) && m_windowActive )
				{
				m_window.DeactivatePopup();
				m_windowActive = false;
				}
			else if ( (m_variableValue != null) && !m_windowActive )
				{
				m_window.ActivateAt( new point( px, py ), null, false, false, WindowManager.MouseOverDesktopID, false );
				EarlyUpdateGadget( m_window );
				m_windowActive = true;
				}
			else if ( m_windowActive )
				{
				m_window.Left = new GUIMeasurement( px, eGUIMeasurementMode.Pixels );
				m_window.Top = new GUIMeasurement( py, eGUIMeasurementMode.Pixels );

				// Keeps a 50 DPI-pixel margin from the screen edge but never lets the size fall
				// below 50 pixels; with a width of 1920, px 1800 and a factor of 1 the max width
				// is 70.
				float maxWidth = Math.Max( WindowManager.Width - px - 50 * dpiPixelToScreenConversion, 50 );
				float maxHeight = Math.Max( WindowManager.Height - py - 50 * dpiPixelToScreenConversion, 50 );

				m_tipStack.MaxWidth = new GUIMeasurement( maxWidth, eGUIMeasurementMode.Pixels );
				m_tipStack.MaxHeight = new GUIMeasurement( maxHeight, eGUIMeasurementMode.Pixels );
				}
			}

		/// <summary>
		/// Removes the highlighting of the line the execution is at.
		/// </summary>
		void RemoveDebugLine()
			{
			if ( m_currentDebugView != null )
				{
				m_currentDebugView.RemoveDebugLine();
				m_currentDebugView = null;
				}
			}

		void JsInstancesUpdated()
			{
			m_expressionUnderCursor = null;
			}

		void MouseOverCodeEditor( TextEditorPanel _panel, float _mousex, float _mousey, eMouseButtons _buttons )
			{
			// Throttled: inside the 100 ms window only the popup position updates.
			if ( (DateTime.Now - m_hoverTick).TotalMilliseconds < TICK_HOVER_MS )
				{
				TickCodeTooltip();
				return;
				}

			// Cleared up front so every early exit below hides the tooltip.
			m_variableValue = null;

			_panel.Layout.ConvertRelativePositionToGadgetOrigin( (int) _mousex, (int) _mousey, out _mousex, out _mousey );

			_panel.ClipPosToCursorPos( (int) _mousex, (int) _mousey, out var columnIndex, out var lineIndex );

			// Rejects positions off the text: before the first visible line or past the last
			// document line.
			if (
				(columnIndex < 0) ||
				(lineIndex < 0) ||
				(lineIndex < _panel.TopLine) ||
				(lineIndex >= _panel.DocumentView.GetDocument().GetLineCount())
				)
				{
				TickCodeTooltip();
				return;
				}

			string expr = _panel.GetVariableNameAtPosition( lineIndex, columnIndex );
			if ( string.IsNullOrEmpty( expr ) )
				{
				TickCodeTooltip();
				// Forgetting the expression lets the same name show again when the cursor comes
				// back to it.
				m_expressionUnderCursor = null;
				return;
				}

			// Same expression as last time: the tooltip is already showing it, so no new lookup
			// happens.
			if ( expr == m_expressionUnderCursor )
				{
				return;
				}

			VarModel varModel = DebuggerManager.FindVariable( expr );
			if ( varModel == null )
				{
				TickCodeTooltip();
				return;
				}

			m_expressionUnderCursor = expr;

			string varValue = varModel.DisplayValue( VarModel.eViewType.Real );
			if ( varModel.VarType == eVariableKind.Object )
				{
				// Structs are shown as "name: value" lines, one per member, instead of the value
				// of the object itself.
				List<VarModel> childVars = varModel.GetObjectVars();
				if ( childVars != null )
					{
					StringBuilder sb = new StringBuilder();

					int count = Math.Min( childVars.Count, kMaxTooltipStructMembers );
					for ( int i = 0; i < count; i++ )
						{
						VarModel child = childVars[i];

						string name = child.DisplayName;
						string value = child.DisplayValue( VarModel.eViewType.Real );

						if ( i > 0 )
							{
							sb.AppendLine();
							}

						sb.AppendFormat( "{0}: {1}", name, value );
						}

					if ( childVars.Count > kMaxTooltipStructMembers )
						{
						sb.AppendLine();
						sb.Append( "..." );
						}

					varValue = sb.ToString();
					}
				}
			// Invalid variables show a localised message instead of their raw display value.
			if ( varModel.VarType == eVariableKind.Invalid )
				{
				varValue = Language.GetString( "Debugger_UnableToEvaluate" );
				}

			if ( varValue == null )
				{
				TickCodeTooltip();
				return;
				}

			if ( varValue.Length > kMaxTooltipLength )
				{
				varValue = varValue.Substring( 0, kMaxTooltipLength ) + "\n...";
				}

			// Replace carriage returns as they push the output up to a line but doesn't return to text left side
			varValue = varValue.Replace( "\r", "" );
			m_variableValue = varValue;

			m_varNameLabel.Caption = expr;
			m_varValueLabel.Caption = m_variableValue;

			// The throttle restarts only after a successful lookup.
			m_hoverTick = DateTime.Now;
			TickCodeTooltip();
			}

		void DebuggerViewSource( ScriptLocation _scriptLocation )
			{
			// A new location can change the values, so the next hover evaluates again.
			m_expressionUnderCursor = null;

			ResourceBase resource = _scriptLocation.Resource;
			ResourceBase subresource = _scriptLocation.Subresource;
			int line = _scriptLocation.Line;

			if ( resource == null )
				{
				Log.WriteLine( eLog.warning, "Debugger View Source :: No controller passed to method" );
				return;
				}

			// This identifier is used to verify that we are not opening the same content and thus multiple instances of the same content
			ResourceBase guid = subresource != null ? subresource : resource;

			// Tab already open: focus it and move the highlight there instead of opening a second
			// copy.
			if ( m_views.TryGetValue( guid, out var sourceView ) )
				{
				sourceView.TabItem.ActivateTab();

				DocumentView docView = sourceView.TabItem.GetDocument();

				// Set the current instruction colouring - This function is called whilst stepping in the debugger
				if ( line > -1 && docView != null )
					{
					// Only one execution line is highlighted across all tabs at a time.
					if ( m_currentDebugView != null )
						{
						m_currentDebugView.RemoveDebugLine();
						}

					m_currentDebugView = docView;

					docView.DebugLine = line;

					// This 'fixes' the issue that the document view would not scroll to the top when hitting a new line from a breakpoint
					docView.SetCursorToPosition( 0, line );

					DebuggerModule.Ide.WindowManager.SetFocus( sourceView.TabItem.TabPanel, true, false, false );
					}

				return;
				}

			string path = DebuggerHelpers.GetResourceFilename( resource, subresource );
			if ( string.IsNullOrEmpty( path ) )
				{
				Debug.BreakDebugger();
				return;
				}

			// The new code editor (Code Editor 2.0) adds its own read-only support so we don't want to ever set this to true when using it
			// This preserves the per-file read/write information which prevents parsing for output documents
			bool readOnly = (m_areReadonly && !IDE.IsCodeEditor2Enabled);

			TextDocumentTabItem tab;

			if ( resource.GetType() == typeof( GMExtension ) )
				{
				GMExtensionFunction gmExtensionFunction = subresource as GMExtensionFunction;

				// Extension functions get a synthetic path ending in the function name plus
				// ".gml", and their text comes from the extension itself.
				path = path + gmExtensionFunction.name + ".gml";

				string text = DebuggerHelpers.GetExtensionFunction( gmExtensionFunction );
				tab = m_tabControl.AddTextDocumentTab( resource, subresource, path, text, TextEditorManager.DefaultEditorSettings, false, readOnly );
				}
			else
				{
				tab = m_tabControl.AddTextDocumentTab( resource, subresource, path, TextEditorManager.DefaultEditorSettings, false, readOnly );
				}

			tab.EnableTabTransfer( false );

			TextEditorPanel panel = tab.TabPanel as TextEditorPanel;
			if ( panel != null )
				{
				// The mouse coordinates and buttons go through with the panel, so each tab's
				// tooltip reads its own editor.
				panel.OnMouseOver.DoEveryTime( ( _f1, _f2, _e1 ) => MouseOverCodeEditor( panel, _f1, _f2, _e1 ) );
				panel.OnLeave.DoEveryTime( ( _, _1, _2 ) =>
					{
					m_variableValue = null;
					TickCodeTooltip();
					} );

				panel.DebuggerView = true;
				}

			DocumentView docView2 = tab.GetDocument();

			// Set the current instruction colouring - This function is called whilst stepping in the debugger
			if ( line > -1 && docView2 != null )
				{
				if ( m_currentDebugView != null )
					{
					m_currentDebugView.RemoveDebugLine();
					}

				m_currentDebugView = docView2;

				docView2.DebugLine = line;

				DebuggerModule.Ide.WindowManager.SetFocus( tab.TabPanel, true, false, false );

				// Cursor change must be deferred until after layout, otherwise it will be disabled
				WindowManager.OnPostLayout.DoOnce( () => docView2.SetCursorToPosition( 0, line ) );
				}

			sourceView = new cSourceView();

			DocumentRef doc = tab.Document;
			if ( doc != null )
				{
				// Returns true only once a warning is shown, which also marks the view as
				// modified.
				Func<bool> checkModified = () =>
					{
					if ( tab.GetDocument().ReadOnly )
						{
						// The document is ReadOnly, meaning the debug materials were loaded, so we need to check if it has changed
						if ( doc.LastModified.HasValue )
							{
							// If the debug session was been restarted after changes then don't show an alert, it'll be out of date -_-
							if ( doc.LastModified.Value > IDE.DebugSessionStarted )
								{
								sourceView.Modified = true;
								// Notify the user that this file has been modified since the last debug material load
								MessageDialog.ShowWarning( "Debugger_SourceModified",
									"Debugger_SourceModified_Msg",
									new[] { FileAPIPath.PrettyPrintLongPath( MacroExpansion.Expand( path ) ) }
								);

								return true;
								}
							}
						}

					return false;
					};

				// Checks once at open time, so a file saved after the session started warns right
				// away.
				checkModified();
				DocumentRef.DocumentUpdatedDelegate documentUpdated = null;
				documentUpdated = t =>
					{
					// Unsubscribes after the first warning, or once not debugging, so the dialog
					// appears at most once per tab.
					if ( !IDE.Debugging || checkModified() ) // Check documents whilst the user is preparing for a debug session
						{
						doc.DocumentUpdated.Remove( documentUpdated );
						}
					};
				doc.DocumentUpdated.DoEveryTime( documentUpdated );

				// Unsubscribes when the tab closes so the document does not keep calling into the
				// closed tab.
				tab.OnBeginDestroyed.DoEveryTime( _tab => doc.DocumentUpdated.Remove( documentUpdated ) );
				}

			m_none.RequestDisabled = true;

			sourceView.TabItem = tab;
			m_views.Add( guid, sourceView );

			// On close, hide the tooltip, drop the highlight if it was here, and remove the map
			// entry so the file can open again.
			tab.OnBeginDestroyed.DoEveryTime( _tab =>
				{
				m_variableValue = null;
				TickCodeTooltip();

				if ( line > -1 && docView2 != null )
					{
					if ( docView2 == m_currentDebugView )
						{
						m_currentDebugView = null;
						}
					docView2.RemoveDebugLine();
					}
				m_views.Remove( guid );
				// The "none" label is enabled again only when no tabs remain.
				m_none.RequestDisabled = (m_views.Count != 0);
				} );
			}

		/// <summary>
		/// Event called on destruction of this gadget.
		/// </summary>
		public override void Destroy()
			{
			DebuggerManager.OnContinue.Remove( RemoveDebugLine );
			DebuggerManager.OnRestartGame.Remove( RemoveDebugLine );

			DebuggerManager.OnViewSource.Remove( DebuggerViewSource );
			DebuggerManager.OnConnectionChanged.Remove( DebuggerConnectionChanged );
			DebuggerManager.OnJsInstancesUpdated.Remove( JsInstancesUpdated );

			if ( m_window != null )
				{
				m_window.Destroy();
				}

			base.Destroy();
			}

		/// <summary>
		/// Load the gadget from the node.
		/// </summary>
		/// <param name="_node">XmlNode to load from.</param>
		public void Load( XmlElement _node )
			{
			LayoutManager.BasicLoad<Debugger_SourceView_CE1>( this, _node );
			}

		/// <summary>
		/// Add the gadget at the positions and ids specified in the layout
		/// </summary>
		/// <param name="_node">XmlNode to load from.</param>
		public void AddLayout( XmlElement _node, LayoutInstanceID _instance )
			{
			LayoutManager.BasicAddLayout<Debugger_SourceView_CE1>( this, _node, _instance );
			}

		/// <summary>
		/// Save the gadget Xml node.
		/// </summary>
		/// <param name="_parentNode">The Xml node above this gadget.</param>
		/// <returns>A reference to the Xml node saved.</returns>
		public XmlElement Save( XmlElement _parentNode, XmlDocument _parentDocument )
			{
			return LayoutManager.BasicSave( this, _parentNode, _parentDocument );
			}
		}
	}
