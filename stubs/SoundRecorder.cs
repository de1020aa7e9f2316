// Stand-in for the SoundRecorder library (sound capture into MP3 files): SoundRecorder.Sound (Mp3SoundCapture,
// SoundCaptureDevice) and SoundRecorder.Formats (PcmSoundFormat, Mp3BitRate). A plain stand-in written from the
// callers: the capture devices are those of MM_CAPTURE_DEVICES (see StandInSoundDevices.cs); a capture reads, at
// the pace of real time, the samples of the WAV file named by MM_CAPTURE_WAV (silence after its end, or all along
// where it is unset), hands each 100 ms chunk to OnChunkCaptured, and writes to the output file what is not
// silence (and silence too where RecordSilence is on). A sample is silence while its 16-bit amplitude is at most
// SilenceLevel; with AutoSplit, a silence of MaxSilenceTime after some sound ends the file: the capture asks
// GetNextFileDelegate for the next file's name and raises OnSilenceDetected with it. The MP3 written holds silent
// frames of the bitrate asked for (see StandInAudioFiles.cs: no MP3 encoder for Mono is served by NuGet).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using SoundRecorder.Formats;
using Stubs;

namespace SoundRecorder.Formats
{
    public class PcmSoundFormat
    {
        public static readonly PcmSoundFormat Pcm48kHz16bitStereo = new PcmSoundFormat(48000, 16, 2);

        private PcmSoundFormat(int samplesPerSecond, int bitsPerSample, int channels)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        internal int SamplesPerSecond { get; private set; }
        internal int BitsPerSample { get; private set; }
        internal int Channels { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} Hz, {1} bit, {2}", SamplesPerSecond, BitsPerSample, Channels == 1 ? "mono" : "stereo");
        }
    }

    public class Mp3BitRate
    {
        public static readonly Mp3BitRate BitRate96 = new Mp3BitRate(96);
        public static readonly Mp3BitRate BitRate128 = new Mp3BitRate(128);
        public static readonly Mp3BitRate BitRate192 = new Mp3BitRate(192);
        public static readonly Mp3BitRate BitRate256 = new Mp3BitRate(256);

        private Mp3BitRate(int kbps)
        {
            Value = kbps;
        }

        /// <summary>In kbit/s.</summary>
        public int Value { get; private set; }

        public override string ToString()
        {
            return Value + " kbps";
        }
    }
}

namespace SoundRecorder.Sound
{
    public struct SoundCaptureDevice
    {
        public string Description;
        public Guid DriverGuid;

        internal SoundCaptureDevice(StandInSoundDevice device)
        {
            Description = device.pDescription;
            DriverGuid = device.pDriverGuid;
        }

        /// <summary>The capture devices of MM_CAPTURE_DEVICES.</summary>
        public static SoundCaptureDevice[] AllAvailable
        {
            get { return StandInSoundDevices.Capture().ConvertAll(d => new SoundCaptureDevice(d)).ToArray(); }
        }

        public override string ToString()
        {
            return Description;
        }
    }

    public class Mp3SoundCapture : Component
    {
        #region Types

        public enum Outputs
        {
            File
        }

        public delegate void OnSilenceDetectedEventHandler(string fileName);
        public delegate void OnChunkCapturedHandler(object sender, byte[] bytes);
        public delegate string GetNextFileHandler();

        #endregion

        #region Fields

        private const int ChunkMilliseconds = 100;

        private readonly object pSync = new object();
        private Thread pWorker;
        private volatile bool pStop;
        private SynchronizationContext pContext;
        private ISynchronizeInvoke pOwner;
        private int pStartThreadId;

        #endregion

        #region Events

        public event EventHandler Started;
        public event EventHandler PlaybackStarted;
        public event OnSilenceDetectedEventHandler OnSilenceDetected;
        public event OnChunkCapturedHandler OnChunkCaptured;

        #endregion

        #region Construction

        public Mp3SoundCapture()
        {
            WaveFormat = PcmSoundFormat.Pcm48kHz16bitStereo;
            Mp3BitRate = Mp3BitRate.BitRate192;
            OutputType = Outputs.File;
            WaitOnStop = true;
            MaxSilenceTime = TimeSpan.FromMilliseconds(100);
            SilenceLevel = 10;
        }

        public Mp3SoundCapture(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Stop();
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public SoundCaptureDevice CaptureDevice { get; set; }
        public PcmSoundFormat WaveFormat { get; set; }
        public Mp3BitRate Mp3BitRate { get; set; }
        public Outputs OutputType { get; set; }
        /// <summary>Kept; the stand-in writes the samples as they come.</summary>
        public bool NormalizeVolume { get; set; }
        /// <summary>Stop waits until the output file is complete.</summary>
        public bool WaitOnStop { get; set; }
        public GetNextFileHandler GetNextFileDelegate { get; set; }
        public bool RecordSilence { get; set; }
        public bool AutoSplit { get; set; }
        public TimeSpan MaxSilenceTime { get; set; }
        /// <summary>The highest 16-bit amplitude that counts as silence.</summary>
        public short SilenceLevel { get; set; }
        /// <summary>The volume of the capture's playback to the playback device (kept; nothing is played here).</summary>
        public int PlaybackVolume { get; set; }

        #endregion

        #region Start and stop

        public void Start(string outputFile)
        {
            Start(outputFile, null, null, false);
        }

        /// <summary>Captures and plays the sound back on the playback device of that driver (PlaybackStarted is raised).</summary>
        public void Start(string outputFile, ISynchronizeInvoke owner, Guid? playbackDevice)
        {
            Start(outputFile, owner, playbackDevice, true);
        }

        private void Start(string outputFile, ISynchronizeInvoke owner, Guid? playbackDevice, bool playback)
        {
            if (string.IsNullOrEmpty(outputFile)) throw new ArgumentException("No output file.", "outputFile");
            lock (pSync)
            {
                if (pWorker != null) throw new InvalidOperationException("The capture is already running.");

                SoundCaptureDevice device = CaptureDevice;
                if (device.DriverGuid == Guid.Empty)
                {
                    SoundCaptureDevice[] devices = SoundCaptureDevice.AllAvailable;
                    if (devices.Length == 0) throw new InvalidOperationException("No capture device.");
                    CaptureDevice = devices[0];
                }

                PcmSoundFormat format = WaveFormat ?? PcmSoundFormat.Pcm48kHz16bitStereo;
                int kbps = (Mp3BitRate ?? Mp3BitRate.BitRate192).Value;
                string wav = StandInSoundDevices.CaptureWav();
                StandInWavSource source = wav == null ? new StandInWavSource() : new StandInWavSource(wav);
                StandInMp3Writer writer = new StandInMp3Writer(outputFile, kbps, format.SamplesPerSecond, format.Channels);

                pOwner = owner;
                pContext = SynchronizationContext.Current;
                pStartThreadId = Thread.CurrentThread.ManagedThreadId;
                pStop = false;
                pWorker = new Thread(() => Capture(source, writer, format, kbps, playback));
                pWorker.IsBackground = true;
                pWorker.Name = "Sound capture stand-in";
                pWorker.Start();
            }

            Post(() => { var h = Started; if (h != null) h(this, EventArgs.Empty); });
            if (playback) Post(() => { var h = PlaybackStarted; if (h != null) h(this, EventArgs.Empty); });
        }

        public void Stop()
        {
            Thread worker;
            lock (pSync)
            {
                worker = pWorker;
                if (worker == null) return;
                pStop = true;
            }
            if (!WaitOnStop) return;

            // on the thread that started the capture, events queued to it (the next file's name among them) go on
            // being handled while waiting
            bool pump = Thread.CurrentThread.ManagedThreadId == pStartThreadId && pContext is WindowsFormsSynchronizationContext;
            while (!worker.Join(pump ? 20 : 1000))
            {
                if (pump) Application.DoEvents();
            }
        }

        #endregion

        #region Capture

        private void Capture(StandInWavSource source, StandInMp3Writer writer, PcmSoundFormat format, int kbps, bool playback)
        {
            try
            {
                int rate = format.SamplesPerSecond;
                int channels = Math.Max(1, Math.Min(2, format.Channels));
                int framesPerChunk = rate * ChunkMilliseconds / 1000;
                short[] samples = new short[framesPerChunk * channels];
                Stopwatch clock = Stopwatch.StartNew();
                long chunks = 0;
                bool fileHasSound = false;
                bool splitInThisSilence = false;
                TimeSpan silence = TimeSpan.Zero;

                while (!pStop)
                {
                    source.Read(samples, framesPerChunk, rate, channels);
                    chunks++;

                    byte[] bytes = new byte[samples.Length * 2];
                    Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
                    Post(() => { var h = OnChunkCaptured; if (h != null) h(this, bytes); });

                    int peak = 0;
                    foreach (short sample in samples) peak = Math.Max(peak, Math.Abs((int)sample));
                    bool silent = peak <= SilenceLevel;

                    if (silent) silence += TimeSpan.FromMilliseconds(ChunkMilliseconds);
                    else
                    {
                        silence = TimeSpan.Zero;
                        splitInThisSilence = false;
                    }

                    if (!silent || RecordSilence)
                    {
                        writer.Write(framesPerChunk, rate);
                        if (!silent) fileHasSound = true;
                    }

                    if (AutoSplit && silent && !splitInThisSilence && fileHasSound && silence >= MaxSilenceTime)
                    {
                        splitInThisSilence = true;
                        GetNextFileHandler next = GetNextFileDelegate;
                        string nextFile = next == null ? null : next();
                        if (!string.IsNullOrEmpty(nextFile))
                        {
                            writer.Dispose();
                            writer = new StandInMp3Writer(nextFile, kbps, rate, channels);
                            fileHasSound = false;
                            Post(() => { var h = OnSilenceDetected; if (h != null) h(nextFile); });
                        }
                    }

                    long ahead = chunks * ChunkMilliseconds - clock.ElapsedMilliseconds;
                    if (ahead > 0) Thread.Sleep((int)ahead);
                }
            }
            finally
            {
                writer.Dispose();
                source.Dispose();
                lock (pSync) pWorker = null;
            }
        }

        /// <summary>Raises an event on the thread that started the capture (through its owner or its context), else here.</summary>
        private void Post(Action action)
        {
            ISynchronizeInvoke owner = pOwner;
            if (owner != null)
            {
                Control control = owner as Control;
                if (control == null || (control.IsHandleCreated && !control.IsDisposed))
                {
                    owner.BeginInvoke(action, null);
                    return;
                }
            }
            SynchronizationContext context = pContext;
            if (context != null && Thread.CurrentThread.ManagedThreadId != pStartThreadId)
            {
                context.Post(_ => action(), null);
                return;
            }
            action();
        }

        #endregion
    }
}
