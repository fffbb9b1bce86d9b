/*
 * Provides the tvOS device editor panel: it builds a layout once and caches its root, fills a
 * combo with host Macs (plus a local "Default" entry on Windows), and lists saved devices as
 * editable rows. Detect runs a background task that tests the connection, detects devices and
 * simulators, queues them in the static m_devicesToAdd and sets the static m_connectionStatus
 * under locks. Tick drains that queue into rows and reports each final status once. m_devices maps
 * lower-cased device names to their settings dictionaries and links the rows to the dictionaries
 * that SaveDevices writes back to tvOSDeviceManager.
 */
using Core.CoreOS;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;

using System.Threading;
using SolbeTec.Core.Utils;

using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.User;


namespace SolbeTec.Plugins.Build
{
	[Module("tvOS Device Editor", "Allows management of devices for each platform")]
	class tvOSDeviceEditor : IPlatformDeviceEditor
	{
		/// <summary>
		/// Set by Initialise, which must run before AddGadgets, because OpenEditor and
		/// AddExistingDevice build their layouts through it.
		/// </summary>
		private IWindowInterface m_windowManager = null;
		/// <summary>
		/// Root gadget of the editor layout. It is reused across OpenEditor calls and reset to null
		/// by OnDestroyed, so the next open builds a new layout; most methods dereference it.
		/// </summary>
		GUIBase m_base = null;
		/// <summary>
		/// Combo of host machines; Detect reads its first selected label's caption as the Mac name.
		/// </summary>
		private ComboBox m_hostmac;
		
		
		/// <summary>
		/// Keyed by the lower-cased device name, with the device's settings dictionary as the
		/// value; static, so every editor instance shares it and it outlives the panel.
		/// AddExistingDevice writes it, while SaveDevices, OnCloseBegin and LaunchSimulator look
		/// rows up in it; no entries are removed in this class.
		/// </summary>
		static Dictionary<string, object> m_devices = new Dictionary<string, object>();
		/// <summary>
		/// Handoff queue from the detection task to Tick; both sides lock the list object itself.
		/// </summary>
		static List<Dictionary<string, object>> m_devicesToAdd = new List<Dictionary<string, object>>();
		
		/// <summary>
		/// Used only as a monitor object with lock, guarding m_connectionStatus and
		/// m_connectionHost between the detection task and Tick.
		/// </summary>
		static Mutex m_connectionMutex = new Mutex();
		/// <summary>
		/// Detect sets Checking, the task sets Success, Success_NoDevices or Failed, and Tick
		/// reports that result and returns to Idle.
		/// </summary>
		static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
		/// <summary>
		/// Host name inserted into Tick's success or failure dialog.
		/// </summary>
		static string m_connectionHost = "";
		
		
		public tvOSDeviceEditor()
		{
		}

		// IPlatformDeviceEditor interface
		public string GetPlatformName()
		{
			// Same key this class passes to DeviceManager.GetPlatformDeviceManager for the tvOS
			// manager.
			return "tvos";
		}
		
		public void Initialise(IWindowInterface _windowManager)
		{
			m_windowManager = _windowManager;
		}

		public void AddGadgets(ScrollPanel _sp)
		{
			OpenEditor(_sp);
		}
		
		// special
		public bool SaveDevices()
		{
			// The as cast yields null if the registered manager is another type, and then nothing
			// is saved.
			tvOSDeviceManager deviceManager = (DeviceManager.GetPlatformDeviceManager("tvos") as tvOSDeviceManager);
			
			// With the editor closed there are no rows to read, so this returns true without
			// saving.
			if(m_base != null)
			{
				StackPanel gridstack = m_base.FindGadget<StackPanel>("device_stack", true);
				if ( deviceManager != null && gridstack != null )
				{
					// Built fresh and swapped in whole, so rows removed from the panel and rows
					// with an empty display name drop out of the saved settings.
					var new_settings = new Dictionary<string, object>();

					foreach (GUIBase gadget in gridstack.StackedGadgets)
					{
						TextBox displayname = gadget.FindGadget<TextBox>("displayname", true);
						TextBox device = gadget.FindGadget<TextBox>("device", true);
						TextBox device_ip = gadget.FindGadget<TextBox>("device_ip", true);

						if (displayname != null || device != null)
						{
							if (device_ip != null)
							{
								// Rows hold the device name read-only, and AddExistingDevice keyed
								// m_devices by its lower-cased text, so the same ToLower lookup
								// finds the row's dictionary; the edited IP is written into that
								// dictionary in place.
								Dictionary<string, object> data = m_devices[device.Text.ToLower()] as Dictionary<string, object>;
								if (data != null)
								{
									data["deviceIP"] = device_ip.Text;
								}
							}

							if (!string.IsNullOrEmpty(displayname.Text))
							{
								// Display names are the keys of the saved settings, so two rows
								// cannot share one. On a clash this returns false before
								// DeviceManager.Save is called, and the stored settings stay
								// untouched.
								if (new_settings.ContainsKey(displayname.Text) == false)
									new_settings.Add(displayname.Text, m_devices[device.Text.ToLower()]);
								else
								{
									MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
									return false;
								}
							}
						}
					}
					// The whole settings dictionary is replaced before the shared
					// DeviceManager.Save persists every platform.
					deviceManager.UserDeviceSettings = new_settings;
					// Now Save
					DeviceManager.Save();
				}
			}

			return true;
		}
		
		void OpenEditor(ScrollPanel parent)
		{
			// Load in the skeleton
			List<IGadget> targetGadgets = m_windowManager.CreateLayout("tvOSDeviceEditor");
			// The layout must produce exactly one root gadget; anything else throws before any
			// state is touched.
			if (targetGadgets == null || targetGadgets.Count != 1)
			{
				throw new Exception();
			}
			
			// Cache the base and make sure it gets destroyed correctly
			if (m_base == null)
			{
				m_base = targetGadgets[0] as GUIBase;
				// Resetting m_base on destruction makes the next OpenEditor build and wire a new
				// layout instead of reattaching a destroyed one.
				m_base.OnDestroyed.DoEveryTime( ( GUIBase _ ) => OnDestroyed() );
				parent.AddChildGadget(m_base);

				// The detect handler is wired only when the root is first created, so reattaching
				// the cached root does not add a second handler.
				Button c_button = m_base.FindGadget<Button>("detect", true);
				c_button.OnButtonClick.DoEveryTime(Detect);
			}
			else
			{
				parent.AddChildGadget(m_base);
			}
			
			// mac settings
			m_hostmac = m_base.FindGadget<ComboBox>("host_mac", true);
			// Items are rebuilt on each open so the list reflects the current Mac devices.
			m_hostmac.RemoveAllItems(true);
			
			// Stays true until some host entry is selected; the detect button and combo are
			// deactivated while it is true, since Detect has no host to use.
			bool _deactivate_gadgets = true;
			//add default mac.
			if(global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
			{
				var lb = new Label("Default");
				
				m_hostmac.AddItem(lb);
				m_hostmac.SelectionListBox.SelectLastItem();
				
				_deactivate_gadgets = false;
			}
			
			// setup mac combo and search box..

			MacDeviceManager mac_dm = (DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager);
			
			// The first Mac is selected only if no Default entry was. On Windows with two Macs,
			// Default stays selected; elsewhere with two Macs, the first Mac is selected;
			// elsewhere with none, both gadgets are deactivated.
			foreach (var mac in mac_dm.UserDevices)
			{
				var lb = new Label(mac);
				
				m_hostmac.AddItem(lb);
				if (_deactivate_gadgets)
				{
					m_hostmac.SelectionListBox.SelectLastItem();

					_deactivate_gadgets = false;
				}
			}

			{
				var m_detectButton = m_base.FindGadget<Button>("detect", true);
				m_detectButton.Deactivated = _deactivate_gadgets;
				m_hostmac.Deactivated = _deactivate_gadgets;
			}
			
			// setup clear button
			{
				Button c_button = m_base.FindGadget<Button>("clear", true);
				if(c_button != null)
				{
					c_button.OnButtonClick.DoEveryTime(ClearDevices);
				}
			}
			
			// update the devices list
			UpdateList();
		}

		private void OnDestroyed()
		{
			m_base = null;
		}

		/// <summary>
		/// Rebuilds the manager's settings in place, keyed by display name. Unlike SaveDevices, a
		/// repeated display name here overwrites the earlier row without any error.
		/// </summary>
		private void OnCloseBegin()
		{
			tvOSDeviceManager deviceManager = (DeviceManager.GetPlatformDeviceManager("tvos") as tvOSDeviceManager);
			StackPanel gridstack = m_base.FindGadget<StackPanel>("device_stack", true);
			if (deviceManager != null && gridstack != null)
			{
				// Clearing in place changes the same dictionary object the manager holds, instead
				// of replacing it.
				deviceManager.UserDeviceSettings.Clear();

				foreach (GUIBase gadget in gridstack.StackedGadgets)
				{
					TextBox displayname = gadget.FindGadget<TextBox>("displayname", true);
					TextBox device = gadget.FindGadget<TextBox>("device", true);

					if (!string.IsNullOrEmpty(displayname.Text))
					{
						deviceManager.UserDeviceSettings[displayname.Text] = m_devices[device.Text.ToLower()];
					}
				}

				// Now Save
				DeviceManager.Save();
			}
		}
		
		/// <summary>
		/// Saved devices are listed only when some host exists, meaning a Mac or, on Windows, the
		/// local Default host; otherwise a "No mac found." label is shown.
		/// </summary>
		private void UpdateList()
		{
			// clear current list
			StackPanel gridstack = m_base.FindGadget<StackPanel>("device_stack", true);
			gridstack?.RemoveStackedGadgets();

			MacDeviceManager mac_dm = (DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager);
			if (mac_dm.UserDevices.Count > 0 || global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
			{
				tvOSDeviceManager deviceManager = (DeviceManager.GetPlatformDeviceManager("tvos") as tvOSDeviceManager);
				if (deviceManager != null)
				{
					// add current saved devices

					foreach (object target in deviceManager.UserDeviceSettings.Values)
					{
						// Each saved value is offered as a row; AddExistingDevice skips values
						// that are not dictionaries.
						AddExistingDevice(gridstack, target);
					}
				}
			}
			else
			{
				var label = new Label("No mac found.\n");
				gridstack.AddChildGadget(label);
			}
		}
		
		private void ClearDevices()
		{
			var sp = m_base.FindGadget<StackPanel>("device_stack", true);
			sp?.RemoveStackedGadgets();
		}
		
		/// <summary>
		/// Builds one row from the tvOSDeviceGadget layout and fills only the fields whose keys
		/// exist, leaving the others at their layout defaults. It then registers the dictionary in
		/// m_devices under the row's device name.
		/// </summary>
		private void AddExistingDevice(StackPanel _stack, object _target)
		{
			Dictionary<string, object> target = _target as Dictionary<string, object>;
			if (target == null)
			{
				return;
			}
			
			if (_stack == null)
			{
				return;
			}
			
			var gdgt = m_windowManager.CreateLayout("tvOSDeviceGadget")[0] as Grid;
			AddToPanel(_stack, gdgt);
			
			var displayname = gdgt.FindGadget<TextBox>("displayname", true);
			var device = gdgt.FindGadget<TextBox>("device", true);
			var status = gdgt.FindGadget<Label>("status", true);
			var type = gdgt.FindGadget<Label>("type", true);
			var device_ip = gdgt.FindGadget<TextBox>("device_ip", true);
			
			if (target.ContainsKey("displayname"))
			{
				displayname.Text = target["displayname"] as string;
			}
			
			if (target.ContainsKey("device"))
			{
				device.Text = target["device"] as string;
			}
			
			if (target.ContainsKey("status"))
			{
				status.LocalisationCaption = target["status"] as string;
			}
			
			if (target.ContainsKey("type"))
			{
				type.LocalisationCaption = target["type"] as string;
			}
			
			if (target.ContainsKey("deviceIP"))
			{
				device_ip.Text = target["deviceIP"] as string;
			}
			
			// disable/remove launch simulator button if its not a simulator
			if (target.ContainsKey("type") && target["type"] as string == "platformdevice_type_device")
			{
				var lb = gdgt.FindGadget<Button>("launch_simulator", true);
				lb.Deactivated = true;
				lb.Destroy();
			}
			
			// The device name is the key into m_devices for SaveDevices and LaunchSimulator, so it
			// cannot be edited in the row.
			device.ReadOnly = true;
			
			// Keys are lower-cased, so "Apple TV" and "apple tv" share one entry and the later
			// row's dictionary replaces the earlier one.
			m_devices[device.Text.ToLower()] = _target;
		}
		
		/// <summary>
		/// Adds the row to the stack and wires its IP trimming, remove button and simulator button.
		/// </summary>
		void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
		{
			var hostname = _targetGadget.FindGadget<TextBox>("device_ip", true);
			hostname.OnInputComplete.DoEveryTime( ( string _text ) =>
			{
				hostname.Text = hostname.Text.Trim();
			});
			
			_stack.AddGadget(_targetGadget);
			
			var bt = _targetGadget.FindGadget<Button>("remove", true);
			// Removing a row leaves its m_devices entry in place, but SaveDevices walks only the
			// remaining rows, so the device drops out of the next save.
			bt.OnButtonClick.DoEveryTime( () =>
			{
				_stack.RemoveGadget(_targetGadget);
				_targetGadget.Destroy();
			});

			Button b = _targetGadget.FindGadget<Button>("launch_simulator", true);
			// Layouts without a launch_simulator button get no handler.
			if(b != null)
			{
				b.OnButtonClick.DoEveryTime( () =>
				{
					LaunchSimulator(_targetGadget);
				});
			}
		}
		
		void Detect()
		{
			// With no host selected there is nothing to connect to, so nothing happens.
			if (m_hostmac.SelectionListBox.GadgetSelections.Count == 0)
				return;
			
			MacDeviceManager mac_dm = (DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager);
			Dictionary<string, object> _hostmac = mac_dm.GetMacDetails(((m_hostmac.SelectionListBox.GadgetSelections[0] as Label)).Caption);

			//default mac
			if(_hostmac == null)
			{
				if(global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
				{
					_hostmac = new Dictionary<string, object>();
					_hostmac.Add("hostname", "localhost");
					_hostmac.Add("displayname", "Default");
					_hostmac.Add("host", "host");
					_hostmac.Add("username", "username");
					_hostmac.Add("password", "password");
				}
				else
				{
					return;
				}
			}

			string host = _hostmac["hostname"] as string;
			string user = _hostmac["username"] as string;
			string pass = "";
			
			//passwords are stored encrypted now, so replace any plain password
			if(_hostmac.ContainsKey("password") && _hostmac["password"] != null)
			{
				var p = _hostmac["password"] as string;
				_hostmac["encrypted_password"] = EncryptionUtil.Encrypt(p, SolbeTec.Core.Utils.eEncryptionApproach.MD5withAES, SolbeTec.IDE.CurrentUser.EncryptionSalt);
				_hostmac.Remove("password");
			}
			
			if(_hostmac["encrypted_password"] != null)
			{
				var e_p = _hostmac["encrypted_password"]  as string;
				pass = EncryptionUtil.Decrypt(e_p, SolbeTec.Core.Utils.eEncryptionApproach.MD5withAES, SolbeTec.IDE.CurrentUser.EncryptionSalt);
			}
			
			// The status and host are set together under the lock, so Tick never sees a new status
			// with an old host. The rows are replaced by a detecting label, and the detect button
			// stays disabled until Tick handles the result.
			lock (m_connectionMutex)
			{
				StackPanel gridstack = m_base.FindGadget<StackPanel>("device_stack", true);
				if (gridstack == null)
				{
					// Returning here, before the task is created, leaves the status unchanged.
					return;
				}
				
				gridstack.RemoveStackedGadgets();
				var status = new Label();
				status.LocalisationCaption = "platformdevice_detecting";
				status.StyleName = "deviceeditor_detecting_label";
				gridstack.AddGadget(status);

				m_connectionStatus = eConnectionStatus.Checking;
				Button detectButton = m_base.FindGadget<Button>("detect", true);
				detectButton.Deactivated = true;

				m_connectionHost = host;
			}
			
			// Created unstarted, so the progress bar is shown before any work begins.
			System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
			{ 
				// if this is the host machine, no connection test is needed
				bool _host_machine = (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows) && (_hostmac["displayname"] as string == "Default");
				
				if (_host_machine || Common.TestConnection(host, user, pass, null, null))
				{
					string[] platforms = new string[]{"AppleTV", "tvos"};
					List<Dictionary<string, object>> foundDevices = Common.DetectDevices(_hostmac["displayname"] as string, new List<string>(platforms), "DetectDevices", "devices", "tvos");
					List<Dictionary<string, object>> simulators	  = Common.DetectSimulators(_hostmac["displayname"] as string, "tvOS", "tvos");

					lock (m_devicesToAdd)
					{
						m_devicesToAdd.AddRange(foundDevices);
						m_devicesToAdd.AddRange(simulators);
					}

					// The status is set after the results are queued, so the detected devices are
					// already waiting when Tick reports success.
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Success;

						// For example, zero devices and zero simulators still counts as a
						// connection, but Tick reports it with the no-devices message.
						if (foundDevices.Count == 0 && simulators.Count == 0)
						{
							m_connectionStatus = eConnectionStatus.Success_NoDevices;
						}
					}
				}
				else
				{
					lock (m_connectionMutex)
					{
						m_connectionStatus = eConnectionStatus.Failed;
					}
				}
				
				// Completing the progress bar is deferred to a single OnPostInput callback instead
				// of running inside the task.
				WindowManager.OnPostInput.DoOnce( () =>
				{
					m_windowManager.CompleteProgressBar("detecting_devices");
				});
			});

			m_windowManager.UpdateProgressBar("detecting_devices", 0);
			task.Start();
		}
		
		/// <summary>
		/// Saves first, so edits such as the IP are stored before launching. It then finds the
		/// row's settings through m_devices and its host through "hostmac"; off Windows it stops if
		/// the host is unknown. Only the device's display name and platform reach
		/// Common.LaunchSimulator.
		/// </summary>
		private void LaunchSimulator(GUIBase _target)
		{
			SaveDevices();
			
			TextBox device = _target.FindGadget<TextBox>("device", true);
			Dictionary<string, object> real_device = m_devices[device.Text.ToLower()] as Dictionary<string, object>;
			
			MacDeviceManager mac_dm = (DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager);
			Dictionary<string, object> _hostmac = mac_dm.GetMacDetails(real_device["hostmac"] as string);

			if(_hostmac == null)
			{
				if(global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
				{
					_hostmac = new Dictionary<string, object>();
					_hostmac.Add("hostname", "localhost");
					_hostmac.Add("displayname", "Default");
					_hostmac.Add("host", "host");
					_hostmac.Add("username", "username");
					_hostmac.Add("password", "password");
				}
				else
				{
					return;
				}
			}
			Common.LaunchSimulator(real_device["displayname"] as string, "tvos");
		}
		
		
		/// <summary>
		/// Drains detected devices into rows first, then reports a finished connection status once
		/// and resets it to Idle, re-enabling the detect button.
		/// </summary>
		public void Tick()
		{
			// process data
			lock (m_devicesToAdd)
			{
				if (m_devicesToAdd.Count > 0)
				{
					StackPanel gridstack = m_base.FindGadget<StackPanel>("device_stack", true);
					if (gridstack == null)
					{
						// Without the panel the queue is kept for a later Tick, and this call
						// skips the status check too.
						return;
					}
					
					// Detected devices replace every listed row, including previously saved ones.
					gridstack.RemoveStackedGadgets();
					
					foreach (Dictionary<string, object> deviceDetails in m_devicesToAdd)
					{
						AddExistingDevice(gridstack, deviceDetails);
					}
					
					m_devicesToAdd.Clear();
				}
			}
			
			// update connection dialog message
			lock (m_connectionMutex)
			{
				// Only the three final states lead to a dialog; Idle and Checking leave everything
				// as it is.
				if (eConnectionStatus.Failed == m_connectionStatus)
				{
					MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[] {m_connectionHost});
					m_connectionStatus = eConnectionStatus.Idle;
					
					Button detectButton = m_base.FindGadget<Button>("detect", true);
					detectButton.Deactivated = false;
				}
				else if (eConnectionStatus.Success == m_connectionStatus)
				{
					MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[] {m_connectionHost});
					m_connectionStatus = eConnectionStatus.Idle;
					
					Button detectButton = m_base.FindGadget<Button>("detect", true);
					detectButton.Deactivated = false;					
				}
				else if (eConnectionStatus.Success_NoDevices == m_connectionStatus)
				{
					MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success_no_devices", new string[] {m_connectionHost});
					m_connectionStatus = eConnectionStatus.Idle;
					
					Button detectButton = m_base.FindGadget<Button>("detect", true);
					detectButton.Deactivated = false;					
				}
			}
		}
		
		// IDisposable interface
		bool disposed = false;
		
		/// <summary>
		/// Standard dispose pattern; it holds no resources and only sets the disposed flag.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}
		
		~tvOSDeviceEditor()
		{
			Dispose(false);
		}
	}
}
