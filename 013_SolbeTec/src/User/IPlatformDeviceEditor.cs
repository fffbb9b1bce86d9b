using System;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.User
{
    /// <summary>
    /// A platform's page of the device editor (no file declares the interface; written from the build plugin's
    /// editors): DeviceEditor finds the editor of the platform, hands it the window interface, lets it add its gadgets
    /// to the page, asks it to save the rows on the page, and ticks it.
    /// </summary>
    public interface IPlatformDeviceEditor : IDisposable
    {
        string GetPlatformName();
        void Initialise(IWindowInterface _windowInterface);
        void AddGadgets(ScrollPanel _parent);
        /// <summary>Keeps the rows on the page as the platform's devices; false when they can't be kept.</summary>
        bool SaveDevices();
        void Tick();
    }
}
