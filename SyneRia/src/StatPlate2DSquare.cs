/*
 * Models a four-node plane element in 2D. Static builders fill an 8x8 element stiffness matrix
 * from material, thickness and Poisson's ratio. Each instance reads its nodes' displacements after
 * a solve to get an averaged stress tensor and a von Mises value. UpdateStressTensor must run
 * after node displacements are set and before Stress or VonMisesStress are read. It takes material
 * and element size from the shared FEsystem, so the system passed to the constructor must be
 * non-null.
 */
using System;
using CGeometrica;
using Daltevo;

namespace SyneRia
{
    // A quadrilateral element for use as a placeholder for general area load
    // Eg sea pressure load, or buoyancy
    // Handles 2D
    public class StatPlate2DSquare : StatElementBasis
    {
        public StatSystem2D FEsystem;

        // If not fixed, design density of this plate can be adjusted to match hull surface density.
        public bool IsDensityFixed;

        public double Temp;
        public double Temp2;
        public byte TempFlag;

        /// <summary>
        /// The stress differences below treat 0→1 and 3→2 as steps along x and 0→3 and 1→2 as steps
        /// along y, so nodes 0 and 2 are diagonal opposites.
        /// </summary>
        public StatNode2D[] nd = new StatNode2D[4];

        public TensorSym m_stress = new TensorSym();
        /// <summary>
        /// Recreates the tensor if the field was set to null, so callers never get null.
        /// </summary>
        public TensorSym Stress {
            get {
                if (m_stress == null) {
                    m_stress = new TensorSym();
                }
                return m_stress;
            }
        } 

        public double VonMisesStress {
            get {
                // Plane-stress von Mises form; for pure shear with XY = 10 and XX = YY = 0 it
                // gives sqrt(300) ≈ 17.3.
                return  Math.Sqrt(Stress.XX * Stress.XX + Stress.YY * Stress.YY
                     - Stress.XX * Stress.YY + 3.0 * Stress.XY * Stress.XY);
            }
        }

        public double Density = 1.0;
        public void UpdateStressTensor()
        {
            // Plane-stress modulus E/(1-ν²); a ν of ±1 would divide by zero.
            double flat = FEsystem.Material.Em / (1 - FEsystem.Material.Poisson * FEsystem.Material.Poisson);
            // factor for converting bending and stiffness to stress
            double dfactor = Density * flat / FEsystem.ElementSize;
            double nu = FEsystem.Material.Poisson;
            // Averages the two x-edge differences of x displacement, then adds ν times the
            // matching y-edge differences of y displacement; dfactor divides by ElementSize, which
            // turns the differences into strains.
            Stress.XX = (-nd[0].u.x + nd[1].u.x + nd[2].u.x - nd[3].u.x 
                        + nu * (-nd[0].u.y - nd[1].u.y + nd[2].u.y + nd[3].u.y)) * 0.5 * dfactor;
            Stress.YY = (-nd[0].u.y - nd[1].u.y + nd[2].u.y + nu * (-nd[0].u.x + nd[1].u.x + nd[2].u.x - nd[3].u.x) + nd[3].u.y) * 0.5 * dfactor;
            // Shear term built from mixed differences of both displacement components, scaled by
            // (ν-1)/4.
            Stress.XY = (nu - 1) * (nd[0].u.x + nd[0].u.y + nd[1].u.x - nd[1].u.y - nd[2].u.x - nd[2].u.y - nd[3].u.x + nd[3].u.y) * 0.25 * dfactor;
            // this factor 0.25 instead of 0.5 probably due to quantity having different definition compared to bending at corners
            

        }

        public override CVector CentrePoint {
            get {
                // Midpoint of diagonal nodes 0 and 2, with z fixed at 0; it equals the centroid
                // only while the element stays a parallelogram.
                return new CVector((nd[0].p.x + nd[2].p.x) * 0.5, (nd[0].p.y + nd[2].p.y) * 0.5, 0);
            }
        }

        public CVector2 Centre {
            get {
                return CVector2.MidPoint(nd[0].p, nd[2].p);
            }
        }

        public StatPlate2DSquare(StatSystem2D _feSystem)
        {
            this.FEsystem = _feSystem;
        }
        public static void BuildStiffnessMatrix(double[,] _StiffnessMatrix, StatMaterial _Material, double _thickness)
        {
            // For t = 1, E = 1 and ν = 0 this gives 1/24, so each diagonal entry of 12·mm equals
            // 0.5.
            double mm = (_thickness * _Material.Em / (24.0 * (1.0 - _Material.Poisson * _Material.Poisson)));
            BuildStiffnessMatrix(_StiffnessMatrix, _Material.Poisson, mm);
        }
        public static void BuildStiffnessMatrix(double[,] _Ke, double _nu, double mm)
        {
            // Assemble the stiffness matrix
            // Based on:
            // Zienkiewicz, The finite element method, the 2nd ed.

            for (int k = 0; k < 8; k++)
                for (int l = 0; l < 8; l++) _Ke[l, k] = 0.0;

            // Each diagonal term is 4(3-ν)·mm; with ν = 0.3 that is 10.8·mm.
            _Ke[0, 0] = mm * (-4.0 * (-3.0 + _nu));
            _Ke[1, 0] = mm * (3.0 * (1.0 + _nu));
            _Ke[2, 0] = mm * (-2.0 * (3.0 + _nu));
            _Ke[3, 0] = mm * (-3.0 + 9.0 * _nu);

            _Ke[4, 0] = mm * (2.0 * (-3.0 + _nu));
            _Ke[5, 0] = mm * (-3.0 * (1.0 + _nu));
            _Ke[6, 0] = mm * 4.0 * _nu;
            _Ke[7, 0] = mm * (3.0 - 9.0 * _nu);

            _Ke[1, 1] = mm * (-4.0) * (-3.0 + _nu);
            _Ke[2, 1] = mm * (3.0 - 9.0 * _nu);
            _Ke[3, 1] = mm * 4.0 * _nu;
            _Ke[4, 1] = mm * (-3.0 * (1.0 + _nu));

            _Ke[5, 1] = mm * (2.0 * (-3.0 + _nu));
            _Ke[6, 1] = mm * (-3.0 + 9.0 * _nu);
            _Ke[7, 1] = mm * (-2.0 * (3.0 + _nu));

            _Ke[2, 2] = mm * (-4.0 * (-3.0 + _nu));
            _Ke[3, 2] = mm * (-3.0 * (1.0 + _nu));
            _Ke[4, 2] = mm * 4.0 * _nu;
            _Ke[5, 2] = mm * (-3.0 + 9.0 * _nu);

            _Ke[6, 2] = mm * (2.0 * (-3.0 + _nu));
            _Ke[7, 2] = mm * (3.0 * (1.0 + _nu));

            _Ke[3, 3] = mm * (-4.0 * (-3.0 + _nu));
            _Ke[4, 3] = mm * (3.0 - 9.0 * _nu);
            _Ke[5, 3] = mm * (-2.0 * (3.0 + _nu));
            _Ke[6, 3] = mm * (3.0 * (1.0 + _nu));
            _Ke[7, 3] = mm * (2.0 * (-3.0 + _nu));

            _Ke[4, 4] = mm * (-4.0 * (-3.0 + _nu));
            _Ke[5, 4] = mm * (3.0 * (1.0 + _nu));
            _Ke[6, 4] = mm * (-2.0 * (3.0 + _nu));
            _Ke[7, 4] = mm * (-3.0 + 9.0 * _nu);

            _Ke[5, 5] = mm * (-4.0 * (-3.0 + _nu));
            _Ke[6, 5] = mm * (3.0 - 9.0 * _nu);
            _Ke[7, 5] = mm * 4.0 * _nu;
            _Ke[6, 6] = mm * (-4.0 * (-3.0 + _nu));

            _Ke[7, 6] = mm * (-3.0 * (1.0 + _nu));

            _Ke[7, 7] = mm * (-4.0 * (-3.0 + _nu));

            // Copies the lower triangle into the upper one, making the matrix symmetric.
            for (int k = 0; k < 8; k++)
                for (int l = k + 1; l < 8; l++)
                {
                    _Ke[k, l] = _Ke[l, k];
                }
        }
    }
}
