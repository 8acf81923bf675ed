/*
 * Resamples a stereo pair of sample arrays along a list of read positions on a BackgroundWorker,
 * reporting progress in percent and honouring cancellation. GeneratePositions builds the positions
 * and FlattenPitch walks them in 100 slices. Resample reads each channel at each position, by
 * linear interpolation or, for a positive quality, a Lanczos window. The completed result is a
 * float[][] of the new left and right arrays, or null after cancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Bvews.Wave;

namespace Spectrogram
{
    class PitchFlattener
    {
        private BackgroundWorker backgroundWorker;

        public PitchFlattener()
        {
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.WorkerReportsProgress = true;
            // The argument is a WaveData. Its first two buffers are the left and right samples.
            this.backgroundWorker.DoWork += (s, e) =>
            {
                WaveData argument = (WaveData)e.Argument;
                e.Result = FlattenPitch(null, argument.Buffers[0], argument.Buffers[1], this.backgroundWorker, e);
            };
            // Both events are re-raised with this object as sender, and the empty default
            // delegates let them fire with no subscribers.
            this.backgroundWorker.ProgressChanged += (s, e) => this.ProgressChanged(this, e);
            this.backgroundWorker.RunWorkerCompleted += (s, e) => this.RunWorkerCompleted(this, e);
        }

        public event ProgressChangedEventHandler ProgressChanged = delegate { };
        public event RunWorkerCompletedEventHandler RunWorkerCompleted = delegate { };

        public void RunWorkerAsync(Object obj)
        {
            // A call while a run is in progress is ignored, not queued.
            if (!this.backgroundWorker.IsBusy)
            {
                this.backgroundWorker.RunWorkerAsync(obj);
            }
        }

        public void CancelAsync()
        {
            if (this.backgroundWorker.IsBusy)
            {
                this.backgroundWorker.CancelAsync();
            }
        }

        private static Object FlattenPitch(Object options, float[] left, float[] right, BackgroundWorker worker, DoWorkEventArgs e)
        {
            float[] positions = GeneratePositions(options, left, right);
            int length = positions.Length;
            float[] left2 = new float[length];
            float[] right2 = new float[length];
            // Quality 0 selects linear interpolation for every sample.
            int quality = 0;

            worker.ReportProgress(0);

            // Output is split into 100 slices so progress runs 0 to 100 and cancellation is
            // checked between slices; the last slice takes the remainder. For 1050 positions,
            // slices 0 to 98 hold 10 each and slice 99 holds 60. Under 100 positions, every slice
            // but the last is empty.
            for (int j = 0; j < 100; j++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    e.Result = null;
                    return null;
                }

                // aは100分割 bは合成後の波形分割数が100で割り切れない対策
                int chunkLength = (j < 99 ? length / 100 : length - 99 * (length / 100));

                for (int i = 0; i < chunkLength; i++)
                {
                    int k = j * (length / 100) + i;
                    left2[k] = Resample(positions[k], left, quality);
                    right2[k] = Resample(positions[k], right, quality);
                }
                worker.ReportProgress(j + 1);
            }

            return new float[][] { left2, right2 };
        }

        private static float[] GeneratePositions(Object options, float[] left, float[] right)
        {
            List<float> positions = new List<float>();
            float startingPitch = 400;
            float endingPitch = 400;

            // Each step is the mean pitch divided by the pitch interpolated from start to end by
            // progress through max. With both pitches at 400 every step is 1, so arrays of 6
            // samples give max 5 and positions 0 to 4.
            float defaultStep = (startingPitch + endingPitch) / 2;

            float position = 0f;

            int max = Math.Min(left.Length, right.Length) - 1;

            do
            {
                positions.Add(position);
                position += defaultStep / (startingPitch + ((endingPitch - startingPitch) * (position / max)));
            } while (position < max);

            return positions.ToArray();
        }

        private static float Resample(float position, float[] wave, int quality)
        {
            if (quality <= 0)
            {
                return LinearResample(position, wave);
            }
            return LanczosResample(position, wave, quality);
        }

        private static float LinearResample(float position, float[] wave)
        {
            int index = (int)position;
            // This reads wave[index + 1], so a position must be below the last index.
            // GeneratePositions keeps positions below Min(length) - 1 for this reason.
            return wave[index] + (wave[index + 1] - wave[index]) * (position - index);
        }

        public static float LanczosResample(float x, float[] s, int a)
        {
            int index = (int)x;
            // fraction is how far x lies past index, the offset the kernel is centred on.
            double fraction = x % 1.0;
            double sum = 0.0;
            // For a = 2 and x = 5.25, the taps are s[4] to s[7] at kernel distances 1.25, 0.25,
            // -0.75 and -1.75.
            for (int i = 0; i < a * 2; i++)
            {
                try
                {
                    // The window covers 2a taps, from index - a + 1 to index + a. Taps that fall
                    // outside the array throw and are skipped, which acts like zero padding at the
                    // ends.
                    sum = sum + s[index - a + 1 + i] * GetLanczosKernel(fraction - (-a + 1 + i), a);
                }
                catch { }
            }
            return (float)sum;
        }

        public static double GetLanczosKernel(double x, int a)
        {
            // At zero the formula would divide 0 by 0, so its limit, 1, is returned.
            if (x == 0.0)
            {
                return 1.0;
            }
            // Equals sinc(x) times sinc(x / a), with sinc(t) = sin(pi t) / (pi t). It is not
            // clipped to the window, but LanczosResample passes only distances from -a up to below
            // a.
            return a * Math.Sin(x * Math.PI) * Math.Sin(x * Math.PI / a) / Math.Pow(x * Math.PI, 2.0);
        }
    }
}
