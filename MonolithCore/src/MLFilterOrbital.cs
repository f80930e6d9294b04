/*
 * Fills a voxel image with a hydrogen-like wavefunction. For each voxel the code takes the world
 * position from the image origin and spacing, converts it to spherical coordinates, and evaluates
 * Psi: a normalized radial part (exponential, power of ρ and associated Laguerre polynomial) times
 * a spherical harmonic built from an associated Legendre function. The magnitude goes to the shape
 * channel and |Re ψ| to the material-ratio channel, each through its composition function, and
 * both channels are then normalized. The property setters keep the quantum numbers consistent: n >
 * 0, 0 ≤ l < n and -l ≤ m ≤ l.
 */
using CSerializer;
using MonolithLib;
using System;
using System.Numerics;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using WPFControlExtensions;

namespace MonolithCore
{
    public class MLFilterOrbital : VoxelFilter
    {
        private const double DBL_EPSILON = 2.220446049250313e-016;
        /// <summary>
        /// Natural log of the smallest normal double; Legendre returns -1 when its log-scale
        /// normalization term comes within 10 of this.
        /// </summary>
        private const double LOG_DBL_MIN = -708.3964185322641;
        /// <summary>
        /// Factorial cache shared by all instances, filled on the first call with n ≥ 2.
        /// </summary>
        private static double[] fac;

        //Quantum parameters
        private int orb_n = 4;
        private int orb_l = 3;
        private int orb_m = 1;

        //multiplication factor on r
        double scale = 1.26;

        public MLFilterOrbital()
        {

        }

        /// <summary>
        /// Only the base data is written here; the properties marked CFileSerializableAttr are what
        /// carry the scale and quantum numbers.
        /// </summary>
        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }
        
        public override void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
        }
        
        public override Guid GUID
        {
            get { return new Guid("{259963e6-474f-4061-b284-00c9692f6df7}"); }
        }

        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName
        {
            get { return "Orbital"; }
        }

        public override string Description
        {
            get { return "Hydrogen orbitals"; }
        }

        public override string CategoryName
        {
            get { return TOOLCATEGORIES.GENERATE; }
        }

        public override bool HasUI
        {
            get { return true; }
        }

        [CFileSerializableAttr]
        public double Scale
        {
            get { return scale; }
            // Any value is accepted; only the UI slider keeps it within 0..20.
            set
            {
                scale = value;
                this.FilterUpdate();
                NotifyPropertyChanged("Scale");
            }
        }

        [CFileSerializableAttr]
        public int OrbN
        {
            get { return orb_n; }
            // Values ≤ 0 are ignored silently. After a change, l is pulled down to n-1 and m into
            // [-l, l]. Example: with l=3 and m=3, setting n=2 gives l=1 and m=1, and each adjusted
            // value raises its own notification.
            set
            {
                if (value > 0)
                {
                    orb_n = value;
                    this.FilterUpdate();
                    NotifyPropertyChanged("OrbN");

                    if (orb_l >= orb_n)
                    {
                        orb_l = orb_n - 1;
                        NotifyPropertyChanged("OrbL");
                    }
                    if (orb_m > orb_l)
                    {
                        orb_m = orb_l;
                        NotifyPropertyChanged("OrbM");
                    }
                    if (orb_m < -orb_l)
                    {
                        orb_m = -orb_l;
                        NotifyPropertyChanged("OrbM");
                    }
                }
            }
        }

        [CFileSerializableAttr]
        public int OrbL
        {
            get { return orb_l; }
            // Only 0 ≤ value < n is accepted; anything else is dropped without notice. m is then
            // clamped into [-l, l]. Example: with n=4 and m=-2, setting l=1 moves m to -1.
            set
            {
                if (value < orb_n && value >= 0)
                {
                    orb_l = value;
                    this.FilterUpdate();
                    NotifyPropertyChanged("OrbL");
                    if (orb_m > orb_l)
                    {
                        orb_m = orb_l;
                        NotifyPropertyChanged("OrbM");
                    }
                    if (orb_m < -orb_l)
                    {
                        orb_m = -orb_l;
                        NotifyPropertyChanged("OrbM");
                    }
                }
            }
        }

        [CFileSerializableAttr]
        public int OrbM
        {
            get { return orb_m; }
            // Only values within [-l, l] are stored; anything else leaves m unchanged.
            set
            {
                if (value <= orb_l && value >= -orb_l)
                {
                    orb_m = value;
                    this.FilterUpdate();
                    NotifyPropertyChanged("OrbM");
                }
            }
        }

        public override VoxelCompositionFunction DefaultCompositionFunction
        {
            get { return new VoxelCompositionFunctionCopy(); }
        }

        public override bool BuildUI(UICreationContext uiContext)
        {
            //base controls
            base.BuildUI(uiContext);

            //specific
            uiContext.AddSliderWithText(this.Scale, 0, 20, "Scale", "Scale", null, BindingMode.TwoWay, null);
            // The text boxes are bound TwoWay to OrbN, OrbL and OrbM, so a committed entry goes
            // through the validating setters, and an out-of-range entry leaves the stored value as
            // it was.
            uiContext.AddTextBoxEditableCommit(this.OrbN.ToString(), "n", "OrbN", this, BindingMode.TwoWay, null);
            uiContext.AddTextBoxEditableCommit(this.OrbL.ToString(), "l", "OrbL", this, BindingMode.TwoWay, null);
            uiContext.AddTextBoxEditableCommit(this.OrbM.ToString(), "m", "OrbM", this, BindingMode.TwoWay, null);
            return true;
        }

        /// <summary>
        /// _src is not read; the image is generated purely from the voxel coordinates. Nothing
        /// happens unless _dst has both a shape channel and a material-ratio channel.
        /// </summary>
        public override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask, CompositionFunctionsBundle _cfun)
        {
            if (_dst == null) return;

            VoxelChannel cmain = _dst.GetChannel(VoxelImageLayout.SHAPECHANNEL);
            VoxelChannel cmat = _dst.GetChannel(VoxelImageLayout.MATERIALRATIOCHANNEL);

            if (cmain == null || cmat == null) return;

            var main = cmain.Data;
            var mat = cmat.Data;

            // A missing per-channel function falls back to Copy, so by default the computed values
            // replace the channel contents.
            VoxelCompositionFunction mainfun = _cfun.GetFunction(VoxelImageLayout.SHAPECHANNEL) == null ? VoxelCompositionFunction.Copy : _cfun.GetFunction(VoxelImageLayout.SHAPECHANNEL);
            VoxelCompositionFunction matfun = _cfun.GetFunction(VoxelImageLayout.MATERIALRATIOCHANNEL) == null ? VoxelCompositionFunction.Copy : _cfun.GetFunction(VoxelImageLayout.MATERIALRATIOCHANNEL);

            if (_mask != null)
            {
                var msk = _mask.Data;
                int n = 0;

                //definition for boundary
                double a0 = 2e-2;
                double factor = GetFactor(orb_n, orb_l, a0);

                for (int z = 0; z < _dst.Rz; z++)
                {
                    // World coordinate = origin + index × spacing. Iterating z, then y, then x
                    // while n counts up makes n the linear index x + Rx·(y + Ry·z).
                    double zz = _dst.Z0 + z * (_dst.DDZ);
                    for (int y = 0; y < _dst.Ry; y++)
                    {
                        double yy = _dst.Y0 + y * (_dst.DDY);
                        for (int x = 0; x < _dst.Rx; x++)
                        {
                            double xx = _dst.X0 + x * (_dst.DDX);
                            double rxyz = Math.Sqrt(xx * xx + yy * yy + zz * zz);
                            // For a voxel exactly at the origin, rxyz is 0, so zz/rxyz is 0/0 and
                            // theta is NaN.
                            double theta = Math.Acos(zz / rxyz);
                            double phi = Math.Atan2(yy, xx);

                            Complex value = Psi(factor, a0, orb_n, orb_l, orb_m, rxyz * scale, theta, phi);

                            // The shape channel gets |ψ|; the material-ratio channel gets |Re ψ|,
                            // which follows the e^{imφ} phase, so the two differ whenever m ≠ 0.
                            main[n] = mainfun.Apply(value.Magnitude, main[n], msk[n]);
                            mat[n] = matfun.Apply(Math.Abs(value.Real), mat[n], msk[n]);

                            // After composition, NaN becomes 0 and ±infinity becomes ±1, so the
                            // normalization below only sees finite values.
                            if (double.IsNaN(main[n])) main[n] = 0;
                            else if (double.IsNegativeInfinity(main[n])) main[n] = -1;
                            else if (double.IsPositiveInfinity(main[n])) main[n] = 1;

                            if (double.IsNaN(mat[n])) mat[n] = 0;
                            else if (double.IsNegativeInfinity(mat[n])) mat[n] = -1;
                            else if (double.IsPositiveInfinity(mat[n])) mat[n] = 1;

                            n++;
                        }
                    }
                }
            }
            else
            {
                int n = 0;

                //definition for boundary
                double a0 = 2e-2;
                double factor = GetFactor(orb_n, orb_l, a0);


                for (int z = 0; z < _dst.Rz; z++)
                {
                    double zz = _dst.Z0 + z * (_dst.DDZ);
                    for (int y = 0; y < _dst.Ry; y++)
                    {
                        double yy = _dst.Y0 + y * (_dst.DDY);
                        for (int x = 0; x < _dst.Rx; x++)
                        {
                            double xx = _dst.X0 + x * (_dst.DDX);
                            double rxyz = Math.Sqrt(xx * xx + yy * yy + zz * zz);
                            double theta = Math.Acos(zz / rxyz);
                            double phi = Math.Atan2(yy, xx);

                            Complex value = Psi(factor, a0, orb_n, orb_l, orb_m, rxyz * scale, theta, phi);


                            main[n] = mainfun.Apply(value.Magnitude, main[n]);
                            mat[n] = matfun.Apply(Math.Abs(value.Real), mat[n]);

                            if (double.IsNaN(main[n])) main[n] = 0;
                            else if (double.IsNegativeInfinity(main[n])) main[n] = -1;
                            else if (double.IsPositiveInfinity(main[n])) main[n] = 1;

                            if (double.IsNaN(mat[n])) mat[n] = 0;
                            else if (double.IsNegativeInfinity(mat[n])) mat[n] = -1;
                            else if (double.IsPositiveInfinity(mat[n])) mat[n] = 1;

                            n++;
                        }
                    }
                }
            }

            // Both channels are normalized after the whole grid is written, because normalization
            // needs every voxel's final value.
            cmain.NormalizeValues();
            cmat.NormalizeValues();

            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_orbital.png", "MonolithCore"); }
        }

        /// <summary>
        /// Three-term recurrence for generalized Laguerre polynomials: L_{n+1} = ((2n+1+a-x)·L_n -
        /// (n+a)·L_{n-1}) / (n+1), given L_n as Lp and L_{n-1} as Lpp.
        /// </summary>
        public static double LaguerreNext(double n, double a, double x, double Lp, double Lpp)
        {
            return ((a + 2.0 * n + 1.0 - x) * Lp - (a + n) * Lpp) / (n + 1.0);
        }

        /// <summary>
        /// Associated Laguerre L_n^a(x), for n ≥ 0. It starts from L_0 = 1 and L_1 = a+1-x and
        /// steps upward. Example: n=2, a=1, x=0 gives ((1+2+1)·2 - 2·1)/2 = 3. Psi calls it with
        /// n-l-1, which the setters keep ≥ 0.
        /// </summary>
        public static double Laguerre(int n, double a, double x)
        {
            if (n == 0) return 1.0;
            if (n == 1) return -x + (a + 1.0);

            double Lpp = 0.0;
            double Lp = 1.0;
            double L = -x + (a + 1.0);

            for (int i = 2; i <= n; i++)
            {
                Lpp = Lp;
                Lp = L;

                L = LaguerreNext(i - 1, a, x, Lp, Lpp);

            }
            return L;

        }

        /// <summary>
        /// Associated Legendre P_l^m(x) with the (-1)^m sign. It returns -1 when l &lt; m, when x
        /// is outside [-1, 1], or when the log-scale normalization estimate falls near the double
        /// underflow limit.
        /// </summary>
        public static double Legendre(int l, int m, double x)
        {

            double result;

            // Negative m uses P_l^{-m} = (-1)^m·(l-m)!/(l+m)!·P_l^m, with m already made positive
            // before the recursive call.
            if (m < 0)
            {
                m = -m;
                result = Legendre(l, m, x) * (Factorial(l - m) / Factorial(l + m));
                if ((m % 2) == 0) return result;
                return -result;
            }

            double centralPart = 0.5 * Math.Log(2.0 * l + 1.0)
                               + 0.5 * (l - m) * (Math.Log(l - m) - 1.0)
                               - 0.5 * (l + m) * (Math.Log(l + m) - 1.0);

            if ((l < m) || (x < -1.0) || (x > 1.0)) return -1;
            if (centralPart < LOG_DBL_MIN + 10.0) return -1;

            double plm = 1.0;

            if (m > 0)
            {
                // Builds P_m^m = (-1)^m·(2m-1)!!·(1-x²)^{m/2} one factor at a time. Example: m=2
                // gives (-f)·(-3f) = 3(1-x²).
                double fact = Math.Sqrt(1.0 - x) * Math.Sqrt(1.0 + x);
                double oddfact = 1.0;
                for (int i = 1; i <= m; i++)
                {
                    plm *= -oddfact * fact;
                    oddfact += 2.0;
                }
            }
            // P_{m+1}^m = x(2m+1)·P_m^m. The loop then applies (j-m)·P_j = x(2j-1)·P_{j-1} -
            // (j+m-1)·P_{j-2}. Example: l=2, m=0, x=0.5 gives (0.75 - 1)/2 = -0.125.
            double plmp1 = x * (2 * m + 1) * plm;
            if (l == m) return plm;
            if (l == m + 1) return plmp1;
            double plmNext = 0.0;
            for (int j = m + 2; j <= l; j++)
            {
                plmNext = (x * (2 * j - 1) * plmp1 - (j + m - 1) * plm) / (j - m);
                plm = plmp1;
                plmp1 = plmNext;
            }
            return plmNext;
        }

        /// <summary>
        /// Returns 1 for every n &lt; 2, including negative n. The first call with n ≥ 2 fills a
        /// table for 0..999. Doubles overflow to infinity beyond 170!, so those table entries are
        /// infinite. Above 999, the product is recomputed in a loop.
        /// </summary>
        public static double Factorial(int n)
        {
            if (n < 2) return 1;

            double result = 1;

            if (fac == null)
            {
                fac = new double[1000];
                fac[0] = 1.0;
                fac[1] = 1.0;
                for (int i = 2; i < fac.Length; i++)
                {
                    result *= i;
                    fac[i] = result;
                }
                result = 1.0;
            }

            if (n < 1000) return fac[n];

            for (int i = 2; i <= n; i++)
            {
                result *= i;
            }

            return result;
        }

        /// <summary>
        /// Y_l^m(θ, φ) = sqrt((2l+1)(l-m)! / (4π(l+m)!))·P_l^m(cos θ)·e^{imφ}. For negative m, the
        /// Legendre branch supplies the matching sign and factorial ratio.
        /// </summary>
        public static Complex Ylm(int l, int m, double θ, double φ)
        {
            return (Math.Sqrt((2.0 * l + 1.0) * Factorial(l - m) / (4.0 * Math.PI * Factorial(l + m))) * Legendre(l, m, Math.Cos(θ))) * Complex.Exp(Complex.ImaginaryOne * m * φ);
        }

        /// <summary>
        /// Radial normalization sqrt((2/(n·a0))³·(n-l-1)! / (2n·(n+l)!)). Example: n=1, l=0, a0=1
        /// gives sqrt(8·1/2) = 2.
        /// </summary>
        public static double GetFactor(int n, int l, double a0)
        {
            return Math.Sqrt(Math.Pow(2.0 / (n * a0), 3.0) * Factorial(n - l - 1) / (2.0 * n * Factorial(n + l)));
        }

        /// <summary>
        /// ρ = 2r/(n·a0), and the radial part is factor·e^{-ρ/2}·ρ^l·L_{n-l-1}^{2l+1}(ρ),
        /// multiplied by Y_l^m. Example: n=4, a0=0.02, r=0.08 gives ρ = 2.
        /// </summary>
        public static Complex Psi(double factor, double a0, int n, int l, int m, double r, double θ, double φ)
        {
            double ρ = 2.0 * r / (n * a0);
            return (factor * Math.Exp(-0.5 * ρ) * Math.Pow(ρ, l) * Laguerre(n - l - 1, 2 * l + 1, ρ)) * Ylm(l, m, θ, φ);
        }



        /// <summary>
        /// Cartesian form of Psi, using the same r, θ = acos(z/r) and φ = atan2(y, x) conversion as
        /// the Apply loop.
        /// </summary>
        public static Complex PsiXYZ(double factor, double a0, int n, int l, int m, double x, double y, double z)
        {
            double r = Math.Sqrt(x * x + y * y + z * z);
            double theta = Math.Acos(z / r);
            double phi = Math.Atan2(y, x);

            return Psi(factor, a0, n, l, m, r, theta, phi);

        }

    }
}
