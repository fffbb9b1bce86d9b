/*
 * Shows the debugger's current call stack as a one-column table and rebuilds every row whenever
 * the debugger manager reports a new callstack, and once more after the layout is created. The
 * constructor subscribes UpdateCallStack, then builds the layout, and Callback_LayoutCreated then
 * finds the table and fills it. Destroy removes the subscription. Double-clicking a row passes
 * that row's frame to any stack-frame-selected listeners.
 */
using System.Collections.Generic;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
	using Debugger = SolbeTec.GMDebug.Debugger;

	internal class Debugger_CallStackView : GUI.GUIBase, SolbeTec.GUI.IGadget, IDebugView
	{
		#region Fields
		private TableGadget m_table;
		#endregion

		#region Construction
		public Debugger_CallStackView()
		{
			GMDebug.DebuggerManager.OnCallstackUpdated.DoEveryTime(UpdateCallStack);
			// This must be registered before LayoutCreated() below runs, so that m_table is
			// assigned and filled on creation.
			OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

			AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_CallStackView")), null);

			LayoutCreated();
		}

		/// <summary>
		/// Passing null takes the empty branch, which leaves a single "empty" message row.
		/// </summary>
		public void Reset()
		{
			UpdateCallStack(null);
		}
		#endregion

		#region Implementation
		private void Callback_LayoutCreated()
		{
			m_table = FindGadget<TableGadget>("table");
			if (m_table == null)
			{
				NorraVio.MissingLayout("Debugger_CallStackView", "Callback_LayoutCreated");
				return;
			}

			m_table.SetHeadings(new string[] {
				"Debugger_CallStack_Name"
			});

			UpdateCallStack(GMDebug.DebuggerManager.GetCallstack());
		}

		private void UpdateCallStack(List<Debugger.StackFrame> _callstack)
		{
			// Each update rebuilds the table from scratch rather than patching existing rows.
			m_table.RemoveAllItems();

			//We always want to show the 'empty' message if there are no valid frames
			//But we also want to include frames we can't go to - such as ones that don't have a resource associated
			//On the off-chance the user wants to find the cs and cpp - so we also need to keep a count of invalid rows
			if (_callstack == null || _callstack.Count == 0)
			{
				m_table.AddRow(new GUIBase[]{
					new Label(){LocalisationCaption = "Debugger_CallStack_Empty"}
				});
				return;
			}

			// This counts frames with no resource. If every frame lacks one (say 3 of 3), the
			// empty message is shown instead. With 1 of 3, all three rows are listed.
			int invalidCount = 0;
			foreach (Debugger.StackFrame sf in _callstack)
			{
				if ((sf.ScriptPos.Resource == null))
				{
					++invalidCount;
				}
			}

			if (_callstack.Count == invalidCount)
			{
				m_table.AddRow(new GUIBase[]{
					new Label(){LocalisationCaption = "Debugger_CallStack_Empty"}
				});
				return;
			}
			
			foreach(Debugger.StackFrame sf in _callstack)
			{
				Label l = new Label();

				string s;

				// The caption is the display name alone when there is no resource, the resource
				// name when the display name is empty, and otherwise "Resource::DisplayName".
				if((sf.ScriptPos.Resource == null))
				{
					s = sf.ScriptPos.DisplayName;
				}
				else if(string.IsNullOrEmpty(sf.ScriptPos.DisplayName))
				{
					s = sf.ScriptPos.Resource.name;
				}
				else
				{
					s = sf.ScriptPos.Resource.name + "::" + sf.ScriptPos.DisplayName;
				}

				if(sf.ScriptPos.Subresource is Resources.GMEvent ev)
				{
					s += string.Format(" : {0}", Resources.ResourcesHelper.GetLocalisedShortName(ev));
				}

				s += " : Line " + (sf.ScriptPos.Line + 1);

				l.Caption = s;

				GUIBase g = m_table.AddRow(new GUIBase[]{l});
				// The lambda captures this local, so each row raises its own frame.
				Debugger.StackFrame bpCAPTURE = sf;
				g.ToolTipLocalisationCaption = "Debugger_StackFrame_Tooltip";
				g.OnMouseLeftDoubleClick.DoEveryTime((i, v, x) =>
				{
					// The event is thrown only when something is listening.
					if (GMDebug.DebuggerManager.OnStackFrameSelected.HasListeners)
					{
						GMDebug.DebuggerManager.OnStackFrameSelected.Throw(new object[] { bpCAPTURE });
					}
				});
				
			}
		}
		#endregion

		#region Overrides
		public override void Destroy()
		{
			// Unsubscribing stops the manager from calling UpdateCallStack on a destroyed view.
			GMDebug.DebuggerManager.OnCallstackUpdated.Remove(UpdateCallStack);
			base.Destroy();
		}
		#endregion

		#region Saving
		public void Load(XmlElement _node)
		{
			LayoutManager.BasicLoad<Debugger_CallStackView>(this, _node);
		}

		public void AddLayout(XmlElement _node, LayoutInstanceID _instance)
		{
			LayoutManager.BasicAddLayout<Debugger_CallStackView>(this, _node, _instance, true);
		}

		public XmlElement Save(XmlElement _parentNode, XmlDocument _parentDocument)
		{
			return LayoutManager.BasicSave(this, _parentNode, _parentDocument);
		}
		#endregion
	}
}
