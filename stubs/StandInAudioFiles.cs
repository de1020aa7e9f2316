// Stand-in helper of the SoundRecorder stand-in: the sound a capture "hears" (the samples of a WAV file, then
// silence) and the MP3 file it writes. No MP3 encoder that runs on Mono is served as a NuGet package, so the
// writer makes a valid MPEG-1 Layer III stream of the bitrate and sample rate asked for, one frame for each 1152
// samples captured, whose frames hold no coded sound (they decode to silence): the file has the size, duration
// and frame headers of the recording, so its length, tags and splitting work as on a real MP3.
// Not a stand-in of a library.
using System;
using System.IO;

namespace Stubs
{
    #region WAV source

    /// <summary>Reads a PCM or float WAV file's samples, converted to the rate and channels asked for; silence after its end.</summary>
    internal sealed class StandInWavSource : IDisposable
    {
        private readonly Stream pStream;
        private readonly BinaryReader pReader;
        private readonly int pChannels;
        private readonly int pRate;
        private readonly int pBits;
        private readonly bool pFloat;
        private readonly long pDataEnd;
        private double pSourcePosition; // in source sample frames
        private long pSourceFramesRead;
        private float[] pLastFrame;

        /// <summary>A source with no file: silence only.</summary>
        internal StandInWavSource()
        {
        }

        internal StandInWavSource(string path)
        {
            pStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            pReader = new BinaryReader(pStream);
            if (new string(pReader.ReadChars(4)) != "RIFF") throw new InvalidDataException("Not a RIFF file.");
            pReader.ReadInt32();
            if (new string(pReader.ReadChars(4)) != "WAVE") throw new InvalidDataException("Not a WAVE file.");

            bool haveFormat = false;
            while (pStream.Position + 8 <= pStream.Length)
            {
                string id = new string(pReader.ReadChars(4));
                int size = pReader.ReadInt32();
                long next = pStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    int tag = pReader.ReadInt16();
                    pChannels = pReader.ReadInt16();
                    pRate = pReader.ReadInt32();
                    pReader.ReadInt32();
                    pReader.ReadInt16();
                    pBits = pReader.ReadInt16();
                    if (tag == unchecked((short)0xFFFE) && size >= 40)
                    {
                        pReader.ReadInt16();
                        pReader.ReadInt16();
                        pReader.ReadInt32();
                        tag = pReader.ReadInt16(); // the sub-format's first two bytes say PCM (1) or float (3)
                    }
                    pFloat = tag == 3;
                    if (tag != 1 && tag != 3) throw new InvalidDataException("Only PCM and float WAV files can be read.");
                    haveFormat = true;
                }
                else if (id == "data")
                {
                    if (!haveFormat) throw new InvalidDataException("The WAV file has no format chunk before its data.");
                    pDataEnd = Math.Min(pStream.Length, pStream.Position + (uint)size);
                    return;
                }
                pStream.Position = next;
            }
            throw new InvalidDataException("The WAV file has no data.");
        }

        /// <summary>Fills 16-bit samples (interleaved, channels per frame) at the rate asked for.</summary>
        internal void Read(short[] buffer, int frames, int rate, int channels)
        {
            Array.Clear(buffer, 0, frames * channels);
            if (pReader == null) return;

            double step = (double)pRate / rate;
            for (int f = 0; f < frames; f++)
            {
                long wanted = (long)pSourcePosition;
                while (pSourceFramesRead <= wanted)
                {
                    pLastFrame = ReadSourceFrame();
                    if (pLastFrame == null) return;
                    pSourceFramesRead++;
                }
                pSourcePosition += step;

                for (int c = 0; c < channels; c++)
                {
                    float value;
                    if (pChannels == 1) value = pLastFrame[0];
                    else if (channels == 1) value = (pLastFrame[0] + pLastFrame[1]) / 2f;
                    else value = pLastFrame[Math.Min(c, pChannels - 1)];
                    buffer[f * channels + c] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value * 32767f)));
                }
            }
        }

        private float[] ReadSourceFrame()
        {
            int bytes = pBits / 8 * pChannels;
            if (pStream.Position + bytes > pDataEnd) return null;
            float[] frame = new float[pChannels];
            for (int c = 0; c < pChannels; c++)
            {
                switch (pBits)
                {
                    case 8: frame[c] = (pReader.ReadByte() - 128) / 128f; break;
                    case 16: frame[c] = pReader.ReadInt16() / 32768f; break;
                    case 24:
                        int low = pReader.ReadByte() | (pReader.ReadByte() << 8);
                        int high = (sbyte)pReader.ReadByte();
                        frame[c] = ((high << 16) | low) / 8388608f;
                        break;
                    case 32: frame[c] = pFloat ? pReader.ReadSingle() : pReader.ReadInt32() / 2147483648f; break;
                    default: throw new InvalidDataException("Unsupported sample size.");
                }
            }
            return frame;
        }

        public void Dispose()
        {
            if (pReader != null) pReader.Close();
        }
    }

    #endregion

    #region MP3 writer

    /// <summary>Writes a constant-bitrate MPEG-1 Layer III stream of silent frames, one per 1152 sample frames written.</summary>
    internal sealed class StandInMp3Writer : IDisposable
    {
        private const int SamplesPerFrame = 1152;
        private static readonly int[] Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };

        private readonly FileStream pStream;
        private readonly int pKbps;
        private readonly int pRate;
        private readonly int pRateIndex;
        private readonly int pBitrateIndex;
        private readonly bool pMono;
        private long pPendingFrames;
        private double pPaddingRest;

        internal StandInMp3Writer(string path, int kbps, int rate, int channels)
        {
            pRate = rate == 48000 || rate == 32000 ? rate : 44100;
            pRateIndex = pRate == 44100 ? 0 : pRate == 48000 ? 1 : 2;
            pBitrateIndex = Array.IndexOf(Bitrates, kbps);
            if (pBitrateIndex <= 0) pBitrateIndex = Array.IndexOf(Bitrates, 128);
            pKbps = Bitrates[pBitrateIndex];
            pMono = channels == 1;
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            pStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        /// <summary>Counts sample frames (at the rate given) and writes the MP3 frames they fill.</summary>
        internal void Write(int sampleFrames, int sampleRate)
        {
            pPendingFrames += (long)sampleFrames * pRate / sampleRate;
            while (pPendingFrames >= SamplesPerFrame)
            {
                WriteFrame();
                pPendingFrames -= SamplesPerFrame;
            }
            pStream.Flush();
        }

        private void WriteFrame()
        {
            double exact = 144000.0 * pKbps / pRate;
            int length = (int)exact;
            pPaddingRest += exact - length;
            int padding = 0;
            if (pPaddingRest >= 1)
            {
                padding = 1;
                pPaddingRest -= 1;
            }

            byte[] frame = new byte[length + padding];
            frame[0] = 0xFF;
            frame[1] = 0xFB; // MPEG-1, Layer III, no CRC
            frame[2] = (byte)((pBitrateIndex << 4) | (pRateIndex << 2) | (padding << 1));
            frame[3] = (byte)((pMono ? 0xC0 : 0x00) | 0x04); // channel mode, original
            // the side information and the main data stay zero: no coded sound, a silent frame
            pStream.Write(frame, 0, frame.Length);
        }

        public void Dispose()
        {
            if (pPendingFrames > 0)
            {
                WriteFrame();
                pPendingFrames = 0;
            }
            pStream.Dispose();
        }
    }

    #endregion
}
