/*
 * Edits the list of user-defined devices for the "switch2" platform as rows of text boxes in a
 * scroll panel, and writes them back to the platform device manager on save. Rows come from three
 * places: stored settings (UpdateList), a blank row (AddDevice), and hosts reported by the SDK's
 * ControlTarget.exe "detect-target" command (Detect). Connection checks and detection each run the
 * tool on a background task and then queue UI work through WindowManager.OnPostInput. A connection
 * check leaves its result in static, lock-guarded fields that Tick polls, so the success or
 * failure dialog appears on a later tick rather than from the worker task.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
	/// <summary>
	/// The "SwitchDeviceEditor" layout must produce exactly one gadget, or AddGadgets throws.
	/// </summary>
	[Module("Switch 2 Device Editor", "Allows management of devices for each platform")]
	class Switch2DeviceEditor : IPlatformDeviceEditor
	{
		/// <summary>
		/// Set by Initialise, which must run before AddGadgets, AddDevice or either tool call.
		/// </summary>
		private IWindowInterface m_windowManager;
		/// <summary>
		/// Root of the editor layout, built once and reused until its OnDestroyed handler sets it
		/// back to null.
		/// </summary>
		private GUIBase m_base;

		/// <summary>
		/// Static, so every editor instance shares one connection status, one host and this lock;
		/// worker tasks write them and Tick reads and resets them.
		/// </summary>
		private static System.Threading.Mutex m_connectionMutex = new();
		private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
		private static string m_connectionHost = "";

		/// <summary>
		/// Hosts already added by Detect, keyed by hostname, so a second detection does not add
		/// them again; ClearDevices empties it.
		/// </summary>
		protected Dictionary<string, Dictionary<string, object>> m_detectedDevices = new();

		public string GetPlatformName()
		{
			return "switch2";
		}

		public void Initialise(IWindowInterface _windowInterface)
		{
			m_windowManager = _windowInterface;
		}

		public void AddGadgets(ScrollPanel parent)
		{
			// A layout is created on every call, but when m_base already exists only the existing
			// root is re-attached below.
			var gadgets = m_windowManager.CreateLayout("SwitchDeviceEditor");
			if ( gadgets == null ||gadgets.Count != 1)
				throw new Exception();

			if (m_base == null)
			{
				m_base = gadgets[0] as GUIBase;

				// Setting m_base to null on destroy makes the next AddGadgets build a fresh tree
				// and re-wire the buttons.
				m_base.OnDestroyed.DoEveryTime(_ => OnDestroyed());

				parent.AddChildGadget(m_base, -1);

				var add = m_base.FindGadget<Button>("add");
				var detect = m_base.FindGadget<Button>("detect");

				if (add != null)
					add.OnButtonClick.DoEveryTime(AddDevice);

				if(detect != null)
					detect.OnButtonClick.DoEveryTime(Detect);

				var clear = m_base.FindGadget<Button>("cleardevices");
				if (clear != null)
					clear.OnButtonClick.DoEveryTime(ClearDevices);

				UpdateList();
			}
			else
				parent.AddChildGadget(m_base, -1);
		}

		/// <summary>
		/// Clears the rows on screen but not the stored settings, which change only when
		/// SaveDevices runs.
		/// </summary>
		private void ClearDevices()
		{
			m_base.FindGadget<StackPanel>("device_stack", true)?.RemoveStackedGadgets();
			m_detectedDevices.Clear();
		}

		private void OnDestroyed()
		{
			m_base = null;
		}

        /// <summary>
        /// Rebuilds UserDeviceSettings from the rows on screen, keyed by display name. Rows with an
        /// empty display name are dropped. A duplicate name shows an error and returns false before
        /// DeviceManager.Save runs, leaving the stored settings untouched.
        /// </summary>
        public bool SaveDevices()
		{
			Switch2DeviceManager manager = DeviceManager.GetPlatformDeviceManager("switch2") as Switch2DeviceManager;
			if(m_base != null)
			{
				StackPanel stack = m_base.FindGadget<StackPanel>("device_stack", true);
				// If the manager or the stack is missing, nothing is stored, yet the method still
				// returns true.
				if (manager != null && stack != null)
				{
					var new_settings = new Dictionary<string, object>();
					foreach (var child in stack.StackedGadgets)
					{
						TextBox displayNameBox = child.FindGadget<TextBox>("displayname", true);
						TextBox hostnameBox = child.FindGadget<TextBox>("hostname", true);
						TextBox ipBox = child.FindGadget<TextBox>("target_ip", true);

						// Only these three keys are stored, so the runtime_ip entry that Detect
						// adds to a row's source data is not saved.
						Dictionary<string, object> targetHostData = new Dictionary<string, object>();
						targetHostData["displayname"] = displayNameBox.Text;
						targetHostData["hostname"] = hostnameBox.Text;
						targetHostData["target_ip"] = ipBox.Text;

						if (!string.IsNullOrEmpty(displayNameBox.Text))
						{
							// Keys are exact strings: two rows named "Dev" collide, but "Dev" and
							// "dev" are both kept.
							if(!new_settings.ContainsKey(displayNameBox.Text))
								new_settings.Add(displayNameBox.Text, targetHostData);
							else
							{
								MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
								return false;
							}
						}
					}

					manager.UserDeviceSettings = new_settings;
					DeviceManager.Save();
				}
			}

			return true;
		}

		/// <summary>
		/// Compares hostnames exactly, including case. Detect calls this on the UI thread, after its
		/// worker task.
		/// </summary>
		public bool IsHostOnStack(string ahostname)
		{
			// m_base must be non-null here; the Detect callback only reaches this call after
			// checking m_base.
			StackPanel stack = m_base.FindGadget<StackPanel>("device_stack", true);
			if (stack != null)
			{
				foreach (var child in stack.StackedGadgets)
				{
					TextBox hostnameBox = child.FindGadget<TextBox>("hostname", true);

					// Every row is expected to contain a "hostname" box, because its result is
					// dereferenced without a null check.
					if (hostnameBox.Text == ahostname)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the rows from UserDeviceSettings; if the stack is missing, AddExistingDevice
		/// returns early for each entry.
		/// </summary>
		private void UpdateList()
		{
			StackPanel stack = m_base.FindGadget<StackPanel>("device_stack", true);
			stack?.RemoveStackedGadgets();

			Switch2DeviceManager manager = DeviceManager.GetPlatformDeviceManager("switch2") as Switch2DeviceManager;
			if (manager != null)
			{
				foreach (object target in manager.UserDeviceSettings.Values)
				{
					AddExistingDevice(stack, target);
				}
			}
		}

		private void AddDevice()
		{
			StackPanel stack = m_base.FindGadget<StackPanel>("device_stack", true);
			if(stack == null)
				return;

			// Blank rows keep hostname and IP editable, unlike the rows made by AddExistingDevice.
			Grid gadget = m_windowManager.CreateLayout("SwitchDeviceGadget")[0] as Grid;
			AddToPanel(stack, gadget);
		}

		private void AddExistingDevice(StackPanel _stack, object _target)
		{
			// Entries that are not string-to-object dictionaries are skipped silently.
			Dictionary<string, object> target = _target as Dictionary<string, object>;
			if (target == null)
				return;

			if (_stack == null)
				return;

			Grid gadget = m_windowManager.CreateLayout("SwitchDeviceGadget")[0] as Grid;
			AddToPanel(_stack, gadget);

			TextBox displayNameBox = gadget.FindGadget<TextBox>("displayname", true);
			TextBox hostnameBox = gadget.FindGadget<TextBox>("hostname", true);
			TextBox ipBox = gadget.FindGadget<TextBox>("target_ip", true);

			// The indexer requires all three keys to be present; a value that is not a string is
			// written as null.
			if (target["displayname"] != null)
				displayNameBox.Text = target["displayname"] as string;
			if (target["hostname"] != null)
				hostnameBox.Text = target["hostname"] as string;
			if (target["target_ip"] != null)
				ipBox.Text = target["target_ip"] as string;

			// Rows loaded from settings or from detection can only be renamed; their host and IP
			// are fixed.
			hostnameBox.ReadOnly = true;
			ipBox.ReadOnly = true;
		}

		private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			_stack.AddGadget(_targetGadget);

			//remove button
			_targetGadget.FindGadget<Button>("remove", true).OnButtonClick.DoEveryTime(() =>
			{
				_stack.RemoveGadget(_targetGadget);
				_targetGadget.Destroy();
			});

			//connect button
			Button connect = _targetGadget.FindGadget<Button>("check");
			if (connect != null)
			{
				connect.OnButtonClick.DoEveryTime(() =>
				{
					TestConnection(_targetGadget);
				});
			}
		}

		/// <summary>
		/// Host choice example: with the IP box at "&lt;NoIpAddress&gt;" and hostname "devA", the
		/// tool gets "connect --timeout=1 -t devA".
		/// </summary>
		private void TestConnection(GUIBase _targetGadget)
		{
			TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname", true);
			TextBox targetIp = _targetGadget.FindGadget<TextBox>("target_ip", true);
			if (targetIp != null)
			{
				string command = FileAPIPath.Combine(Preferences.switch2_preferences.sdk_dir, "Tools", "CommandLineTools", "ControlTarget.exe");
				string args;
				// A missing tool is reported as Failed straight away, without a progress bar or
				// worker task.
				if (!FileIO.CheckFileExists(command))
				{
					StudioConsole.Write(eOutputStream.Error, command + " Not Found!" + Environment.NewLine);
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Failed;
					}
					return;
				}

				// Status and host are written together under the lock so that Tick never shows a
				// host that belongs to a different check.
				lock (m_connectionMutex)
				{
					m_connectionStatus = eConnectionStatus.Checking;
					m_connectionHost = targetIp.Text;
					if (string.IsNullOrWhiteSpace(m_connectionHost) || "<NoIpAddress>" == m_connectionHost)
					{
						m_connectionHost = hostname.Text;
					}
					args = "connect --timeout=1 -t " + m_connectionHost;
				}
				m_windowManager.UpdateProgressBar("checking_device", 0f, true);
				var t = new System.Threading.Tasks.Task(() =>
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					var p = new CmdProcess(command, args, eOutputStream.Debug, true, null, sb);
					p.Run();
					// Success is judged only by the captured output: any non-whitespace text
					// counts as a failed connection.
					if(!string.IsNullOrWhiteSpace(sb.ToString()))
					{
						StudioConsole.Write(eOutputStream.Error, "Connection to host " + hostname.Text + " at " + targetIp.Text + " failed!" + Environment.NewLine);
						lock (m_connectionMutex)
						{
							m_connectionStatus = eConnectionStatus.Failed;
						}
					}
					else
					{
						StudioConsole.Write(eOutputStream.Error, "Connected to host " + hostname.Text + " at " + targetIp.Text + "!" + Environment.NewLine);
						lock (m_connectionMutex)
						{
							m_connectionStatus = eConnectionStatus.Success;
						}
					}
					// The progress bar is closed through a queued callback rather than directly
					// from the worker task.
					WindowManager.OnPostInput.DoOnce(() =>
					{
						m_windowManager.CompleteProgressBar("checking_device");
					});
				});

				t.Start();
			}
		}

		private void Detect()
		{
			string command = FileAPIPath.Combine(Preferences.switch2_preferences.sdk_dir, "Tools", "CommandLineTools", "ControlTarget.exe");
			string args = "detect-target";
			m_windowManager.UpdateProgressBar("detecting_devices", 0f, true);
			var t = new System.Threading.Tasks.Task(() =>
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				var p = new CmdProcess(command, args, eOutputStream.Debug, true, null, sb);
				p.Run();
				string[] devices = sb.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Dictionary<string, Dictionary<string, object>> addedDevices = new Dictionary<string, Dictionary<string, object>>();
				for (int i = 0; i < devices.Length; ++i)
				{
					string[] data = devices[i].Split('\t');
					if(2 == data.Length)
					{
						Dictionary<string, object> targetHostData = new Dictionary<string, object>();
						targetHostData["displayname"] = data[0];
						targetHostData["hostname"] = data[0];
						targetHostData["target_ip"] = data[1];
						targetHostData["runtime_ip"] = "";

						// Each host is collected once here. Hosts already detected or already shown
						// on the stack are skipped on the UI thread, so rows are never duplicated.
						if (!addedDevices.ContainsKey(data[0]))
						{
							addedDevices.Add(data[0], targetHostData);
						}
					}
				}

				// The queued callback re-reads m_base, because the editor may have been destroyed
				// while the tool was running.
				WindowManager.OnPostInput.DoOnce(() =>
				{
					m_windowManager.CompleteProgressBar("detecting_devices");
					StackPanel stack = m_base?.FindGadget<StackPanel>("device_stack", true);
					if (stack != null)
					{
						foreach (var d in addedDevices)
						{
							if (!m_detectedDevices.ContainsKey(d.Key) && !IsHostOnStack(d.Key))
							{
								m_detectedDevices.Add(d.Key, d.Value);
								AddExistingDevice(stack, d.Value);
							}
						}
					}

                });
			});

			t.Start();
		}

        /// <summary>
        /// Each Failed or Success status produces exactly one dialog and then returns to Idle;
        /// while the status is Checking or Idle, nothing happens.
        /// </summary>
        public void Tick()
        {
            lock (m_connectionMutex)
			{
				if(eConnectionStatus.Failed == m_connectionStatus)
				{
					MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", m_connectionHost);
					m_connectionStatus = eConnectionStatus.Idle;
					return;
                }
                else if (eConnectionStatus.Success == m_connectionStatus)
                {
                    MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", m_connectionHost);
                    m_connectionStatus = eConnectionStatus.Idle;
                    return;
                }
            }
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        private bool disposed;
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~Switch2DeviceEditor()
		{
			Dispose(false);
		}
    }
}
