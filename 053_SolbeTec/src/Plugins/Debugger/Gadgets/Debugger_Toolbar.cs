/*
 * Drives the debugger toolbar: its buttons send run, break, restart, step and realtime commands
 * through `DebuggerManager` events, and it keeps the buttons' enabled state in step with the game.
 * Each click handler checks the connection, then raises the matching manager event. For continue,
 * break, restart and realtime, the toolbar is itself subscribed, so its own clicks come back
 * through the `Other*` handlers, which update the buttons. The step handlers only set the shared
 * `m_running` flag. `ConnectionChanged` recomputes every button from `m_connection` and
 * `m_running`, and `Destroy` removes the manager subscriptions.
 */
using System.Xml;

using SolbeTec.GMDebug.Networking;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Graphics;
using SolbeTec.GMDebug.Debugger;
using SolbeTec.Core.Utils;
using SolbeTec.GMDebug;

namespace SolbeTec.Plugins.Debugger.Gadgets
{
    public class Debugger_Toolbar : ScrollPanel, IGadget, IDebugView
    {
        /// <summary>
        /// Holds the last confirm-close dialog shown, so that a second click on close can close it
        /// before opening a new one.
        /// </summary>
        Window m_closeDialog = null;

        /// <summary>
        /// Last connection state seen by `ConnectionChanged`; `Connected` and all the button-state
        /// rules read from this, not from `DebuggerManager` directly.
        /// </summary>
        eConnectionState m_connection;
        public bool Connected { get { return m_connection == eConnectionState.Connected; } }
        /// <summary>
        /// True while the game is thought to be running. It enables break and stop and disables run
        /// and the three step buttons while connected.
        /// </summary>
        bool m_running = true;

        public Debugger_Toolbar()
        {
            ScrollPanelFlags = eScrollPanelFlags.HideScrollbar;
            // These handlers stay subscribed for the toolbar's lifetime and are removed in
            // `Destroy`.
            DebuggerManager.OnContinue.DoEveryTime(OtherContinue);
            DebuggerManager.OnBreak.DoEveryTime(OtherBreak);
            DebuggerManager.OnRestartGame.DoEveryTime(OtherRestartGame);
            DebuggerManager.OnToggleRealtimeUpdates.DoEveryTime(OtherToggleRealtime);
            DebuggerManager.OnConnectionChanged.DoEveryTime(ConnectionChanged);

            // The layout-created handler is attached before `AddLayout`, so it is already
            // registered whenever the layout-created event is raised for this layout.
            OnLayoutCreated.DoEveryTime(Callback_LayoutCreated);

            LayoutID layout = LayoutManager.RetrieveLayoutID("Debugger_Toolbar");
            AddLayout(LayoutManager.RetrieveLayout(layout), null);
        }

        public void Reset()
        {
            // Sets the state to disconnected, which deactivates every button. `m_running` is then
            // set to true, so after a reconnect break and stop start enabled and run and steps
            // start disabled.
            ConnectionChanged(eConnectionState.Disconnected);
            m_running = true;
        }

        void Callback_LayoutCreated()
        {
            Button btn_run = FindGadget<Button>("btn_run", true);
            Button btn_break = FindGadget<Button>("btn_break", true);
            Button btn_restart = FindGadget<Button>("btn_restart", true);

            Button btn_into = FindGadget<Button>("btn_step_into", true);
            Button btn_over = FindGadget<Button>("btn_step_over", true);
            Button btn_out = FindGadget<Button>("btn_step_out", true);

            ToggleButton btn_realtime = FindGadget<ToggleButton>("btn_realtime", true);

            Button btn_close = FindGadget<Button>("btn_close", true);
            
            // The starting `Deactivated` values set here are overwritten by the
            // `ConnectionChanged` call at the end of this method. `btn_stop` gets no click handler
            // here, only its enabled state in `ConnectionChanged`.
            if (btn_run != null)
            {
                btn_run.Deactivated = true;

                btn_run.OnButtonClick.DoEveryTime(Continue);
            }

            if (btn_break != null)
            {
                btn_break.Deactivated = !Connected;

                btn_break.OnButtonClick.DoEveryTime(Break);
            }

            if (btn_restart != null)
            {
                btn_restart.Deactivated = !Connected;

                btn_restart.OnButtonClick.DoEveryTime(RestartGame);
            }

            if (btn_into != null)
            {
                btn_into.Deactivated = true;

                btn_into.OnButtonClick.DoEveryTime(StepInto);
            }

            if (btn_over != null)
            {
                btn_over.Deactivated = true;

                btn_over.OnButtonClick.DoEveryTime(StepOver);
            }

            if (btn_out != null)
            {
                btn_out.Deactivated = true;

                btn_out.OnButtonClick.DoEveryTime(StepOut);
            }

            if (btn_realtime != null)
            {
                btn_realtime.Deactivated = !Connected;

                btn_realtime.OnButtonClick.DoEveryTime(ToggleRealtime);
            }
            if (btn_close != null)
            {
                btn_close.OnButtonClick.DoEveryTime(close_onClick);
                // Local function, so it can be removed from `OnButtonClick` by name once the user
                // confirms closing.
                void close_onClick()
                {
                    // Picks the message key by connection state, so the confirmation can say
                    // whether a game is attached.
                    string title = Connected ?
                        "Debugger_CloseMessage_Game" :
                        "Debugger_CloseMessage_NoGame";

                    if (m_closeDialog != null)
                    {
                        m_closeDialog.Close(eWindowCloseReason.Code);
                    }

                    // The dialog is shown on the desktop that contains a point taken from this
                    // toolbar's rectangles; `_AreYouSure` receives the user's choice.
                    m_closeDialog = ConfirmDialog.ShowDialog("OKCancelDialog", _AreYouSure, title, "Dialog_AreYouSure", "machine.General Settings.Debugging.AutomaticCloseChoice", true, DesktopManager.FindContainingDesktop(new ipoint(AbsoluteMouseInputRect.x, AbsoluteContentRect.y)), null, false, null);
                    void _AreYouSure(ConfirmDialog.eResult _choice)
                    {
                        if (_choice == ConfirmDialog.eResult.Cancel)
                        {
                            return;
                        }

                        // After confirmation the handler is removed and the button deactivated, so
                        // `DebuggerModule.Close` cannot be triggered twice.
                        btn_close.OnButtonClick.Remove(close_onClick);
                        btn_close.Deactivated = true;

                        DebuggerModule.Close();
                    }
                } //!btn_close.OnButtonClick.
            } //!btn_close != null

            // Syncs all buttons with the manager's current connection, since the layout may be
            // created after the connection state has already changed.
            ConnectionChanged(DebuggerManager.Connection);
        }

        void ConnectionChanged(eConnectionState _connection)
        {
            // Dropping out of Connected marks the game as not running. Example: if the game was
            // connected and running and then disconnects, `m_running` becomes false, so on the
            // next connect run and step are enabled and break and stop are disabled.
            if (m_connection == eConnectionState.Connected && _connection != eConnectionState.Connected)
            {
                m_running = false;
            }

            m_connection = _connection;

            Button btn_run = FindGadget<Button>("btn_run", true);
            Button btn_break = FindGadget<Button>("btn_break", true);
            Button btn_restart = FindGadget<Button>("btn_restart", true);
            Button btn_stop = FindGadget<Button>("btn_stop", true);

            Button btn_into = FindGadget<Button>("btn_step_into", true);
            Button btn_over = FindGadget<Button>("btn_step_over", true);
            Button btn_out = FindGadget<Button>("btn_step_out", true);

            // The realtime toggle is fetched as a `ToggleButton` but held as a `Button`; only
            // `Deactivated` and `Pressed` are used.
            Button btn_realtime = FindGadget<ToggleButton>("btn_realtime", true);

            if (btn_run != null)
            {
                btn_run.Deactivated = !Connected || m_running;
            }

            if (btn_break != null)
            {
                btn_break.Deactivated = !Connected || !m_running;
            }

            if (btn_restart != null)
            {
                btn_restart.Deactivated = !Connected;
            }

            if (btn_stop != null)
            {
                btn_stop.Deactivated = !Connected || !m_running;
            }

            if (btn_into != null)
            {
                btn_into.Deactivated = !Connected || m_running;
            }

            if (btn_over != null)
            {
                btn_over.Deactivated = !Connected || m_running;
            }

            if (btn_out != null)
            {
                btn_out.Deactivated = !Connected || m_running;
            }

            if (btn_realtime != null)
            {
                btn_realtime.Deactivated = !Connected;
                // The pressed state is copied from the manager's realtime setting, not from the
                // button's previous state.
                btn_realtime.Pressed = DebuggerManager.RealtimeUpdates;
            }
        }

        /// <summary>
        /// Raises `OnContinue` only while connected. Because this toolbar subscribes
        /// `OtherContinue`, the event has at least this listener while the toolbar exists, and the
        /// click comes back to update the buttons.
        /// </summary>
        void Continue()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }
            if (DebuggerManager.OnContinue.HasListeners)
            {
                DebuggerManager.OnContinue.Throw();
            }
        }

        void OtherContinue()
        {
            // The running flag is recorded even when disconnected; the button updates below happen
            // only while connected.
            m_running = true;

            if (!Connected)
            {
                return;
            }

            Button btn_run = FindGadget<Button>("btn_run", true);
            Button btn_break = FindGadget<Button>("btn_break", true);

            if (btn_run != null)
            {
                btn_run.Deactivated = true;
            }
            if (btn_break != null)
            {
                btn_break.Deactivated = false;
            }

            Button btn_into = FindGadget<Button>("btn_step_into", true);
            Button btn_over = FindGadget<Button>("btn_step_over", true);
            Button btn_out = FindGadget<Button>("btn_step_out", true);

            if (btn_into != null)
            {
                btn_into.Deactivated = true;
            }
            if (btn_over != null)
            {
                btn_over.Deactivated = true;
            }
            if (btn_out != null)
            {
                btn_out.Deactivated = true;
            }
        }

        void Break()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnBreak.HasListeners)
            {
                DebuggerManager.OnBreak.Throw();
            }
        }

        /// <summary>
        /// Mirror of `OtherContinue`: marks the game as paused, then enables run and the step
        /// buttons and disables break.
        /// </summary>
        void OtherBreak()
        {
            m_running = false;

            if (!Connected)
            {
                return;
            }

            Button btn_run = FindGadget<Button>("btn_run", true);
            Button btn_break = FindGadget<Button>("btn_break", true);

            if (btn_run != null)
            {
                btn_run.Deactivated = false;
            }
            if (btn_break != null)
            {
                btn_break.Deactivated = true;
            }

            Button btn_into = FindGadget<Button>("btn_step_into", true);
            Button btn_over = FindGadget<Button>("btn_step_over", true);
            Button btn_out = FindGadget<Button>("btn_step_out", true);

            if (btn_into != null)
            {
                btn_into.Deactivated = false;
            }
            if (btn_over != null)
            {
                btn_over.Deactivated = false;
            }
            if (btn_out != null)
            {
                btn_out.Deactivated = false;
            }
        }

        void RestartGame()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnRestartGame.HasListeners)
            {
                DebuggerManager.OnRestartGame.Throw();
            }
        }

        void OtherRestartGame()
        {
            // Sets the flag and then reuses `OtherContinue`, which sets it again and applies the
            // running button layout.
            m_running = true;

            if (!Connected)
            {
                return;
            }

            OtherContinue();
        }

        /// <summary>
        /// Marks the game as paused before the connection check, but changes no buttons. They keep
        /// their state until a break, continue or connection event updates them. The same holds for
        /// `StepOver` and `StepOut`.
        /// </summary>
        void StepInto()
        {
            m_running = false;

            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepInto.HasListeners)
            {
                DebuggerManager.OnStepInto.Throw();
            }
        }

        void StepOver()
        {
            m_running = false;

            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepOver.HasListeners)
            {
                DebuggerManager.OnStepOver.Throw();
            }
        }

        void StepOut()
        {
            m_running = false;

            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            if (DebuggerManager.OnStepOut.HasListeners)
            {
                DebuggerManager.OnStepOut.Throw();
            }
        }

        void ToggleRealtime()
        {
            if (DebuggerManager.Connection != eConnectionState.Connected)
            {
                return;
            }

            ToggleButton btn_realtime = FindGadget<ToggleButton>("btn_realtime", true);

            if (btn_realtime == null)
            {
                return;
            }

            // Sends the toggle's current `Pressed` value, so listeners, including
            // `OtherToggleRealtime`, receive the state the button shows after the click.
            bool pressed = btn_realtime.Pressed;

            if (DebuggerManager.OnToggleRealtimeUpdates.HasListeners)
            {
                DebuggerManager.OnToggleRealtimeUpdates.Throw(pressed);
            }
        }

        /// <summary>
        /// Applies a realtime change raised by any sender to the toggle, so it follows changes made
        /// outside this toolbar.
        /// </summary>
        void OtherToggleRealtime(bool _enabled)
        {
            if (!Connected)
            {
                return;
            }

            ToggleButton btn_realtime = FindGadget<ToggleButton>("btn_realtime", true);

            if (btn_realtime == null)
            {
                return;
            }

            btn_realtime.Pressed = _enabled;
        }

        /// <summary>
        /// Load, `AddLayout` and `Save` hand this gadget to the generic `LayoutManager` helpers for
        /// XML layout handling.
        /// </summary>
        public void Load(XmlElement _node)
        {
            LayoutManager.BasicLoad<Debugger_Toolbar>(this, _node);
        }

        public void AddLayout(XmlElement _node, LayoutInstanceID _layout)
        {
            LayoutManager.BasicAddLayout<Debugger_Toolbar>(this, _node, _layout);
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _document)
        {
            return LayoutManager.BasicSave(this, _parentNode, _document);
        }

        /// <summary>
        /// Unsubscribes the same five handlers attached in the constructor, so the manager's events
        /// stop calling into a destroyed toolbar.
        /// </summary>
        public override void Destroy()
        {
            DebuggerManager.OnContinue.Remove(OtherContinue);
            DebuggerManager.OnBreak.Remove(OtherBreak);
            DebuggerManager.OnRestartGame.Remove(OtherRestartGame);
            DebuggerManager.OnToggleRealtimeUpdates.Remove(OtherToggleRealtime);
            DebuggerManager.OnConnectionChanged.Remove(ConnectionChanged);

            base.Destroy();
        }
    }
}
