/*
 * Runs one shared editor window for XboxSeriesXS devices, plus a manager that stores those devices
 * by display name. Initialise either focuses an already-open window or opens the editor, at once
 * or after layout restore. The window is filled with one row gadget per entry in the manager's
 * UserDeviceSettings. Closing the window rebuilds that dictionary from the rows, encrypting
 * passwords with the current user's salt, and then calls DeviceManager.Save. Each row can be
 * removed or tested by running plink against its host, and the clear button runs putty -cleanup.
 */
using CorePlugins.Attributes;
using CorePlugins;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI;
using SolbeTec.Core.Utils;
using SolbeTec.Core;
using System.Linq;
using System.Threading;
using System.Net.Http;
using SolbeTec.User;
using System.Diagnostics;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.Build
{
  [Module("XboxSeriesXS Device Editor", "Allows management of devices for each platform")]
  public class XboxSeriesXSDeviceEditor : IProvideIDE, IDisposable, IShortcutContext
  {
    /// <summary>
    /// Static, so every instance shares one window; OnDestroyed resets it to null so that a later
    /// Initialise opens a fresh one.
    /// </summary>
    private static Window m_editorWindow;
    /// <summary>
    /// Set only on the branch that may open a window, so an instance that finds a window already
    /// open keeps it null and Package returns null.
    /// </summary>
    private ModulePackage m_ide;

    private bool disposed;

    public ModulePackage Package { get => m_ide; }
    /// <summary>
    /// With a window already open, this new instance deactivates itself and hands focus to the
    /// existing window. Otherwise an XmlNode as the first Params entry defers opening to layout
    /// restore, and any other non-null Params opens the editor at once. A null Params opens
    /// nothing.
    /// </summary>
    public void Initialise(ModulePackage _ide)
    {
      if (m_editorWindow != null)
      {
        SolbeTec.Plugins.PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        _ide.WindowManager.SetFocus(m_editorWindow, true);
        _ide.WindowManager.PanToGadget(m_editorWindow);
      }
      else
      {
        m_ide = _ide;

        if (_ide.Params != null)
        {
          if (_ide.Params.Length > 0)
          {
            XmlNode layoutNode = _ide.Params[0] as XmlNode;
            if (layoutNode != null)
            {
              // Returning here skips OpenEditor, so a node whose element name does not match
              // leaves no window open.
              LoadProjectLayout(layoutNode);
              return;
            }
          }
          OpenEditor();
        }

      }
    }

    /// <summary>
    /// CreateLayout must yield exactly one Window or an exception is thrown. A layout is created on
    /// every call, but it is used only when no window is held yet.
    /// </summary>
    private SolbeTec.GUI.Window OpenEditor()
    {

      List<IGadget> windows = m_ide.WindowManager.CreateLayout("XboxSeriesXSDeviceEditor");
      if (windows == null || windows.Count != 1 || !(windows[0] is SolbeTec.GUI.Window))
        throw new System.Exception();

      if (m_editorWindow == null)
      {
        m_editorWindow = windows[0] as SolbeTec.GUI.Window;
        m_ide.WindowManager.AddWindow(m_editorWindow, false);
        
        // Handlers are attached only when the window is first stored, so repeated calls do not
        // register them twice.
        m_editorWindow.OnDestroyed.DoEveryTime( (s) => OnDestroyed() );
        m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

        // Both buttons are optional; a missing one is simply left unwired.
        Button addButton = m_editorWindow.FindGadget<Button>("add");
        Button clearButton = m_editorWindow.FindGadget<Button>("clear");

        if (addButton != null)
        {
          addButton.OnButtonClick.DoEveryTime(AddDevice);
        }

        if (clearButton != null)
        {
          clearButton.OnButtonClick.DoEveryTime(ClearKeys);
        }

        // Must follow the assignment above, because UpdateList looks up the stack panel through
        // m_editorWindow.
        UpdateList();
      }
      m_ide.WindowManager.SetFocus(m_editorWindow, true);
      m_ide.WindowManager.PanToGadget(m_editorWindow);

      return m_editorWindow;
    }

    private void OnDestroyed()
    {
      m_editorWindow = null;
      SolbeTec.Plugins.PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
    }

    private void OnCloseBegin()
    { 
      // Closing always rewrites the whole device list from the rows on screen. Rows with an empty
      // display name are dropped, and for a repeated display name the last row is kept.
      XboxSeriesXSDeviceManager xboxDeviceManager = DeviceManager.GetPlatformDeviceManager("xboxseriesxs") as XboxSeriesXSDeviceManager;
      StackPanel panel = m_editorWindow.FindGadget<StackPanel>("device_stack");
      if (xboxDeviceManager != null && panel != null)
      {
        // Clearing first means rows replace stored entries rather than merging with them; when the
        // manager or panel is missing, nothing is cleared or saved.
        xboxDeviceManager.UserDeviceSettings.Clear();
        foreach (GUIBase gadget in panel.StackedGadgets)
        {
          TextBox displayNameText = gadget.FindGadget<TextBox>("displayname");
          TextBox hostnameText = gadget.FindGadget<TextBox>("hostname");
          TextBox usernameText = gadget.FindGadget<TextBox>("username");
          PasswordTextBox passwordText = gadget.FindGadget<PasswordTextBox>("password");

          // For a row "devkit" with password "pw", the stored entry holds displayname, hostname,
          // username and encrypted_password. The plaintext key is removed, and a row without a
          // password box gets neither password key.
          Dictionary<string, object> dictionary = new Dictionary<string, object>();
          dictionary["displayname"] = displayNameText.Text;
          dictionary["hostname"] = hostnameText.Text;
          dictionary["username"] = usernameText.Text;
          dictionary["password"] = passwordText?.Text;
          if (dictionary.ContainsKey("password") && dictionary["password"] != null)
          {
            string password = dictionary["password"] as string;
            dictionary["encrypted_password"] = EncryptionUtil.Encrypt(password, eEncryptionApproach.eHybrid, IDE.CurrentUser.EncryptionSalt);
            dictionary.Remove("password");
          }
          else
          {
            dictionary.Remove("password");
          }
          if (dictionary.TryGetValue("encrypted_password", out object encryptedPassword) && encryptedPassword != null)
          {
            string password = EncryptionUtil.Decrypt(encryptedPassword as string, eEncryptionApproach.eHybrid, IDE.CurrentUser.EncryptionSalt);
          }

          if (!string.IsNullOrEmpty(displayNameText.Text))
          {
            xboxDeviceManager.UserDeviceSettings[displayNameText.Text] = dictionary;
          }

        }
        DeviceManager.Save();
      }
    }


    /// <summary>
    /// Does nothing when no editor window is open.
    /// </summary>
    [PluginFunction("close_xboxseriesxs_device_editor", "close_project_layout", "Close XboxSeriesXS device editor")]
    public void close_device_editor()
    {
      if (m_editorWindow != null)
      {
        m_editorWindow.Close(eWindowCloseReason.Code);
      }
    }

    /// <summary>
    /// Writes an empty element whose name is the one LoadProjectLayout checks for; no device data
    /// goes into the layout.
    /// </summary>
    void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
    {
      XmlElement layout = _xmlDoc.CreateElement("XboxSeriesXSDeviceEditor");

      _layoutNode.AppendChild(layout);
    }

    /// <summary>
    /// Runs after OpenEditor during layout restore and reads nothing from the node.
    /// </summary>
    public void RestoreLayout(XmlNode _layoutNode)
    {

    }

    void LoadProjectLayout(XmlNode _layoutNode)
    {
      XmlElement layoutElement = _layoutNode as XmlElement;
      if (layoutElement != null && layoutElement.LocalName == "XboxSeriesXSDeviceEditor")
      {
        // Waits until the IDE finishes restoring layouts before the window is created.
        IDE.OnCompleteLayoutRestoreDo(() =>
        {
          OpenEditor();
          RestoreLayout(_layoutNode);
        }
        );
      }
    }

    /// <summary>
    /// Rebuilds every row from the manager's values. Values that are not Dictionary&lt;string,
    /// object&gt; are skipped, and a missing stack panel makes AddExistingDevice add nothing.
    /// </summary>
    private void UpdateList()
    {
      StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");
      stackPanel?.RemoveStackedGadgets();
      XboxSeriesXSDeviceManager xboxDeviceManager = DeviceManager.GetPlatformDeviceManager("xboxseriesxs") as XboxSeriesXSDeviceManager;
      if (xboxDeviceManager != null)
      {

        foreach (object x in xboxDeviceManager.UserDeviceSettings.Values)
        {
          AddExistingDevice(stackPanel, x);
        }
      }
    }


    /// <summary>
    /// Adds a blank row; it reaches UserDeviceSettings only when the window closes.
    /// </summary>
    private void AddDevice()
    {
      StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");
      if (stackPanel == null)
        return;
      List<IGadget> gadgets = m_ide.WindowManager.CreateLayout("XboxSeriesXSDeviceGadget");
      // Relies on the first gadget of the row layout being a Grid.
      GUI.Gadgets.Grid gadget = gadgets[0] as GUI.Gadgets.Grid;
      AddToPanel(stackPanel, gadget);
    }

    private void AddExistingDevice(StackPanel _stack, object _target)
    {
      Dictionary<string, object> parameters = _target as Dictionary<string, object>;
      if(parameters == null)
      {
        return;
      }
      if (_stack == null)
        return;
      List<IGadget> gadgets = m_ide.WindowManager.CreateLayout("XboxSeriesXSDeviceGadget");
      GUI.Gadgets.Grid gadget = gadgets[0] as GUI.Gadgets.Grid;
      AddToPanel(_stack , gadget);
      TextBox displayNameText = gadget.FindGadget<TextBox>("displayname");
      TextBox hostnameText = gadget.FindGadget<TextBox>("hostname");
      TextBox usernameText = gadget.FindGadget<TextBox>("username");
      PasswordTextBox passwordText = gadget.FindGadget<PasswordTextBox>("password");
      // Dictionary's indexer throws on a missing key, so all three keys must be present; a null
      // value just leaves that box at its default.
      if(parameters["displayname"] != null)
      {
        displayNameText.Text = parameters["displayname"] as string;
      }
      if (parameters["hostname"] != null)
      {
        hostnameText.Text = parameters["hostname"] as string;
      }
      if (parameters["username"] != null)
      {
        usernameText.Text = parameters["username"] as string;
      }
      string password = "";
      // An entry holding a plain "password" is converted in place on the manager's own dictionary:
      // the password is encrypted into encrypted_password and the plain key is dropped. The
      // encrypted form is then decrypted for display, and the box shows an empty string when there
      // is none.
      if (parameters.ContainsKey("password") && parameters["password"] != null)
      {
        string plainPassword = parameters["password"] as string;
        parameters["encrypted_password"] = EncryptionUtil.Encrypt(plainPassword, eEncryptionApproach.eHybrid, IDE.CurrentUser.EncryptionSalt);
        parameters.Remove("password");
      }
      if (parameters.ContainsKey("encrypted_password") && parameters["encrypted_password"] != null)
      {
        password = EncryptionUtil.Decrypt(parameters["encrypted_password"] as string, eEncryptionApproach.eHybrid, IDE.CurrentUser.EncryptionSalt);
      }
      passwordText.Text = password;

    }

    /// <summary>
    /// The "remove" button must exist, since its result is used unchecked; the "check" button is
    /// optional. A removed row is destroyed, so it is absent from the next save on close.
    /// </summary>
    private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
    {
      _stack.AddGadget(_targetGadget);
      _targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime( () =>
      {
        _stack.RemoveGadget(_targetGadget);
        _targetGadget.Destroy();
      }
      );
      Button testButton = _targetGadget.FindGadget<Button>("check");
      if (testButton != null)
      {
        testButton.OnButtonClick.DoEveryTime( () =>
       {
         TestConnection(_targetGadget);
       }
      );
      }
    }

    private void TestConnection(GUIBase _targetGadget)
    {
      TextBox hostnameText = _targetGadget.FindGadget<TextBox>("hostname");
      TextBox usernameText = _targetGadget.FindGadget<TextBox>("username");
      PasswordTextBox passwordText = _targetGadget.FindGadget<PasswordTextBox>("password");
      if (hostnameText != null && usernameText != null && passwordText != null)
      {
        TestConnection(hostnameText.Text, usernameText.Text, passwordText.Text);
      }
    }

    /// <summary>
    /// Runs plink with the password and "user@host", then has the remote side echo "hello world";
    /// success means stdout contains that text. For user "dev" and host "devkit" the target
    /// argument is "dev@devkit", and null parts become empty strings.
    /// </summary>
    private void TestConnection(string _host, string _user, string _pass)
    {
      // The "checking_device" key pairs this bar with CompleteProgressBar at the end.
      m_ide.WindowManager.UpdateProgressBar("checking_device", 0.0f, true);

      Process process = new Process();
      process.StartInfo.FileName = MacroExpansion.Expand(@"${runtimeLocation}/bin/putty/plink.exe");
      // -batch makes plink refuse a host whose key is not cached or has changed, instead of asking.
      process.StartInfo.ArgumentList.Add("-batch");
      process.StartInfo.ArgumentList.Add("-pw");
      process.StartInfo.ArgumentList.Add(_pass ?? "");
      process.StartInfo.ArgumentList.Add((_user ?? "") + "@" + (_host ?? ""));
      process.StartInfo.ArgumentList.Add("echo");
      process.StartInfo.ArgumentList.Add("hello");
      process.StartInfo.ArgumentList.Add("world");
      process.StartInfo.RedirectStandardOutput = true;
      process.StartInfo.RedirectStandardInput = true;
      process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      process.Start();

      // Closing stdin gives plink no input to wait on.
      process.StandardInput.Close();

      // ReadToEnd blocks until plink closes stdout; stderr is not redirected, so its text plays no
      // part in the result.
      using (StreamReader reader = process.StandardOutput)
      {
        if (reader.ReadToEnd().Contains("hello world"))
        {
          StudioConsole.Write(eOutputStream.Information, "Connection successful!" + Environment.NewLine);
        }
        else
        {
          StudioConsole.Write(eOutputStream.Information, "Connection to host " + _host + " failed!" + Environment.NewLine);
        }
      }

      // Polls for exit before disposing, so the process object is not released while it is still
      // running.
      while (process.HasExited == false)
      {
        Thread.Sleep(1);
      }

      process.Dispose();

      m_ide.WindowManager.CompleteProgressBar("checking_device");
    }

    //putty -cleanup
    private void ClearKeys()
    {
      // putty -cleanup removes PuTTY's stored host keys and settings, so the next connection
      // test refuses the host until its key is stored again.
      new CmdProcess(@"${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.Information, true, null, null).RunAsync();
    }

    #region IDisposable Members

    /// <summary>
    /// Standard dispose pattern; the only state it touches is the disposed flag.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        this.disposed = true;
      }
    }

    ~XboxSeriesXSDeviceEditor()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Keeps user devices keyed by display name, with "Default" as the single built-in device.
  /// </summary>
  internal class XboxSeriesXSDeviceManager : IPlatformDeviceManager
  {
    /// <summary>
    /// Each value is a per-device Dictionary&lt;string, object&gt; built by the editor when its
    /// window closes.
    /// </summary>
    internal Dictionary<string, object> UserDeviceSettings= new Dictionary<string, object>();
    private string mSelectedDevice = "Default";

    public string DefaultSelectedDevice => "Default";
    /// <summary>
    /// Not checked against DefaultDevices or UserDevices, so any name is accepted.
    /// </summary>
    public string SelectedDevice { get => mSelectedDevice; set => mSelectedDevice = value; }
    public string BuildSelectedDeviceName => SelectedDevice;
    public List<string> DefaultDevices => new List<string> { "Default" };
    /// <summary>
    /// Builds a new list on each access, so later edits to the dictionary do not change a list
    /// already returned.
    /// </summary>
    public List<string> UserDevices => UserDeviceSettings.Keys.ToList();

    public void DevicesChanged()
    {

    }

    public void EditDevices()
    {
      Command.execute("xboxseriesxs_device_editor");
    }

    /// <summary>
    /// Returns the live dictionary itself, not a copy.
    /// </summary>
    public Dictionary<string, object> Save()
    {
      return UserDeviceSettings;
    }

    /// <summary>
    /// Keeps the passed dictionary by reference, so later edits to UserDeviceSettings change the
    /// caller's object.
    /// </summary>
    public void Load(Dictionary<string, object> _data)
    {
      UserDeviceSettings = _data;
    }
  }

}
