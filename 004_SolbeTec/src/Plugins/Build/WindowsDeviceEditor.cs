/*
 * Provides one editor window for the Windows platform's user devices, where each row holds a
 * display name, host name, user name and password. Opening fills the rows from the Windows device
 * manager's settings. Closing rebuilds those settings from the rows, encrypts each password with
 * the current user's salt, and saves them. The window reference and the connection-check state are
 * static, so every instance shares one window and one pending check result. A connection check
 * runs on a background task that only writes a status field under a lock; Tick, run on the IDE
 * tick, reads that status, shows the result dialog and resets the status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.User;
using Window = SolbeTec.GUI.Window;

namespace SolbeTec.Plugins.Build
{
	[Module("Windows Device Editor", "Allows management of devices for each platform")]
    public class WindowsDeviceEditor : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Shared by all instances: non-null while the editor window exists. OnDestroyed clears it,
        /// so the next Initialise opens a new window.
        /// </summary>
        static Window m_editorWindow = null;
        /// <summary>
        /// Used only as the lock object guarding m_connectionStatus and m_connectionHost between
        /// the check task and Tick.
        /// </summary>
        static System.Threading.Mutex m_connectionMutex = new System.Threading.Mutex();
        /// <summary>
        /// Set to Checking when a check starts, then to Success or Failed when the task ends; Tick
        /// turns Success or Failed back into Idle after showing a dialog.
        /// </summary>
        static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
        /// <summary>
        /// Host named in the result dialog; a later check overwrites it.
        /// </summary>
        static string m_connectionHost = "";

        private ModulePackage m_ide;

        public ModulePackage Package { get { return m_ide; } }

        public void Initialise(ModulePackage _ide)
        {
            // A second activation while the window is open does not keep this instance: the
            // instance is deactivated and the existing window is brought into view.
            if(m_editorWindow != null)
            {
                // Focus the window if already open
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                _ide.WindowManager.SetFocus(m_editorWindow);
                _ide.WindowManager.PanToGadget(m_editorWindow);
                return;
            }

            m_ide = _ide;

            // Check if we are opening on a layout or just opening
            if (_ide.Params != null)
            {
                // The first parameter is a layout node when a saved layout is being restored. Any
                // other parameter, or an empty array, falls through to a plain open.
                if (_ide.Params.Length != 0)
                {
                    XmlNode node = _ide.Params[0] as XmlNode;
                    if(node != null)
                    {
                        LoadProjectLayout(node);
                        return;
                    }
                }

                OpenEditor();
            }
        }

        Window OpenEditor()
        {
            // The layout must produce exactly one gadget and it must be a Window; anything else
            // throws.
            List<IGadget> created = m_ide.WindowManager.CreateLayout("WindowsDeviceEditor");
            if (created == null || created.Count != 1 || created[0] as Window == null)
            {
                throw new System.Exception();
            }

            // Event handlers and rows are set up only for a new window; an existing window is just
            // focused and panned to below.
            if(m_editorWindow == null)
            {
                m_editorWindow = created[0] as Window;

                m_ide.WindowManager.AddWindow(m_editorWindow);

                // Clearing the shared reference on destroy is what lets a later Initialise create
                // the window again.
                m_editorWindow.OnDestroyed.DoEveryTime((_) => { OnDestroyed(); });

                // Saving happens at the start of closing, while the row gadgets can still be read.
                m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

                var btn_add = m_editorWindow.FindGadget<Button>("add");
                var btn_clear = m_editorWindow.FindGadget<Button>("clear");
                // Either button may be missing from the layout; only the ones found are wired.
                if(btn_add != null)
                {
                    btn_add.OnButtonClick.DoEveryTime(AddDevice);
                }
                if(btn_clear != null)
                {
                    btn_clear.OnButtonClick.DoEveryTime(ClearKeys);
                }
                UpdateList();
            }
            m_ide.WindowManager.SetFocus(m_editorWindow);
            m_ide.WindowManager.PanToGadget(m_editorWindow);
            return m_editorWindow;
        }

        void OnDestroyed()
        {
            m_editorWindow = null;
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        void OnCloseBegin()
        {
            // If the Windows manager is not a WindowsDeviceManager, or the window has no device
            // stack, the stored settings are left unchanged.
            var deviceManager = User.DeviceManager.GetPlatformDeviceManager("Windows");
            WindowsDeviceManager da = deviceManager as WindowsDeviceManager;
            if (da == null)
            {
                return;
            }

            var stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
            if (stack == null)
            {
                return;
            }

            var dict = da.UserDeviceSettings;
            // The settings dictionary is emptied and rebuilt from the visible rows, so a row
            // removed in the editor drops its device. Each row is expected to hold all four named
            // fields.
            dict.Clear();
            foreach (GUIBase v in stack.StackedGadgets)
            {
                var displayname = v.FindGadget<TextBox>("displayname");
                var hostname = v.FindGadget<TextBox>("hostname");
                var username = v.FindGadget<TextBox>("username");
                var password = v.FindGadget<PasswordTextBox>("password");

                var entry = new Dictionary<string, object>();
                entry["displayname"] = displayname.Text;
                entry["hostname"] = hostname.Text;
                entry["username"] = username.Text;
                // Only the encrypted form goes into the settings; the plain password stays in the
                // text box.
                entry["encrypted_password"] = EncryptionUtil.Encrypt(password.Text, eEncryptionApproach.Key, IDE.CurrentUser.EncryptionSalt);
                // Rows with an empty display name are discarded, and a later row sharing a display
                // name replaces the earlier one.
                if(!string.IsNullOrEmpty(displayname.Text))
                    dict[displayname.Text] = entry;
            }
            DeviceManager.Save();
        }

        [PluginFunction("close_windows_device_editor", "close_project_layout", "Close Windows device editor")]
        public void close_device_editor()
        {
            if(m_editorWindow != null)
            {
                m_editorWindow.Close(eWindowCloseReason.UserAction);
            }
        }

        //
        // SaveLayout
        //
        void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            // Writes only an empty marker element, which LoadProjectLayout matches by name to
            // reopen the editor.
            XmlElement editorNode = _xmlDoc.CreateElement("WindowsDeviceEditor");
            _layoutNode.AppendChild(editorNode);
        }

        //
        // RestoreLayout
        //
        public void RestoreLayout(XmlNode _layoutNode)
        {
        }

        void LoadProjectLayout(XmlNode _layoutNode)
        {
            XmlElement layoutElement = _layoutNode as XmlElement;
            // If the node has another name, nothing is done, and Initialise then returns without
            // opening a window.
            if(layoutElement != null && layoutElement.LocalName == "WindowsDeviceEditor")
            {
                // Opening waits until the whole layout has been restored; then RestoreLayout runs
                // for the new window.
                IDE.OnCompleteLayoutRestoreDo(() =>
                {
                    OpenEditor();
                    RestoreLayout(_layoutNode);
                });
            }
        }

         void UpdateList()
         {
            // Existing rows are removed first, so repeated calls don't duplicate devices.
            var stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
            if (stack != null)
                stack.RemoveStackedGadgets();

            var deviceManager = User.DeviceManager.GetPlatformDeviceManager("Windows");
            WindowsDeviceManager da = deviceManager as WindowsDeviceManager;
            if (da == null)
            {
                return;
            }

            var u = da.UserDeviceSettings;
            // Adds one row per stored device, in the dictionary's enumeration order. If there is
            // no device stack, each AddExistingDevice call returns at once.
            foreach(object v in u.Values)
            {
                AddExistingDevice(stack, v);
            }
         }

         void AddDevice()
         {
             var stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
             if (stack == null)
             {
                 return;
             }

             // Adds a blank row; its values reach the settings only when the window starts
             // closing.
             Grid gdt = m_ide.WindowManager.CreateLayout("WindowsDeviceGadget")[0] as Grid;

             AddToPanel(stack, gdt);
         }

        void AddExistingDevice(StackPanel _stack, object _target)
        {
            // Entries that aren't string-keyed dictionaries are skipped and get no row.
            Dictionary<string, object> target = _target as Dictionary<string, object>;
            if (target == null)
            {
                return;
            }


            if (_stack == null)
            {
                return;
            }

            Grid gdt = m_ide.WindowManager.CreateLayout("WindowsDeviceGadget")[0] as Grid;
            AddToPanel(_stack, gdt);

            var displayname = gdt.FindGadget<TextBox>("displayname");
            var hostname = gdt.FindGadget<TextBox>("hostname");
            var username = gdt.FindGadget<TextBox>("username");
            var password = gdt.FindGadget<PasswordTextBox>("password");
            // The displayname, hostname, username and encrypted_password keys must be present,
            // since the dictionary indexer throws on a missing key. A null value leaves that field
            // empty.
            if (target["displayname"] != null)
            {
                displayname.Text = target["displayname"] as string;
            }
            if (target["hostname"] != null)
            {
                hostname.Text = target["hostname"] as string;
            }
            if (target["username"] != null)
            {
                username.Text = target["username"] as string;
            }
            // An entry holding a plain 'password' value is rewritten in place: the encrypted form
            // is stored under encrypted_password and the plain key is removed. This changes the
            // same object held in the manager's settings.
            if (target.ContainsKey("password") && target["password"] != null) // Convert plain-text to encrypted
            {
                string plainTextPassword = target["password"] as string;
                target["encrypted_password"] = EncryptionUtil.Encrypt(plainTextPassword, eEncryptionApproach.Key, IDE.CurrentUser.EncryptionSalt);
                target.Remove("password");
            }
            if (target["encrypted_password"] != null)
            {
                string encryptedPassword = target["encrypted_password"] as string;
                // The text box shows the decrypted password; OnCloseBegin encrypts it again with
                // the same salt.
                password.Text = EncryptionUtil.Decrypt(encryptedPassword, eEncryptionApproach.Key, IDE.CurrentUser.EncryptionSalt);
            }
        }

         void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
         {
            TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname");
            // Host names are trimmed when input completes, so ' host ' is stored as 'host'.
            hostname.OnInputComplete.DoEveryTime((_) => { hostname.Text = hostname.Text.Trim(); });

            _stack.AddGadget(_targetGadget);

            var btn_remove = _targetGadget.FindGadget<Button>("remove");
            // Removing a row only changes the editor; the device leaves the settings when closing
            // rebuilds them.
            btn_remove.OnButtonClick.DoEveryTime(() =>
            {
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            });

            var btn_check = _targetGadget.FindGadget<Button>("check");
            // The check button is optional in the row layout.
            if(btn_check != null)
                btn_check.OnButtonClick.DoEveryTime(() => { TestConnection(_targetGadget); });
        }
    
        void TestConnection(GUIBase _targetGadget)
        {
            var hostname = _targetGadget.FindGadget<TextBox>("hostname");
            var username = _targetGadget.FindGadget<TextBox>("username");
            var password = _targetGadget.FindGadget<PasswordTextBox>("password");

            // A row missing any of the three fields starts no check.
            if (hostname == null || username == null || password == null)
                return;

            // The host is recorded before the task starts, so Tick can name it in the dialog.
            lock (m_connectionMutex)
            {
                m_connectionStatus = eConnectionStatus.Checking;
                m_connectionHost = hostname.Text;
            }

            Task task = new Task(
                () =>
                {
                    // This runs off the UI thread; only the status change is shared with Tick, and
                    // it is made under the lock.
                    if (Common.TestConnection(hostname.Text, username.Text, password.Text, null, null))
                    {
                        lock (m_connectionMutex)
                        {
                            m_connectionStatus = eConnectionStatus.Success;
                        }
                    }
                    else
                    {
                        lock (m_connectionMutex)
                        {
                            m_connectionStatus = eConnectionStatus.Failed;
                        }
                    }

                    // The progress bar is completed from the window manager's post-input step, not
                    // from inside the task.
                    WindowManager.OnPostInput.DoOnce(() =>
                        {
                            m_ide.WindowManager.CompleteProgressBar("checking_device");
                        });
                });
            
            // The progress bar is shown before the task starts, so even a fast check completes a
            // bar that already exists.
            m_ide.WindowManager.UpdateProgressBar("checking_device", 0.0f, true);
            task.Start();
        }

        void ClearKeys()
        {
            // Runs the bundled executable under the runtime location with the -cleanup argument,
            // asynchronously.
            CmdProcess process = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.None, true);
            process.RunAsync(true);
        }

        //
        //  tick
        //
        [PluginFunction("WindowsDeviceEditor_tick", "ide_tick", "Tick the Windows Device Editor so gadgets are created on the right thread.")]
        public void Tick()
        {
            lock (m_connectionMutex)
            {
                // Checking and Idle show nothing, so each finished check produces one dialog and
                // then returns to Idle.
                if (eConnectionStatus.Failed == m_connectionStatus)
                {
                    MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;
                }
                else if (eConnectionStatus.Success == m_connectionStatus)
                {
                    MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;
                }
            }
        }

        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call changes state; later calls, including the finalizer's, have no
            // effect.
            if (!disposed)
            {	
				disposed = true;
            }
        }

        ~WindowsDeviceEditor()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }
        #endregion // end IDisposable Support
    }
}
