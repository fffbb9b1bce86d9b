namespace Core.CoreOS.FileAPI
{
    /// <summary>
    /// Native file API surface. It exposes only volume add and remove notifications, and both use
    /// OnVolumeDeviceChanged.
    /// </summary>
    public interface INativeFileAPI
    {
        /// <summary>
        /// Indicates a volume has been added.
        /// </summary>
        event OnVolumeDeviceChanged VolumeDeviceAdded;

        /// <summary>
        /// Indicates a volume has been removed.
        /// </summary>
        event OnVolumeDeviceChanged VolumeDeviceRemoved;    
    }

    // Handler for volume device change events.
    public delegate void OnVolumeDeviceChanged(VolumeDeviceEventArgs _volume);
}
