/*
 * Builds and refreshes a device panel that lists the IDE's MQTT client devices, one grid row per
 * device with its name, a run check box and an output check box. Initialise must run before
 * AddGadgets, because OpenEditor creates the layout through the stored window interface. The
 * layout root is cached in m_base and re-added on later openings until its destroyed event clears
 * it. Tick compares the device count stored at the last rebuild with the current count and
 * rebuilds when they differ. The "add" button opens an MQTT dialog that shows a QR image.
 */
using System;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.User;
using SolbeTec.Plugins.Build;
using System.Linq;

namespace SolbeTec.Plugins.Build
{
    [Module("OperaGX Device Editor", "Allows management of devices for each platform")]
    class OperaGXDeviceEditor : IPlatformDeviceEditor
    {
        private IWindowInterface m_windowManager;

        public OperaGXDeviceEditor()
        {
        }

        public string GetPlatformName()
        {
            return "operagx";
        }

        public void Initialise(IWindowInterface windowManager)
        {
            m_windowManager = windowManager;
        }

        public void AddGadgets(ScrollPanel sp)
        {
            OpenEditor(sp);
        }

        public bool SaveDevices()
        {
            return true; //no validation required at the moment
        }

        GUIBase m_base = null;
        /// <summary>
        /// Device count at the last UpdateList. Tick compares only counts, so replacing one device
        /// with another without changing the total does not trigger a rebuild.
        /// </summary>
        int m_numDevices = 0;

        private void OpenEditor(ScrollPanel parent)
        {
            var layout = m_windowManager.CreateLayout("OperaGXDeviceEditor");
            // The layout must have exactly one root gadget; an empty, missing or multi-root layout
            // throws an exception with no message.
            if (layout == null || layout.Count != 1)
            {
                throw new Exception();
            }


            if (m_base == null)
            {
                m_base = layout[0] as GUIBase;
                // Clearing m_base on destroy makes the next OpenEditor build a fresh root and
                // subscribe its handlers again, instead of re-adding a destroyed gadget.
                m_base.OnDestroyed.DoEveryTime(_ => OnDestroyed());
                parent.AddChildGadget(m_base, -1);
                // Handlers are attached only when a new root is built, so re-adding a cached root
                // does not subscribe Detect a second time.
                m_base.FindGadget<Button>("add", true).OnButtonClick.DoEveryTime(Detect);
            }
            else
            {
                parent.AddChildGadget(m_base, -1);
            }

            UpdateList();
        }

        private void OnDestroyed()
        {
            m_base = null;
        }

        private void OnCloseBegin()
        {
        }

        private void UpdateList()
        {
            Log.WriteLine(eLog.Verbose, "OperaGXDeviceEditor.UpdateList()");
            var stack = m_base.FindGadget<StackPanel>("device_stack", true);
            var grid = stack.FindGadget<Grid>("device_grid", true);
            var none = stack.FindGadget<Label>("device_none", true);
            // The count is stored before the rebuild, so the next Tick sees no difference and does
            // not rebuild again.
            m_numDevices = SolbeTec.IDE.MqttDevices.Count;
            if (SolbeTec.IDE.MqttDevices.Count > 0)
            {
                // When devices exist, the "no devices" placeholder is disabled instead of removed,
                // so it can still be found by id later.
                if (none != null)
                {
                    none.RequestDisabled = true;
                }
                while (grid.NumRows > 1) grid.RemoveRow(grid.NumRows - 1);
                // Every row past the first has just been removed, so each rebuild starts from the
                // first row alone and then appends one row per device.
                foreach (var d in SolbeTec.IDE.MqttDevices)
                {
                    AddExistingDevice(stack, grid, d);
                }
            }
            else if (none == null)
            {
                // With no devices and no placeholder yet, a label with id device_none is added, so
                // later FindGadget calls find it and no duplicate is created.
                Label label = new Label();
                label.LayoutID = new SolbeTec.GUI.LayoutID("device_none");
                label.LocalisationCaption = "platformdevice_nogx";
                stack.AddChildGadget(label);
            }
        }

        private void AddExistingDevice(StackPanel _stack, Grid _grid, SolbeTec.IDE.MqttClientDevice _d)
        {
            // Returns without adding anything when either container is null.
            if (_stack == null || _grid == null) return;
            // Appends an auto-sized row at the end. For example, a grid holding only its first row
            // has NumRows 1; after the insert it has 2, so the new row index is 1.
            _grid.InsertRow(_grid.NumRows, new GridLayout(0.0f, eGridLayoutMode.Auto));
            var row = _grid.NumRows - 1;

            Label name = new Label();
            _grid.AddChildGadget(name, row, 0, 1, 1);

            CheckBox run = new CheckBox();
            _grid.AddChildGadget(run, row, 1, 1, 1);

            CheckBox output = new CheckBox();
            _grid.AddChildGadget(output, row, 2, 1, 1);

            name.Caption = _d.Name;

            run.Checked = _d.RunFlag;
            run.Tag = _d;
            // Toggling the run box writes straight into the device's RunFlag; nothing is buffered
            // until SaveDevices.
            run.OnUpdated.DoEveryTime((_checked) =>
            {
                _d.RunFlag = _checked;
            });

            output.Checked = _d.OutputFlag;
            output.Tag = _d;
            // Toggling the output box updates OutputFlag and switches logging on the device to
            // match.
            output.OnUpdated.DoEveryTime((_checked) =>
            {
                _d.OutputFlag = _checked;
                _d.EnableLogging(_checked);
            });
        }

        private void Detect()
        {
            // Builds the MQTT dialog from its layout, points its icon at the IDE's QR PNG file and
            // forces a render before adding and focusing the window.
            Window win = m_windowManager.CreateLayout("MQTTDialog")[0] as Window;
            win.FindGadget<Image>("mqtt_icon", true).ImagePath = SolbeTec.IDE.MqttQRPNGfilename;
            win.RequireRender = true;
            m_windowManager.AddWindow(win, false, true);
            m_windowManager.SetFocus(win, true, false);
        }

        public void Tick()
        {
            if (m_numDevices != SolbeTec.IDE.MqttDevices.Count) UpdateList();
        }

        // IDisposable

        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // Take this object off the finalization queue and prevent finalization
            // code for this object from executing a second time.
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // Only the flag is set; no resources are released on either path.
                this.disposed = true;
            }
        }

        ~OperaGXDeviceEditor()
        {
            Dispose(false);
        }
    }
}
