// Stands in for the OS layer's power facts (Core.CoreOS.System.Laptop): read from the OS where it tells them
// (Linux: /sys/class/power_supply), else none.
namespace Core.CoreOS.System
{
    public static class Laptop
    {
        /// <summary>Whether a battery is discharging, i.e. the machine runs on it.</summary>
        public static bool IsRunningOnBattery
        {
            get
            {
                const string supplies = "/sys/class/power_supply";
                if (!Directory.Exists(supplies))
                    return false;
                return Directory.GetDirectories(supplies).Any(d =>
                    File.Exists(Path.Combine(d, "status")) && File.ReadAllText(Path.Combine(d, "status")).Trim() == "Discharging");
            }
        }
    }
}
