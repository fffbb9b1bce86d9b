/*
 * Manages the user's HTML5 run targets, each pairing a browser with local web-server settings, as
 * editable rows in a panel built from the "HTML5DeviceEditor" layout. Every row is a
 * "HTML5DeviceGadget" grid stacked in the "device_stack" panel. Rows come from three sources: the
 * settings saved in HTML5DeviceManager, the Add button (blank name and path plus preference
 * defaults), or auto-detection of installed browsers for the current OS. SaveDevices reads every
 * row back into a dictionary keyed by display name and hands it to the manager. Initialise must
 * run before AddGadgets, because every layout is created through m_windowManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CorePlugins.Attributes;
using Core.CoreOS.System;
using Core.CoreOS.System.MacOS;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.User;
using SolbeTec.GUI.Styles;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
	[Module("HTML5 Device Editor", "Allows management of devices for each platform")]
	class HTML5DeviceEditor : IPlatformDeviceEditor
	{
		/// <summary>
		/// Set only by Initialise, and used to create both the editor layout and each row, so
		/// nothing can be built before Initialise runs.
		/// </summary>
		private IWindowInterface m_windowManager = null;
		/// <summary>
		/// Holds pairs: each even index is a display name, and the next odd index is an executable
		/// path relative to a program folder that ScanFolderLocationForBrowsers joins on; the array
		/// must keep an even length.
		/// </summary>
		static readonly string[] m_standardBrowsers = {"Chrome", "Google\\Chrome\\Application\\chrome.exe",
													   "Firefox", "Mozilla Firefox\\firefox.exe",
													   "Firefox Developer Edition", "Firefox Developer Edition\\firefox.exe",
													   "Microsoft Edge", "Microsoft\\Edge\\Application\\msedge.exe",
													   "Vivaldi", "Vivaldi\\Application\\vivaldi.exe",
													   "Opera", "Programs\\Opera\\opera.exe",
													   "Opera GX", "Programs\\Opera GX\\opera.exe"
													   };
		/// <summary>
		/// Holds pairs of display name and command name; each command name is what whereis searches
		/// for.
		/// </summary>
		static readonly string[] m_supportedLinuxBrowsers = {"Chrome", "google-chrome",
															 "Chromium", "chromium-browser",
															 "Vivaldi", "vivaldi",
															 "Opera", "opera",
															 "Firefox", "firefox",
															 "Microsoft Edge", "microsoft-edge-stable"
														    };
		static readonly List<Tuple<string, string, string>> m_windowAppBrowsers = new List<Tuple<string, string, string>>() { new Tuple<string, string, string>("Edge", "Microsoft.MicrosoftEdge", "microsoft-edge:") };

		/// <summary>
		/// Root of the editor layout, kept across AddGadgets calls and reset to null by OnDestroyed
		/// so the next call builds a fresh one.
		/// </summary>
		private GUIBase m_base = null;

		/// <summary>
		/// Each of these keys names a gadget inside a row and is also the key in each saved device
		/// dictionary, so renaming one changes both the layout lookup and the stored format.
		/// </summary>
		private const string kDeviceProperty_DisplayName = "displayname";
		private const string kDeviceProperty_BrowserPath = "browser_path";
		private const string kDeviceProperty_ServerPort = "server_port";
		private const string kDeviceProperty_ServerIps = "server_ips";
		private const string kDeviceProperty_ServerAddress = "webserver_address";
		private const string kDeviceProperty_BrowserArgs = "browser_args";

		public string GetPlatformName()
		{
			return "HTML5";
		}

		public void Initialise(IWindowInterface _iwi)
		{
			m_windowManager = _iwi;
		}

		public void AddGadgets(ScrollPanel parent)
		{
			// The layout must yield exactly one gadget; anything else throws before any state is
			// touched.
			List<IGadget> guiBases = m_windowManager.CreateLayout("HTML5DeviceEditor");
			if (guiBases == null || guiBases.Count != 1)
			{
				throw new Exception();
			}

			// The first call wires the buttons and loads saved devices; later calls only reattach
			// the cached base, so unsaved row edits are kept.
			if (m_base == null)
			{
				m_base = guiBases[0] as GUIBase;

				// Clearing m_base on destruction stops a destroyed gadget from being reattached
				// later.
				m_base.OnDestroyed.DoEveryTime(delegate(GUIBase _)
				{
					OnDestroyed();
				});

				parent.AddChildGadget(m_base);

				// Each button is optional: one missing from the layout is simply not wired.
				Button add_button = m_base.FindGadget<Button>("add", true);
				if (add_button != null)
				{
					add_button.OnButtonClick.DoEveryTime(AddDevice);
				}

				Button clear_button = m_base.FindGadget<Button>("clear", true);
				if (clear_button != null)
				{
					clear_button.OnButtonClick.DoEveryTime(ClearDevices);
				}

				Button auto_detect = m_base.FindGadget<Button>("autodetect", true);
				if (auto_detect != null)
				{
					auto_detect.OnButtonClick.DoEveryTime(DetectDevices);
				}
				// Must come after m_base is assigned, since UpdateList searches it for the stack.
				UpdateList();
			}
			else
			{
				parent.AddChildGadget(m_base);
			}
		}

		/// <summary>
		/// Only empties the panel; the stored settings change only when SaveDevices runs.
		/// </summary>
		private void ClearDevices()
		{
			StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
			if (_stack != null)
			{
				_stack.RemoveStackedGadgets();
			}
		}

		/// <summary>
		/// Reports a match if any row has the same name or the same path, so one matching field is
		/// enough to skip a detected browser. For example, a row named "Chrome" with a custom path
		/// blocks a detected "Chrome" at any path.
		/// </summary>
		private bool BrowserInList(string _name, string _filepath)
		{
			if (m_base != null)
			{
				StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
				if (_stack != null)
				{
					foreach (var item in _stack.StackedGadgets)
					{
						TextBox _textName = item.FindGadget<TextBox>(kDeviceProperty_DisplayName, true);
						FileInputGadget _filePath = item.FindGadget<FileInputGadget>(kDeviceProperty_BrowserPath, true);
						if (_textName.Text == _name || _filePath.Text == _filepath)
							return true;
					}
				}
			}
			return false;
		}

		void DetectDevices()
		{
			if (m_base != null)
			{
				StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
				if (_stack != null)
				{
					// OS types other than these three fall through and add nothing.
					switch (Platform.OSType)
					{
						case global::Core.CoreOS.OSType.Windows:
							DetectWindowsDevices(_stack);
							break;
						case global::Core.CoreOS.OSType.Mac:
							DetectMacDevices(_stack);
							break;
						case global::Core.CoreOS.OSType.Linux:
							DetectLinuxDevices(_stack);
							break;
					}
				}
			}
		}

		void DetectMacDevices(StackPanel stack)
		{
			// Asks Launch Services for every bundle identifier registered for the http scheme; the
			// returned array is released at the end.
			IntPtr httpProtocol = Cocoa.LSCopyAllHandlersForURLScheme(Cocoa.StringToCFString("http"));
			if(httpProtocol != IntPtr.Zero)
			{
				int count = Cocoa.CFArrayGetCount(httpProtocol);
				for(int i=0; i<count; i++)
				{
					IntPtr value  = Cocoa.CFArrayGetValueAtIndex(httpProtocol, i);
					var browser = Cocoa.CFStringToString(value);

					Log.WriteLine(eLog.Debug, "Found browser '" + browser + "'");
					IntPtr workSpace = Cocoa.SendIntPtr(Cocoa.GetClass("NSWorkspace"), Cocoa.GetSelector("sharedWorkspace"));
					IntPtr appSelect = Cocoa.GetSelector("absolutePathForAppBundleWithIdentifier:");

					// Resolves the bundle identifier to an application path; a zero result means
					// no app was found, and that handler is skipped.
					IntPtr browserPath = Cocoa.SendIntPtr(workSpace, appSelect, value);
					if(browserPath != IntPtr.Zero) 
					{
						string appPath = Cocoa.CFStringToString(browserPath);
						Log.WriteLine(eLog.Debug, "Found path '" + appPath + "'");

						//Try to get the name from the App path
						string devname = Path.GetFileNameWithoutExtension(appPath);
						if(!string.IsNullOrEmpty(devname))
						{
							if(!BrowserInList(devname, appPath))
							{
								AddNewDevice (stack, devname, appPath);
							}
						}
						else
						{
							//If that's not possible read the Executable
							// This will give us junk if the browser was launched from the dock
							// but will return the name of the browser executable if the app
							// is local and has a name that contrasts what the system is expecting

							IntPtr bundle 				   = Cocoa.SendIntPtr (Cocoa.GetClass ("NSBundle"), Cocoa.GetSelector ("bundleWithPath:"), browserPath);
							// Falls back to the CFBundleExecutable entry of the bundle's
							// Info.plist when the path yields no file name.
							IntPtr executableEntry         = Cocoa.SendIntPtr (bundle, Cocoa.GetSelector ("objectForInfoDictionaryKey:"), Cocoa.ToNSString ("CFBundleExecutable"));
							var executableName             = Cocoa.CFStringToString (executableEntry);									
							if(!BrowserInList(executableName, appPath))
							{
								AddNewDevice (stack, executableName, appPath);
							}
						}						
					}				
				}
				// LSCopyAllHandlersForURLScheme follows the Core Foundation copy rule, so the
				// caller owns the array and must release it.
				Cocoa.CFRelease (httpProtocol);
			}
		}

		/// <summary>
		/// Scans up to three base folders and adds one row for each browser executable found that
		/// is not already listed.
		/// </summary>
		void DetectWindowsDevices(StackPanel stack)
		{
			List<KeyValuePair<string, string>> possibles = new List<KeyValuePair<string, string>>();
			bool is64BitOS = Environment.Is64BitOperatingSystem == true;

			// On a 64-bit OS, Program Files (x86) rows get no suffix, while Program Files and
			// LocalApplicationData rows get " (64bit)". On a 32-bit OS no row gets a suffix.
			if (is64BitOS == true)
			{
				// We're only searching for 64bit folders under native 64bit (not Wow64)
				possibles.AddRange(ScanFolderLocationForBrowsers(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), false));
			}

			// load the programs files list
			possibles.AddRange(ScanFolderLocationForBrowsers(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), is64BitOS));

			// for user install
			possibles.AddRange(ScanFolderLocationForBrowsers(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), is64BitOS));
			// KeyValuePair equality compares both name and path, so only exact duplicate pairs are
			// dropped here.
			possibles = possibles.Distinct().ToList();

			foreach (var p in possibles)
			{
				AddNewDevice(stack, p.Key, p.Value);
			}
		}

		void DetectLinuxDevices(StackPanel _stack)
		{
			// strings for browsers are configured in pairs, at index and index + 1 (Edge can have a space and this should be ok)
			string whereIsPaths = "-b -B /usr/bin /usr/local/bin /opt -f ";

			// Unlike ScanFolderLocationForBrowsers, there is no even-length check here; an odd
			// trailing entry would be ignored by the integer division.
			var count = m_supportedLinuxBrowsers.Length / 2;
			for (int i= 0; i < count; ++i)
			{
				var displayName = m_supportedLinuxBrowsers[i * 2];
				var browser = m_supportedLinuxBrowsers[i * 2 + 1];
				StringBuilder stdOut = new StringBuilder();
				// this will run whereis -b -B /usr/bin /usr/local/bin /opt -f google-chrome

				int ect = new CmdProcess("whereis", whereIsPaths + browser, eOutputStream.None, true, null, stdOut).Run();
				if (ect == 0)
				{
					// For the string of:
					// google-chrome: /usr/bin/google-chrome
					// We need the last item after the space

					var splits = stdOut.ToString().Split(' ');
					// If a command is not found, whereis prints only the "name:" part, which
					// splits into one element and is skipped. Only the first path is used when
					// several are listed.
					if (splits.Length > 1)
					{
						// Trim strips the trailing newline, so "firefox: /usr/bin/firefox\n" gives
						// "/usr/bin/firefox".
						string path = splits[1].Trim();
						if (!BrowserInList(displayName, path))
						{
							AddNewDevice(_stack, displayName, path);
						}
					}
				}

			}
		}

		/// <summary>
		/// Returns only the browsers whose file exists under browserPath and that match no current
		/// row by name or path; the existing-row check uses the suffixed name.
		/// </summary>
		IEnumerable<KeyValuePair<string, string>> ScanFolderLocationForBrowsers(string browserPath, bool is64Bit)
		{
			// m_standardBrowsers are configured in pairs, at index and index + 1
			if (m_standardBrowsers.Length % 2 != 0)
				throw new ArgumentOutOfRangeException("The length of m_standardBrowsers must be an even number!");
			var count = m_standardBrowsers.Length / 2;
			List<KeyValuePair<string, string>> possibles = new List<KeyValuePair<string, string>>();

			for (int i = 0; i < count; ++i)
			{
				var displayName = string.Copy(m_standardBrowsers[i * 2]);
				var browser		= Path.Combine(browserPath, m_standardBrowsers[i * 2 + 1]);
				if (is64Bit == true)
				{
					displayName += " (64bit)";
				}

				// no point adding an entry that we already have and that does not exist
				if (!BrowserInList(displayName, browser) && File.Exists(browser))
				{
					possibles.Add(new KeyValuePair<string, string>(displayName, browser));
				}
			}
			return possibles;
		}

		/// <summary>
		/// Called from the OnDestroyed handler registered in AddGadgets.
		/// </summary>
		private void OnDestroyed()
		{
			m_base = null;
		}

		/// <summary>
		/// Rebuilds the settings from the rows. It returns false on a duplicate name before
		/// DeviceManager.Save runs, which leaves the in-memory settings untouched. Rows with an empty name are never saved.
		/// </summary>
		public bool SaveDevices()
		{
			// If the editor has no base, or the manager or stack is missing, nothing is saved and
			// true is still returned.
			HTML5DeviceManager _dm = DeviceManager.GetPlatformDeviceManager("HTML5") as HTML5DeviceManager;
			if (m_base != null)
			{
				StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
				if (_dm != null && _stack != null)
				{
					// New settings from the rows
					var new_settings = new Dictionary<string, object>();
					foreach (GUIBase _item in _stack.StackedGadgets)
					{
						TextBox _devName = _item.FindGadget<TextBox>(kDeviceProperty_DisplayName, true);
						FileInputGadget _browserPath = _item.FindGadget<FileInputGadget>(kDeviceProperty_BrowserPath, true);
						NumericTextBox _serverPort = _item.FindGadget<NumericTextBox>(kDeviceProperty_ServerPort, true);
						MultiLineTextBox _serverAllowedIps = _item.FindGadget<MultiLineTextBox>(kDeviceProperty_ServerIps, true);
						TextBox _webAddress = _item.FindGadget<TextBox>(kDeviceProperty_ServerAddress, true);
						TextBox _browserArgs = _item.FindGadget<TextBox>(kDeviceProperty_BrowserArgs, true);

						Dictionary<string, object> _entry = new Dictionary<string, object>();
						// Every value is stored as text, the port included, which is why
						// AddExistingDevice parses it back.
						_entry[kDeviceProperty_DisplayName] = _devName.Text;
						_entry[kDeviceProperty_BrowserPath] = _browserPath.Text;
						_entry[kDeviceProperty_ServerPort] = _serverPort.Text;
						_entry[kDeviceProperty_ServerIps] = _serverAllowedIps.Text;
						_entry[kDeviceProperty_ServerAddress] = _webAddress.Text;
						_entry[kDeviceProperty_BrowserArgs] = _browserArgs.Text;

						if (!string.IsNullOrEmpty(_devName.Text))
						{
							// For example, two rows both named "Chrome" show the error on the
							// second one and return before the manager is touched.
							if (!new_settings.ContainsKey(_devName.Text))
							{
								new_settings.Add(_devName.Text, _entry);
							}
							else
							{
								MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
								return false;
							}
						}
					}
					// Replaces the settings wholesale, so rows removed from the panel disappear
					// from the saved devices.
					_dm.UserDeviceSettings = new_settings;
					DeviceManager.Save();
				}
			}
			return true;
		}

		/// <summary>
		/// Read all saved HTML5 devices and set up GUI
		/// </summary>
		private void UpdateList()
		{
			// Clears the existing rows first so reloading does not duplicate them. If there is no
			// stack, AddExistingDevice returns at once and no rows appear.
			StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
			if (_stack != null)
			{
				_stack.RemoveStackedGadgets();
			}

			HTML5DeviceManager _dm = DeviceManager.GetPlatformDeviceManager("HTML5") as HTML5DeviceManager;
			if (_dm != null)
			{
				// Rows appear in the dictionary's enumeration order.
				foreach (object it in _dm.UserDeviceSettings.Values)
				{
					AddExistingDevice(_stack, it);
				}
			}
		}

		/// <summary>
		/// Add a new device with settings taken from preferences
		/// </summary>
		private void AddDevice()
		{
			StackPanel _stack = m_base.FindGadget<StackPanel>("device_stack", true);
			if (_stack == null)
			{
				return;
			}

			// Empty name and path give a blank row that SaveDevices drops unless the user names
			// it.
			AddNewDevice(_stack, String.Empty, String.Empty);
		}

		/// <summary>
		/// Helper function to create gui items for existing device
		/// </summary>
		/// <param name="_stack">GUI panel to attach device to</param>
		/// <param name="_target">Existing device setting to retrieve values from</param>
		private void AddExistingDevice(StackPanel _stack, object _target)
		{
			// Settings values that are not string-to-object dictionaries are skipped without a
			// row.
			Dictionary<string, object> _entry = _target as Dictionary<string, object>;
			if (_entry == null)
			{
				return;
			}
			if (_stack == null)
			{
				return;
			}

			// The first gadget of the row layout is expected to be a Grid.
			Grid _targetGadget = (m_windowManager.CreateLayout("HTML5DeviceGadget")[0] as Grid);
			AddToPanel(_stack, _targetGadget);

			TextBox _textName = _targetGadget.FindGadget<TextBox>(kDeviceProperty_DisplayName, true);
			FileInputGadget _filePath = _targetGadget.FindGadget<FileInputGadget>(kDeviceProperty_BrowserPath, true);
			NumericTextBox _portField = _targetGadget.FindGadget<NumericTextBox>(kDeviceProperty_ServerPort, true);
			MultiLineTextBox _ipField = _targetGadget.FindGadget<MultiLineTextBox>(kDeviceProperty_ServerIps, true);
			TextBox _addressField = _targetGadget.FindGadget<TextBox>(kDeviceProperty_ServerAddress, true);
			TextBox _browserArgs = _targetGadget.FindGadget<TextBox>(kDeviceProperty_BrowserArgs, true);
			
			int _defaultPort = Preferences.html5_preferences.default_webserver_port;
			// The port key is read before the ContainsKey checks below, so every entry must have
			// it. TryParse sets _defaultPort to 0 on failure, so the preference value read above
			// never survives: a stored "8080" gives 8080, and "abc" gives 0.
			int.TryParse(_entry[kDeviceProperty_ServerPort].ToString(), out _defaultPort);
			
			// Fields whose key is absent keep the layout's default; a non-string value becomes
			// null through the as cast.
			if (_entry.ContainsKey(kDeviceProperty_DisplayName))
			{
				_textName.Text = _entry[kDeviceProperty_DisplayName] as string;
			}
			if (_entry.ContainsKey(kDeviceProperty_BrowserPath))
			{
				_filePath.Text = _entry[kDeviceProperty_BrowserPath] as string;
			}
			if (_entry.ContainsKey(kDeviceProperty_ServerPort))
			{
				_portField.Value = _defaultPort;
			}
			if (_entry.ContainsKey(kDeviceProperty_ServerIps))
			{
				_ipField.Text = _entry[kDeviceProperty_ServerIps] as string;
			}
			if (_entry.ContainsKey(kDeviceProperty_ServerAddress))
			{
				_addressField.Text = _entry[kDeviceProperty_ServerAddress] as string;
			}
			if (_entry.ContainsKey(kDeviceProperty_BrowserArgs))
			{
				_browserArgs.Text = _entry[kDeviceProperty_BrowserArgs] as string;
			}
		}


		/// <summary>
		///  Assembles and populates devices using preferences, pushing them to the stack panel.
		/// </summary>
		private void AddNewDevice(StackPanel _stack, string _name, string _filepath)
		{
			// Browser arguments are left at the layout default, while port, address and allowed
			// IPs come from the preference keys below.
			Grid _targetGadget = (m_windowManager.CreateLayout("HTML5DeviceGadget")[0] as Grid);
			AddToPanel(_stack, _targetGadget);

			TextBox _textName = _targetGadget.FindGadget<TextBox>(kDeviceProperty_DisplayName, true);
			FileInputGadget _filePath = _targetGadget.FindGadget<FileInputGadget>(kDeviceProperty_BrowserPath, true);
			NumericTextBox _portField = _targetGadget.FindGadget<NumericTextBox>(kDeviceProperty_ServerPort, true);
			TextBox _addressField = _targetGadget.FindGadget<TextBox>(kDeviceProperty_ServerAddress, true);
			MultiLineTextBox _ipField = _targetGadget.FindGadget<MultiLineTextBox>(kDeviceProperty_ServerIps, true);
			
			int _defaultPort = PreferencesManager.Get<int>(HTML5Preferences.DefaultWebserverPort, false);
			string _defaultAddress = PreferencesManager.Get<string>(HTML5Preferences.DefaultWebAddress, false);
			string _defaultIP = PreferencesManager.Get<string>(HTML5Preferences.DefaultAllowedIPs, false);
			
			_textName.Text = string.Copy(_name);
			_filePath.Text = string.Copy(_filepath);
			_portField.Value = _defaultPort;
			_addressField.Text = _defaultAddress;
			_ipField.Text = _defaultIP;
		}

		/// <summary>
		/// Adds the row and wires its "remove" button, which must exist in the row layout. Removing
		/// a row only changes the panel until SaveDevices runs.
		/// </summary>
		private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			_stack.AddGadget(_targetGadget);

			Button removeButton = _targetGadget.FindGadget<Button>("remove", true);
			removeButton.OnButtonClick.DoEveryTime(
				delegate
				{
					_stack.RemoveGadget(_targetGadget);
					// The row is taken out of the stack before it is destroyed, so SaveDevices
					// never sees it.
					_targetGadget.Destroy();
				});
		}

		public void Tick()
		{
			
		}

		/// <summary>
		/// Follows the standard dispose pattern: Dispose(bool) only sets the flag, and the
		/// finalizer is suppressed once Dispose has run.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool disposed = false;
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~HTML5DeviceEditor()
		{
			Dispose(false);
		}
	}
}
