using System;
using System.Collections.Generic;
using SoundRecorder.Sound;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System;

namespace MusicManager.Extensions.SoundRecorder
{
    /// <summary>
    /// What Music Manager asks of the sound capture devices.
    /// </summary>
    internal static class ExtSoundCaptureDevice
    {
        /// <summary>
        /// Whether the device is the recording side of Music Manager's Virtual Audio Cable driver
        /// (its name holds the driver's name, label 360).
        /// </summary>
        internal static bool IsVirtualAudioCable(this SoundCaptureDevice device)
        {
            // Any failure reading the device counts as "not the cable" and is only logged.
            try
            {
                return !String.IsNullOrEmpty(device.Description) &&
                       device.Description.Contains(AuthorizationHelper.GetLabel(360), false);
            }
            catch (Exception ex)
            {
                Logger.LogException("6007069b-7305-4ca4-be2d-b0acdf96d7cf", ex);
            }
            return false;
        }

        /// <summary>
        /// Whether a driver stands behind the device (a device without one can't record).
        /// </summary>
        internal static bool HasDriver(this SoundCaptureDevice device)
        {
            // Guid.Empty marks a device with no driver behind it.
            return device.DriverGuid != Guid.Empty;
        }

        /// <summary>
        /// The first device of the list that is the recording side of the Virtual Audio Cable, or null.
        /// </summary>
        internal static SoundCaptureDevice? FindVirtualAudioCable(this IEnumerable<SoundCaptureDevice> devices)
        {
            try
            {
                // The driver check runs first and short-circuits, so the name is only read for
                // devices that have a driver.
                foreach (SoundCaptureDevice device in devices)
                {
                    if (device.HasDriver() && device.IsVirtualAudioCable())
                    {
                        return device;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while enumerating ends the search with null, even if a later device
                // would have matched.
                Logger.LogException("caafbdb6-6195-40e7-89d6-6c1d3d2c6a3e", ex);
            }
            return null;
        }
    }
}
