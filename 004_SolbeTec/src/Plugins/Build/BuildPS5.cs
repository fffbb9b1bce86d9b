/*
 * Provides an IDE module that edits the user-defined devices held by the "ps5" platform device
 * manager, together with that manager. Initialise does one of three things: it refocuses the
 * single open editor window, opens the editor directly, or waits until a saved project layout has
 * been restored before opening it. UpdateList fills the window's device stack with one row per
 * saved entry. OnCloseBegin writes the rows back into UserDeviceSettings, encrypting each password
 * with the current user's salt, and then calls DeviceManager.Save. Each row can test its
 * connection by running plink, and the clear button runs putty with -cleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build;

[Module("PS5 Device Editor", "Allows management of devices for each platform")]
public class PS5DeviceEditor : IProvideIDE, IDisposable, IShortcutContext
{
    public ModulePackage Package => m_ide;

    public void Initialise(ModulePackage _ide)
    {
        // m_editorWindow is static, so a second module instance finds the window already open; it
        // deactivates itself and only brings that window into view.
        if (m_editorWindow != null)
        {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            _ide.WindowManager.SetFocus(m_editorWindow, true);
            _ide.WindowManager.PanToGadget(m_editorWindow);
            return;
        }

        m_ide = _ide;

        // A null Params keeps the package but opens no window.
        if (_ide.Params == null)
            return;

        if (_ide.Params.Length == 0)
        {
            OpenEditor();
            return;
        }

        // A first parameter that is an XmlNode means a saved layout is being restored; any other
        // parameter falls through to opening the editor.
        XmlNode xmlNode = _ide.Params[0] as XmlNode;

        if (xmlNode != null)
        {
            LoadProjectLayout(xmlNode);
            return;
        }

        OpenEditor();
    }

    private Window OpenEditor()
    {
        // The layout must yield exactly one gadget, and that gadget must be a Window; anything
        // else throws.
        List<IGadget> layout = m_ide.WindowManager.CreateLayout("PS5DeviceEditor");

        if (layout == null || layout.Count != 1 || !(layout[0] is Window))
            throw new Exception();

        // Handlers and rows are set up only when the window is first created; later calls just
        // focus the existing window.
        if (m_editorWindow == null)
        {
            m_editorWindow = layout[0] as Window;

            m_ide.WindowManager.AddWindow(m_editorWindow);

            // Clearing the static window on destroy lets the next Initialise build a new one.
            m_editorWindow.OnDestroyed.DoEveryTime(delegate (GUIBase _)
            {
                OnDestroyed();
            });

            // Device rows are collected when closing begins, while the row gadgets still exist.
            m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

            Button button = m_editorWindow.FindGadget<Button>("add");
            Button button2 = m_editorWindow.FindGadget<Button>("clear");

            if (button != null)
            {
                button.OnButtonClick.DoEveryTime(AddDevice);
            }
            if (button2 != null)
            {
                button2.OnButtonClick.DoEveryTime(ClearKeys);
            }

            UpdateList();
        }

        m_ide.WindowManager.SetFocus(m_editorWindow, true);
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
        PS5DeviceManager pS5DeviceManager = DeviceManager.GetPlatformDeviceManager("ps5") as PS5DeviceManager;
        StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");

        // Saving happens only when both the manager and the stack are found; otherwise closing
        // leaves the stored settings untouched.
        if (pS5DeviceManager != null && stackPanel != null)
        {
            // The stored settings are rebuilt from the visible rows, so a row removed in the
            // editor disappears from the saved devices.
            pS5DeviceManager.UserDeviceSettings.Clear();

            foreach (GUIBase child in stackPanel.StackedGadgets)
            {
                TextBox textBox = child.FindGadget<TextBox>("displayname");
                TextBox textBox2 = child.FindGadget<TextBox>("hostname");
                TextBox textBox3 = child.FindGadget<TextBox>("username");
                PasswordTextBox passwordTextBox = child.FindGadget<PasswordTextBox>("password");
                // Only the salted encryption of the typed password is kept in the entry, under
                // "encrypted_password".
                Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "displayname", textBox.Text },
                { "hostname", textBox2.Text },
                { "username", textBox3.Text },
                { "encrypted_password", EncryptionUtil.Encrypt(passwordTextBox.Text, eEncryptionApproach.Salted, IDE.CurrentUser.EncryptionSalt) }
            };

                // Rows with an empty display name are skipped, and a repeated display name keeps
                // the last such row, since the name is the dictionary key.
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    pS5DeviceManager.UserDeviceSettings[textBox.Text] = dictionary;
                }
            }

            DeviceManager.Save();
        }
    }

    [PluginFunction("close_ps5_device_editor", "close_project_layout", "Close PS5 device editor")]
    public void close_device_editor()
    {
        if (m_editorWindow != null)
        {
            m_editorWindow.Close();
        }
    }

    void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
    {
        // Only an empty PS5DeviceEditor element is written, so a saved layout records nothing
        // except that the editor was open, and RestoreLayout reads nothing back.
        XmlElement newChild = _xmlDoc.CreateElement("PS5DeviceEditor");
        _layoutNode.AppendChild(newChild);
    }

    public void RestoreLayout(XmlNode _layoutNode)
    {

    }

    void LoadProjectLayout(XmlNode _layoutNode)
    {
        XmlElement xmlElement = _layoutNode as XmlElement;

        if (xmlElement != null)
        {
            // Elements with any other name are ignored.
            if (xmlElement.LocalName != "PS5DeviceEditor")
                return;

            // Opening is deferred until the IDE has finished restoring the whole layout.
            IDE.OnCompleteLayoutRestoreDo(delegate
            {
                OpenEditor();
                RestoreLayout(_layoutNode);
            });
        }
    }

    private void UpdateList()
    {
        StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");

        // Existing rows are destroyed before rebuilding, so entries are not shown twice.
        stackPanel?.RemoveStackedGadgets(true);

        PS5DeviceManager pS5DeviceManager = DeviceManager.GetPlatformDeviceManager("ps5") as PS5DeviceManager;

        if (pS5DeviceManager != null)
        {
            // Rows follow the dictionary's enumeration order; AddExistingDevice skips values that
            // are not Dictionary<string, object> and does nothing when the stack is missing.
            foreach (object item in pS5DeviceManager.UserDeviceSettings.Values)
            {
                AddExistingDevice(stackPanel, item);
            }
        }
    }

    void AddDevice()
    {
        StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");

        if (stackPanel == null)
        {
            return;
        }

        // A new row starts with the empty fields of the PS5DeviceGadget layout and is stored only
        // when the window closes.
        Grid target = m_ide.WindowManager.CreateLayout("PS5DeviceGadget")[0] as Grid;

        AddToPanel(stackPanel, target);
    }

    private void AddExistingDevice(StackPanel _stack, object _target)
    {
        Dictionary<string, object> dictionary = _target as Dictionary<string, object>;

        if (dictionary == null)
        {
            return;
        }

        if (_stack == null)
        {
            return;
        }

        Grid grid = m_ide.WindowManager.CreateLayout("PS5DeviceGadget")[0] as Grid;

        AddToPanel(_stack, grid);

        TextBox textBox = grid.FindGadget<TextBox>("displayname");
        TextBox textBox2 = grid.FindGadget<TextBox>("hostname");
        TextBox textBox3 = grid.FindGadget<TextBox>("username");
        PasswordTextBox passwordTextBox = grid.FindGadget<PasswordTextBox>("password");

        // The displayname, hostname, username and encrypted_password keys are read with the
        // indexer, so each must exist in the entry, although its value may be null.
        if (dictionary["displayname"] != null)
        {
            textBox.Text = dictionary["displayname"] as string;
        }
        if (dictionary["hostname"] != null)
        {
            textBox2.Text = dictionary["hostname"] as string;
        }
        if (dictionary["username"] != null)
        {
            textBox3.Text = dictionary["username"] as string;
        }

        // An entry holding a plain "password" is converted in place: the password is encrypted
        // into "encrypted_password" and the plain key is removed, which changes the dictionary the
        // manager holds.
        if (dictionary.ContainsKey("password") && dictionary["password"] != null)
        {
            string password_2 = dictionary["password"] as string;
            dictionary["encrypted_password"] = EncryptionUtil.Encrypt(password_2, eEncryptionApproach.Salted, IDE.CurrentUser.EncryptionSalt);

            dictionary.Remove("password");
        }

        if (dictionary["encrypted_password"] != null)
        {
            string encrypted_password = dictionary["encrypted_password"] as string;
            // The box shows the decrypted password, and OnCloseBegin encrypts it again on close.
            passwordTextBox.Text = EncryptionUtil.Decrypt(encrypted_password, eEncryptionApproach.Salted, IDE.CurrentUser.EncryptionSalt);
        }
    }

    void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
    {
        // This method requires a "remove" button in the row; the "check" button is optional.
        _stack.AddGadget(_targetGadget);

        Button button = _targetGadget.FindGadget<Button>("remove");

        // Removing a row only detaches and destroys the gadget; the stored settings change when
        // the window closes.
        button.OnButtonClick.DoEveryTime(delegate
        {
            _stack.RemoveGadget(_targetGadget);

            _targetGadget.Destroy();
        });

        Button button2 = _targetGadget.FindGadget<Button>("check");

        if (button2 != null)
        {
            button2.OnButtonClick.DoEveryTime(delegate
            {
                TestConnection(_targetGadget);
            });
        }
    }

    void TestConnection(GUIBase _targetGadget)
    {
        TextBox textBox = _targetGadget.FindGadget<TextBox>("hostname");
        TextBox textBox2 = _targetGadget.FindGadget<TextBox>("username");
        PasswordTextBox passwordTextBox = _targetGadget.FindGadget<PasswordTextBox>("password");

        // If any of the three fields is missing, no test runs.
        if (textBox != null && textBox2 != null && passwordTextBox != null)
        {
            TestConnection(textBox.Text, textBox2.Text, passwordTextBox.Text);
        }
    }

    private void TestConnection(string _host, string _user, string _pass)
    {
        // Runs plink synchronously: it logs in with the given credentials and runs echo hello
        // world; success is judged only by finding "hello world" in standard output.
        m_ide.WindowManager.UpdateProgressBar("checking_device", 0f);

        Process process = new Process();

        process.StartInfo.FileName = MacroExpansion.Expand("${runtimeLocation}/bin/putty/plink.exe");
        // -batch makes plink refuse a host whose key is not cached or has changed, instead of asking.
        process.StartInfo.ArgumentList.Add("-batch");
        process.StartInfo.ArgumentList.Add("-pw");
        // A null password is sent as an empty argument, so the host still follows "-pw" in the
        // argument list.
        process.StartInfo.ArgumentList.Add(_pass ?? string.Empty);
        // For example, user "dev" and host "kit" give "dev@kit".
        process.StartInfo.ArgumentList.Add(_user + "@" + _host);
        process.StartInfo.ArgumentList.Add("echo");
        process.StartInfo.ArgumentList.Add("hello");
        process.StartInfo.ArgumentList.Add("world");
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;

        process.Start();

        // Closing standard input at once leaves plink no input to wait for.
        process.StandardInput.Close();

        using (StreamReader streamReader = process.StandardOutput)
        {
            // ReadToEnd blocks until plink closes its output, so the caller waits for the whole
            // attempt.
            if (streamReader.ReadToEnd().Contains("hello world"))
            {
                StudioConsole.Write(eOutputStream.Debug, "Connection successful!" + Environment.NewLine);
            }
            else
            {
                StudioConsole.Write(eOutputStream.Debug, "Connection to host " + _host + " failed!" + Environment.NewLine);
            }
        }

        // The exit is then polled every millisecond before the process is disposed and the
        // progress bar is completed.
        while (!process.HasExited)
        {
            Thread.Sleep(1);
        }

        process.Dispose();

        m_ide.WindowManager.CompleteProgressBar("checking_device");
    }

    void ClearKeys()
    {
        // The ShowCommandsInCompileWindow preference, false by default, is handed to CmdProcess
        // with the putty -cleanup command, which runs without being awaited.
        bool @bool = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);

        CmdProcess cmdProcess = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.Debug, @bool);

        cmdProcess.RunAsync();
    }

    ModulePackage m_ide;

    /// <summary>
    /// Static, so every instance of the module shares one editor window.
    /// </summary>
    private static Window m_editorWindow;

    #region IDispose implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only marks the instance as disposed; no members are released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            disposed = true;
        }
    }

    ~PS5DeviceEditor()
    {
        Dispose(false);
    }

    #endregion
    private bool disposed;
}

/// <summary>
/// Device management class
/// </summary>
class PS5DeviceManager : IPlatformDeviceManager
{
    public string DefaultSelectedDevice
    {
        get
        {
            //return default device
            return "Default";
        }
    }
    string mSelectedDevice = "Default";
    public string SelectedDevice 
    {
        get
        {
            //retrieve selected device 
            return mSelectedDevice;
        }
        set
        {
            //set selected device
            mSelectedDevice = value;
        }
    }
    /// <summary>
    /// Builds use the selected device name as it is, which starts as "Default".
    /// </summary>
    public string BuildSelectedDeviceName
    {
        get
        {
            //return device name
            return SelectedDevice;   
        }
    }
    public List<string> DefaultDevices
    {
        get
        {
            //return list of default devices in predefined order
            return new List<string> {"Default"};
        }
    }
    /// <summary>
    /// User devices are the display names saved by the editor, listed in dictionary order.
    /// </summary>
    public List<string> UserDevices
    {
        get
        {
            return UserDeviceSettings.Keys.ToList();
        }
    }
    public void DevicesChanged()
    {
    }
    public void EditDevices()
    {
        // edit user devices 
        Command.execute("ps5_device_editor");
    }

    /// <summary>
    /// Maps a display name to a settings dictionary holding displayname, hostname, username and
    /// encrypted_password.
    /// </summary>
    internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

    /// <summary>
    /// Returns the dictionary itself, not a copy.
    /// </summary>
    public Dictionary<string, object> Save()
    {
        //saves user device settings
        return UserDeviceSettings;
    }

    /// <summary>
    /// Adopts the given dictionary itself, which the editor then reads and edits.
    /// </summary>
    public void Load(Dictionary<string, object> _data)
    {
        //loads user device settings
        UserDeviceSettings = _data;
    }
}
