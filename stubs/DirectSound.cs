// Stand-in for Microsoft.DirectX.DirectSound (Managed DirectX's sound devices): the playback devices
// (DevicesCollection), the capture devices (CaptureDevicesCollection) and what each says of itself
// (DeviceInformation). A plain stand-in written from the callers: the devices are the stand-in sound devices
// of MM_PLAYBACK_DEVICES and MM_CAPTURE_DEVICES (see StandInSoundDevices.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using Stubs;

namespace Microsoft.DirectX.DirectSound
{
    public struct DeviceInformation
    {
        public string Description;
        public string ModuleName;
        public Guid DriverGuid;

        internal DeviceInformation(StandInSoundDevice device)
        {
            Description = device.pDescription;
            ModuleName = device.pModuleName;
            DriverGuid = device.pDriverGuid;
        }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>The playback devices.</summary>
    public class DevicesCollection : IEnumerable
    {
        private readonly List<DeviceInformation> pDevices = new List<DeviceInformation>();

        public DevicesCollection()
        {
            foreach (StandInSoundDevice device in StandInSoundDevices.Playback()) pDevices.Add(new DeviceInformation(device));
        }

        public int Count { get { return pDevices.Count; } }

        public IEnumerator GetEnumerator()
        {
            return pDevices.GetEnumerator();
        }
    }

    /// <summary>The capture devices.</summary>
    public class CaptureDevicesCollection : IEnumerable
    {
        private readonly List<DeviceInformation> pDevices = new List<DeviceInformation>();

        public CaptureDevicesCollection()
        {
            foreach (StandInSoundDevice device in StandInSoundDevices.Capture()) pDevices.Add(new DeviceInformation(device));
        }

        public IEnumerator GetEnumerator()
        {
            return pDevices.GetEnumerator();
        }
    }
}
