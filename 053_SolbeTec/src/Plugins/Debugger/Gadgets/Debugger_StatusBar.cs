/*
 * Status bar gadget showing the debug target's memory use and frame rate, plus a connection icon
 * that also works as a reconnect button. The constructor subscribes to debugger stats and
 * connection events before loading its layout. The labels and icon are looked up only when the
 * layout is created, so both handlers check for null until then. Destroy unsubscribes both
 * handlers.
 */
using System;
using System.Xml;
using SolbeTec.GMDebug;
using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    /// <summary>
    /// Status bar for the debugger showing whether it is attached, along with other stats
    /// </summary>
    public class Debugger_StatusBar : GUIBase, IGadget, IDebugView
    {
        private Label m_memory;
        private Label m_fps;
        /// <summary>
        /// Set on the first Connected state; after that, Connecting is shown as closed rather than
        /// pending.
        /// </summary>
        private bool m_hasHadConnection;
        private Image m_connection;

        public Debugger_StatusBar()
        {
            DebuggerManager.OnStatsUpdated.DoEveryTime(StatsUpdated);
            DebuggerManager.OnConnectionChanged.DoEveryTime(ConnectionChanged);

            OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

            LayoutID id = LayoutManager.RetrieveLayoutID("Debugger_StatusBar");
            AddLayout(LayoutManager.RetrieveLayout(id), null);
            HandleMouseEvents = true;
        }

        /// <summary>
        /// Forgets any earlier connection and shows zeroed stats and a disconnected icon.
        /// </summary>
        public void Reset()
        {
            m_hasHadConnection = false;
            StatsUpdated(new TargetStats());
            ConnectionChanged(eConnectionState.Disconnected);
        }

        private void Callback_LayoutCreated()
        {
            m_memory = FindGadget<Label>("label_memory", true);
            m_fps = FindGadget<Label>("label_fps", true);

            m_connection = FindGadget<Image>("image_connection", true);
            // A click reconnects only while the icon has the closed style; the style name serves
            // as the state check.
            m_connection.OnMouseDown.DoEveryTime((_x, _y, _mb) =>
            {
                // Only handle clicks on the reconnect button
                if ("debugger_image_connection_off" == m_connection.StyleName)
                {
                    DebuggerManager.Reconnect();
                }
            });

            // Fills in the current values now that the controls exist.
            StatsUpdated(DebuggerManager.GetStats());
            ConnectionChanged(DebuggerManager.Connection);
        }

        private void ConnectionChanged(eConnectionState _connection)
        {
            if (m_connection != null)
            {
                if (_connection == eConnectionState.Connected)
                {
                    m_hasHadConnection = true;
                    m_connection.StyleName = "debugger_image_connection_on";
                    m_connection.ToolTipLocalisationCaption = "Debugger_Connection_Active";
                }
                else if (_connection == eConnectionState.Connecting)
                {
                    // Only attempts made before any connection show as pending. Later attempts use
                    // the closed style, which keeps the icon clickable for Reconnect.
                    if (!m_hasHadConnection)
                    {
                        m_connection.StyleName = "debugger_image_connection_pending";
                        m_connection.ToolTipLocalisationCaption = "Debugger_Connection_Pending";
                    }
                    else
                    {
                        m_connection.StyleName = "debugger_image_connection_off";
                        m_connection.ToolTipLocalisationCaption = "Debugger_Connection_Closed";
                    }
                }
                else if (_connection == eConnectionState.ConnectionError || _connection == eConnectionState.Disconnected)
                {
                    m_connection.StyleName = "debugger_image_connection_off";
                    m_connection.ToolTipLocalisationCaption = "Debugger_Connection_Closed";
                }
            }
        }

        private void StatsUpdated(TargetStats _stats)
        {
            if (m_memory != null)
            {
                // Both memory figures come from the same MemUsed byte count, formatted by
                // DebuggerHelpers.PrettyBytes.
                m_memory.Caption = $"{DebuggerHelpers.PrettyBytes(_stats.MemUsed, 1)} KB ({DebuggerHelpers.PrettyBytes(_stats.MemUsed, 2, true)} MB)";
            }

            if (m_fps != null)
            {
                // A negative sampled frame rate is shown as 0.
                m_fps.Caption = Math.Max(0, _stats.SampledFps).ToString();
            }
        }

        public override void Destroy()
        {
            DebuggerManager.OnStatsUpdated.Remove(StatsUpdated);
            DebuggerManager.OnConnectionChanged.Remove(ConnectionChanged);

            base.Destroy();
        }

        /// <summary>
        /// The IGadget load, add-layout and save methods pass straight to LayoutManager's basic
        /// helpers.
        /// </summary>
        public void Load(XmlElement _node) { LayoutManager.BasicLoad(this, _node); }
        public void AddLayout(XmlElement _node, LayoutInstanceID _layout) { LayoutManager.BasicAddLayout(this, _node, _layout); }
        public XmlElement Save(XmlElement _parentNode, XmlDocument _document) { return LayoutManager.BasicSave(this, _parentNode, _document); }
    }
}
