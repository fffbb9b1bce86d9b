using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.User
{
    /// <summary>
    /// The IDE's device editor (no file declares the class; written from its callers): a window with the page of the
    /// chosen platform's device editor (the IPlatformDeviceEditor a plugin brings for it), a Save button that has the
    /// page keep its devices (OnDeviceChanged is raised) and a Close button. A platform whose editor is a window of its
    /// own (no page) is handed to its device manager's EditDevices.
    /// </summary>
    public static class DeviceEditor
    {
        /// <summary>Raised when the devices of a platform were saved.</summary>
        public static WeakEvent<Action> OnDeviceChanged { get; } = new WeakEvent<Action>();

        private static Window ms_window;
        private static IPlatformDeviceEditor ms_page;

        /// <summary>Opens the editor of the platform's devices (_focusOnSelectedDevice: the chosen device is shown first).</summary>
        public static void EditDevices(string _platform, bool _focusOnSelectedDevice)
        {
            IPlatformDeviceEditor page = CreatePage(_platform);
            if (page == null)
            {
                DeviceManager.GetPlatformDeviceManager(_platform)?.EditDevices();
                return;
            }
            ms_window?.Close();

            var window = new Window { LayoutID = new LayoutID("DeviceEditor"), Title = "Devices: " + page.GetPlatformName() };
            var scroll = new ScrollPanel { LayoutID = new LayoutID("device_page") };
            var save = new Button("save") { LocalisedLabel = "DeviceEditor_Save" };
            var close = new Button("close") { LocalisedLabel = "DeviceEditor_Close" };
            window.AddGadget(scroll);
            window.AddGadget(save);
            window.AddGadget(close);

            page.Initialise(IDE.WindowManager);
            page.AddGadgets(scroll);
            save.OnButtonClick.DoEveryTime(() =>
            {
                if (page.SaveDevices())
                    OnDeviceChanged.Throw();
            });
            close.OnButtonClick.DoEveryTime(() => window.Close());
            window.OnDestroyed.DoEveryTime(_ =>
            {
                WindowManager.OnPreProcess.Remove(TickPage);
                page.Dispose();
                if (ms_window == window)
                {
                    ms_window = null;
                    ms_page = null;
                }
            });

            ms_window = window;
            ms_page = page;
            WindowManager.OnPreProcess.DoEveryTime(TickPage);
            IDE.WindowManager.AddWindow(window);
            IDE.WindowManager.SetFocus(window);
        }

        private static void TickPage(TimeSpan _deltaTime) => ms_page?.Tick();

        /// <summary>The device editor page of the platform among the loaded plugins (null when none has one).</summary>
        private static IPlatformDeviceEditor CreatePage(string _platform)
        {
            if (string.IsNullOrEmpty(_platform))
                return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types.Where(t => typeof(IPlatformDeviceEditor).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    var page = (IPlatformDeviceEditor)Activator.CreateInstance(type);
                    if (string.Equals(page.GetPlatformName(), _platform, StringComparison.OrdinalIgnoreCase))
                        return page;
                    page.Dispose();
                }
            }
            return null;
        }
    }
}
