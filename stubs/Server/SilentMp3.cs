// Part of the stand-in servers (see Program.cs): the audio of the stand-in stations, valid MPEG-1 Layer III
// frames of silence (128 kbps, 44.1 kHz, mono): a frame header, side information left at zero (no audio data),
// and zero bytes up to the frame's length (417 or 418 bytes, the padding bit keeping the average at 128 kbps).
namespace StandInServer
{
    internal class SilentMp3
    {
        internal const int BitRate = 128;          // kbps
        internal const int SampleRate = 44100;     // Hz
        internal const int SamplesPerFrame = 1152;
        internal const int BytesPerSecond = BitRate * 1000 / 8;

        // 144 * 128000 / 44100 = 417.96...: frames are 417 bytes, 418 with the padding slot
        private const int FrameNumerator = 144 * BitRate * 1000;
        private const int FrameBytes = FrameNumerator / SampleRate;

        private readonly byte[] Frame = new byte[FrameBytes + 1];
        private readonly byte[] PaddedFrame = new byte[FrameBytes + 1];
        private int Remainder;

        internal SilentMp3()
        {
            WriteHeader(this.Frame, false);
            WriteHeader(this.PaddedFrame, true);
        }

        /// <summary>Seconds of sound in one frame</summary>
        internal static double FrameSeconds
        {
            get { return (double)SamplesPerFrame / SampleRate; }
        }

        /// <summary>
        /// The next frame; length tells how many bytes of the returned buffer belong to it.
        /// </summary>
        internal byte[] NextFrame(out int length)
        {
            this.Remainder += FrameNumerator % SampleRate;
            bool padded = this.Remainder >= SampleRate;
            if (padded)
                this.Remainder -= SampleRate;

            length = padded ? FrameBytes + 1 : FrameBytes;
            return padded ? this.PaddedFrame : this.Frame;
        }

        private static void WriteHeader(byte[] frame, bool padded)
        {
            frame[0] = 0xFF;                        // frame sync
            frame[1] = 0xFB;                        // sync, MPEG-1, Layer III, no CRC
            frame[2] = (byte)(0x90 | (padded ? 0x02 : 0x00)); // 128 kbps, 44.1 kHz, padding bit
            frame[3] = 0xC4;                        // mono, original
            // 17 bytes of mono side information and the main data stay zero: silence
        }
    }
}
