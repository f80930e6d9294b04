using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daltevo
{
    /// <summary>
    /// Discrete Fourier transform of a complex 3D field held as separate real and imaginary lists.
    /// The field has dimensions (n0, n1, n2) with the last index running fastest, so element
    /// (i0, i1, i2) sits at (i0 * n1 + i1) * n2 + i2. The forward transform is unscaled and the
    /// backward transform divides by n0 * n1 * n2, so forward followed by backward returns the
    /// field. Any size is allowed: powers of two use a radix-2 transform, other lengths go through
    /// Bluestein's chirp transform.
    /// </summary>
    public class FFT3D
    {
        // line transforms already set up, one per length
        Dictionary<int, LineTransform> transforms = new Dictionary<int, LineTransform>();

        public FFT3D()
        {
        }

        #region public transforms
        public void ForwardTransform(ref List<double> _re, ref List<double> _im, int _n0, int _n1, int _n2)
        {
            Transform(_re, _im, _n0, _n1, _n2, false);
        }

        public void BackwardTransform(ref List<double> _re, ref List<double> _im, int _n0, int _n1, int _n2)
        {
            Transform(_re, _im, _n0, _n1, _n2, true);
        }
        #endregion

        void Transform(List<double> _re, List<double> _im, int _n0, int _n1, int _n2, bool _inverse)
        {
            int total = _n0 * _n1 * _n2;
            if (total <= 0)
                return;
            if (_re.Count < total || _im.Count < total)
                throw new ArgumentException("the field holds fewer values than n0*n1*n2");

            double[] re = new double[total];
            double[] im = new double[total];
            _re.CopyTo(0, re, 0, total);
            _im.CopyTo(0, im, 0, total);

            // axis 2: contiguous lines, stride 1
            TransformAxis(re, im, _n2, 1, _n0 * _n1, (l) => l * _n2, _inverse);
            // axis 1: stride n2, one line per (i0, i2)
            TransformAxis(re, im, _n1, _n2, _n0 * _n2, (l) => (l / _n2) * _n1 * _n2 + (l % _n2), _inverse);
            // axis 0: stride n1*n2, one line per (i1, i2)
            TransformAxis(re, im, _n0, _n1 * _n2, _n1 * _n2, (l) => l, _inverse);

            double scale = _inverse ? 1.0 / total : 1.0;
            for (int n = 0; n < total; n++)
            {
                _re[n] = re[n] * scale;
                _im[n] = im[n] * scale;
            }
        }

        /// <summary>
        /// Transforms _lines lines of length _n; line l starts at _start(l) and its elements are
        /// _stride apart.
        /// </summary>
        void TransformAxis(double[] _re, double[] _im, int _n, int _stride, int _lines, Func<int, int> _start, bool _inverse)
        {
            if (_n < 2)
                return;
            LineTransform lt = GetTransform(_n);
            Parallel.For(0, _lines,
                () => new LineBuffer(lt),
                (l, state, buf) =>
                {
                    int s = _start(l);
                    for (int n = 0; n < _n; n++)
                    {
                        buf.Re[n] = _re[s + n * _stride];
                        buf.Im[n] = _im[s + n * _stride];
                    }
                    lt.Run(buf, _inverse);
                    for (int n = 0; n < _n; n++)
                    {
                        _re[s + n * _stride] = buf.Re[n];
                        _im[s + n * _stride] = buf.Im[n];
                    }
                    return buf;
                },
                (buf) => { });
        }

        LineTransform GetTransform(int _n)
        {
            lock (transforms)
            {
                LineTransform lt;
                if (!transforms.TryGetValue(_n, out lt))
                {
                    lt = new LineTransform(_n);
                    transforms[_n] = lt;
                }
                return lt;
            }
        }

        #region one dimensional transform
        /// <summary>
        /// Working arrays of one thread: the line itself and, for Bluestein lengths, the padded
        /// convolution arrays.
        /// </summary>
        class LineBuffer
        {
            public double[] Re, Im, ARe, AIm;

            public LineBuffer(LineTransform _lt)
            {
                Re = new double[_lt.N];
                Im = new double[_lt.N];
                if (_lt.M != _lt.N)
                {
                    ARe = new double[_lt.M];
                    AIm = new double[_lt.M];
                }
            }
        }

        /// <summary>
        /// Unscaled DFT of one length, X(k) = sum x(n) exp(-+2 pi i n k / N) (minus sign forward).
        /// </summary>
        class LineTransform
        {
            public readonly int N;
            // radix-2 length used: N itself when N is a power of two, else the Bluestein length
            public readonly int M;

            // twiddles exp(-2 pi i k / M), k < M/2
            double[] cosTable, sinTable;
            // Bluestein: chirp w(n) = exp(-pi i n^2 / N) and the spectrum of the padded conj(w)
            double[] chirpRe, chirpIm, filterRe, filterIm;

            public LineTransform(int _n)
            {
                N = _n;
                if (IsPowerOfTwo(_n))
                    M = _n;
                else
                {
                    M = 1;
                    while (M < 2 * _n - 1)
                        M <<= 1;
                }

                cosTable = new double[M / 2];
                sinTable = new double[M / 2];
                for (int k = 0; k < M / 2; k++)
                {
                    cosTable[k] = Math.Cos(2.0 * Math.PI * k / M);
                    sinTable[k] = -Math.Sin(2.0 * Math.PI * k / M);
                }

                if (M == N)
                    return;

                chirpRe = new double[N];
                chirpIm = new double[N];
                for (int n = 0; n < N; n++)
                {
                    // n^2 is taken modulo 2N so the angle stays small and exact for large n
                    long n2 = ((long)n * n) % (2L * N);
                    double a = Math.PI * n2 / N;
                    chirpRe[n] = Math.Cos(a);
                    chirpIm[n] = -Math.Sin(a);
                }
                filterRe = new double[M];
                filterIm = new double[M];
                filterRe[0] = chirpRe[0];
                filterIm[0] = -chirpIm[0];
                for (int n = 1; n < N; n++)
                {
                    filterRe[n] = filterRe[M - n] = chirpRe[n];
                    filterIm[n] = filterIm[M - n] = -chirpIm[n];
                }
                Radix2(filterRe, filterIm);
            }

            static bool IsPowerOfTwo(int _n)
            {
                return (_n & (_n - 1)) == 0;
            }

            /// <summary>
            /// The inverse is the forward transform of the conjugate, conjugated back.
            /// </summary>
            public void Run(LineBuffer _b, bool _inverse)
            {
                if (_inverse)
                    for (int n = 0; n < N; n++)
                        _b.Im[n] = -_b.Im[n];

                if (M == N)
                    Radix2(_b.Re, _b.Im);
                else
                    Bluestein(_b);

                if (_inverse)
                    for (int n = 0; n < N; n++)
                        _b.Im[n] = -_b.Im[n];
            }

            void Bluestein(LineBuffer _b)
            {
                double[] ar = _b.ARe;
                double[] ai = _b.AIm;
                Array.Clear(ar, 0, M);
                Array.Clear(ai, 0, M);
                for (int n = 0; n < N; n++)
                {
                    ar[n] = _b.Re[n] * chirpRe[n] - _b.Im[n] * chirpIm[n];
                    ai[n] = _b.Re[n] * chirpIm[n] + _b.Im[n] * chirpRe[n];
                }
                Radix2(ar, ai);
                for (int k = 0; k < M; k++)
                {
                    double r = ar[k] * filterRe[k] - ai[k] * filterIm[k];
                    double i = ar[k] * filterIm[k] + ai[k] * filterRe[k];
                    // conjugated so the forward radix-2 below acts as an inverse
                    ar[k] = r;
                    ai[k] = -i;
                }
                Radix2(ar, ai);
                double s = 1.0 / M;
                for (int k = 0; k < N; k++)
                {
                    double r = ar[k] * s;
                    double i = -ai[k] * s;
                    _b.Re[k] = r * chirpRe[k] - i * chirpIm[k];
                    _b.Im[k] = r * chirpIm[k] + i * chirpRe[k];
                }
            }

            /// <summary>
            /// In-place forward transform of length M (a power of two).
            /// </summary>
            void Radix2(double[] _re, double[] _im)
            {
                int m = M;
                // bit reversal permutation
                for (int i = 1, j = 0; i < m; i++)
                {
                    int bit = m >> 1;
                    for (; (j & bit) != 0; bit >>= 1)
                        j ^= bit;
                    j ^= bit;
                    if (i < j)
                    {
                        double t = _re[i]; _re[i] = _re[j]; _re[j] = t;
                        t = _im[i]; _im[i] = _im[j]; _im[j] = t;
                    }
                }

                for (int len = 2; len <= m; len <<= 1)
                {
                    int half = len >> 1;
                    int step = m / len;
                    for (int i = 0; i < m; i += len)
                    {
                        for (int k = 0; k < half; k++)
                        {
                            double wr = cosTable[k * step];
                            double wi = sinTable[k * step];
                            int a = i + k;
                            int b = a + half;
                            double xr = _re[b] * wr - _im[b] * wi;
                            double xi = _re[b] * wi + _im[b] * wr;
                            _re[b] = _re[a] - xr;
                            _im[b] = _im[a] - xi;
                            _re[a] += xr;
                            _im[a] += xi;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
