// Stand-in for the Chromaprint library, which computes the acoustic fingerprints that AcoustID knows (native code, not
// served). This one decodes the audio with the ffmpeg program, takes the energy of the 12 pitch classes (chroma) about
// 8 times a second (FFT by FftSharp), and makes one 32-bit word per step from how those energies compare. Its words are
// not Chromaprint's: AcoustID finds nothing with them, but two encodings of one recording give nearly the same words,
// which is what the duplicate search needs.
using System.Diagnostics;

namespace Chromaprint
{
    public sealed class ChromaprintContext
    {
        public const int SampleRate = 11025;
        private const int FrameSize = 4096, Hop = 1365;

        /// <summary>Decodes the first maxSeconds of a file (0: all of it) to mono 16-bit samples at SampleRate, with ffmpeg.</summary>
        public static short[] Decode(string path, int maxSeconds)
        {
            var start = new ProcessStartInfo("ffmpeg")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            List<string> arguments = ["-nostdin", "-v", "error", "-i", path];
            if (maxSeconds > 0)
                arguments.AddRange(["-t", maxSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture)]);
            arguments.AddRange(["-ac", "1", "-ar", SampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture), "-f", "s16le", "-"]);
            foreach (string argument in arguments)
                start.ArgumentList.Add(argument);

            using Process process = Process.Start(start) ?? throw new InvalidOperationException("ffmpeg cannot be started.");
            Task<string> errors = process.StandardError.ReadToEndAsync();
            using var pcm = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(pcm);
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidDataException($"Cannot decode {path}: {errors.Result.Trim()}");

            byte[] bytes = pcm.ToArray();
            var samples = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        /// <summary>One word per step of Hop samples (none for less than two frames of audio).</summary>
        public static int[] Compute(short[] samples)
        {
            var chroma = new List<double[]>();
            var window = new FftSharp.Windows.Hanning();
            for (int start = 0; start + FrameSize <= samples.Length; start += Hop)
            {
                double[] frame = new double[FrameSize];
                for (int i = 0; i < FrameSize; i++)
                    frame[i] = samples[start + i] / 32768.0;
                window.ApplyInPlace(frame);
                double[] magnitude = FftSharp.FFT.Magnitude(FftSharp.FFT.Forward(frame));
                chroma.Add(Chroma(magnitude));
            }

            var words = new int[Math.Max(0, chroma.Count - 1)];
            for (int t = 1; t < chroma.Count; t++)
                words[t - 1] = Word(chroma[t - 1], chroma[t]);
            return words;
        }

        private static double[] Chroma(double[] magnitude)
        {
            var classes = new double[12];
            double binHz = (double)SampleRate / FrameSize;
            for (int bin = 1; bin < magnitude.Length; bin++)
            {
                double hz = bin * binHz;
                if (hz < 28 || hz > 3520)
                    continue;
                int note = (int)Math.Round(12 * Math.Log2(hz / 440) + 69);
                classes[((note % 12) + 12) % 12] += magnitude[bin] * magnitude[bin];
            }
            double sum = classes.Sum();
            if (sum > 0)
                for (int k = 0; k < 12; k++)
                    classes[k] /= sum;
            return classes;
        }

        // Bits 0-11: each class rose since the previous step; 12-23: each class is above the next one; 24-31: each of
        // the first eight classes is above the mean.
        private static int Word(double[] previous, double[] current)
        {
            int word = 0;
            for (int k = 0; k < 12; k++)
            {
                if (current[k] > previous[k])
                    word |= 1 << k;
                if (current[k] > current[(k + 1) % 12])
                    word |= 1 << (12 + k);
                if (k < 8 && current[k] > 1.0 / 12)
                    word |= 1 << (24 + k);
            }
            return word;
        }

        /// <summary>The words as URL-safe base64 of their little-endian bytes (not Chromaprint's compressed form).</summary>
        public static string Encode(int[] fingerprint)
        {
            var bytes = new byte[fingerprint.Length * 4];
            Buffer.BlockCopy(fingerprint, 0, bytes, 0, bytes.Length);
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
