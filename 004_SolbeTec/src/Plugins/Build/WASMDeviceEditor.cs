/*
 * Provides an IDE window for editing the WASM platform's device list, with one row per device
 * holding display name, host, user and password. Opening the window builds it from a layout, fills
 * the rows from the "wasm" platform device manager, and wires the add, clear, remove and check
 * buttons. The window reference is static, so while a window is alive a later Initialise only
 * brings it to the front. When the window begins closing, every row is read back, its password is
 * encrypted with the current user's salt, and the manager's settings are rebuilt and saved. The
 * check button runs plink against the row's host and reports the result in the studio console.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;
using CorePlugins.Attributes;
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.User;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
	//----------------------------------------------------------------
	//
	// WASM Device Editor Module and Plugin
	//
	//----------------------------------------------------------------
	[Module("WASM Device Editor", "Allows management of devices for each platform")]
	public class WASMDeviceEditor : IProvideIDE, IDisposable, IShortcutContext
	{
		#region IProvideIDE Stuffs

        /// <summary>
        /// Set only when Initialise actually opens or restores the window; OpenEditor, AddDevice
        /// and TestConnection all reach the window manager through it.
        /// </summary>
        ModulePackage m_ide;
        public ModulePackage Package { get { return m_ide; } }

		#endregion
		#region Singleton Stuffs
		
		/// <summary>
		/// Shared by every instance and cleared by OnDestroyed, so at most one editor window is
		/// tracked at a time.
		/// </summary>
		static Window m_editorWindow = null;
		
		#endregion
		#region Module Interface

        public void Initialise(ModulePackage _ide)
        {
            // This instance deactivates itself without storing _ide, and the existing window gets
            // focus instead.
            if (m_editorWindow != null)
            {
				// raise to attention    
                PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
                _ide.WindowManager.SetFocus(m_editorWindow, true, false, false);
                _ide.WindowManager.PanToGadget(m_editorWindow);
                return;
            }

            m_ide = _ide;

            // load layout:
		    if (_ide.Params != null)
		    {
		        // An XmlNode in the first parameter means a saved layout is being restored, so
		        // opening is deferred to LoadProjectLayout; with null Params nothing is opened.
		        if (_ide.Params.Length > 0)
		        {
		            XmlNode inode = _ide.Params[0] as XmlNode;
		            if (inode != null)
		            {
		                LoadProjectLayout(inode);
		                return;
		            }
		        }

		        OpenEditor();
		    }
        }
	    	
	    private Window OpenEditor()
		{
			// The layout must produce exactly one gadget and it must be a Window; anything else
			// throws.
			List<IGadget> glist = m_ide.WindowManager.CreateLayout("PS4DeviceEditor");
			if (glist == null || glist.Count != 1 || !(glist[0] is Window))
				throw new Exception();
			
			// When a window already exists, such as on a repeat call, only the focus and pan below
			// run and the new layout is not added.
			if (m_editorWindow == null)
			{
				m_editorWindow = glist[0] as Window;
				m_ide.WindowManager.AddWindow(m_editorWindow, false, false);
				// Clearing the static reference here lets the next Initialise build a fresh
				// window.
				m_editorWindow.OnDestroyed.DoEveryTime(delegate(GUIBase _sender) { OnDestroyed(); } );
				// OnCloseBegin writes the rows back into the device settings while the gadgets
				// still exist.
				m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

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

                // Must run after m_editorWindow is set, because UpdateList looks up the device
                // stack inside it.
                UpdateList();
			}
			
            m_ide.WindowManager.SetFocus(m_editorWindow, true, false, false);
			m_ide.WindowManager.PanToGadget(m_editorWindow);
			
			return m_editorWindow;
        }
		
		private void OnDestroyed()
		{
			m_editorWindow = null;
            PluginManager.ResourceEditorManager.DeactivateModule(this.GetType(), this);
		}

		private void OnCloseBegin()
		{
			// The settings are cleared and rebuilt entirely from the rows, so a removed row
			// disappears from the saved devices.
			WASMDeviceManager deviceManager = User.DeviceManager.GetPlatformDeviceManager("wasm") as WASMDeviceManager;
			StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");
			if (deviceManager != null && stackPanel != null)
			{
				deviceManager.UserDeviceSettings.Clear();
				foreach (var device in stackPanel.StackedGadgets)
				{
					var displayController = device.FindGadget<TextBox>("displayname");
					var ipController = device.FindGadget<TextBox>("hostname");
					var usernameController = device.FindGadget<TextBox>("username");
					var passwordController = device.FindGadget<PasswordTextBox>("password");
					
					// Add device to settings
					Dictionary<string, object> deviceSettings = new Dictionary<string, object>();
					deviceSettings["displayname"] = displayController.Text;
					deviceSettings["hostname"] = ipController.Text;
					deviceSettings["username"] = usernameController.Text;
					// Only the encrypted form is stored; AddExistingDevice decrypts it with the
					// same approach and salt.
					deviceSettings["encrypted_password"] = EncryptionUtil.Encrypt(passwordController.Text, eEncryptionApproach.EncryptionApproach_StringEncrypt, IDE.CurrentUser.EncryptionSalt);
					
					// Rows with an empty display name are dropped, and because the name is the
					// key, a later row with the same name replaces the earlier one.
					if (!string.IsNullOrEmpty(displayController.Text))
					{
						deviceManager.UserDeviceSettings[displayController.Text] = deviceSettings;
					}
				}
				// Saving happens only when both the manager and the stack panel are found.
				User.DeviceManager.Save();
			}
		}

	    [PluginFunction("close_wasm_device_editor", "close_project_layout", "Close WASM device editor", "function", null)]
	    public void close_device_editor()
		{
            if (m_editorWindow != null)
                m_editorWindow.Close( eWindowCloseReason.Code );
		}
		
		#region Window Layout Serialisation
		
	    private void SaveLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)    
	    {
			// save out any specifics we may have:
		    var ideNode = _xmlDoc.CreateElement("WASMDeviceEditor");
		    _layoutNode.AppendChild(ideNode);
	    }
	    
	    public void RestoreLayout(XmlNode _layoutNode)
	    {
        }
	    
	    /// <summary>
	    /// Load paramaters from layout doc.
	    /// </summary>
	    /// <param name="_layoutNode"></param>
    	private void LoadProjectLayout(XmlNode _layoutNode)
	    {
			XmlElement elem = _layoutNode as XmlElement;
		    // The open runs after the IDE has finished restoring the whole layout.
		    if (elem != null && elem.LocalName == "WASMDeviceEditor")
		    {
		        IDE.OnCompleteLayoutRestoreDo(delegate
		        {
		            OpenEditor();
					RestoreLayout(_layoutNode);
		        });
		    }
		}
    	
		#endregion
		
		#endregion
		
		private void UpdateList()
		{
			// Existing rows are removed first so repeated calls do not duplicate them; with no
			// panel, AddExistingDevice returns before adding anything.
			StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");
        	stackPanel?.RemoveStackedGadgets();
			
			WASMDeviceManager deviceManager = User.DeviceManager.GetPlatformDeviceManager("wasm") as WASMDeviceManager;
			if (deviceManager != null)
			{
				// Rows appear in dictionary order; values that are not string-to-object
				// dictionaries are skipped.
				foreach (var device in deviceManager.UserDeviceSettings.Values)
				{
					AddExistingDevice(stackPanel, device);
				}
			}
		}
		
		private void AddDevice()
		{
			StackPanel stackPanel = m_editorWindow.FindGadget<StackPanel>("device_stack");
			if (stackPanel == null)
			{
				return;
			}
			
			// A new blank row; the layout's first gadget is taken as the row grid.
			List<IGadget> gList = m_ide.WindowManager.CreateLayout("WASMDeviceGadget");
			Grid deviceGadget = gList[0] as Grid;
			AddToPanel(stackPanel, deviceGadget);
		}
		
		private void AddExistingDevice(StackPanel _stack, object _target)
		{
			Dictionary<string, object> definition = _target as Dictionary<string, object>;
			if (definition == null)
			{
				return;
			}
			
			if (_stack == null)
			{
				return;
			}
			
			List<IGadget> gList = m_ide.WindowManager.CreateLayout("WASMDeviceGadget");
			Grid deviceGadget = gList[0] as Grid;
			AddToPanel(_stack, deviceGadget);
			
			var displayController = deviceGadget.FindGadget<TextBox>("displayname");
			var ipController = deviceGadget.FindGadget<TextBox>("hostname");
			var usernameController = deviceGadget.FindGadget<TextBox>("username");
			var passwordController = deviceGadget.FindGadget<PasswordTextBox>("password");
			
			// The displayname, hostname, username and encrypted_password keys must be present,
			// since the indexer throws KeyNotFoundException for a missing key, while "password" is
			// checked with ContainsKey.
			if (definition["displayname"] != null)
			{
				displayController.Text = definition["displayname"] as string;
			}
			
			if (definition["hostname"] != null)
			{
				ipController.Text = definition["hostname"] as string;
			}
			
			if (definition["username"] != null)
			{
				usernameController.Text = definition["username"] as string;
			}
			
			// A plain "password" entry is encrypted into "encrypted_password" and removed,
			// changing the dictionary held in UserDeviceSettings itself.
			if (definition.ContainsKey("password") && definition["password"] != null)
			{
				string password = definition["password"] as string;
				definition["encrypted_password"] = EncryptionUtil.Encrypt(password, eEncryptionApproach.EncryptionApproach_StringEncrypt, IDE.CurrentUser.EncryptionSalt);
				definition.Remove("password");
			}
			
			if (definition["encrypted_password"] != null)
			{
				string encrypted_pass = definition["encrypted_password"] as string;
				// The box shows plain text; OnCloseBegin encrypts it again on close.
				passwordController.Text = EncryptionUtil.Decrypt(encrypted_pass, eEncryptionApproach.EncryptionApproach_StringEncrypt, IDE.CurrentUser.EncryptionSalt);
			}
		}
		
		private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			// Each row must contain a "remove" button, which detaches and destroys that row; the
			// check button is optional.
			_stack.AddGadget(_targetGadget);
			_targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime(() => {
				_stack.RemoveGadget(_targetGadget);
				_targetGadget.Destroy();
			});
			
			// The checks are done per Device grid
			Button checkButton = _targetGadget.FindGadget<Button>("check");
			if (checkButton != null)
			{
				checkButton.OnButtonClick.DoEveryTime(() => {
					TestConnection(_targetGadget);
				});
			}
		}
		
		private void TestConnection(GUIBase _targetGadget)
		{
			// The texts are read at click time, so edits not yet saved are what gets tested;
			// nothing runs unless all three boxes are found.
			TextBox ipController = _targetGadget.FindGadget<TextBox>("hostname");
			TextBox usernameController = _targetGadget.FindGadget<TextBox>("username");
			PasswordTextBox passwordController = _targetGadget.FindGadget<PasswordTextBox>("password");
			
			if (ipController != null && usernameController != null && passwordController != null)
			{
				TestConnection(ipController.Text, usernameController.Text, passwordController.Text);
			}
		}
		
		private void TestConnection(string _host, string _user, string _pass)
		{
			// The whole check runs synchronously on the calling thread; the "checking_device" bar
			// is completed at the end.
			m_ide.WindowManager.UpdateProgressBar("checking_device", 0f);
			
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = MacroExpansion.Expand("${runtimeLocation}/bin/putty/plink.exe");
			// The password and user@host are each passed through QuoteArgument so spaces or quotes
			// in them stay one argument; plink runs the remote command "echo hello world". -batch makes
			// plink refuse a host whose key is not cached or has changed, instead of asking.
			startInfo.Arguments = String.Format("-batch -pw {0} {1} echo hello world", QuoteArgument(_pass), QuoteArgument(_user + "@" + _host));
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardInput = true;
			startInfo.WindowStyle = ProcessWindowStyle.Normal;
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			
			Process process = new Process();
			process.StartInfo = startInfo;
			process.Start();
			// Closing input means plink cannot wait on a prompt.
			process.StandardInput.Close();
			
			using (StreamReader outputReader = process.StandardOutput)
			{
				string fulloutput = outputReader.ReadToEnd();
				
				// Success is judged only by the echoed text appearing in the output; the exit code
				// is not read.
				if (fulloutput.Contains("hello world"))
				{
					StudioConsole.Write( eOutputStream.Information, "Connection successful!" + Environment.NewLine );
				}
				else
				{
					StudioConsole.Write( eOutputStream.Information, "Connection to host " + _host + " failed!" + Environment.NewLine );
				}
			}
			
			// Polls until plink exits so the process is disposed only afterwards.
			while (!process.HasExited)
			{
				System.Threading.Thread.Sleep(1);
			}
			
			process.Dispose();
			m_ide.WindowManager.CompleteProgressBar("checking_device");
		}
		
		// Quotes a value as a single command-line argument
		private static string QuoteArgument(string _arg)
		{
			// A null value becomes an empty quoted argument.
			if (_arg == null)
			{
				return "\"\"";
			}
			// Backslashes before a quote are doubled and the quote escaped, so a\"b becomes
			// a\\\"b.
			string escaped = Regex.Replace(_arg, @"(\\*)""", @"$1$1\""");
			// Trailing backslashes are doubled so they do not escape the closing quote: c:\dir\
			// becomes "c:\dir\\".
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}
		
		private void ClearKeys()
		{
			// The preference decides whether the command is shown in the compile window; the run
			// is asynchronous so the editor is not held up.
			bool showCommandOutput = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);
			CmdProcess cmdProcess = new CmdProcess(@"${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.Information, showCommandOutput);
			cmdProcess.RunAsync();
		}

		#region IDisposable
		bool disposed = false;

		public void Dispose()
		{
		  Dispose(true);
		  GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		  // Only the first call changes the flag; later calls do nothing.
		  if (!disposed)
		  {
			disposed = true;
		  }
		}

		~WASMDeviceEditor()
		{
		  Dispose(false);
		}

		#endregion
	}
}
