// Stand-in helper, shared by the stand-ins of Microsoft.DirectX.DirectSound, SoundRecorder and the Windows core
// audio API (IxlaNex.WinAudioAPI): the machine's sound devices. Capture devices are the names listed in the
// environment variable MM_CAPTURE_DEVICES, playback devices those of MM_PLAYBACK_DEVICES (names separated by ';'),
// one device each where unset; the first of each list is the default one. Not a stand-in of a library.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs
{
    internal sealed class StandInSoundDevice
    {
        internal string pDescription { get; private set; }
        internal string pModuleName { get; private set; }
        internal Guid pDriverGuid { get; private set; }
        internal bool pCapture { get; private set; }

        internal StandInSoundDevice(string description, bool capture)
        {
            pDescription = description;
            pCapture = capture;
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes((capture ? "capture:" : "render:") + description));
            }
            pDriverGuid = new Guid(hash);
            pModuleName = string.Format("{{0.0.{0}.00000000}}.{1:B}", capture ? 1 : 0, pDriverGuid);
        }
    }

    internal static class StandInSoundDevices
    {
        internal const string CaptureVariable = "MM_CAPTURE_DEVICES";
        internal const string PlaybackVariable = "MM_PLAYBACK_DEVICES";
        internal const string CaptureWavVariable = "MM_CAPTURE_WAV";

        private const string DefaultCaptureDevice = "Line In (Stand-in Sound Card)";
        private const string DefaultPlaybackDevice = "Speakers (Stand-in Sound Card)";

        private static int pPlayingPlayers;

        internal static List<StandInSoundDevice> Capture()
        {
            return Read(CaptureVariable, DefaultCaptureDevice, true);
        }

        internal static List<StandInSoundDevice> Playback()
        {
            return Read(PlaybackVariable, DefaultPlaybackDevice, false);
        }

        private static List<StandInSoundDevice> Read(string variable, string fallback, bool capture)
        {
            List<StandInSoundDevice> devices = new List<StandInSoundDevice>();
            string value = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(value)) value = fallback;
            foreach (string name in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name.Trim().Length > 0) devices.Add(new StandInSoundDevice(name.Trim(), capture));
            }
            return devices;
        }

        /// <summary>The WAV file a capture reads (MM_CAPTURE_WAV), or null.</summary>
        internal static string CaptureWav()
        {
            string path = Environment.GetEnvironmentVariable(CaptureWavVariable);
            return string.IsNullOrEmpty(path) || !System.IO.File.Exists(path) ? null : path;
        }

        /// <summary>How many Windows Media Player stand-ins of this program are playing (its audio session is active then).</summary>
        internal static bool pProgramPlays { get { return Volatile.Read(ref pPlayingPlayers) > 0; } }

        internal static void PlayerStarted()
        {
            Interlocked.Increment(ref pPlayingPlayers);
        }

        internal static void PlayerStopped()
        {
            Interlocked.Decrement(ref pPlayingPlayers);
        }
    }
}
