/*
 * Shows the debugger's current call stack as a one-column table of labels, rebuilt from scratch
 * each time DebuggerManager raises OnCallstackUpdated. The constructor subscribes to that event
 * and to OnLayoutCreated before building the layout, so Callback_LayoutCreated can find the table,
 * add the heading and copy button, and fill it from DebuggerManager.GetCallstack(). Each frame
 * becomes a row whose caption CopyCallstackToClipboard later reads back. Double-clicking a row
 * raises OnStackFrameSelected with that frame, and Destroy drops the callstack subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.Utils;
using Core.CoreOS.System;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    internal class Debugger_CallStackView : GUIBase, IGadget, IDebugView
    {
        /// <summary>
        /// Set only by Callback_LayoutCreated; UpdateCallStack and the copy handler use it without
        /// a null check.
        /// </summary>
        private GUI.Gadgets.TableGadget m_table;

        public Debugger_CallStackView()
            : base()
        {
            // Subscribed before the layout exists, so an update that arrives early reaches
            // UpdateCallStack while m_table is still unset.
            DebuggerManager.OnCallstackUpdated.DoEveryTime(UpdateCallStack);

            base.OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("Debugger_CallStackView")), null);

            // Raising OnLayoutCreated here runs Callback_LayoutCreated, because that handler was
            // registered just above.
            LayoutCreated();
        }

        #region IDebugView Implementation

        public void Reset()
        {
            // Passing null takes the empty branch of UpdateCallStack and leaves only the
            // placeholder row.
            UpdateCallStack(null);
        }

        #endregion

        private void Callback_LayoutCreated()
        {
            m_table = FindGadget<TableGadget>("table", true);

            if (m_table == null)
            {
                NorraVio.MissingLayout("Debugger_CallStackView", "Callback_LayoutCreated", "/home/runner/work/SolbeTec/SolbeTec/SolbeTec/IDE/Plugins/Debugger/Gadgets/Debugger_CallstackView.cs", 42);
                return;
            }

            m_table.SetHeadings(["Debugger_CallStack_Name"]);
            m_table.SetHeaderStyle("debugger_callstack_table_header");

            var copyButton = new Button
            {
                StyleName = "debugger_callstack_copy_button"
            };
            // Index -1 is passed through to AddGadget for the copy button in the header.
            m_table.Header.AddGadget(copyButton, -1);
            copyButton.OnButtonClick.DoEveryTime(CopyCallstackToClipboard);

            UpdateCallStack(DebuggerManager.GetCallstack());
        }

        private void CopyCallstackToClipboard()
        {
            // copy the entries to the clipboard
            var sb = new StringBuilder();
            var rows = m_table.ListBox.Items.OfType<TableRow>();
            foreach (var row in rows)
            {
                // Rows whose first gadget is not a Label, or whose Caption is null or empty, add
                // no line.
                string entryText = (row.GetGadget(0) as Label)?.Caption;
                if (!string.IsNullOrEmpty(entryText))
                {
                    // Each caption goes on its own line, in table order.
                    sb.AppendLine(entryText);
                }
            }

            SystemClipboard.SetText(sb.ToString());
        }

        private void UpdateCallStack(List<StackFrame> _callstack)
        {
            // Earlier rows are cleared first, so every update shows only the latest stack.
            m_table.RemoveAllItems(true);

            if ((_callstack == null) || (_callstack.Count == 0))
            {
                m_table.AddRow(new GUIBase[1] {
                new Label
                {
                    LocalisationCaption = "Debugger_CallStack_Empty"
                }
                }, null, true);

                return;
            }

            // Check to see if the callstack contains more than just global scripts - if not then display empty
            int num_global_frames = 0;
            foreach (var frame in _callstack)
            {
                // Frames with no Resource count as global-script frames.
                if (frame.ScriptPos.Resource == null)
                {
                    num_global_frames++;
                }
            }

            // For example, three frames that all lack a Resource give 3 == 3, so the placeholder
            // row is shown instead of the frames.
            if (_callstack.Count == num_global_frames)
            {
                m_table.AddRow(new GUIBase[1] {
                new Label
                {
                    LocalisationCaption = "Debugger_CallStack_Empty"
                }
                }, null, true);

                return;
            }

            foreach (var frame in _callstack)
            {
                var label = new Label();

                string frameName;
                // A global frame shows only its DisplayName. A frame with a Resource shows the
                // resource name, followed by "::" and the DisplayName when that is non-empty.
                if (frame.ScriptPos.Resource == null)
                {
                    frameName = frame.ScriptPos.DisplayName;
                }
                else if (string.IsNullOrEmpty(frame.ScriptPos.DisplayName))
                {
                    frameName = frame.ScriptPos.Resource.name;
                }
                else
                {
                    frameName = frame.ScriptPos.Resource.name + "::" + frame.ScriptPos.DisplayName;
                }

                // If the Subresource is a GMEvent, its localised short name is appended after " :
                // ".
                if (frame.ScriptPos.Subresource is GMEvent)
                {
                    frameName += string.Format(" : {0}", ResourcesHelper.GetLocalisedShortName((GMEvent)frame.ScriptPos.Subresource));
                }
                frameName += " : Line " + (frame.ScriptPos.Line + 1);

                label.Caption = frameName;
                GUIBase item = m_table.AddRow(new GUIBase[1] { label }, null, true);
                item.ToolTipLocalisationCaption = "Debugger_StackFrame_Tooltip";
                // Each handler captures the frame of its own row.
                var frame1 = frame;
                item.OnMouseLeftDoubleClick.DoEveryTime(
                    (_x, _y, _button) =>
                    {
                        // The event is raised only when something is listening.
                        if (DebuggerManager.OnStackFrameSelected.HasListeners)
                        {
                            DebuggerManager.OnStackFrameSelected.Throw(new object[] { frame1 });
                        }
                    }
                );
            }
        }

        public override void Destroy()
        {
            DebuggerManager.OnCallstackUpdated.Remove(UpdateCallStack);
            base.Destroy();
        }

        #region Layout Utils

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
