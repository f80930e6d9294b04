/*
 * Checks FFT3D on a 4 x 3 x 5 grid laid out flat as (i0 * N1 + i1) * N2 + i2. A forward transform
 * followed by a backward one must return a random real field, and a single impulse must give a
 * spectrum of unit magnitude whose phase follows the impulse position.
 */
using System;
using System.Collections.Generic;
using Daltevo;
using Xunit;

namespace Monolith.Tests.Daltevo
{
    public class FFT3DTests
    {
        // n0 = 4 (radix-2), n1 = 3 and n2 = 5 (Bluestein); last index fastest
        const int N0 = 4, N1 = 3, N2 = 5;

        [Fact]
        public void ForwardThenBackwardReturnsTheField()
        {
            // The fixed seed 7 makes the random field the same on every run.
            Random r = new Random(7);
            List<double> re = new List<double>();
            List<double> im = new List<double>();
            for (int n = 0; n < N0 * N1 * N2; n++)
            {
                re.Add(r.NextDouble() - 0.5);
                im.Add(0);
            }
            List<double> original = new List<double>(re);

            FFT3D fft = new FFT3D();
            fft.ForwardTransform(ref re, ref im, N0, N1, N2);
            // The test never divides by 60 (4 * 3 * 5), so BackwardTransform itself must apply the
            // 1/N scaling that brings the field back.
            fft.BackwardTransform(ref re, ref im, N0, N1, N2);

            for (int n = 0; n < original.Count; n++)
            {
                Assert.Equal(original[n], re[n], 10);
                Assert.Equal(0.0, im[n], 10);
            }
        }

        [Fact]
        public void DeltaGivesFlatSpectrumWithShiftPhase()
        {
            // unit impulse at (i0, i1, i2) = (1, 2, 3)
            List<double> re = new List<double>(new double[N0 * N1 * N2]);
            List<double> im = new List<double>(new double[N0 * N1 * N2]);
            // (1 * 3 + 2) * 5 + 3 = 28 is the flat index of (1, 2, 3).
            re[(1 * N1 + 2) * N2 + 3] = 1.0;

            new FFT3D().ForwardTransform(ref re, ref im, N0, N1, N2);

            for (int k0 = 0; k0 < N0; k0++)
                for (int k1 = 0; k1 < N1; k1++)
                    for (int k2 = 0; k2 < N2; k2++)
                    {
                        int n = (k0 * N1 + k1) * N2 + k2;
                        // For example, k = (1, 0, 0) gives a phase of -pi/2, so the real part is 0
                        // and the imaginary part is -1.
                        double phase = -2.0 * Math.PI * (k0 * 1.0 / N0 + k1 * 2.0 / N1 + k2 * 3.0 / N2);
                        Assert.Equal(Math.Cos(phase), re[n], 10);
                        Assert.Equal(Math.Sin(phase), im[n], 10);
                    }
        }
    }
}
