/*
 * Provides the IDE window for editing the PS4 platform's user device list, where each device is
 * one row of display name, host name, user name and password gadgets in the 'device_stack' panel.
 * Initialise either refocuses the one shared window or builds it, at once or after a saved layout
 * is restored. UpdateList fills the rows from PS4DeviceManager.UserDeviceSettings, and
 * OnCloseBegin writes every row back into that dictionary, encrypting each password with the
 * current user's salt, before DeviceManager.Save. Row buttons remove a row or run plink to check
 * that the device answers over SSH, and the window's clear button runs putty -cleanup. The window
 * reference is static, so all instances share one editor window until it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    [Module("PS4 Device Editor", "Allows management of devices for each platform")]
    public class PS4DeviceEditor : IProvideIDE, IDisposable, IShortcutContext
    {
        private ModulePackage m_ide;
        /// <summary>
        /// Shared by every instance: a non-null value means an editor window is open, and
        /// Initialise then refocuses it instead of building a second one.
        /// </summary>
        private static Window m_editorWindow = null;
        private bool disposed = false;
        
        public ModulePackage Package => m_ide;

        /// <summary>
        /// When a window already exists, this instance deactivates itself and the existing window
        /// is focused and panned to, leaving m_ide unset here. Otherwise the first parameter
        /// decides: an XmlNode means a saved layout to restore, and anything else, including an
        /// empty array, opens the editor now. If Params is null, nothing is opened.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            if (m_editorWindow != null)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                _ide.WindowManager.SetFocus(m_editorWindow, true, false);
                _ide.WindowManager.PanToGadget(m_editorWindow);
            }
            else
            {
                m_ide = _ide;
                if (_ide.Params != null)
                {
                    if (_ide.Params.Length > 0 && _ide.Params[0] is XmlNode layoutNode)
                    {
                        LoadProjectLayout(layoutNode);
                    }
                    else
                    {
                        OpenEditor();
                    }
                }
            }
        }
        
        /// <summary>
        /// The 'PS4DeviceEditor' layout must yield exactly one Window or an exception is thrown.
        /// The layout is built on every call, but it is kept only when no window is stored. In that
        /// case it is registered, hooked to its close, destroy, add and clear events, and filled
        /// from the saved devices. In both cases the stored window is then focused and returned.
        /// </summary>
        private Window OpenEditor()
        {
            var layout = m_ide.WindowManager.CreateLayout("PS4DeviceEditor");
            if (layout == null || layout.Count != 1 || !(layout[0] is Window))
            {
                throw new Exception();
            }

            if (m_editorWindow == null)
            {
                m_editorWindow = layout[0] as Window;
                
                m_ide.WindowManager.AddWindow(m_editorWindow, false, false);
                
                // Destroy clears the static reference, so the next Initialise builds a fresh
                // window rather than focusing one that is gone.
                m_editorWindow.OnDestroyed.DoEveryTime(delegate(GUIBase _)
                {
                    OnDestroyed();
                } );
                m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

                
                // Both buttons are optional in the layout; a missing one is simply not wired.
                Button add = m_editorWindow.FindGadget<Button>("add");
                Button clear = m_editorWindow.FindGadget<Button>("clear");
                if (add != null)
                {
                    add.OnButtonClick.DoEveryTime(this.AddDevice);
                }

                if (clear != null)
                {
                    clear.OnButtonClick.DoEveryTime(ClearKeys);
                }
                
                UpdateList();
            }
            
            m_ide.WindowManager.SetFocus(m_editorWindow, true, false);
            m_ide.WindowManager.PanToGadget(m_editorWindow);
            return m_editorWindow;
        }

        private void OnDestroyed()
        {
            m_editorWindow = null;
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        /// <summary>
        /// Rebuilds the whole device dictionary from the rows on screen. Existing entries are
        /// cleared first, so a row removed in the editor also disappears from the saved settings.
        /// Each password is stored only in encrypted form, under 'encrypted_password', using the
        /// current user's encryption salt. Nothing is cleared or saved if either the manager or the
        /// stack panel can't be found.
        /// </summary>
        private void OnCloseBegin()
        {
            PS4DeviceManager manager = DeviceManager.GetPlatformDeviceManager("ps4") as PS4DeviceManager;
            StackPanel stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
            if (manager != null && stack != null)
            {
                manager.UserDeviceSettings.Clear();
                foreach (GUIBase g in stack.StackedGadgets)
                {
                    TextBox displayNameBox = g.FindGadget<TextBox>("displayname");
                    TextBox hostnameBox = g.FindGadget<TextBox>("hostname");
                    TextBox usernameBox = g.FindGadget<TextBox>("username");
                    PasswordTextBox passwordBox = g.FindGadget<PasswordTextBox>("password");
                    
                    Dictionary<string, object> data = new();
                    data["displayname"] = displayNameBox.Text;
                    data["hostname"] = hostnameBox.Text;
                    data["username"] = usernameBox.Text;
                    data["encrypted_password"] =
                        EncryptionUtil.Encrypt(passwordBox.Text, eEncryptionApproach.kEAT_Indirect, IDE.CurrentUser.EncryptionSalt);
                    
                    // Rows with an empty display name are dropped. Display names are the keys, so a
                    // later row with the same name replaces an earlier one.
                    if (!string.IsNullOrEmpty(displayNameBox.Text))
                    {
                        manager.UserDeviceSettings[displayNameBox.Text] = data;    
                    }
                }
                // Persists the device settings once the dictionary has been rebuilt from the rows.
                DeviceManager.Save();
            }
        }
        
        /// <summary>
        /// Registered as a command; when no editor is open it does nothing, otherwise it closes the
        /// window with a user-action reason.
        /// </summary>
        [PluginFunction("close_ps4_device_editor", "close_project_layout", "Close PS4 device editor", "function", null)]
        public void close_device_editor()
        {
            if (m_editorWindow != null)
            {
                m_editorWindow.Close(eWindowCloseReason.UserAction);
            }
        }
        
        /// <summary>
        /// Writes an empty 'PS4DeviceEditor' element; LoadProjectLayout matches that element name
        /// to reopen the editor, so the element's presence alone records that the editor was open.
        /// </summary>
        private void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            XmlElement deviceNode = _xmlDoc.CreateElement("PS4DeviceEditor");
            _layoutNode.AppendChild(deviceNode);
        }
        
        /// <summary>
        /// Runs right after OpenEditor during a layout restore; the saved element carries no data
        /// to apply.
        /// </summary>
        public void RestoreLayout(XmlNode _layoutNode)
        {
        }
        
        /// <summary>
        /// Only an element named 'PS4DeviceEditor' is acted on, and any other node opens no window.
        /// Opening is put off until the IDE has finished restoring the whole layout.
        /// </summary>
        private void LoadProjectLayout(XmlNode _layoutNode)
        {
            if (_layoutNode is XmlElement e && e.LocalName == "PS4DeviceEditor")
            {
                IDE.OnCompleteLayoutRestoreDo(delegate()
                {
                    OpenEditor();
                    RestoreLayout(_layoutNode);
                });
            }
        }
        
        /// <summary>
        /// Replaces all rows with one row per stored device, in the dictionary's enumeration order.
        /// If the stack panel is missing, AddExistingDevice returns at once for each device, so no
        /// rows are added.
        /// </summary>
        private void UpdateList()
        {
            StackPanel stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
            stack?.RemoveStackedGadgets();
            PS4DeviceManager manager = DeviceManager.GetPlatformDeviceManager("ps4") as PS4DeviceManager;
            if (manager != null)
            {
                foreach (object device in manager.UserDeviceSettings.Values)
                {
                    AddExistingDevice(stack, device);
                }
            }
        }
        
        /// <summary>
        /// Appends a blank row built from the first element of the 'PS4DeviceGadget' layout. The
        /// row reaches the settings only when the window closes, and only if it has a display name
        /// by then.
        /// </summary>
        private void AddDevice()
        {
            StackPanel stack = m_editorWindow.FindGadget<StackPanel>("device_stack");
            if (stack == null)
                return;
            
            Grid layout = m_ide.WindowManager.CreateLayout("PS4DeviceGadget")[0] as Grid;
            AddToPanel(stack, layout);
        }
        
        /// <summary>
        /// Fills a new row from one stored device; entries that aren't a Dictionary&lt;string,
        /// object&gt; are skipped. The displayname, hostname, username and encrypted_password keys
        /// are read with the indexer, so each must be present. A null value just leaves its box
        /// empty.
        /// </summary>
        private void AddExistingDevice(StackPanel _stack, object _target)
        {
            Dictionary<string, object> deviceData = _target as Dictionary<string, object>;
            if (deviceData == null)
                return;
            
            if (_stack == null)
                return;
            
            Grid layout = m_ide.WindowManager.CreateLayout("PS4DeviceGadget")[0] as Grid;
            AddToPanel(_stack, layout);

            TextBox displayname = layout.FindGadget<TextBox>("displayname");
            TextBox hostname = layout.FindGadget<TextBox>("hostname");
            TextBox username = layout.FindGadget<TextBox>("username");
            PasswordTextBox password = layout.FindGadget<PasswordTextBox>("password");

            if (deviceData["displayname"] != null)
            {
                displayname.Text = deviceData["displayname"] as string;
            }
            if (deviceData["hostname"] != null)
            {
                hostname.Text = deviceData["hostname"] as string;
            }
            if (deviceData["username"] != null)
            {
                username.Text = deviceData["username"] as string;
            }
            // An older plaintext 'password' entry is converted in place: it is encrypted into
            // 'encrypted_password' and removed. This changes the stored dictionary itself, so the
            // next save holds only the encrypted form.
            if (deviceData.ContainsKey("password") && deviceData["password"] != null)
            {
                string pw = deviceData["password"] as string;
                deviceData["encrypted_password"] =
                    EncryptionUtil.Encrypt(pw, eEncryptionApproach.kEAT_Indirect, IDE.CurrentUser.EncryptionSalt);
                deviceData.Remove("password");
            }
            // The stored value is decrypted with the same approach and salt that OnCloseBegin uses
            // to encrypt, so the box shows the plain password.
            if (deviceData["encrypted_password"] != null)
            {
                string pw = deviceData["encrypted_password"] as string;
                password.Text = EncryptionUtil.Decrypt(pw, eEncryptionApproach.kEAT_Indirect, IDE.CurrentUser.EncryptionSalt);;
            }
        }
        
        /// <summary>
        /// Adds the row and wires its buttons. 'remove' must exist in the row layout; it takes the
        /// row out of the panel and destroys it. 'check' is optional and tests the connection.
        /// </summary>
        private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
        {
            _stack.AddGadget(_targetGadget);
            Button remove = _targetGadget.FindGadget<Button>("remove");
            remove.OnButtonClick.DoEveryTime((() =>
            {
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            }));
                
            Button check = _targetGadget.FindGadget<Button>("check");
            if (check != null)
            {
                check.OnButtonClick.DoEveryTime((() =>
                {
                    TestConnection(_targetGadget);
                }));
            }
        }
       
        /// <summary>
        /// The boxes are read at click time, so edits made after the row was built are used. If any
        /// of the three boxes is missing, no test runs.
        /// </summary>
        private void TestConnection(GUIBase _targetGadget)
        {
            TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname");
            TextBox username = _targetGadget.FindGadget<TextBox>("username");
            PasswordTextBox password = _targetGadget.FindGadget<PasswordTextBox>("password");
            if (hostname != null && username != null && password != null)
            {
                TestConnection(hostname.Text, username.Text, password.Text);
            }
        }
        
        /// <summary>
        /// Runs plink synchronously on the calling thread. It logs in with the given credentials
        /// and runs an echo remotely, and the test passes only if 'hello world' appears in standard
        /// output. The result is written to the studio console, and a 'checking_device' progress
        /// bar is shown for the duration.
        /// </summary>
        private void TestConnection(string _host, string _user, string _pass)
        {
            m_ide.WindowManager.UpdateProgressBar("checking_device", 0f, true);
            
            Process process = new Process();
            process.StartInfo.FileName = MacroExpansion.Expand("${runtimeLocation}/bin/putty/plink.exe");
            // -batch makes plink refuse a host whose key is not cached or has changed, instead of asking.
            process.StartInfo.ArgumentList.Add("-batch");
            process.StartInfo.ArgumentList.Add("-pw");
            // A null password is passed as an empty argument, so the user@host argument keeps its
            // position.
            process.StartInfo.ArgumentList.Add(_pass ?? string.Empty);
            // For example, user 'dev' and host 'kit01' give 'dev@kit01'.
            process.StartInfo.ArgumentList.Add($"{_user}@{_host}");
            // These three words form the remote command; echo joins them with single spaces,
            // producing the 'hello world' text looked for below.
            process.StartInfo.ArgumentList.Add("echo");
            process.StartInfo.ArgumentList.Add("hello");
            process.StartInfo.ArgumentList.Add("world");
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            // Closing stdin at once means anything that reads input gets end-of-input instead of
            // waiting.
            process.StandardInput.Close();

            using (StreamReader myOutput = process.StandardOutput)
            {
                string result = myOutput.ReadToEnd();
                // Only stdout is redirected, so plink's error text is not examined here. Any
                // output without the echoed text, including empty output, is reported as a
                // failure.
                if (result.Contains("hello world"))
                {
                    StudioConsole.Write(eOutputStream.Information, $"Connection successful!{Environment.NewLine}");
                }
                else
                {
                    StudioConsole.Write(eOutputStream.Information, $"Connection to host {_host} failed!{Environment.NewLine}");
                }
            }

            // ReadToEnd returns when plink closes its output; this loop then polls every
            // millisecond until the process has exited, and only then is it disposed.
            while (!process.HasExited)
            {
                Thread.Sleep(1);
            }
            process.Dispose();
            
            m_ide.WindowManager.CompleteProgressBar("checking_device");
        }

        /// <summary>
        /// Starts putty.exe -cleanup through CmdProcess.RunAsync. Whether the command is shown
        /// follows the ShowCommandsInCompileWindow preference, which is false when unset.
        /// </summary>
        private void ClearKeys()
        {
            bool showCommands = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);
            // putty -cleanup removes PuTTY's stored data, cached host keys included, so the next
            // connection test refuses the host until its key is stored again.
            CmdProcess updateSshHosts = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.Information, showCommands);
            updateSshHosts.RunAsync(true);
        }
        
        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only sets the disposed flag; any later call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            
            this.disposed = true;
        }

        ~PS4DeviceEditor()
        {
            Dispose(false);
        }
        #endregion
    }
}
