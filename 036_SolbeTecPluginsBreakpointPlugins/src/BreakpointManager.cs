/*
 * Keeps the IDE's code breakpoints in step across three places: the code editors, a dockable
 * Breakpoints window and the debugger. Breakpoints are grouped per document resource. A single
 * instance, set up by Initialise and Init, loads saved breakpoints from a per-project JSON file
 * once the project has loaded, and subscribes to editor, document, language and preference events.
 * Edits in either editor shift or drop breakpoints and queue the document as changed; the next
 * pre-process tick clears that queue and rebuilds the window's rows. During a debug session, store
 * additions and removals are passed to the debugger as script locations, and Shutdown saves the
 * set and unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CorePlugins.Attributes;
using Core.CoreOS.Input;
using Core.CoreOS.FileAPI;
using SolbeTec.GMDebug;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.User;
using FendaRen;
using Newtonsoft.Json;
using System.Xml;
using SolbeTec.KeyboardShortcuts;
using Preferences = SolbeTec.TextEditor.Preferences;
using SolbeTec.Plugins.CodeEditor2;

namespace SolbeTec.Plugins.BreakpointPlugins
{
	[Module("Breakpoints Manager", "Handles all breakpoints")]
	public partial class BreakpointManager : IProvideIDE, IDisposable, IShortcutContext
	{
		/// <summary>
		/// Preference holder for the breakpoint list's text style. The constructor fills it with
		/// the code editor's default output colour and font, then registers it with StyleManager
		/// under its own key.
		/// </summary>
		private class OutputWindowSettings
		{
            public OutputWindowSettings()
            {
                TextSettings = new Preferences.TextStyle(Preferences.CodeEditorColours.DefaultOutputColour,
                    Preferences.CodeEditorColours.DefaultCodeFont,
                    Preferences.CodeEditorColours.DefaultCodeFontStyle,
                    Preferences.CodeEditorColours.DefaultCodeFontSize,
                    Preferences.CodeEditorColours.DefaultCodeFontAA);
                StyleManager.Set(TextSettings, "breakpoints_output_default");
            }

            /// <summary>
            /// The preference path here is the same string as TextSettingsPref, which
            /// OnPreferencesChanged matches to know when to refresh the row fonts.
            /// </summary>
            [Prefs("cloud.General Settings.Output Windows.Breakpoints", "Default Output Window Text Style",
                "BreakpointTextSettings", ePrefType.font, false)]
            public Preferences.TextStyle TextSettings { get; set; }
        }

		public ModulePackage Package => m_ide;
		private ModulePackage m_ide;

		private bool m_disposed;

		private Window m_window;
		private ScrollPanel m_panel;
		private StackPanel m_breakpointContainer;

		private ContextMenu m_itemContextMenu;
		/// <summary>
		/// The row gadget currently highlighted in the window, or null when nothing is selected.
		/// </summary>
		private GUIBase m_selectedItem;
		/// <summary>
		/// The selected row's tagged breakpoint. It is kept apart from the gadget so UpdateGadgets
		/// can reselect the same breakpoint after it destroys and rebuilds every row.
		/// </summary>
		private BreakpointDef m_selectedBreakpoint;

		private BreakpointStore m_breakpoints;

		/// <summary>
		/// Document resources whose breakpoints changed since the last pre-process tick. A
		/// non-empty list makes BreakpointManager_OnPreProcess rebuild the window once, however
		/// many changes arrived in that frame.
		/// </summary>
		private List<ResourceBase> m_changedDocumentsList = new List<ResourceBase>();

		/// <summary>
		/// Replaced with the preferences manager's copy when the window is created and whenever the
		/// breakpoint text preference changes.
		/// </summary>
		static private OutputWindowSettings Settings = new OutputWindowSettings();
        private const string TextSettingsPref = "cloud.General Settings.Output Windows.Breakpoints";

		/// <summary>
		/// Kept so Shutdown can remove the pre-process handler that Init registered.
		/// </summary>
		private SystemWeakEventRegistration<PreProcessEvent> m_registration_BreakpointManager_OnPreProcess;

        /// <summary>
        /// Puts the previous row's colour back to black, then stores the new row and its tagged
        /// breakpoint and tints that row slate grey. Passing null clears both the row and the
        /// breakpoint selection.
        /// </summary>
        private void SetSelectedItem(GUIBase _gadget)
		{
			if (m_selectedItem != null)
			{
				m_selectedItem.ContentColour = Colour.NOALPHA_Black;
			}

			m_selectedItem = _gadget;
			m_selectedBreakpoint = _gadget != null ? _gadget.Tag as BreakpointDef : null;
			if (m_selectedItem != null)
			{
				m_selectedItem.ContentColour = Colour.SlateGrey;
			}
		}

		/// <summary>
		/// Set by Init and cleared by Shutdown. The static accessors below return null or false
		/// while it is unset.
		/// </summary>
		public static BreakpointManager Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns the store's own list for that document, not a copy, so callers that change it
		/// change the store. Returns null with no instance, a null resource or a document that has
		/// never had a breakpoint.
		/// </summary>
		public static List<BreakpointDef> GetBreakpointsForDocument(ResourceBase _docId)
		{
			if (Instance != null && Instance.m_breakpoints != null)
			{
				return Instance.m_breakpoints.GetBreakpointsForDocument(_docId);
			}
            return null;
        }

		/// <summary>
		/// Builds a new flat list over all documents on each call, so callers can sort or iterate
		/// it while removing from the store.
		/// </summary>
		public static List<BreakpointDef> GetAllBreakpoints()
		{
			if (Instance != null && Instance.m_breakpoints != null)
			{
				return Instance.m_breakpoints.GetAll();
            }
            return null;
        }

		/// <summary>
		/// True only while the resource sits in the pending change list. The entry is cleared on
		/// the next pre-process tick, and the match is by reference.
		/// </summary>
		public static bool BreakpointsChangedForDocument(ResourceBase _docId)
		{
			return Instance != null && Instance.m_changedDocumentsList != null && _docId != null && Instance.m_changedDocumentsList.Find(x => x == _docId) != null;
		}

		/// <summary>
		/// The first call becomes the shared instance. A later call deactivates the new module and
		/// hands its package and optional layout node (Params[0]) to the existing instance, which
		/// then shows or restores its window.
		/// </summary>
		public void Initialise(ModulePackage _ide)
		{
			XmlNode windowNode = null;
			if (_ide.Params != null && _ide.Params.Length > 0)
			{
				windowNode = _ide.Params[0] as XmlNode;
			}

			if (Instance == null)
			{
				m_ide = _ide;
				Init();

				if (windowNode != null)
				{
					ActivateWindow(windowNode);
				}

                // If a debug session is already running, its start event was missed, so the store
                // hooks are attached here directly.
                DebuggerManager.OnSessionStart.DoEveryTime(DebugSessionStarted);
                DebuggerManager.OnSessionStopped.DoEveryTime(DebugSessionEnded);
				DebuggerManager.OnRequestBreakpoints.DoEveryTime(DebuggerRequestedBreakpoints);
				if (IDE.Debugging)
				{
					DebugSessionStarted();
				}
			}
			else
			{
				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);

				Instance.m_ide = _ide;
				Instance.ActivateWindow(windowNode);
			}
		}

		/// <summary>
		/// Answers the debugger's request with every enabled breakpoint. Breakpoints that
		/// BreakpointToScriptLocation cannot map to a location are skipped.
		/// </summary>
		private List<ScriptLocation> DebuggerRequestedBreakpoints()
		{
			List<ScriptLocation> bps = new List<ScriptLocation>();
			foreach (var bp in GetAllBreakpoints())
			{
				if (!bp.Disabled)
				{
					var breakpoint = BreakpointToScriptLocation(bp);
                    if (breakpoint != null)
                    {
						bps.Add(breakpoint);
                    }

				}
			}
			return bps;
		}

		/// <summary>
		/// Maps a breakpoint to a debugger location by resource type. Scripts map directly.
		/// Timelines use a moment index, objects use event type, number and collision object name,
		/// and rooms use room creation or the instance name. Extensions use the function's external
		/// name. Any combination it cannot map logs an error and returns null.
		/// </summary>
		public static ScriptLocation BreakpointToScriptLocation(BreakpointDef _bp)
		{
			var scriptLocation = new ScriptLocation(_bp.Resource, _bp.LineNumber);
			scriptLocation.BreakCondition = _bp.Condition;

			if (_bp.Resource is GMScript)
			{
				scriptLocation.Type = eScriptType.Script;
			}
			else if (_bp.Resource is GMTimeline)
			{
				scriptLocation.Type = eScriptType.TimeLine;

				// A moment subresource supplies its own moment value. An event subresource is
				// instead located in the timeline's moment list: an event owned by the third
				// moment gives MomentIndex 2.
				var moment = _bp.SubResource as GMMoment;
				if (moment != null)
				{
					scriptLocation.MomentIndex = moment.moment;
				}

				var evt = _bp.SubResource as GMEvent;
				if (evt != null)
				{
					var momentList = (_bp.Resource as GMTimeline).momentList;

					if (momentList == null)
					{
						NorraVio.BreakDebugger();
						Log.WriteLine(eLog.Error, "Failed to determine breakpoint type");
						return null;
					}

					moment = momentList.FirstOrDefault(_m => _m.evnt == evt);
					if (moment != null)
					{
						scriptLocation.MomentIndex = momentList.IndexOf(moment);
					}
					else
					{
						NorraVio.BreakDebugger();
						Log.WriteLine(eLog.Error, "Failed to determine breakpoint type");
						return null;
					}
				}
			}
			else if (_bp.Resource is GMObject)
			{
				scriptLocation.Type = eScriptType.Object;

				var evt = _bp.SubResource as GMEvent;
				if (evt != null)
				{
					scriptLocation.EventId = evt.eventType;
					scriptLocation.SubEventId = evt.eventNum;

					if (evt.collisionObjectId != null)
					{
						scriptLocation.CollisionObjName = evt.collisionObjectId.name;
                    }
                }
				else
				{
					NorraVio.BreakDebugger();
					Log.WriteLine(eLog.Error, "Failed to determine breakpoint type");
					return null;
				}
			}
			else if (_bp.Resource is GMRoom)
			{
				if (_bp.SubResource == null)
				{
					scriptLocation.Type = eScriptType.RoomCreation;
				}
				else
				{
					scriptLocation.Type = eScriptType.InstanceCreation;
					// Instance-creation breakpoints need a room instance subresource to supply its
					// name; any other subresource fails the mapping.
					if (_bp.SubResource is GMRInstance instance)
					{
						scriptLocation.InstanceName = instance.name;
					}
					else
					{
						string msg = "Failed to determine breakpoint type for bp: " + _bp.ToString();
						NorraVio.BreakDebugger();
						Log.WriteLine(eLog.Error, msg);
						return null;
                    }
				}
			}
			else if (_bp.Resource is GMRoomUI)
			{
				scriptLocation.Type = eScriptType.UIInstanceCreation;
				if (_bp.SubResource is GMRInstance uiInstance)
				{
					scriptLocation.InstanceName = uiInstance.name;
				}
				else
				{
					string msg = "Failed to determine breakpoint type for bp: " + _bp.ToString();
					NorraVio.BreakDebugger();
					Log.WriteLine(eLog.Error, msg);
					return null;
				}
			}
			else if (_bp.Resource is GMExtension)
			{
				var func = _bp.SubResource as GMExtensionFunction;
				scriptLocation.Name = func.externalName;
				scriptLocation.Type = eScriptType.Script;
			}
			else
			{
				NorraVio.BreakDebugger();
				Log.WriteLine(eLog.Error, "Failed to determine breakpoint type");
				return null;
			}

			return scriptLocation;
		}

		/// <summary>
		/// Store events are only forwarded while a session runs; DebugSessionEnded removes these
		/// same handlers.
		/// </summary>
		private void DebugSessionStarted()
		{
			m_breakpoints.OnBreakpointRemoved.DoEveryTime(Debugging_BreakpointRemoved);
            m_breakpoints.OnBreakpointAdded.DoEveryTime(Debugging_BreakpointAdded);
        }

		/// <summary>
		/// Forwards a newly stored breakpoint only if it maps to a location and the debugger has
		/// listeners.
		/// </summary>
		private void Debugging_BreakpointAdded(BreakpointDef _bp)
		{
			var script = BreakpointToScriptLocation(_bp);
			if (script != null && DebuggerManager.OnBreakpointAdded.HasListeners)
			{
				DebuggerManager.OnBreakpointAdded.Throw(script);
			}
		}

		private void Debugging_BreakpointRemoved(BreakpointDef _bp)
		{
			var script = BreakpointToScriptLocation(_bp);
			if (script != null && DebuggerManager.OnBreakpointRemoved.HasListeners)
			{
				DebuggerManager.OnBreakpointRemoved.Throw(script);
			}		
		}

		private void DebugSessionEnded()
		{
			m_breakpoints.OnBreakpointRemoved.Remove(Debugging_BreakpointRemoved);
			m_breakpoints.OnBreakpointAdded.Remove(Debugging_BreakpointAdded);
		}

		/// <summary>
		/// Instance is set first because the static accessors used by the handlers below read it.
		/// Breakpoints load now if the project is ready, or otherwise once, when loading finishes.
		/// </summary>
		private void Init()
		{
			Instance = this;

			m_breakpoints = new BreakpointStore();
			
			if (IDE.IsProjectLoadingComplete)
			{
				LoadBreakpoints();
			}
			else
			{
				IDE.OnProjectLoaded.DoOnce((projectLoadedMessage) =>
				{
					LoadBreakpoints();
				});
			}

			m_registration_BreakpointManager_OnPreProcess = WindowManager.OnPreProcess.DoEveryTime(BreakpointManager_OnPreProcess);

			// Register for doc added/removed events from CodeEditor
			TextEditorManager.TheCodeEditor.OnDocumentAdded.DoEveryTime(OnDocumentAdded);
			TextEditorManager.TheCodeEditor.OnBreakpointsUpdated.DoEveryTime(OnDocumentBreakpointsUpdated);
			
			DocumentManager.OnDocumentOpened.DoEveryTime(OnCE2DocumentOpened);
			DocumentManager.OnDocumentClosed.DoEveryTime(OnCE2DocumentClosed);
			// Documents left open by an earlier manager (a layout closed and reopened) are followed too.
			foreach (var doc in DocumentManager.GetOpenDocuments())
			{
				OnCE2DocumentOpened(doc);
			}
            Language.OnLanguageUpdated.DoEveryTime(BreakpointManager_OnLanguageUpdated);
		}

		/// <summary>
		/// Each open document gets the change handler; OnCE2DocumentClosed removes it, so edits are
		/// only tracked while a document is open.
		/// </summary>
		private void OnCE2DocumentOpened(SolbeTec.Plugins.CodeEditor2.Model.Document _doc)
		{
			_doc.OnDocumentChanged.DoEveryTime(CE2Document_OnChange);
		}

		private void OnCE2DocumentClosed(SolbeTec.Plugins.CodeEditor2.Model.Document _doc)
		{
			_doc.OnDocumentChanged.Remove(CE2Document_OnChange);
		}

		private void CE2Document_OnChange(SolbeTec.Plugins.CodeEditor2.Model.Document document, int startLine, int startColumn, int endLine, int endColumn, string text)
		{
			// A handler left on a document by a previous manager detaches itself here and does
			// nothing else.
			if (Instance != this)
			{
				document.OnDocumentChanged.Remove(CE2Document_OnChange);
				return;
			}

			List<BreakpointDef> bpList = BreakpointManager.GetBreakpointsForDocument(document.Link.Resource);
            if (bpList == null)
			{
				return;
            }

			// Text insertion / deletion can shift any breakpoints within that region up or down.
			int numNewlines = 0;

			// Work out how many newlines have been removed / inserted
			if (!string.IsNullOrEmpty(text))
			{
				for (int i = text.IndexOf('\n'); i != -1; i = text.IndexOf('\n', i + 1))
				{
					++numNewlines;
				}
			}
			else
			{
				numNewlines = startLine - endLine;
			}

			// This indexes backward because Remove may take items out of this same store list, so
			// every element is still visited in this pass.
			for (int i = bpList.Count - 1; i >= 0; --i)
			{
				var breakpoint = bpList[i];

				if (breakpoint.LineNumber >= startLine && breakpoint.LineNumber < endLine)
				{
					// The && binds before the ||. A breakpoint inside the edited range is removed
					// when lines were deleted, or when no newline changed and the start line is
					// now empty. Otherwise it moves by the newline count.
					if (numNewlines == 0 && document.Lines[startLine].Text == "" || numNewlines < 0)
					{
						// Remove breakpoint on line deletion
						Remove(breakpoint);
					}
					else
					{
						// Just move to next line on wrap
						breakpoint.LineNumber += numNewlines;
					}
				}
				else if (breakpoint.LineNumber >= startLine)
				{
					breakpoint.LineNumber += numNewlines;
				}
				else if (breakpoint.LineNumber < startLine)
				{
					// Do nothing if the line is earlier.
				}
			}

			AddToChangedDocuments(document.Link.Resource);
		}

		/// <summary>
		/// Gives a newly added editor document the stored breakpoints for its resource.
		/// </summary>
		private void OnDocumentAdded(Document _doc)
		{
			List<BreakpointDef> bpList = GetBreakpointsForDocument(_doc.LookupId);
			SetBreakpointsForDocument(_doc,bpList);
		}

		/// <summary>
		/// Sends (line, id) pairs to the editor so later updates can be matched by id. A null or
		/// empty list leaves the document untouched.
		/// </summary>
		private void SetBreakpointsForDocument(Document _doc, List<BreakpointDef> bpList)
		{
			if (bpList != null && bpList.Count > 0)
			{
				List<LineId> breakpoints = new List<LineId>(bpList.Count);
				foreach (var bp in bpList)
				{
					breakpoints.Add(new LineId(bp.LineNumber, bp.BreakpointId));
				}
				_doc.SetBreakpoints(breakpoints);
			}
		}

		/// <summary>
		/// The editor reports the line ids it now holds. Stored breakpoints found by id take the
		/// reported line. Missing ones are collected first, because removing them inside the
		/// foreach over the same list would throw. They are then removed straight from the store's
		/// list, so the store's removal event is not raised for them.
		/// </summary>
		private void OnDocumentBreakpointsUpdated(Document _doc, List<LineId> _lines)
		{
			List<BreakpointDef> bplist = GetBreakpointsForDocument(_doc.LookupId);
			List<BreakpointDef> replacementList = null;
			if (bplist != null)
			{
				foreach (var bp in bplist)
				{
					LineId found = _lines.Find(x => x.Id == bp.BreakpointId);
					if (found != null)
					{
						bp.LineNumber = found.LineNum;
					}
					else
					{
						// Editor must have removed this - remove from breakpoints
						if (replacementList == null)
						{
							replacementList = new List<BreakpointDef>(16);
						}
						replacementList.Add(bp);
					}
				}

				if (replacementList != null)
				{
					foreach (var removed in replacementList)
					{
						bplist.Remove(removed);
						removed.Resource.OnDestroyed -= OnBreakpointResourceDeleted;
						if (removed.SubResource != null)
						{
							removed.SubResource.OnDestroyed -= OnBreakpointResourceDeleted;
						}
					}
				}
				
				AddToChangedDocuments(_doc.LookupId);
			}
		}

		/// <summary>
		/// Runs each frame; clears the queue before rebuilding so changes queued during the rebuild
		/// trigger another pass.
		/// </summary>
		protected void BreakpointManager_OnPreProcess(TimeSpan _delta)
		{
			if (m_changedDocumentsList.Count > 0)
			{
				m_changedDocumentsList.Clear();
				UpdateGadgets();
			}
		}

		/// <summary>
		/// Keeps each resource at most once in the queue.
		/// </summary>
		internal void AddToChangedDocuments(ResourceBase _id)
		{
			if (!m_changedDocumentsList.Contains(_id))
			{
				m_changedDocumentsList.Add(_id);
			}
		}

		/// <summary>
		/// Creates the window only once. With no layout node it docks into a new "Breakpoints" tab
		/// on the right dock; with one, the saved layout supplies placement. Focus is taken only
		/// when asked.
		/// </summary>
		private void ActivateWindow(XmlNode _layoutXml, bool _bFocus = false)
		{
			if (m_window == null)
			{
				CreateWindow();

				if (_layoutXml == null)
				{
					IDockContainer container = m_ide.WindowManager.GetDock(eDockContainerType.Right);
					int tabIndex = container.CreateTab("Breakpoints", null);
					container.DockGadget(m_window, tabIndex);
				}
			}

			if (_layoutXml != null)
			{
				RestoreLayout(_layoutXml);
			}

			if (_bFocus)
			{
				m_ide.WindowManager.SetFocus(m_window, true);
			}
		}

		/// <summary>
		/// Registers the settings type with the preferences manager, which PreferencesManager.Get
		/// in CreateWindow reads from.
		/// </summary>
		public static void InitialisePreferences()
		{
			PreferencesManager.Register(typeof(OutputWindowSettings));
		}

		/// <summary>
		/// An aa value of 1 gives no anti-aliasing and any other value gives multi-sample. Styles
		/// other than italic and bold fall back to normal.
		/// </summary>
		private void UpdateLabelFont(Label _label)
		{
			eAntiAliasMode aa = (1 == Settings.TextSettings.aa) ? eAntiAliasMode.None : eAntiAliasMode.MultiSample;
			eFontStyleFlags style = eFontStyleFlags.NORMAL;
			if (Settings.TextSettings.style == FendaRen.Preferences.eFontStyle.Italic)
			{
				style = eFontStyleFlags.ITALIC;
			}
			else if (Settings.TextSettings.style == FendaRen.Preferences.eFontStyle.Bold)
			{
				style = eFontStyleFlags.BOLD;
			}

			_label.SetFont(Settings.TextSettings.name, Settings.TextSettings.size, aa, style);
			_label.ContentColour = Settings.TextSettings.colour;
		}

		/// <summary>
		/// The panel's mouse handlers are attached before it is added to the window. The context
		/// menu is built before UpdateGadgets, which attaches it to each row label only if it
		/// already exists.
		/// </summary>
		private void CreateWindow()
		{
			Settings = PreferencesManager.Get<OutputWindowSettings>();
			PreferencesManager.OnChange.DoEveryTime(OnPreferencesChanged);

			var container = m_ide.WindowManager.CreateLayout("OutputPanel");
			m_window = container[0] as Window;
			m_window.LocaliseTitle = "Breakpoints";
			var panel = new ScrollPanel { ScrollPanelFlags = eScrollPanelFlags.HorizontalHidden };

			m_panel = panel;

            HandlePanelMouseEvents();

            m_window.AddChildGadget(panel);
			m_ide.WindowManager.AddWindow(m_window, false, false, -1);

			m_window.OnDestroyed.DoEveryTime(OnWindowDestroyed);
			panel.OnKeyDown.DoEveryTime(LabelKeyDownEvent);

			InitContextMenu();
			UpdateGadgets();

			UserPrefs.ProjectLayout.RegisterForSave(m_window, this, SaveLayout, "open_breakpoint_mgr");
		}

		/// <summary>
		/// Stops at the first change under the breakpoint text path, since one pass refreshes every
		/// row label.
		/// </summary>
		private void OnPreferencesChanged(List<string> _changes)
		{
			foreach (var change in _changes)
			{
				if (change.Contains(TextSettingsPref))
				{
					Settings = PreferencesManager.Get<OutputWindowSettings>();

					lock (m_breakpointContainer)
					{
						foreach (var gadget in m_breakpointContainer.StackedGadgets)
						{
							var label = gadget.FindGadget<Label>("bp_label", true);

							if (label != null)
							{
								UpdateLabelFont(label);
							}
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// Dropping the reference lets ActivateWindow build a new window next time it is asked.
		/// </summary>
		private void OnWindowDestroyed(GUIBase _g)
		{
			if (m_window != null)
			{
				m_window.OnDestroyed.Remove(OnWindowDestroyed);
			}
			m_window = null;
		}

		/// <summary>
		/// Builds the row context menu from its layout and binds its Delete and Go To Code entries.
		/// </summary>
		private void InitContextMenu()
		{
			var container = m_ide.WindowManager.CreateLayout("BreakpointItemContextMenu");
			m_itemContextMenu = container[0] as ContextMenu;

			InitMenuEntry("menu_bp_delete", DeleteSelectedBreakpoint);
            InitMenuEntry("menu_bp_goto_code", GotoSelectedBreakpointCode);
        }

		private void DeleteSelectedBreakpoint()
		{
			if (m_selectedItem != null)
			{
				var bp = m_selectedItem.Tag as BreakpointDef;
				if (bp != null)
				{
					RemoveBreakpoint(m_breakpoints, bp);
				}
			}
		}

		private void GotoSelectedBreakpointCode()
		{
			if (m_selectedItem != null)
			{
				var bp = m_selectedItem.Tag as BreakpointDef;
				if (bp != null)
				{
					NavigateToBreakpoint(bp);
				}
			}
		}

		/// <summary>
		/// Stores the breakpoint only if SetupBreakpoint accepts it (its resource is not null). It
		/// then queues the document for a rebuild and marks the breakpoint as selected so the
		/// rebuilt row is highlighted. An open editor for the document gets the breakpoint too.
		/// </summary>
		private void AddBreakpoint(BreakpointStore _store, BreakpointDef _bp)
		{
			if (SetupBreakpoint(_bp))
			{
				_store.Add(_bp);
				AddToChangedDocuments(_bp.DocResource);
				m_selectedBreakpoint = _bp;

				// Update Editor too
				Document doc = TextEditorManager.TheCodeEditor.GetDocument(_bp.DocResource);
				if (doc != null)
				{
					doc.AddBreakpoint(new LineId(_bp.LineNumber, _bp.BreakpointId));
				}
			}
		}

		/// <summary>
		/// Returns false when the store has no breakpoint at that document and line. On success it
		/// queues a rebuild, detaches the resource handlers and clears the marker in any open
		/// editor.
		/// </summary>
		private bool RemoveBreakpoint(BreakpointStore _store, BreakpointDef _bp)
		{
			if (_store.Remove(_bp))
			{
				AddToChangedDocuments(_bp.DocResource);

				_bp.Resource.OnDestroyed -= OnBreakpointResourceDeleted;
				if (_bp.SubResource != null)
				{
					_bp.SubResource.OnDestroyed -= OnBreakpointResourceDeleted;
				}

				// Update Editor too
				Document doc = TextEditorManager.TheCodeEditor.GetDocument(_bp.DocResource);
				if (doc != null)
				{
					doc.RemoveBreakpoint(_bp.BreakpointId);
				}
				return true;
			}

			return false;
		}

		public bool Remove(BreakpointDef _bp)
		{
			return RemoveBreakpoint(m_breakpoints, _bp);
		}

		/// <summary>
		/// Delete removes the selected row's breakpoint; the handler always returns false.
		/// </summary>
		private bool LabelKeyDownEvent(Key _key, Scancode _scanCode, KeyModifiers _modifiers, bool _repeat)
		{
			if (_key == Key.Delete)
			{
				if (m_selectedItem != null)
				{
					var bp = m_selectedItem.Tag as BreakpointDef;
					RemoveBreakpoint(m_breakpoints, bp);
				}
			}

			return false;
		}

		[PluginFunction("showbreakpoints", "show_breakpoints_window", "open/focus the breakpoints window", "function", null)]
		public void ShowBreakpointsWindow()
		{
			ActivateWindow(null, true);
		}

		/// <summary>
		/// Looks up by subresource when one is given, otherwise by resource, at the given line. It
		/// adds a breakpoint if none is found there and removes the found one otherwise.
		/// </summary>
		[PluginFunction("toggle_a_breakpoint", "toggle_breakpoint", "toggle a breakpoint", "function", null)]
		public void ToggleBreakpoint(string _document, ResourceBase _resource, ResourceBase _subresource, int _lineNum)
		{
			ResourceBase id = (_subresource != null) ? _subresource : _resource;
			BreakpointDef bp = m_breakpoints.Find(id, _lineNum);

			if (bp == null)
			{
				// Create a breakpoint if one doesn't exist
				bp = new BreakpointDef(_document, _resource, _subresource, _lineNum);
				AddBreakpoint(m_breakpoints, bp);
			}
			else
			{
				// Otherwise remove an existing one.
				RemoveBreakpoint(m_breakpoints, bp);
			}
		}

		/// <summary>
		/// Like ToggleBreakpoint but only ever adds; with both resources null it does nothing.
		/// </summary>
		[PluginFunction("set_a_breakpoint", "set_breakpoint", "set a breakpoint", "function", null)]
		public void SetBreakpoint(string _document, ResourceBase _resource, ResourceBase _subresource, int _lineNum)
		{
			ResourceBase id = (_subresource != null) ? _subresource : _resource;
			if (id != null)
			{
				BreakpointDef bp = m_breakpoints.Find(id, _lineNum);

				if (bp == null)
				{
					// Create a breakpoint if one doesn't exist
					bp = new BreakpointDef(_document, _resource, _subresource, _lineNum);
					AddBreakpoint(m_breakpoints, bp);
				}
			}
		}

		[PluginFunction("delete_breakpoints_for_file", "delete_breakpoints_file", "delete all breakpoints in a file", "function", null)]
		public void DeleteFileBreakpoints(ResourceBase _resource, ResourceBase _subresource)
		{
			ResourceBase id = (_subresource != null) ? _subresource : _resource;
			var docBreakpoints = m_breakpoints.GetBreakpointsForDocument(id);

			if (docBreakpoints != null)
			{
				// Iterates a copy, because RemoveBreakpoint takes entries out of the very list the
				// store returned.
				foreach (var breakpoint in docBreakpoints.ToList())
				{
					RemoveBreakpoint(m_breakpoints, breakpoint);
				}
			}
		}

		#region Gadget Stuff

		private void UpdateGadgets()
		{
			if (m_window == null)
			{
				return;
			}

			if (m_breakpointContainer != null)
			{
				m_breakpointContainer.Destroy();
			}

			m_breakpointContainer = new StackPanel();
			m_breakpointContainer.StackOrder = eStackOrder.Vertical;
			m_breakpointContainer.Top = GUIMeasurement.NativePixels(0.0f);
			m_breakpointContainer.ResizeMode = eStackPanelResizeMode.HORIZONTAL | eStackPanelResizeMode.VERTICAL;
			m_panel.AddChildGadget(m_breakpointContainer);
			List<BreakpointDef> breakpoints = GetAllBreakpoints();
			breakpoints.Sort((BreakpointDef a, BreakpointDef b) => a.CompareTo(b));
			foreach (BreakpointDef bp in breakpoints)
			{
				bp.Name = GetBreakpointName(bp);
				string line = string.Format(Language.GetString("BreakpointManager_Info"), bp.Name, bp.LineNumber + 1);

				var container = m_ide.WindowManager.CreateLayout("breakpoint_item");
				GUIBase item = container[0] as GUIBase;
				item.Tag = bp;
				m_breakpointContainer.AddChildGadget(item);

				CheckBox box = item.FindGadget<CheckBox>("bp_checkbox", true);
				Label label = item.FindGadget<Label>("bp_label", true);
				UpdateLabelFont(label);

				// The label is stored on the breakpoint so HandlePanelMouseEvents can hit-test
				// rows by position.
				bp.Gadget = label;
				box.Checked = !bp.Disabled;
				label.Caption = line;
				if (m_itemContextMenu != null)
				{
					m_itemContextMenu.AttachToGadget(label, true);
				}

				// Unticking marks the breakpoint disabled and queues a rebuild.
				// DebuggerRequestedBreakpoints then leaves it out.
				box.OnUpdated.DoEveryTime((bool _checked) =>
				{
					bp.Disabled = !_checked;
					m_changedDocumentsList.Add(bp.DocResource);
				});

				label.HandleMouseEvents = true;
				label.OnMouseLeftDoubleClick.DoEveryTime(
					(float a, float b, eMouseButtons c) =>
						NavigateToBreakpoint(bp)
				);

                label.OnKeyDown.DoEveryTime(LabelKeyDownEvent);

                label.OnMouseDown.DoEveryTime(
					(float a, float b, eMouseButtons c) =>
						SetSelectedItem(item)
				);
			}

			// Finds the rebuilt row for the previously selected breakpoint. If it is gone,
			// SetSelectedItem below gets null and clears the selection.
			var items = m_breakpointContainer.StackedGadgets;
			var breakpointItem = (GUIBase)null;
			if (m_selectedBreakpoint != null)
			{
				breakpointItem = items.Find(_g => (_g.Tag as BreakpointDef) == m_selectedBreakpoint);
			}

			// With no breakpoints, show a help text instead.
			if (breakpoints.Count == 0)
			{
				Label help = new Label("Breakpoint Help")
				{
					MarginLeft = GUIMeasurement.DpiPixels(3.0f)
				};

				help.LocalisationCaption = "Breakpoint_Help";
				UpdateLabelFont(help);
				m_breakpointContainer.AddChildGadget(help);
			}

			SetSelectedItem(breakpointItem);
		}

		/// <summary>
		/// Forwards panel clicks to row labels by vertical position, using the same sort as
		/// UpdateGadgets. A row spans from its label's top to the next label's top, and the last
		/// row to its own bottom. The loop does not stop at the first match: with labels at y 100
		/// and 120, y 110 selects the first and y 120 the second.
		/// </summary>
		private void HandlePanelMouseEvents()
		{
			Func<float, GUIBase> getSelectedGadget = (float _y) =>
			{
				GUIBase selectedGadget = null;
				List<BreakpointDef> breakpoints = GetAllBreakpoints();
				breakpoints.Sort((BreakpointDef a, BreakpointDef b) => a.CompareTo(b));
				for (int i = 0; i < breakpoints.Count; ++i)
				{
					BreakpointDef bp = breakpoints[i];

					if (_y >= bp.Gadget.AbsoluteContentRect.y)
					{
						float bottomEdge = (i < breakpoints.Count - 1) ? breakpoints[i + 1].Gadget.AbsoluteContentRect.y : bp.Gadget.AbsoluteContentRect.y + bp.Gadget.AbsoluteContentRect.h;

						if (_y <= bottomEdge)
						{
							selectedGadget = bp.Gadget;
						}
					}
				}

				return selectedGadget;
			};

			m_panel.OnMouseDown.DoEveryTime((float _mx, float _my, eMouseButtons _buttons) =>
			{
				// The panel's local y is made absolute for the hit test, then made local to the
				// chosen label before the event is passed on.
				float y = _my + m_panel.AbsoluteContentRect.y;
				GUIBase selectedGadget = getSelectedGadget(y);

				if (selectedGadget != null)
				{
					float localY = y - selectedGadget.AbsoluteContentRect.y;
					selectedGadget.MouseDown(_mx, localY, _buttons);
				}
			});

			m_panel.OnMouseUp.DoEveryTime((float _mx, float _my, eMouseButtons _buttons) =>
			{
				float y = _my + m_panel.AbsoluteContentRect.y;
				GUIBase selectedGadget = getSelectedGadget(y);

				if (selectedGadget != null)
				{
					float localY = y - selectedGadget.AbsoluteContentRect.y;
					selectedGadget.MouseUp(_mx, localY, _buttons);
				}
			});

		}

		#endregion Gadget Stuff

		/// <summary>
		/// Opens the breakpoint's resource at its line through the search-result opener. Resource
		/// kinds not listed here set no type. Opening is skipped when the type is UNKNOWN.
		/// </summary>
		private void NavigateToBreakpoint(BreakpointDef _bp)
		{
			Utils.SearchReplace.Result result = new Utils.SearchReplace.Result();
			ResourceBase res = _bp.Resource;
			if (res is GMScript)
			{
				result.type = Utils.SearchReplace.ResultType.SCRIPT;
			}
			else if (res is GMObject)
			{
				result.type = Utils.SearchReplace.ResultType.OBJECT;
			}
			else if (res is GMTimeline)
			{
				result.type = Utils.SearchReplace.ResultType.TIMELINE;
			}
			else if (res is GMRoom)
			{
				if (_bp.SubResource != null)
				{
					result.type = Utils.SearchReplace.ResultType.INSTANCE;
				}
				else
				{
					result.type = Utils.SearchReplace.ResultType.ROOM;
				}
			}

			if (result.type != Utils.SearchReplace.ResultType.UNKNOWN)
			{
				result.lineNum = _bp.LineNumber;
				result.charNum = 0;
				result.resource = _bp.Resource;
				result.subresource = _bp.SubResource;

				Utils.SearchReplace.Open(result);
			}
		}

		[PluginFunction("close_breakpoint_manager", "close_project_layout", "Close the breakpoint manager", "function", null)]
		public void OnCloseProject()
		{
			Shutdown();
		}

		/// <summary>
		/// Saves while the file path is still set, then clears the path so any later save does
		/// nothing. After that it closes the window and clears Instance before removing the event
		/// handlers Init added.
		/// </summary>
		private void Shutdown()
		{
			if (Instance != null)
			{
				SaveBreakpoints();
				activeBreakpointsPath = null;

				if (m_itemContextMenu != null)
				{
					m_itemContextMenu.Destroy();
				}

				if (m_window != null)
				{
					m_window.Close(eWindowCloseReason.SystemRequest);
					m_window = null;
				}

				Instance = null;

				m_registration_BreakpointManager_OnPreProcess?.Remove();
				
				// Unregister from doc added/removed events from CodeEditor
				TextEditorManager.TheCodeEditor.OnDocumentAdded.Remove(OnDocumentAdded);
				TextEditorManager.TheCodeEditor.OnBreakpointsUpdated.Remove(OnDocumentBreakpointsUpdated);

				DocumentManager.OnDocumentOpened.Remove(OnCE2DocumentOpened);
				DocumentManager.OnDocumentClosed.Remove(OnCE2DocumentClosed);

				Language.OnLanguageUpdated.Remove(BreakpointManager_OnLanguageUpdated);
				PreferencesManager.OnChange.Remove(OnPreferencesChanged);

				PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
			}
		}

		// This is not serialised via the user prefs because it is very component heavy and is better off seperate
		private string activeBreakpointsPath = null;

		/// <summary>
		/// Does nothing before a load has set the path, or after Shutdown. Event subresources are
		/// not written as references. Each is stored as its index in the object's event list or the
		/// timeline's moment list, and LoadBreakpoints turns that index back into the event. These
		/// assignments change the stored breakpoint objects themselves. Events not found in either
		/// list are left out of the file.
		/// </summary>
		private void SaveBreakpoints()
		{
			if (string.IsNullOrEmpty(activeBreakpointsPath))
			{
				return;
			}

			var bps = m_breakpoints.GetAll();
			var saveSet = new List<BreakpointDef>();

			for (int i = 0; i < bps.Count; ++i)
			{
				var bp = bps[i];

				// We can't serialise references to sub-resources that don't participate in serialisation, so we need to do some special
				// handling to store the location info on an event and then restore the reference to that event after reload.
				var evt = bp.SubResource as GMEvent;
				if (evt != null)
				{
					var objRes = bp.Resource as GMObject;
					int index = -1;

					if (objRes != null)
					{
						index = objRes.eventList.IndexOf(evt);
					}
					else
					{
						var tlRes = bp.Resource as GMTimeline;
						if (tlRes != null)
						{
							index = tlRes.momentList.FindIndex(_m => _m.evnt == evt);
						}
					}

					if (index != -1)
					{
						bp.SubResource = null;
						bp.EventIndex = index;
						saveSet.Add(bp);
					}
				}
				else
				{
					saveSet.Add(bp);
				}
			}

			var jsonObj = new BreakpointList(saveSet);
			try
			{
				string jsonSaveString = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
				SolbeTec.FileAPI.FileSystem.WriteText(GetBreakpointFilename(), jsonSaveString, eFileMode.Create);
			}
			catch (Exception e)
			{
				// A failed write is only logged; the breakpoints stay in memory.
				Log.WriteLine(eLog.Error, "BreakpointManager:Error saving data:" + "{0}", e.Message);
			}
		}

		/// <summary>
		/// The file lives in the current project's layout directory, apart from the user prefs.
		/// </summary>
		private string GetBreakpointFilename()
		{
			// Get the root directory of the layout data for the currently active project
			string prefsDir = UserPrefs.ProjectLayout.GetLayoutDirectory(MacroExpansion.Expand("${project_full_filename}"));
			return FileAPIPath.Combine(prefsDir, "breakpoints.json");
		}

		/// <summary>
		/// Records the path first, so a later save writes there even if no file exists yet. The
		/// read is waited on synchronously and its error callback is empty, so a missing file
		/// leaves data null and loads nothing.
		/// </summary>
		private void LoadBreakpoints()
		{
			activeBreakpointsPath = GetBreakpointFilename();

			string data = null;
			SolbeTec.FileAPI.FileSystem.ReadText(activeBreakpointsPath, (x, y) => { data = (string)x; }, (a, b, c) => { }).wait();

			BreakpointList _bplist = null;
			if (!string.IsNullOrEmpty(data))
			{
				try
				{
					_bplist = JsonConvert.DeserializeObject<BreakpointList>(data);

					List<BreakpointDef> entries = new List<BreakpointDef>();
					// Entries without a resource are dropped. An event index is turned back into
					// the event if it is in range, and a subresource name is looked up in the
					// project. Entries whose subresource cannot be restored are dropped too.
					foreach (var bp in _bplist.Breakpoints)
					{
						var res = bp.Resource;
						if (res != null)
						{
							if (bp.EventIndex >= 0)
							{
								ResourceBase evt = null;
								var res2 = res as GMObject;
								var res3 = res as GMTimeline;
								if (res2 != null && bp.EventIndex < res2.eventList.Count())
								{
									evt = res2.eventList[bp.EventIndex];
								}
								else if (res3 != null && bp.EventIndex < res3.momentList.Count())
								{
									evt = res3.momentList[bp.EventIndex].evnt;
								}

								if (evt != null)
								{
									bp.SubResource = evt;
									entries.Add(bp);
								}
							}
							else if (!string.IsNullOrEmpty(bp.SubResourceName))
							{
								bp.SubResource = ProjectInfo.Current.FindResourceByName(bp.SubResourceName, null);
								if (bp.SubResource != null)
								{
									entries.Add(bp);
								}
							}
							else
							{
								// No sub-resource to restore
								entries.Add(bp);
							}
						}
					}

					_bplist.Breakpoints = entries;
				}
				catch (Exception e)
				{
					Log.WriteLine(eLog.Error, "Failed to read breakpoints file '{0}' with error:{1}", activeBreakpointsPath, e.Message);
				}

			}

			if (_bplist != null)
			{
				SetupBreakpoints(_bplist);
			}
		}

		/// <summary>
		/// Each accepted breakpoint gets a fresh id before it is stored. Every document that has an
		/// open editor then receives its breakpoints, and the window is rebuilt.
		/// </summary>
		private void SetupBreakpoints(BreakpointList bplist)
		{
			foreach (var bp in SetupBreakpoints(bplist.Breakpoints))
			{
				bp.AssignId();
				m_breakpoints.Add(bp);
			}
			
			// Give editors the breakpoints
			foreach (var kvp in m_breakpoints.m_map)
			{
				var doc = kvp.Key;
				Document _doc = TextEditorManager.TheCodeEditor.GetDocument(doc);
				
				if (_doc != null)
				{
					SetBreakpointsForDocument(_doc, kvp.Value);
				}
			}

			// Refresh the window contents
			UpdateGadgets();
		}

		private List<BreakpointDef> SetupBreakpoints(List<BreakpointDef> _breakpoints)
		{
			List<BreakpointDef> final = new List<BreakpointDef>();

			foreach (var bp in _breakpoints)
			{
				if (SetupBreakpoint(bp))
				{
					final.Add(bp);
				}
			}

			return final;
		}

		/// <summary>
		/// Hooks the resource's deletion, and the subresource's if present, so deleting either
		/// removes the breakpoint. It also fills in the display name. A null resource rejects the
		/// breakpoint.
		/// </summary>
		private bool SetupBreakpoint(BreakpointDef bp)
		{
			// A resource could have been deleted/moved between save & load, in such a case discard the breakpoint.
			if (bp.Resource != null)
			{
				bp.Resource.OnDeleted += OnBreakpointResourceDeleted;
				if (bp.SubResource != null)
				{
					bp.SubResource.OnDeleted += OnBreakpointResourceDeleted;
				}

				bp.Name = GetBreakpointName(bp);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Iterates the copy from GetAll, so removing matches from the store mid-loop is safe.
		/// </summary>
		private void OnBreakpointResourceDeleted(object _sender)
		{
			var bps = m_breakpoints.GetAll();

			foreach (var bp in bps)
			{
				if (bp.Resource == _sender || bp.SubResource == _sender)
				{
					RemoveBreakpoint(m_breakpoints, bp);
				}
			}
		}

		/// <summary>
		/// Maps each document resource to its breakpoints and raises events on add and remove. Add
		/// ignores a breakpoint whose line already has one in that document, so there is at most
		/// one per line.
		/// </summary>
		private class BreakpointStore
		{
			internal Dictionary<ResourceBase, List<BreakpointDef>> m_map = new Dictionary<ResourceBase, List<BreakpointDef>>();

            public delegate void BreakpointCallback(BreakpointDef _bp);

            public WeakEventStruct<BreakpointCallback> OnBreakpointAdded = new WeakEventStruct<BreakpointCallback>();
            public WeakEventStruct<BreakpointCallback> OnBreakpointRemoved = new WeakEventStruct<BreakpointCallback>();

			public bool Contains(BreakpointDef _bp)
			{
				return m_map.Any(_pair => _pair.Value.Contains(_bp));
			}

			public void Add(BreakpointDef _bp)
			{
				var id = _bp.DocResource;

				if (!m_map.TryGetValue(id, out var list))
				{
					list = new List<BreakpointDef>();
					m_map[id] = list;
				}

				if (list.Find(x => x.LineNumber == _bp.LineNumber) == null)
				{
					list.Add(_bp);
					if (OnBreakpointAdded.HasListeners)
					{
						OnBreakpointAdded.Throw(_bp);
					}
				}
			}

			/// <summary>
			/// Flattens all documents into a new list; passing false leaves disabled breakpoints
			/// out.
			/// </summary>
			public List<BreakpointDef> GetAll(bool bIncludeDisabled = true)
			{
				var all = m_map.Values.SelectMany(x => x);
				if (!bIncludeDisabled)
				{
					return all.Where(x => !x.Disabled).ToList();
				}
				return all.ToList();
			}

			/// <summary>
			/// Returns the live list, or null for a null key or a document with no entry.
			/// </summary>
			public List<BreakpointDef> GetBreakpointsForDocument(ResourceBase _res)
			{
				List<BreakpointDef> list = null;
				if (_res != null)
				{
					m_map.TryGetValue(_res, out list);
				}
				return list;
			}

			/// <summary>
			/// Removes by document and line, not by identity: whichever breakpoint sits on that
			/// line is the one taken out.
			/// </summary>
			public bool Remove(BreakpointDef _bp)
			{
				var id = _bp.DocResource;
				return Remove(id, _bp.LineNumber);
			}

			internal bool Remove(ResourceBase id, int _lineNumber)
			{
				var bp = Find(id, _lineNumber, true);

				if (bp != null)
				{
					if (OnBreakpointRemoved.HasListeners)
					{
						OnBreakpointRemoved.Throw(bp);
					}
					return true;
				}

				return false;
			}

			/// <summary>
			/// Returns the first breakpoint on that line, or null. With _bRemove set it also takes
			/// it out of the list; the list itself stays in the map even when emptied.
			/// </summary>
			public BreakpointDef Find(ResourceBase key, int _lineNumber, bool _bRemove = false)
			{
				List<BreakpointDef> list;
				if (m_map.TryGetValue(key, out list))
				{
					for (int i = 0; i < list.Count; ++i)
					{
						var bp = list[i];
						if (bp.LineNumber == _lineNumber)
						{
							if (_bRemove)
							{
								list.RemoveAt(i);
							}
							return bp;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Builds the localised row name by exact runtime type, so subclasses match no branch.
		/// Unmatched types, and room subresources that are not instances, give an empty name.
		/// </summary>
		private string GetBreakpointName(BreakpointDef _bp)
		{
			string breakPointName = String.Empty;

			if (_bp.Resource.GetType() == typeof(GMScript))
			{
				breakPointName = string.Format(Language.GetString("BreakpointManager_Script"), _bp.Resource.name);
			}
			else if (_bp.Resource.GetType() == typeof(GMObject))
			{
				var eventId = _bp.SubResource as GMEvent;
				var eventName = eventId != null ? eventId.GetLocalisedShortName() : Language.GetString("BreakpointManager_UnknownEvent");
				breakPointName = string.Format(Language.GetString("BreakpointManager_Object"), _bp.Resource.name, eventName);
			}
			else if (_bp.Resource.GetType() == typeof(GMTimeline))
			{
				var subResource = _bp.SubResource as GMEvent;
				var subName = subResource != null ? subResource.eventNum.ToString() : Language.GetString("BreakpointManager_UnknownMoment");
				breakPointName = string.Format(Language.GetString("BreakpointManager_Timeline", _bp.Resource.name, subName));
			}
			else if (_bp.Resource.GetType() == typeof(GMRoom))
			{
				if (_bp.SubResource == null)
				{
					breakPointName = string.Format(Language.GetString("BreakpointManager_RoomCode", _bp.Resource.name));
				}
				else
				{
					if (_bp.SubResource is GMRInstance subResource)
					{
						breakPointName = string.Format(Language.GetString("BreakpointManager_RoomInstance", _bp.Resource.name, subResource.name));
					}
				}
			}

			return breakPointName;
		}

		protected void BreakpointManager_OnLanguageUpdated()
		{
			UpdateGadgets();
		}

		/// <summary>
		/// Saved under the "open_breakpoint_mgr" key registered in CreateWindow, so the window
		/// reopens with the project layout.
		/// </summary>
		protected void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
		{
			var info = new UserPrefs.WindowInfo(m_window, "Window");
			info.SaveLayout(_xmlDoc, _layoutNode);
		}

		/// <summary>
		/// Saved bounds are applied only when the layout has a window entry. The dock state is
		/// restored in every case.
		/// </summary>
		protected void RestoreLayout(XmlNode xmlNode)
		{
			var info = new UserPrefs.WindowInfo("Window");
			var node = info.LoadLayout(xmlNode);
			if (node != null)
			{
				m_window.Left = info.left;
				m_window.Top = info.top;
				m_window.Width = info.width;
				m_window.Height = info.height;
			}

			m_ide.RestoreDockState(m_window);
		}
		#region IDisposable Support

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the debugger subscriptions from Initialise are removed here; the other handlers are
		/// removed in Shutdown. m_disposed makes repeat calls do nothing. The finalizer passes
		/// false, so it removes nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					DebuggerManager.OnSessionStart.Remove(DebugSessionStarted);
					DebuggerManager.OnSessionStopped.Remove(DebugSessionEnded);
					DebuggerManager.OnRequestBreakpoints.Remove(DebuggerRequestedBreakpoints);
				}

				m_disposed = true;
			}
		}

		~BreakpointManager()
		{
			Dispose(false);
		}
		#endregion
	}
}
