/*
 * Models an eight-node cube element for a 3D static analysis. It turns the element's nodal
 * displacements into a symmetric stress tensor, plus the von Mises and principal stresses derived
 * from it, and fills a 24-by-24 element stiffness matrix. Stress is computed lazily. The Stress
 * getter recomputes the tensor whenever NewResultsAvailable is set, and UpdateStressTensor clears
 * that flag. Element size and the minimum allowed density come from the owning StatSystem3D. The
 * stress values are scaled by the element's Density, while the stiffness builders use only the
 * elastic modulus, Poisson ratio and size.
 */
using System;
using CGeometrica;
using Daltevo;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SyneRia
{
    public partial class StatCube : StatElementBasis
    {
        #region Material

        public double MatElasticModulus = 1;
        public double MatPoissonRatio = 1;
        public double MatDensity = 1;

        #endregion

        /// <summary>
        /// Corner nodes in a fixed order. The sign patterns in UpdateStressTensor put nodes 1, 2, 5
        /// and 6 on the +x face, nodes 2, 3, 6 and 7 on the +y face, and nodes 4 to 7 on the +z
        /// face. Node 0 and node 6 are therefore opposite corners, which is the diagonal
        /// CentrePoint uses.
        /// </summary>
        public StatNode3D[]       Nodes = new StatNode3D[8];
        /// <summary>
        /// Must be set before Size or the Density setter is used, because both dereference it.
        /// </summary>
        public StatSystem3D       FEsystem = null;
        public double                  inputDensity;

        private TensorSym3D m_stress = null;
        /// <summary>
        /// Cleared by UpdateStressTensor and otherwise only read here. Whoever changes the node
        /// displacements must set it back to true, or Stress keeps returning the old tensor.
        /// </summary>
        public bool NewResultsAvailable = true;

        public StatCube(StatSystem3D _feSystem)
        {
            FEsystem = _feSystem;
        }

        /// <summary>
        /// Recomputes when no tensor exists yet or the flag is set, then returns the cached
        /// instance. Callers that hold the returned object see it change on the next recompute.
        /// </summary>
        public TensorSym3D Stress
        {
            get
            {
                if (m_stress == null || NewResultsAvailable)
                    UpdateStressTensor();
                return m_stress;
            }
        }

        public EigenSystem3D PrincipalStressSystem
        {
            get
            {
                return Stress.Esys;
            }
        }

        public double Size
        {
            get { return FEsystem.ElementSize;  }
        }

        /// <summary>
        /// Density multiplied by the gravitational constant held in StatMaterial.
        /// </summary>
        public double MatSpecificWeight
        {
            get
            {
                return MatDensity * StatMaterial.c_grav;
            }
        }

        /// <summary>
        /// Evaluates the stress once for the whole element from the eight nodal displacement
        /// vectors. It reuses the existing tensor object rather than allocating a new one on each
        /// call.
        /// </summary>
        public void UpdateStressTensor()
        {
            if (m_stress == null)
                m_stress = new TensorSym3D();

            // E' = E / ((1 + nu)(1 - 2nu)) is the common factor of the isotropic elasticity
            // matrix. For example, E = 1 and nu = 0.3 give 1 / (1.3 * 0.4) ≈ 1.923. A nu of 0.5
            // makes the denominator zero, so the factor becomes infinite.
            double E = MatElasticModulus / ((1.0 + MatPoissonRatio) * (1.0 - 2.0 * MatPoissonRatio));
            // Scales by Density, so a lower density proportionally lowers every stress component.
            // The 4 * Size divisor turns the signed sums of nodal displacements below into average
            // strains.
            double fact = Density * E / (4.0 * Size);

            // v1, v2 and v3 are the differences between the +face and −face displacements along x,
            // y and z. A rigid translation gives equal u.x at all nodes, and the four + and four −
            // signs then cancel to zero. As an example, moving nodes 1, 2, 5 and 6 by d in x gives
            // v1 = 4d.
            double v1 = -Nodes[0].u.x + Nodes[1].u.x + Nodes[2].u.x - Nodes[3].u.x - Nodes[4].u.x + Nodes[5].u.x + Nodes[6].u.x - Nodes[7].u.x;
            double v2 = -Nodes[0].u.y - Nodes[1].u.y + Nodes[2].u.y + Nodes[3].u.y - Nodes[4].u.y - Nodes[5].u.y + Nodes[6].u.y + Nodes[7].u.y;
            double v3 = -Nodes[0].u.z - Nodes[1].u.z - Nodes[2].u.z - Nodes[3].u.z + Nodes[4].u.z + Nodes[5].u.z + Nodes[6].u.z + Nodes[7].u.z;
            double nu = MatPoissonRatio;

            // Normal stresses follow Hooke's law with the (1 − nu) and nu weights. Continuing the
            // example, v1 = 4d gives XX = (1 − nu) * Density * E' * d / Size, and YY = ZZ = nu *
            // Density * E' * d / Size.
            m_stress.XX = ((1.0 - nu) * v1 + nu * v2 + nu * v3) * fact;
            m_stress.YY = (nu * v1 + (1.0 - nu) * v2 + nu * v3) * fact;
            m_stress.ZZ = (nu * v1 + nu * v2 + (1.0 - nu) * v3) * fact;
            // Shear terms use (0.5 − nu), which equals (1 − 2nu)/2, the shear entry of the same
            // elasticity matrix. Each sum mixes the two displacement components that span that
            // plane.
            m_stress.XY = (0.5 - nu) * (-Nodes[0].u.x - Nodes[0].u.y - Nodes[1].u.x + Nodes[1].u.y + Nodes[2].u.x + Nodes[2].u.y + Nodes[3].u.x - Nodes[3].u.y
                            - Nodes[4].u.x - Nodes[4].u.y - Nodes[5].u.x + Nodes[5].u.y + Nodes[6].u.x + Nodes[6].u.y + Nodes[7].u.x - Nodes[7].u.y) * fact;
            m_stress.YZ = (0.5 - nu) * (-Nodes[0].u.y - Nodes[0].u.z - Nodes[1].u.y - Nodes[1].u.z - Nodes[2].u.y + Nodes[2].u.z - Nodes[3].u.y + Nodes[3].u.z
                            + Nodes[4].u.y - Nodes[4].u.z + Nodes[5].u.y - Nodes[5].u.z + Nodes[6].u.y + Nodes[6].u.z + Nodes[7].u.y + Nodes[7].u.z) * fact;
            m_stress.ZX = (0.5 - nu) * (-Nodes[0].u.x - Nodes[0].u.z - Nodes[1].u.x + Nodes[1].u.z - Nodes[2].u.x + Nodes[2].u.z - Nodes[3].u.x - Nodes[3].u.z
                            + Nodes[4].u.x - Nodes[4].u.z + Nodes[5].u.x + Nodes[5].u.z + Nodes[6].u.x + Nodes[6].u.z + Nodes[7].u.x - Nodes[7].u.z) * fact;

            // Marks the cached tensor as current, so the following Stress reads do not recompute
            // it.
            NewResultsAvailable = false;
        }
        public double VonMisesStress
        {
            get {
                // Reads through the Stress property first, which refreshes the tensor and
                // guarantees m_stress is non-null. The later lines read the field directly. Moving
                // a field read ahead of this line could hit a null or stale tensor.
                double v1 = Stress.XX - Stress.YY;
                double v2 = m_stress.YY - m_stress.ZZ;
                double v3 = m_stress.XX - m_stress.ZZ;
                // Standard von Mises form: sqrt(((sxx−syy)² + (syy−szz)² + (sxx−szz)²)/2 + 3(sxy²
                // + syz² + szx²)). The 6.0 inside the 0.5 factor supplies the 3.
                return Math.Sqrt(0.5 * (v1 * v1 + v2 * v2 + v3 * v3 
                    + 6.0 * (m_stress.XY * m_stress.XY + m_stress.YZ * m_stress.YZ + m_stress.ZX * m_stress.ZX)));
            }
        }

        public override CGeometrica.CVector CentrePoint
        {
            // Midpoint of the diagonal from node 0 to node 6, which is the cube's centre.
            get { return CVector.MidPoint(Nodes[0].p, Nodes[6].p); }
        }

        public double inputMaterialRatio;
        protected double density = 1.0;

        public double Density
        {
            get { return density; }
            // Values below the system's OptMinimumAllowedDensity are raised to that floor. Reading
            // Density back therefore never returns less than the floor that was in force when it
            // was set.
            set 
            {
                density = Math.Max(FEsystem.OptMinimumAllowedDensity, value);
            }
        }

        public double Temp2 = 0;
        public double Temp = 0;

        public bool IsDensityFixed = false;

        /// <summary>
        /// Uses this element's material fields and the system's element size.
        /// </summary>
        public void BuildStiffnessMatrix(double[,] _K)
        {
            BuildStiffnessMatrix(_K, MatElasticModulus, MatPoissonRatio, Size);
        }

        public static void BuildStiffnessMatrix(double[,] _K, double E, double nu, double _cubeSize)
        {
            // Same E' factor as in UpdateStressTensor. It is scaled by size / 144, so the
            // stiffness grows linearly with the cube edge length.
            double comp = E / ((1.0 + nu) * (1.0 - 2.0 * nu));
            double mm = comp * _cubeSize / 144.0;
            BuildStiffnessMatrix(_K, nu, mm);
        }

        public static void BuildStiffnessMatrix(double[,] _K, StatMaterial _Material, double _cubeSize)
        {
            // Same computation as the overload above, with the modulus and Poisson ratio taken
            // from a StatMaterial.
            double comp = _Material.Em / ((1.0 + _Material.Poisson) * (1.0 - 2.0 * _Material.Poisson));
            double mm = comp * _cubeSize / 144.0;
            BuildStiffnessMatrix(_K, _Material.Poisson, mm);
        }

        /// <summary>
        /// Fills the 24-by-24 matrix, three rows for each of the eight nodes. Only the diagonal and
        /// the entries below it are written explicitly, column by column, and each entry is mm
        /// times a constant or a linear term in nu. _K must be at least 24 by 24. Every entry in
        /// that range is overwritten, so the matrix does not need clearing first.
        /// </summary>
        public static void BuildStiffnessMatrix(double[,] _K, double _nu, double mm)
        {
            // Each diagonal entry is mm * (32 − 48nu). With nu = 0.3 this gives mm * 17.6.
            _K[0, 0] = mm * (32.0 - 48.0 * _nu); _K[1, 0] = mm * 6.0; _K[2, 0] = mm * 6.0; _K[3, 0] = mm * -8.0; _K[4, 0] = mm * (-6.0 + 24.0 * _nu); _K[5, 0] = mm * (-6.0 + 24.0 * _nu); _K[6, 0] = mm * (-10.0 + 12.0 * _nu); _K[7, 0] = mm * -6.0; _K[8, 0] = mm * (-3.0 + 12.0 * _nu); _K[9, 0] = mm * 4.0; _K[10, 0] = mm * (6.0 - 24.0 * _nu); _K[11, 0] = mm * 3.0; _K[12, 0] = mm * 4.0; _K[13, 0] = mm * 3.0; _K[14, 0] = mm * (6.0 - 24.0 * _nu); _K[15, 0] = mm * (-10.0 + 12.0 * _nu); _K[16, 0] = mm * (-3.0 + 12.0 * _nu); _K[17, 0] = mm * -6.0; _K[18, 0] = mm * (-8.0 + 12.0 * _nu); _K[19, 0] = mm * -3.0; _K[20, 0] = mm * -3.0; _K[21, 0] = mm * (-4.0 + 12.0 * _nu); _K[22, 0] = mm * (3.0 - 12.0 * _nu); _K[23, 0] = mm * (3.0 - 12.0 * _nu);
            _K[1, 1] = mm * (32.0 - 48.0 * _nu); _K[2, 1] = mm * 6.0; _K[3, 1] = mm * (6.0 - 24.0 * _nu); _K[4, 1] = mm * 4.0; _K[5, 1] = mm * 3.0; _K[6, 1] = mm * -6.0; _K[7, 1] = mm * (-10.0 + 12.0 * _nu); _K[8, 1] = mm * (-3.0 + 12.0 * _nu); _K[9, 1] = mm * (-6.0 + 24.0 * _nu); _K[10, 1] = mm * -8.0; _K[11, 1] = mm * (-6.0 + 24.0 * _nu); _K[12, 1] = mm * 3.0; _K[13, 1] = mm * 4.0; _K[14, 1] = mm * (6.0 - 24.0 * _nu); _K[15, 1] = mm * (3.0 - 12.0 * _nu); _K[16, 1] = mm * (-4.0 + 12.0 * _nu); _K[17, 1] = mm * (3.0 - 12.0 * _nu); _K[18, 1] = mm * -3.0; _K[19, 1] = mm * (-8.0 + 12.0 * _nu); _K[20, 1] = mm * -3.0; _K[21, 1] = mm * (-3.0 + 12.0 * _nu); _K[22, 1] = mm * (-10.0 + 12.0 * _nu); _K[23, 1] = mm * -6.0;
            _K[2, 2] = mm * (32.0 - 48.0 * _nu); _K[3, 2] = mm * (6.0 - 24.0 * _nu); _K[4, 2] = mm * 3.0; _K[5, 2] = mm * 4.0; _K[6, 2] = mm * (3.0 - 12.0 * _nu); _K[7, 2] = mm * (3.0 - 12.0 * _nu); _K[8, 2] = mm * (-4.0 + 12.0 * _nu); _K[9, 2] = mm * 3.0; _K[10, 2] = mm * (6.0 - 24.0 * _nu); _K[11, 2] = mm * 4.0; _K[12, 2] = mm * (-6.0 + 24.0 * _nu); _K[13, 2] = mm * (-6.0 + 24.0 * _nu); _K[14, 2] = mm * -8.0; _K[15, 2] = mm * -6.0; _K[16, 2] = mm * (-3.0 + 12.0 * _nu); _K[17, 2] = mm * (-10.0 + 12.0 * _nu); _K[18, 2] = mm * -3.0; _K[19, 2] = mm * -3.0; _K[20, 2] = mm * (-8.0 + 12.0 * _nu); _K[21, 2] = mm * (-3.0 + 12.0 * _nu); _K[22, 2] = mm * -6.0; _K[23, 2] = mm * (-10.0 + 12.0 * _nu);
            _K[3, 3] = mm * (32.0 - 48.0 * _nu); _K[4, 3] = mm * -6.0; _K[5, 3] = mm * -6.0; _K[6, 3] = mm * 4.0; _K[7, 3] = mm * (-6.0 + 24.0 * _nu); _K[8, 3] = mm * -3.0; _K[9, 3] = mm * (-10.0 + 12.0 * _nu); _K[10, 3] = mm * 6.0; _K[11, 3] = mm * (3.0 - 12.0 * _nu); _K[12, 3] = mm * (-10.0 + 12.0 * _nu); _K[13, 3] = mm * (3.0 - 12.0 * _nu); _K[14, 3] = mm * 6.0; _K[15, 3] = mm * 4.0; _K[16, 3] = mm * -3.0; _K[17, 3] = mm * (-6.0 + 24.0 * _nu); _K[18, 3] = mm * (-4.0 + 12.0 * _nu); _K[19, 3] = mm * (-3.0 + 12.0 * _nu); _K[20, 3] = mm * (-3.0 + 12.0 * _nu); _K[21, 3] = mm * (-8.0 + 12.0 * _nu); _K[22, 3] = mm * 3.0; _K[23, 3] = mm * 3.0;
            _K[4, 4] = mm * (32.0 - 48.0 * _nu); _K[5, 4] = mm * 6.0; _K[6, 4] = mm * (6.0 - 24.0 * _nu); _K[7, 4] = mm * -8.0; _K[8, 4] = mm * (-6.0 + 24.0 * _nu); _K[9, 4] = mm * 6.0; _K[10, 4] = mm * (-10.0 + 12.0 * _nu); _K[11, 4] = mm * (-3.0 + 12.0 * _nu); _K[12, 4] = mm * (-3.0 + 12.0 * _nu); _K[13, 4] = mm * (-4.0 + 12.0 * _nu); _K[14, 4] = mm * (3.0 - 12.0 * _nu); _K[15, 4] = mm * -3.0; _K[16, 4] = mm * 4.0; _K[17, 4] = mm * (6.0 - 24.0 * _nu); _K[18, 4] = mm * (3.0 - 12.0 * _nu); _K[19, 4] = mm * (-10.0 + 12.0 * _nu); _K[20, 4] = mm * -6.0; _K[21, 4] = mm * 3.0; _K[22, 4] = mm * (-8.0 + 12.0 * _nu); _K[23, 4] = mm * -3.0;
            _K[5, 5] = mm * (32.0 - 48.0 * _nu); _K[6, 5] = mm * -3.0; _K[7, 5] = mm * (6.0 - 24.0 * _nu); _K[8, 5] = mm * 4.0; _K[9, 5] = mm * (-3.0 + 12.0 * _nu); _K[10, 5] = mm * (3.0 - 12.0 * _nu); _K[11, 5] = mm * (-4.0 + 12.0 * _nu); _K[12, 5] = mm * 6.0; _K[13, 5] = mm * (-3.0 + 12.0 * _nu); _K[14, 5] = mm * (-10.0 + 12.0 * _nu); _K[15, 5] = mm * (6.0 - 24.0 * _nu); _K[16, 5] = mm * (-6.0 + 24.0 * _nu); _K[17, 5] = mm * -8.0; _K[18, 5] = mm * (3.0 - 12.0 * _nu); _K[19, 5] = mm * -6.0; _K[20, 5] = mm * (-10.0 + 12.0 * _nu); _K[21, 5] = mm * 3.0; _K[22, 5] = mm * -3.0; _K[23, 5] = mm * (-8.0 + 12.0 * _nu);
            _K[6, 6] = mm * (32.0 - 48.0 * _nu); _K[7, 6] = mm * 6.0; _K[8, 6] = mm * -6.0; _K[9, 6] = mm * -8.0; _K[10, 6] = mm * (-6.0 + 24.0 * _nu); _K[11, 6] = mm * (6.0 - 24.0 * _nu); _K[12, 6] = mm * (-8.0 + 12.0 * _nu); _K[13, 6] = mm * -3.0; _K[14, 6] = mm * 3.0; _K[15, 6] = mm * (-4.0 + 12.0 * _nu); _K[16, 6] = mm * (3.0 - 12.0 * _nu); _K[17, 6] = mm * (-3.0 + 12.0 * _nu); _K[18, 6] = mm * 4.0; _K[19, 6] = mm * 3.0; _K[20, 6] = mm * (-6.0 + 24.0 * _nu); _K[21, 6] = mm * (-10.0 + 12.0 * _nu); _K[22, 6] = mm * (-3.0 + 12.0 * _nu); _K[23, 6] = mm * 6.0;
            _K[7, 7] = mm * (32.0 - 48.0 * _nu); _K[8, 7] = mm * -6.0; _K[9, 7] = mm * (6.0 - 24.0 * _nu); _K[10, 7] = mm * 4.0; _K[11, 7] = mm * -3.0; _K[12, 7] = mm * -3.0; _K[13, 7] = mm * (-8.0 + 12.0 * _nu); _K[14, 7] = mm * 3.0; _K[15, 7] = mm * (-3.0 + 12.0 * _nu); _K[16, 7] = mm * (-10.0 + 12.0 * _nu); _K[17, 7] = mm * 6.0; _K[18, 7] = mm * 3.0; _K[19, 7] = mm * 4.0; _K[20, 7] = mm * (-6.0 + 24.0 * _nu); _K[21, 7] = mm * (3.0 - 12.0 * _nu); _K[22, 7] = mm * (-4.0 + 12.0 * _nu); _K[23, 7] = mm * (-3.0 + 12.0 * _nu);
            _K[8, 8] = mm * (32.0 - 48.0 * _nu); _K[9, 8] = mm * (-6.0 + 24.0 * _nu); _K[10, 8] = mm * -3.0; _K[11, 8] = mm * 4.0; _K[12, 8] = mm * 3.0; _K[13, 8] = mm * 3.0; _K[14, 8] = mm * (-8.0 + 12.0 * _nu); _K[15, 8] = mm * (3.0 - 12.0 * _nu); _K[16, 8] = mm * 6.0; _K[17, 8] = mm * (-10.0 + 12.0 * _nu); _K[18, 8] = mm * (6.0 - 24.0 * _nu); _K[19, 8] = mm * (6.0 - 24.0 * _nu); _K[20, 8] = mm * -8.0; _K[21, 8] = mm * 6.0; _K[22, 8] = mm * (3.0 - 12.0 * _nu); _K[23, 8] = mm * (-10.0 + 12.0 * _nu);
            _K[9, 9] = mm * (32.0 - 48.0 * _nu); _K[10, 9] = mm * -6.0; _K[11, 9] = mm * 6.0; _K[12, 9] = mm * (-4.0 + 12.0 * _nu); _K[13, 9] = mm * (-3.0 + 12.0 * _nu); _K[14, 9] = mm * (3.0 - 12.0 * _nu); _K[15, 9] = mm * (-8.0 + 12.0 * _nu); _K[16, 9] = mm * 3.0; _K[17, 9] = mm * -3.0; _K[18, 9] = mm * (-10.0 + 12.0 * _nu); _K[19, 9] = mm * (3.0 - 12.0 * _nu); _K[20, 9] = mm * -6.0; _K[21, 9] = mm * 4.0; _K[22, 9] = mm * -3.0; _K[23, 9] = mm * (6.0 - 24.0 * _nu);
            _K[10, 10] = mm * (32.0 - 48.0 * _nu); _K[11, 10] = mm * -6.0; _K[12, 10] = mm * (3.0 - 12.0 * _nu); _K[13, 10] = mm * (-10.0 + 12.0 * _nu); _K[14, 10] = mm * 6.0; _K[15, 10] = mm * 3.0; _K[16, 10] = mm * (-8.0 + 12.0 * _nu); _K[17, 10] = mm * 3.0; _K[18, 10] = mm * (-3.0 + 12.0 * _nu); _K[19, 10] = mm * (-4.0 + 12.0 * _nu); _K[20, 10] = mm * (-3.0 + 12.0 * _nu); _K[21, 10] = mm * -3.0; _K[22, 10] = mm * 4.0; _K[23, 10] = mm * (-6.0 + 24.0 * _nu);
            _K[11, 11] = mm * (32.0 - 48.0 * _nu); _K[12, 11] = mm * (-3.0 + 12.0 * _nu); _K[13, 11] = mm * 6.0; _K[14, 11] = mm * (-10.0 + 12.0 * _nu); _K[15, 11] = mm * -3.0; _K[16, 11] = mm * 3.0; _K[17, 11] = mm * (-8.0 + 12.0 * _nu); _K[18, 11] = mm * -6.0; _K[19, 11] = mm * (3.0 - 12.0 * _nu); _K[20, 11] = mm * (-10.0 + 12.0 * _nu); _K[21, 11] = mm * (-6.0 + 24.0 * _nu); _K[22, 11] = mm * (6.0 - 24.0 * _nu); _K[23, 11] = mm * -8.0;
            _K[12, 12] = mm * (32.0 - 48.0 * _nu); _K[13, 12] = mm * 6.0; _K[14, 12] = mm * -6.0; _K[15, 12] = mm * -8.0; _K[16, 12] = mm * (-6.0 + 24.0 * _nu); _K[17, 12] = mm * (6.0 - 24.0 * _nu); _K[18, 12] = mm * (-10.0 + 12.0 * _nu); _K[19, 12] = mm * -6.0; _K[20, 12] = mm * (3.0 - 12.0 * _nu); _K[21, 12] = mm * 4.0; _K[22, 12] = mm * (6.0 - 24.0 * _nu); _K[23, 12] = mm * -3.0;
            _K[13, 13] = mm * (32.0 - 48.0 * _nu); _K[14, 13] = mm * -6.0; _K[15, 13] = mm * (6.0 - 24.0 * _nu); _K[16, 13] = mm * 4.0; _K[17, 13] = mm * -3.0; _K[18, 13] = mm * -6.0; _K[19, 13] = mm * (-10.0 + 12.0 * _nu); _K[20, 13] = mm * (3.0 - 12.0 * _nu); _K[21, 13] = mm * (-6.0 + 24.0 * _nu); _K[22, 13] = mm * -8.0; _K[23, 13] = mm * (6.0 - 24.0 * _nu);
            _K[14, 14] = mm * (32.0 - 48.0 * _nu); _K[15, 14] = mm * (-6.0 + 24.0 * _nu); _K[16, 14] = mm * -3.0; _K[17, 14] = mm * 4.0; _K[18, 14] = mm * (-3.0 + 12.0 * _nu); _K[19, 14] = mm * (-3.0 + 12.0 * _nu); _K[20, 14] = mm * (-4.0 + 12.0 * _nu); _K[21, 14] = mm * -3.0; _K[22, 14] = mm * (-6.0 + 24.0 * _nu); _K[23, 14] = mm * 4.0;
            _K[15, 15] = mm * (32.0 - 48.0 * _nu); _K[16, 15] = mm * -6.0; _K[17, 15] = mm * 6.0; _K[18, 15] = mm * 4.0; _K[19, 15] = mm * (-6.0 + 24.0 * _nu); _K[20, 15] = mm * 3.0; _K[21, 15] = mm * (-10.0 + 12.0 * _nu); _K[22, 15] = mm * 6.0; _K[23, 15] = mm * (-3.0 + 12.0 * _nu);
            _K[16, 16] = mm * (32.0 - 48.0 * _nu); _K[17, 16] = mm * -6.0; _K[18, 16] = mm * (6.0 - 24.0 * _nu); _K[19, 16] = mm * -8.0; _K[20, 16] = mm * (6.0 - 24.0 * _nu); _K[21, 16] = mm * 6.0; _K[22, 16] = mm * (-10.0 + 12.0 * _nu); _K[23, 16] = mm * (3.0 - 12.0 * _nu);
            _K[17, 17] = mm * (32.0 - 48.0 * _nu); _K[18, 17] = mm * 3.0; _K[19, 17] = mm * (-6.0 + 24.0 * _nu); _K[20, 17] = mm * 4.0; _K[21, 17] = mm * (3.0 - 12.0 * _nu); _K[22, 17] = mm * (-3.0 + 12.0 * _nu); _K[23, 17] = mm * (-4.0 + 12.0 * _nu);
            _K[18, 18] = mm * (32.0 - 48.0 * _nu); _K[19, 18] = mm * 6.0; _K[20, 18] = mm * 6.0; _K[21, 18] = mm * -8.0; _K[22, 18] = mm * (-6.0 + 24.0 * _nu); _K[23, 18] = mm * (-6.0 + 24.0 * _nu);
            _K[19, 19] = mm * (32.0 - 48.0 * _nu); _K[20, 19] = mm * 6.0; _K[21, 19] = mm * (6.0 - 24.0 * _nu); _K[22, 19] = mm * 4.0; _K[23, 19] = mm * 3.0;
            _K[20, 20] = mm * (32.0 - 48.0 * _nu); _K[21, 20] = mm * (6.0 - 24.0 * _nu); _K[22, 20] = mm * 3.0; _K[23, 20] = mm * 4.0;
            _K[21, 21] = mm * (32.0 - 48.0 * _nu); _K[22, 21] = mm * -6.0; _K[23, 21] = mm * -6.0;
            _K[22, 22] = mm * (32.0 - 48.0 * _nu); _K[23, 22] = mm * 6.0;
            _K[23, 23] = mm * (32.0 - 48.0 * _nu);

            // Copies the lower triangle into the upper one. Without this loop the upper entries
            // would keep whatever _K held before the call.
            for (int i = 0; i < 24; i++)
                for (int j = i + 1; j < 24; j++)
                    _K[i, j] = _K[j, i];
        }
    }
}
