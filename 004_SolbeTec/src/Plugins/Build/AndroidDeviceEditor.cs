/*
 * Lets the user keep a list of Android devices as rows in a stacked panel built from the
 * "AndroidDeviceEditor" and "AndroidDeviceGadget" layouts, each row holding a display name and an
 * adb serial or host. AddGadgets builds the panel once and wires its buttons, UpdateList fills the
 * rows from the AndroidDeviceManager settings, and SaveDevices writes them back. Detect runs "adb
 * devices -l" synchronously and appends a row for each device not already listed, using m_existing
 * as the set of hostnames on screen. TestConnection checks one row on a background task that only
 * writes shared static status, which Tick later reads and turns into a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using System.Text;
using System.Linq.Expressions;
using SolbeTec.FileAPI;

namespace SolbeTec.Plugins.Build
{
	[Module("Android Device Editor", "Allows management of devices for each platform")]
	class AndroidDeviceEditor : User.IPlatformDeviceEditor
	{
		protected IWindowInterface m_windowManager = null;
		/// <summary>
		/// Hostnames of rows filled by AddExistingDevice. Detect skips serials found here, and a
		/// row's remove button drops its entry by the hostname text at click time.
		/// </summary>
		protected List<string> m_existing = new List<string>();

        /// <summary>
        /// Devices found by the last Detect, keyed by adb serial; each value holds "displayname"
        /// and "hostname", in the same shape as a saved settings entry.
        /// </summary>
        protected Dictionary<string, Dictionary<string, object>> m_detectedDevices = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Open "authorisation required" dialogs keyed by serial; each dialog's own OnDestroyed
        /// handler removes its entry.
        /// </summary>
        private Dictionary<string, MessageDialog> m_authorisedDeviceWarnings = new Dictionary<string, MessageDialog>();

        protected string mPlatform = "android";

		protected GUIBase m_base = null;
		/// <summary>
		/// Single general dialog slot: each handler that shows a warning first checks it is null
		/// and otherwise only focuses the open one, and the dialog's OnDestroyed handler resets it
		/// to null.
		/// </summary>
		protected MessageDialog m_warning = null;

		/// <summary>
		/// Static, so connection-check state is shared by every editor instance; lock uses this
		/// object as a monitor to guard the status and host fields below.
		/// </summary>
		private static System.Threading.Mutex m_connectionMutex = new System.Threading.Mutex();
		/// <summary>
		/// Written by the background check task and by Tick: Checking while running, Success or
		/// Failed when done, and back to Idle once Tick has handled the result.
		/// </summary>
		private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
		private static string m_connectionHost = "";

		public AndroidDeviceEditor()
		{
			
		}


		public virtual string GetPlatformName()
		{
			return "android";
		}



		public void Initialise(IWindowInterface iwi)
		{
			m_windowManager = iwi;
		}

		public virtual void AddGadgets(ScrollPanel parent)
		{
			// The layout must produce exactly one root gadget; any other count throws.
			var widgets = m_windowManager.CreateLayout("AndroidDeviceEditor");
			if (widgets == null || widgets.Count != 1)
			{
				throw new Exception();
			}
			// The panel is built once and kept in m_base, and later calls only reattach it, so the
			// button handlers are not wired twice. OnDestroyed clears m_base, so the next call
			// builds it afresh.
			if (m_base == null)
			{
				m_base = widgets[0] as GUIBase;
				m_base.OnDestroyed.DoEveryTime((parent2) => OnDestroyed());

				parent.AddChildGadget(m_base);
				Button addButton = m_base.FindGadget<Button>("add");
				Button detectButton = m_base.FindGadget<Button>("detect");

				if (addButton != null)
				{
					addButton.OnButtonClick.DoEveryTime(AddDevice);
				}

				if (detectButton != null)
				{
					detectButton.OnButtonClick.DoEveryTime(Detect);
				}

				Button clearButton = m_base.FindGadget<Button>("clear");
				if (clearButton != null)
				{
					clearButton.OnButtonClick.DoEveryTime(ClearDevices);
				}
				
				UpdateList();

				
			}
			else
			{
				// We need to reattach this widget now
				parent.AddChildGadget(m_base);
			}
		}

		/// <summary>
		/// Empties only the on-screen rows and m_existing; the saved settings change only when
		/// SaveDevices runs.
		/// </summary>
		protected void ClearDevices()
		{
			StackPanel devices = m_base.FindGadget<StackPanel>("device_stack");
			if (devices != null)
			{
				devices.RemoveStackedGadgets(true);
			}
			m_existing.Clear();
		}

		/// <summary>
		/// Dropping m_base makes the next AddGadgets rebuild the panel, and open dialogs are closed
		/// so none outlive the editor.
		/// </summary>
		protected void OnDestroyed()
		{
			m_base = null;
			if (m_warning != null)
			{
				m_warning.Close();
			}

			foreach (MessageDialog warning in m_authorisedDeviceWarnings.Values)
			{
				warning.Close();
			}
		}

		/// <summary>
		/// Rebuilds the settings from the rows on screen: every row goes into AutoDeviceSettings
		/// and UserDeviceSettings is left empty. Rows with an empty display name are dropped.
		/// Returns false on a duplicate display name, and then the settings stay untouched and
		/// nothing is saved.
		/// </summary>
		public bool SaveDevices()
		{
			var devicemanager = User.DeviceManager.GetPlatformDeviceManager("android") as AndroidDeviceManager;
			// If the panel is gone, or the manager or stack is missing, nothing is written and the
			// method still returns true.
			if (m_base != null)
			{
				StackPanel devices = m_base.FindGadget<StackPanel>("device_stack");
				if (devicemanager != null && devices != null)
				{
					// Keyed by display name, so two rows may share a hostname but not a name.
					var new_settings = new Dictionary<string, object>();

					foreach (var device in devices.StackedGadgets)
					{
						var displayname = device.FindGadget<TextBox>("displayname");
						var hostname = device.FindGadget<TextBox>("hostname");

						Dictionary<string, object> deviceparams = new Dictionary<string, object>();
						deviceparams["displayname"] = displayname.Text;
						deviceparams["hostname"] = hostname.Text;
						

						if (String.IsNullOrEmpty(displayname.Text) == false)
						{
							if (new_settings.ContainsKey(displayname.Text) == false)
							{
								new_settings.Add(displayname.Text, deviceparams);
							}
							else
							{
								MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
								return false;
							}
						}
					}

					devicemanager.UserDeviceSettings.Clear();
					devicemanager.AutoDeviceSettings = new_settings;
					User.DeviceManager.Save();
				}
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the rows from saved settings, user entries first and then auto ones, and resets
		/// m_existing to their hostnames. If the stack gadget is missing, AddExistingDevice returns
		/// early, leaving no rows and an empty m_existing.
		/// </summary>
		protected void UpdateList()
		{
			StackPanel deviceStack = m_base.FindGadget<StackPanel>("device_stack");
			if (deviceStack != null)
			{
				deviceStack.RemoveStackedGadgets(true);
			}

			m_existing.Clear();

			var devicemanager = User.DeviceManager.GetPlatformDeviceManager("android") as AndroidDeviceManager;

			if (devicemanager != null)
			{
				foreach (var device in devicemanager.UserDeviceSettings.Values)
				{
					AddExistingDevice(deviceStack, device);
				}
				foreach (var device in devicemanager.AutoDeviceSettings.Values)
				{
					AddExistingDevice(deviceStack, device);
				}
			}
		}

		/// <summary>
		/// Adds a blank row. Unlike AddExistingDevice it records nothing in m_existing, so a
		/// hostname typed here is not known to Detect.
		/// </summary>
		protected void AddDevice()
		{
			var stack = m_base.FindGadget<StackPanel>("device_stack");
			if (stack == null)
			{
				return;
			}

			var widgets = m_windowManager.CreateLayout("AndroidDeviceGadget");
			var target = widgets[0] as Grid;
			AddToPanel(stack, target);			
		}

		protected void AddExistingDevice(StackPanel _stack, object _target)
		{
			// Entries that are not string-to-object dictionaries, including null values, are
			// skipped.
			var target = _target as Dictionary<string, object>;
			if (target == null)
			{
				return;
			}
			if (_stack == null)
			{
				return;
			}

				
			var widgets = m_windowManager.CreateLayout("AndroidDeviceGadget");
			var targetGadget = widgets[0] as Grid;
			AddToPanel(_stack, targetGadget);

			var displayname = targetGadget.FindGadget<TextBox>("displayname");
			var hostname = targetGadget.FindGadget<TextBox>("hostname");

			// The indexer throws if a key is absent, so every entry needs both "displayname" and
			// "hostname" keys, even if their values are null.
			if (target["displayname"] != null)
			{
				displayname.Text = target["displayname"] as string;
			}

			if (target["hostname"] != null)
			{
				hostname.Text = target["hostname"] as string;
			}

			// Recorded after the text is set, so m_existing holds the stored hostname, or the
			// layout's default text when the entry had none.
			m_existing.Add(hostname.Text);
		}

		protected void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			var hostname = _targetGadget.FindGadget<TextBox>("hostname");

			// Trims a typed hostname when input completes, so " emulator-5554 " becomes
			// "emulator-5554" before it is saved or passed to adb -s.
			hostname.OnInputComplete.DoEveryTime( (string _v) => { hostname.Text = hostname.Text.Trim(); });

			
			_stack.AddGadget(_targetGadget);

			// Reads the hostname at click time, so if the row's hostname was edited after it was
			// recorded, the recorded entry stays in m_existing.
			_targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime(() =>
			{
				var hostname = _targetGadget.FindGadget<TextBox>("hostname");

				m_existing.Remove(hostname.Text);

				_stack.RemoveGadget(_targetGadget);
				_targetGadget.Destroy();
			});

			Button validateButton = _targetGadget.FindGadget<Button>("check");
			if (validateButton != null)
			{
				validateButton.OnButtonClick.DoEveryTime(() =>
				{
					// The SDK location is read at click time, so a changed preference takes effect
					// without rebuilding the row.
					TestConnection(Preferences.android_preferences.sdk_location, _targetGadget);
				});
			}
		}

        protected void TestConnection(string _sdkLocation, GUIBase _targetGadget)
        {
            TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname");
			if (hostname != null)
			{
				// Requires the SDK's platform-tools folder; without it no check starts and the
				// misconfigured-SDK warning is shown or focused.
				if (FileSystem.DirectoryExists(FileAPIPath.Combine(_sdkLocation, "platform-tools")).wait() == global::Core.CoreOS.FileAPI.FileError.OK)
				{
					// Status and host are set together under the lock, so Tick reads them as one
					// pair.
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Checking;
						m_connectionHost = hostname.Text;
					}

					// Runs adb with "-s <host> shell echo hello world" off the calling thread. The
					// task only writes the static status, and Tick shows the outcome.
					System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
					{
						if (Common.TestConnection(hostname.Text, mPlatform, "", FileAPIPath.Combine(_sdkLocation, "platform-tools", "adb"), String.Format("-s {0} shell echo hello world", hostname.Text)))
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
						// Completing the progress bar is deferred to the next OnPostInput pass
						// instead of being done from the task's thread.
						WindowManager.OnPostInput.DoOnce(() => { m_windowManager.CompleteProgressBar("checking_device"); });
					});
					task.Start();

					m_windowManager.UpdateProgressBar("checking_device", 0f, true);
				}
				else
				{
					if (m_warning == null)
					{
						m_warning = MessageDialog.ShowWarning("platformdevice_" + mPlatform + "settings_title", "platformdevice_" + mPlatform + "settings_sdk_misconfigured", null, true);
						m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
					}
					else
					{
						m_windowManager.SetFocus(m_warning, true, false, false);
					}
				}
			}
        }

		/// <summary>
		/// Shows the version warning through the m_warning slot, or focuses whichever dialog
		/// already occupies it.
		/// </summary>
		private void LaunchRunAndroidStudioDialog(string _version)
		{
			if (m_warning == null)
			{
				m_warning = MessageDialog.ShowWarning("Dialog_Warning", "AVDVersion_Error", new string[] { _version }, true);
				m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
			}
			else
			{
				m_windowManager.SetFocus(m_warning, true, false, false);
			}
		}

		/// <summary>
		/// Blocks until adb has finished, because GetAllAndroidDevices waits for the process. New
		/// devices become rows through AddExistingDevice, which also puts their serials in
		/// m_existing, so a second Detect does not add them again; existing rows are kept.
		/// </summary>
		protected virtual void Detect()
		{
			m_detectedDevices.Clear();

			m_windowManager.UpdateProgressBar("detecting_devices", 0f, true);

			var ap = Preferences.android_preferences;
			GetAllAndroidDevices(ap.sdk_location);

			m_windowManager.CompleteProgressBar("detecting_devices");

			StackPanel deviceStack = m_base.FindGadget<StackPanel>("device_stack");
			if (deviceStack != null)
			{
				foreach (var device in m_detectedDevices)
				{
					AddExistingDevice(deviceStack, device.Value);
				}
			}
		}


		protected void GetAllAndroidDevices(string _sdkLocation)
		{
			if (FileSystem.DirectoryExists(FileAPIPath.Combine(_sdkLocation, "platform-tools")).wait() == global::Core.CoreOS.FileAPI.FileError.OK)
			{
				string executableName = FileAPIPath.Combine(_sdkLocation, "platform-tools", "adb");
				string arguments = String.Format("devices -l");
				Process devicesProcess = new Process();
				devicesProcess.StartInfo.FileName = executableName;
				devicesProcess.StartInfo.Arguments = arguments;
				devicesProcess.StartInfo.RedirectStandardOutput = true;
				devicesProcess.StartInfo.RedirectStandardInput = true;
				devicesProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
				devicesProcess.StartInfo.UseShellExecute = false;
				devicesProcess.StartInfo.CreateNoWindow = true;
				devicesProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
				devicesProcess.Start();

				using (var sr = devicesProcess.StandardOutput)
				{
					string output = sr.ReadToEnd();
					// Output without this header, such as an adb error message, adds nothing and
					// is not logged.
					if(output.Contains("List of devices attached"))
					{
						// Splits on CRLF first; when that yields one line or fewer, as with
						// LF-only output, it splits again on LF.
						string[] lines = output.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

						if (lines.Length <= 1)
						{
							lines = output.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
						}

						if (1 < lines.Length)
						{
							for (int i = 1; i < lines.Length; ++i)
							{
								string line = lines[i];
								// Skips daemon start-up notices, which begin with "* daemon".
								bool isValid = line.StartsWith("* daemon") == false;
								isValid &= string.IsNullOrWhiteSpace(line) == false;
								if (isValid)
								{
									// The first space-separated token is the serial. For
									// "emulator-5554 device model:Pixel_3 device:generic", the row
									// gets hostname "emulator-5554" and display name "Pixel_3";
									// without a model: token, the serial is used as the name.
									var lineparts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
									string lineresult = lineparts[0];

									if (m_existing.Contains(lineresult) == false)
									{
										// Unauthorised devices still get a row. Their warning is
										// deferred to OnPostLayout, and once shown it is kept in
										// m_authorisedDeviceWarnings until closed, so the
										// ContainsKey check skips serials that have an open
										// dialog.
										if (line.Contains("unauthorized") &&
											!m_authorisedDeviceWarnings.ContainsKey(lineresult))
										{
											var name = lineresult;

											WindowManager.OnPostLayout.DoOnce(() =>
											{
												var messageDialog =
													MessageDialog.ShowWarning($"platformdevice_{mPlatform}_title",
														"platformdevice_authorisation_required", new string[] { name }, true);
												messageDialog.OnDestroyed.DoEveryTime(_ =>
												{
													m_authorisedDeviceWarnings.Remove(name);
												});

												m_authorisedDeviceWarnings.Add(name, messageDialog);
											});
										}
										
										var deviceparameters = new Dictionary<string, object>();
										deviceparameters["displayname"] = lineparts[0];
										foreach (string p in lineparts)
										{
											if (p.StartsWith("model:"))
											{
												deviceparameters["displayname"] = p.Substring("model:".Length);
											}
										}

										deviceparameters["hostname"] = lineparts[0];
										// Add throws if the same serial appears twice in one
										// output.
										m_detectedDevices.Add(lineparts[0], deviceparameters);
									}
								}
							}

							StudioConsole.Write(eOutputStream.Information, output);
						}
					}
				}


				// Stdout has already been read to the end, so this only waits for the process to
				// exit before it is disposed.
				while (!devicesProcess.HasExited)
				{
					System.Threading.Thread.Sleep(1);
				}

				devicesProcess.Dispose();
				// The no-devices warning appears only when nothing was detected and no rows came
				// from saved settings or an earlier Detect.
				if (m_detectedDevices.Count == 0 && m_existing.Count == 0)
				{
					if (m_warning == null)
					{
						m_warning = MessageDialog.ShowWarning("platformdevice_" + mPlatform + "_title", "platformdevice_connection_no_devices", null, true);
						m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
					}
					else
					{
						m_windowManager.SetFocus(m_warning, true, false, false);
					}
				}
			}
			else
			{
				if (m_warning == null)
				{
					m_warning = MessageDialog.ShowWarning("platformdevice_" + mPlatform + "settings_title", "platformdevice_" + mPlatform + "settings_sdk_misconfigured", null, true);
					m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
				}
				else
				{
					m_windowManager.SetFocus(m_warning, true, false, false);
				}
			}
		}

		/// <summary>
		/// Meant to be called repeatedly. Under the lock it turns a finished check into a success
		/// or failure dialog naming the host and resets the status to Idle. If m_warning already
		/// holds another dialog, that dialog is only focused and this result is not shown.
		/// </summary>
		public void Tick()
		{
			lock (m_connectionMutex)
			{
				if (eConnectionStatus.Failed == m_connectionStatus)
				{
					if (m_warning == null)
					{
						m_warning = MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[] { m_connectionHost }, true);
						m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
					}
					else
					{
						m_windowManager.SetFocus(m_warning, true, false, false);
					}
					m_connectionStatus = eConnectionStatus.Idle;
				}
				else if (eConnectionStatus.Success == m_connectionStatus)
				{
					if (m_warning == null)
					{
						m_warning = MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[] { m_connectionHost }, true);
						m_warning.OnDestroyed.DoEveryTime(_ => { m_warning = null; });
					}
					else
					{
						m_windowManager.SetFocus(m_warning, true, false, false);
					}
					m_connectionStatus = eConnectionStatus.Idle;
				}
			}
		}

		#region IDisposable Support
		private bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only marks the instance as disposed; it holds nothing else to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~AndroidDeviceEditor() { Dispose(false); }
		#endregion
	}

}
