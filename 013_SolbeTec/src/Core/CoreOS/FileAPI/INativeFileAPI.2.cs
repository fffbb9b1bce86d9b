/*
 * Declares volume device added and removed events, each raised with VolumeDeviceEventArgs.
 */
namespace Core.CoreOS.FileAPI
{
  public delegate void OnVolumeDeviceChanged(VolumeDeviceEventArgs _volume);

  public interface INativeFileAPI
  {
    event OnVolumeDeviceChanged VolumeDeviceAdded;
    event OnVolumeDeviceChanged VolumeDeviceRemoved;
  }
}
