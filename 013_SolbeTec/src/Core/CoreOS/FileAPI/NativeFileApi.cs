using System;

namespace Core.CoreOS.FileAPI
{
	/// <summary>
	/// Event arguments for volume mount and unmount events
	/// </summary>
	public class VolumeDeviceEventArgs : EventArgs
	{
		/// <summary>
		/// The drives that were mounted or unmounted
		/// </summary>
		public string Drives { get; private set; }

		/// <summary>
		/// Constructor for volume arguments
		/// </summary>
		/// <param name="_drives">the drives to pass</param>
		public VolumeDeviceEventArgs(string _drives)
		{
			Drives = _drives;
		}
	}

	/// <summary>
	/// Class for native file handling
	/// </summary>
	public class NativeFileAPI : INativeFileAPI
	{
		/// <summary>
		/// Static storage: subscribers added through any instance are shared, and one static raise
		/// reaches every one of them.
		/// </summary>
		private static event OnVolumeDeviceChanged ms_volumeDeviceAdded;
		private static event OnVolumeDeviceChanged ms_volumeDeviceRemoved;

		/// <summary>
		/// Event for when a volume device is added
		/// </summary>
		public event OnVolumeDeviceChanged VolumeDeviceAdded
		{
			// Instance accessors forward to the static event, so removing a handler must go
			// through an instance in the same way.
			add
			{
				ms_volumeDeviceAdded += value;
			}
			remove
			{
				ms_volumeDeviceAdded -= value;
			}
		}
		
		/// <summary>
		/// Event for when a volume device is removed
		/// </summary>
		public event OnVolumeDeviceChanged VolumeDeviceRemoved
		{
			add
			{
				ms_volumeDeviceRemoved += value;
			}
			remove
			{
				ms_volumeDeviceRemoved -= value;
			}
		}

		/// <summary>
		/// Static method for when a volume is added we need to emit the event
		/// </summary>
		/// <param name="_e">arguments for the volume device added event</param>
		public static void OnVolumeDeviceAdded(VolumeDeviceEventArgs _e)
		{
			// The null-conditional call makes raising with no subscribers a no-op. The delegate is
			// read once, so a handler removed during the raise still runs this time.
			ms_volumeDeviceAdded?.Invoke(_e);
		}

		/// <summary>
		/// Static method for when a volume is removed we need to emit the event
		/// </summary>
		/// <param name="_e">arguments for the volume device removed event</param>
		public static void OnVolumeDeviceRemoved(VolumeDeviceEventArgs _e)
		{
			ms_volumeDeviceRemoved?.Invoke(_e);
		}
	}
}
