/*
 * Provides the editing panel for switch devices. It builds its GUI from the "SwitchDeviceEditor"
 * layout and fills the "device_stack" panel with one row per entry in
 * SwitchDeviceManager.UserDeviceSettings. SaveDevices writes the edited rows back. Device
 * detection and connection checks run the SDK's ControlTarget.exe on background tasks, and each
 * task hands its UI work to WindowManager.OnPostInput to run once. A connection result is kept in
 * static fields under a lock, and Tick turns it into a single dialog. AddGadgets must run before
 * the button handlers, UpdateList or SaveDevices can reach m_base.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using CorePlugins.Attributes;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using SolbeTec.Plugins;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
	[Module("Switch Device Editor", "Allows management of devices for each platform")]
	class SwitchDeviceEditor : IPlatformDeviceEditor
	{
		/// <summary>
		/// Used only as a lock object around m_connectionStatus and m_connectionHost.
		/// TestConnection, its background task and Tick all touch those fields, and because they
		/// are static every editor instance shares them.
		/// </summary>
		private static Mutex m_connectionMutex = new();
		/// <summary>
		/// Goes from Idle to Checking to Failed or Success, and Tick sets it back to Idle once the
		/// result has been shown.
		/// </summary>
		private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
		/// <summary>
		/// Holds the host last chosen by TestConnection, which Tick passes to its dialog.
		/// </summary>
		private static string m_connectionHost = "";

		private IWindowInterface m_windowManager;
		/// <summary>
		/// Stays null until AddGadgets runs and is set back to null by OnDestroyed, so the next
		/// AddGadgets call builds the panel again.
		/// </summary>
		private GUIBase m_base;
		private bool disposed = false;
        /// <summary>
        /// Holds the devices found by Detect, keyed by hostname, so that later detect runs skip
        /// devices already seen. ClearDevices empties it.
        /// </summary>
        protected Dictionary<string, Dictionary<string, object>> m_detectedDevices = new();

		public SwitchDeviceEditor()
		{
		}
		public string GetPlatformName() { return "switch"; }
		public void Initialise(IWindowInterface _windowInterface)
		{
			m_windowManager = _windowInterface;
		}
		public void AddGadgets(ScrollPanel parent)
		{
			List<IGadget> gadgets = m_windowManager.CreateLayout("SwitchDeviceEditor");
			// The layout must give exactly one gadget; anything else throws.
			if (gadgets == null || gadgets.Count != 1)
			{
				throw new Exception();
			}
			// The first call builds the panel and wires its buttons. Later calls only reattach the
			// same panel, so handlers are not registered twice.
			if (null == m_base)
			{
				m_base = gadgets[0] as GUIBase;
				m_base.OnDestroyed.DoEveryTime(OnDestroyed);
				parent.AddChildGadget(m_base);

				Button addButton = m_base.FindGadget<Button>("add");
				Button discoverButton = m_base.FindGadget<Button>("detect");
				if (addButton != null)
				{
					addButton.OnButtonClick.DoEveryTime(AddDevice);
				}
				if (discoverButton != null)
				{
					discoverButton.OnButtonClick.DoEveryTime(Detect);
				}

				var button = m_base.FindGadget<Button>("cleardevices");
				if (button != null)
				{
					button.OnButtonClick.DoEveryTime(ClearDevices);
				}

				UpdateList();
			}
			else
			{
				// if we've already created the base then we need to re-add ourselves to the heirarchy
				parent.AddChildGadget(m_base);
			}
		}
		private void ClearDevices()
		{
			m_base.FindGadget<StackPanel>("device_stack")?.RemoveStackedGadgets();
			// Forgetting the detected devices too lets the next Detect add them again.
			m_detectedDevices.Clear();
		}
		private void OnDestroyed(GUIBase _gadget) { m_base = null; }
		/// <summary>
		/// Rebuilds the whole settings dictionary from the rows, keyed by display name, and skips
		/// rows whose display name is empty. With rows named "A", "" and "A", the second "A" makes
		/// it return false. It returns true without saving when there is no panel, stack or
		/// manager.
		/// </summary>
		public bool SaveDevices()
		{
			SwitchDeviceManager deviceManager = DeviceManager.GetPlatformDeviceManager("switch") as SwitchDeviceManager;
			if (null != m_base)
			{
				StackPanel sp = m_base.FindGadget<StackPanel>("device_stack");
				if (deviceManager != null && sp != null)
				{
					var new_settings = new Dictionary<string, object>();
					foreach (GUIBase child in sp.StackedGadgets)
					{
						TextBox display_name_text = child.FindGadget<TextBox>("displayname");
						TextBox host_name_text = child.FindGadget<TextBox>("hostname");
						TextBox target_ip_text = child.FindGadget<TextBox>("target_ip");

						Dictionary<string, object> details = new Dictionary<string, object>();
						details["displayname"] = display_name_text.Text;
						details["hostname"] = host_name_text.Text;
						details["target_ip"] = target_ip_text.Text;

						if (!string.IsNullOrEmpty(display_name_text.Text))
						{
							if (!new_settings.ContainsKey(display_name_text.Text))
							{
								new_settings.Add(display_name_text.Text, details);
							}
							else
							{
								// A duplicate display name aborts the save before
								// DeviceManager.Save runs, leaving the stored settings untouched.
								MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
								return false;
							}
						}
					}
					// Replaces the stored dictionary rather than merging, so rows removed in the
					// editor drop out of the settings.
					deviceManager.UserDeviceSettings = new_settings;
					DeviceManager.Save();
				}
			}
			return true;
		}
		/// <summary>
		/// Compares each row's hostname to the argument with an exact, case-sensitive string match.
		/// </summary>
		public bool IsHostOnStack(string ahostname)
		{
            StackPanel sp = m_base?.FindGadget<StackPanel>("device_stack");
            if (null != sp)
            {
                foreach (GUIBase child in sp.StackedGadgets)
                {
                    TextBox host_name_text = child.FindGadget<TextBox>("hostname");
                    if (host_name_text.Text == ahostname)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
		private void UpdateList()
		{
			StackPanel sp = m_base.FindGadget<StackPanel>("device_stack");
			// Clears the stack first, so calling this again does not duplicate rows. If the stack
			// is missing, AddExistingDevice returns early for every entry.
			sp?.RemoveStackedGadgets();

			SwitchDeviceManager deviceManager = DeviceManager.GetPlatformDeviceManager("switch") as SwitchDeviceManager;
			if (null != deviceManager)
			{
				foreach (var kvp in deviceManager.UserDeviceSettings)
				{
					AddExistingDevice(sp, kvp.Value);
				}
			}
		}
		private void AddDevice()
		{
			StackPanel sp = m_base.FindGadget<StackPanel>("device_stack");
			if (null == sp)
			{
				return;
			}
			// Makes a blank row whose hostname and IP stay editable, unlike rows made by
			// AddExistingDevice.
			Grid devicePanel = m_windowManager.CreateLayout("SwitchDeviceGadget")[0] as Grid;
			AddToPanel(sp, devicePanel);
		}
		private void AddExistingDevice(StackPanel _stack, object _target)
		{
			// Entries that are not string-to-object dictionaries are skipped.
			Dictionary<string, object> platformDetails = _target as Dictionary<string, object>;
			if (platformDetails == null)
			{
				return;
			}
			if (null == _stack)
			{
				return;
			}
			Grid devicePanel = m_windowManager.CreateLayout("SwitchDeviceGadget")[0] as Grid;
			AddToPanel(_stack, devicePanel);

			TextBox display_name_text = devicePanel.FindGadget<TextBox>("displayname");
			TextBox host_name_text = devicePanel.FindGadget<TextBox>("hostname");
			TextBox target_ip_text = devicePanel.FindGadget<TextBox>("target_ip");

			// Each entry must hold all three keys, because the dictionary indexer throws on a
			// missing key. A value that is not a string sets the text to null.
			if (platformDetails["displayname"] != null)
			{
				display_name_text.Text = platformDetails["displayname"] as string;
			}
			if (platformDetails["hostname"] != null)
			{
				host_name_text.Text = platformDetails["hostname"] as string;
			}
			if (platformDetails["target_ip"] != null)
			{
				target_ip_text.Text = platformDetails["target_ip"] as string;
			}
			// Stored and detected rows lock the hostname and IP, leaving only the display name
			// editable.
			host_name_text.ReadOnly = true;
			target_ip_text.ReadOnly = true;
		}

		private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			_stack.AddGadget(_targetGadget);
			// Every row layout must contain a "remove" button. Clicking it takes the row off the
			// stack and destroys it.
			_targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime(() => {
				_stack.RemoveGadget(_targetGadget);
				_targetGadget.Destroy();
			});

			Button checkConnectedButton = _targetGadget.FindGadget<Button>("check");
			if (checkConnectedButton != null)
			{
				checkConnectedButton.OnButtonClick.DoEveryTime(() => {
					TestConnection(_targetGadget);
				});
			}
		}

		/// <summary>
		/// Connects to the target IP, or to the hostname when the IP is blank or
		/// "&lt;NoIpAddress&gt;". For example, target_ip "" with hostname "dev1" gives the
		/// arguments "connect --timeout=1 -t dev1".
		/// </summary>
		private void TestConnection(GUIBase _targetGadget)
		{
			TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname");
			TextBox targetIp = _targetGadget.FindGadget<TextBox>("target_ip");

			if (targetIp != null)
			{
				string command = FileAPIPath.Combine(Preferences.switch_preferences.sdk_dir, "Tools", "CommandLineTools", "ControlTarget.exe");
				string args = "connect --timeout=1 -t " + m_connectionHost;
				if (!FileIO.CheckFileExists(command))
				{
					StudioConsole.Write(eOutputStream.Error, command + " Not Found!" + Environment.NewLine);
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Failed;
					}
				}
				else {
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Checking;
						m_connectionHost = targetIp.Text;
						if (string.IsNullOrWhiteSpace(m_connectionHost) || ("<NoIpAddress>" == m_connectionHost))
						{
							m_connectionHost = hostname.Text;
						}
						args = "connect --timeout=1 -t " + m_connectionHost;
					}
					// The background task completes this progress bar through OnPostInput.
					m_windowManager.UpdateProgressBar("checking_device", 0, true);

					Task task = new Task(delegate ()
					{
						StringBuilder output = new StringBuilder();
						var process = new CmdProcess(command, args, eOutputStream.None, true, null, output);
						process.Run();
						// Any output from the tool counts as a failure; only empty output counts
						// as success.
						if (!string.IsNullOrWhiteSpace(output.ToString()))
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

						WindowManager.OnPostInput.DoOnce(() =>
						{
							m_windowManager.CompleteProgressBar("checking_device");
						});
					});
					task.Start();
				}
			}
		}
		private void Detect()
		{
			string command = FileAPIPath.Combine(Preferences.switch_preferences.sdk_dir, "Tools", "CommandLineTools", "ControlTarget.exe");
			string args = "detect-target";

			m_windowManager.UpdateProgressBar("detecting_devices", 0, true);

			Task task = new Task(delegate ()
			{
				StringBuilder output = new StringBuilder();
				var process = new CmdProcess(command, args, eOutputStream.None, true, null, output);
				process.Run();
				var lines = output.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, Dictionary<string, object>> addedDevices = new();
				for (int i = 0; i < lines.Length; ++i)
				{
					var items = lines[i].Split('\t');
					if (2 == items.Length)
					{
						Dictionary<string, object> details = new Dictionary<string, object>();
						details["displayname"] = items[0];
						details["hostname"] = items[0];
						details["target_ip"] = items[1];
						details["runtime_ip"] = "";
						// Skips names found in an earlier run or already on the stack. Only the
						// new ones go into addedDevices for display.
						if (!m_detectedDevices.ContainsKey(items[0]) && !IsHostOnStack(items[0]))
						{
							m_detectedDevices.Add(items[0], details);
                            addedDevices.Add(items[0], details);
						}
					}
				}

                WindowManager.OnPostInput.DoOnce(() =>
                {
					m_windowManager.CompleteProgressBar("detecting_devices");

					// Now we add any found devices to the main editor
					StackPanel sp = m_base?.FindGadget<StackPanel>("device_stack");
					if (null != sp)
					{
						foreach (var kvp in addedDevices)
						{
							AddExistingDevice(sp, kvp.Value);
						}
					}
				});
			});

			task.Start();
		}
		/// <summary>
		/// Shows at most one dialog per finished check, then resets to Idle. A Checking status is
		/// left alone until the task finishes.
		/// </summary>
		public void Tick()
		{
			lock (m_connectionMutex)
			{
				if (eConnectionStatus.Failed == m_connectionStatus)
				{
					MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[]{
						m_connectionHost, 
					});
					m_connectionStatus = eConnectionStatus.Idle;
					return;
				}
				if (eConnectionStatus.Success == m_connectionStatus)
				{
					MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[]{
						m_connectionHost, 
					});
					m_connectionStatus = eConnectionStatus.Idle;
				}
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The disposed flag is the only thing this method changes.
			if (!disposed)
			{
				disposed = true;
			}
		}

		~SwitchDeviceEditor()
		{
			Dispose(false);
		}
	}
}
