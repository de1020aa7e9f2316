// Stand-in for the Windows core audio API as IxlaNex.WinAudioAPI wraps it (MMDeviceEnumerator, MMDevice, the audio
// sessions of a device with their volumes, the endpoint volume, EDataFlow, ERole, AudioSessionState).
// A plain stand-in written from the callers: the devices are the stand-in sound devices of MM_PLAYBACK_DEVICES and
// MM_CAPTURE_DEVICES (see StandInSoundDevices.cs), the device id being DirectSound's module name. Each playback
// device has the system sounds session and this program's session (active while one of its Windows Media Player
// stand-ins plays); the default one also has the session of the sound source that a capture records (active
// while MM_CAPTURE_WAV names a file). Volumes and mute states set are kept for the life of the process.
using System;
using System.Collections.Generic;
using Stubs;

namespace IxlaNex.WinAudioAPI
{
    #region Enums

    public enum EDataFlow
    {
        eRender = 0,
        eCapture = 1,
        eAll = 2
    }

    public enum ERole
    {
        eConsole = 0,
        eMultimedia = 1,
        eCommunications = 2
    }

    public enum AudioSessionState
    {
        AudioSessionStateInactive = 0,
        AudioSessionStateActive = 1,
        AudioSessionStateExpired = 2
    }

    #endregion

    #region Devices

    public class MMDeviceEnumerator
    {
        /// <summary>The first device of the flow's list (capture for eCapture, playback otherwise), whatever the role.</summary>
        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            List<StandInSoundDevice> devices = dataFlow == EDataFlow.eCapture ? StandInSoundDevices.Capture() : StandInSoundDevices.Playback();
            if (devices.Count == 0) throw new InvalidOperationException("No audio endpoint.");
            return new MMDevice(devices[0], true);
        }

        /// <summary>The device of that id (DirectSound's module name); ArgumentException where none has it.</summary>
        public MMDevice GetDevice(string id)
        {
            List<StandInSoundDevice> playback = StandInSoundDevices.Playback();
            for (int i = 0; i < playback.Count; i++)
            {
                if (string.Equals(playback[i].pModuleName, id, StringComparison.OrdinalIgnoreCase)) return new MMDevice(playback[i], i == 0);
            }
            List<StandInSoundDevice> capture = StandInSoundDevices.Capture();
            for (int i = 0; i < capture.Count; i++)
            {
                if (string.Equals(capture[i].pModuleName, id, StringComparison.OrdinalIgnoreCase)) return new MMDevice(capture[i], i == 0);
            }
            throw new ArgumentException("No audio device has the id " + id, "id");
        }
    }

    public class MMDevice
    {
        private readonly StandInSoundDevice pDevice;
        private readonly bool pDefault;

        internal MMDevice(StandInSoundDevice device, bool isDefault)
        {
            pDevice = device;
            pDefault = isDefault;
        }

        public AudioSessionManager AudioSessionManager { get { return new AudioSessionManager(pDevice, pDefault); } }

        public AudioEndpointVolume AudioEndpointVolume { get { return new AudioEndpointVolume(pDevice.pModuleName); } }
    }

    #endregion

    #region Volumes

    /// <summary>The volumes and mute states set, by device and session, for the life of the process.</summary>
    internal static class StandInVolumes
    {
        private static readonly Dictionary<string, float> pLevels = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> pMutes = new Dictionary<string, bool>();

        internal static float Level(string key)
        {
            float level;
            lock (pLevels) return pLevels.TryGetValue(key, out level) ? level : 1f;
        }

        internal static void SetLevel(string key, float level)
        {
            lock (pLevels) pLevels[key] = Math.Max(0f, Math.Min(1f, level));
        }

        internal static bool Mute(string key)
        {
            bool mute;
            lock (pLevels) return pMutes.TryGetValue(key, out mute) && mute;
        }

        internal static void SetMute(string key, bool mute)
        {
            lock (pLevels) pMutes[key] = mute;
        }
    }

    public class AudioEndpointVolume
    {
        private readonly string pKey;

        internal AudioEndpointVolume(string deviceId)
        {
            pKey = deviceId;
        }

        /// <summary>0 to 1.</summary>
        public float MasterVolumeLevelScalar
        {
            get { return StandInVolumes.Level(pKey); }
            set { StandInVolumes.SetLevel(pKey, value); }
        }
    }

    public class SimpleAudioVolume
    {
        private readonly string pKey;

        internal SimpleAudioVolume(string sessionKey)
        {
            pKey = sessionKey;
        }

        /// <summary>0 to 1.</summary>
        public float MasterVolume
        {
            get { return StandInVolumes.Level(pKey); }
            set { StandInVolumes.SetLevel(pKey, value); }
        }

        public bool Mute
        {
            get { return StandInVolumes.Mute(pKey); }
            set { StandInVolumes.SetMute(pKey, value); }
        }
    }

    #endregion

    #region Sessions

    public class AudioSessionManager
    {
        private readonly SessionCollection pSessions;

        internal AudioSessionManager(StandInSoundDevice device, bool isDefault)
        {
            List<AudioSessionControl> sessions = new List<AudioSessionControl>();
            if (!device.pCapture)
            {
                string prefix = device.pModuleName + "|";
                sessions.Add(new AudioSessionControl(prefix + "#%b{A9EF3FD9-4240-455E-A4D5-F2B3301887B2}", true, () => false));
                sessions.Add(new AudioSessionControl(prefix + AppDomain.CurrentDomain.FriendlyName, false, () => StandInSoundDevices.pProgramPlays));
                if (isDefault)
                {
                    sessions.Add(new AudioSessionControl(prefix + "StandInSoundSource", false, () => StandInSoundDevices.CaptureWav() != null));
                }
            }
            pSessions = new SessionCollection(sessions);
        }

        public SessionCollection Sessions { get { return pSessions; } }
    }

    public class SessionCollection
    {
        private readonly List<AudioSessionControl> pSessions;

        internal SessionCollection(List<AudioSessionControl> sessions)
        {
            pSessions = sessions;
        }

        public int Count { get { return pSessions.Count; } }

        public AudioSessionControl this[int index] { get { return pSessions[index]; } }
    }

    public class AudioSessionControl
    {
        private readonly string pIdentifier;
        private readonly bool pSystemSounds;
        private readonly Func<bool> pActive;

        internal AudioSessionControl(string identifier, bool systemSounds, Func<bool> active)
        {
            pIdentifier = identifier;
            pSystemSounds = systemSounds;
            pActive = active;
        }

        public string SessionIdentifier { get { return pIdentifier; } }

        public bool IsSystemIsSystemSoundsSession { get { return pSystemSounds; } }

        public AudioSessionState State
        {
            get { return pActive() ? AudioSessionState.AudioSessionStateActive : AudioSessionState.AudioSessionStateInactive; }
        }

        public SimpleAudioVolume SimpleAudioVolume { get { return new SimpleAudioVolume(pIdentifier); } }
    }

    #endregion
}
