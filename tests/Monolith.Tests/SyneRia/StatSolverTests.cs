using System;
using System.Collections.Generic;
using CGeometrica;
using SyneRia;
using Xunit;

namespace Monolith.Tests.SyneRia
{
    public class StatSolverTests
    {
        [Fact]
        public void VoxelCantilever_DeflectsAndStressesAsBeamTheory()
        {
            // 32 x 1 x 4 unit cubes clamped at x = 0, tip load P downwards.
            const double E = 1000.0, P = 1.0, L = 32, w = 1, h = 4;
            var sys = new StatSystem3D();
            sys.SetDimensions(0, 0, 0, L, w, h, 32);
            foreach (var c in sys.Cubes.Values) { c.MatElasticModulus = E; c.MatPoissonRatio = 0.3; }
            var tip = new List<StatNode3D>();
            foreach (var n in sys.Nodes.Values)
            {
                if (n.p.x == 0) sys.FixNode(n, BOUNDARYCONDITIONS.TRANSLATIONS);
                if (n.p.x == L) tip.Add(n);
            }
            foreach (var n in tip) sys.SetNodeLoad(n, new CVector(0, 0, -P / tip.Count));

            Assert.Equal(0, sys.SolveSystem());

            double I = w * h * h * h / 12.0;
            double tipZ = 0;
            foreach (var n in tip) tipZ += n.u.z / tip.Count;
            double beam = P * L * L * L / (3 * E * I);
            Assert.InRange(-tipZ / beam, 0.9, 1.1);
            Assert.InRange(sys.MaxDeflection / beam, 0.9, 1.15);

            // At mid-span the top cubes are stretched and the bottom ones compressed:
            // sigma = M z / I with M = P L/2 and z = +-1.5 from the neutral axis.
            double sigma = P * (L / 2) * 1.5 / I;
            var top = sys.FindCube(new CVector(L / 2 + 0.5, 0.5, h - 0.5));
            var bottom = sys.FindCube(new CVector(L / 2 + 0.5, 0.5, 0.5));
            Assert.InRange(top.Stress.XX / sigma, 0.85, 1.15);
            Assert.InRange(bottom.Stress.XX / sigma, -1.15, -0.85);
            Assert.InRange(top.VonMisesStress / sigma, 0.85, 1.2);

            // Principal stresses (largest first) follow the fibres: tension along x on top,
            // compression on the bottom, and a stress line from mid-span runs along the beam.
            Assert.Equal(top.Stress.XX, top.Stress.EigenVal1, 0.02 * sigma);
            Assert.True(Math.Abs(top.Stress.EigenVec1.x) > 0.99);
            Assert.Equal(bottom.Stress.XX, bottom.Stress.EigenVal3, 0.02 * sigma);
            var line = sys.GetStressLine(new CVector(L / 2, 0.5, h - 0.5), 0, 0.5, 20);
            Assert.True(line.Points.Last.Value.p.x - line.Points.First.Value.p.x > L / 2);
        }

        [Fact]
        public void VoxelShapeWithARemovedCube_SolvesDirectly()
        {
            // The solver spans the whole grid; the node orphaned by the removed corner cube has no stiffness.
            var sys = new StatSystem3D();
            sys.SetDimensions(0, 0, 0, 4, 4, 2, 4);
            sys.RemoveCubes(new[] { sys.FindCube(new CVector(3.5, 3.5, 1.5)).id });
            foreach (var c in sys.Cubes.Values) c.MatPoissonRatio = 0.3;
            var tip = new List<StatNode3D>();
            foreach (var n in sys.Nodes.Values)
            {
                if (n.p.x == 0) sys.FixNode(n, BOUNDARYCONDITIONS.TRANSLATIONS);
                if (n.p.x == 4) tip.Add(n);
            }
            foreach (var n in tip) sys.SetNodeLoad(n, new CVector(0, 0, -1.0 / tip.Count));

            Assert.Equal(0, sys.SolveSystem());
            double tipZ = 0;
            foreach (var n in tip) tipZ += n.u.z / tip.Count;
            Assert.True(tipZ < 0);
        }

        [Fact]
        public void SimplySupportedBeam_MidSpanLoad_GivesTextbookDeflectionAndReactions()
        {
            const double P = 1000.0, L = 4.0;
            var sys = new StatSystem();
            sys.DeadLoadFactor = 0;
            var steel = sys.AddMaterial(MATERIALTYPES.STEEL, "steel");
            var cs = sys.AddSection(steel, "square");
            cs.SqrSolid(0.1);
            var n0 = sys.AddNode(0, 0, 0, BOUNDARYCONDITIONS.TRANSLATIONS | BOUNDARYCONDITIONS.RXX);
            var nm = sys.AddNode(L / 2, 0, 0);
            var n1 = sys.AddNode(L, 0, 0, BOUNDARYCONDITIONS.Y | BOUNDARYCONDITIONS.Z);
            sys.AddBeam(n0, nm, cs);
            sys.AddBeam(nm, n1, cs);
            nm.AddLoad(0, 0, -P);

            sys.SolveSystem();
            sys.RecoverNodeReactions();

            double expected = P * L * L * L / (48 * steel.Em * cs.Iyy);
            Assert.Equal(-expected, nm.u.z, expected * 1e-6);
            Assert.Equal(expected, sys.MaximumDisplacement, expected * 1e-6);
            // The end slopes are equal and opposite, and each support carries half the load.
            Assert.Equal(-n0.r.y, n1.r.y, Math.Abs(n0.r.y) * 1e-6);
            Assert.Equal(P / 2, n0.ReactionForce.z, 1e-6);
            Assert.Equal(P / 2, n1.ReactionForce.z, 1e-6);
        }

        [Fact]
        public void PlateUnderTension_HasUniformStress()
        {
            // 8 x 4 plate, left edge held in x (one node also in y), right edge pulled by F.
            const double F = 4000.0;
            var sys = new StatSystem2D();
            sys.SetDimensions(0, 0, 8, 4, 8);
            var right = new List<StatNode2D>();
            foreach (var n in sys.Nodes.Values)
            {
                if (n.p.x == 0) n.SupportType = BOUNDARYCONDITIONS.X;
                if (n.p.x == 8) right.Add(n);
            }
            sys.GetNode(0, 0).SupportType = BOUNDARYCONDITIONS.X | BOUNDARYCONDITIONS.Y;
            // Consistent nodal loads of a uniform traction: the two corners take half a share.
            foreach (var n in right)
                n.AddLoad((n.p.y == 0 || n.p.y == 4 ? 0.5 : 1.0) * F / 4, 0);

            sys.SolveSystem(false);
            sys.RecoverNodeStresses();

            double sigma = F / (4 * sys.Thickness);
            foreach (var q in sys.Quads.Values)
            {
                Assert.Equal(sigma, q.Stress.XX, sigma * 1e-6);
                Assert.Equal(0, q.Stress.YY, sigma * 1e-6);
                Assert.Equal(0, q.Stress.XY, sigma * 1e-6);
            }
            var s = new TensorSym();
            Assert.NotNull(sys.InterpolateStresses(new CVector2(3.3, 1.7), ref s));
            Assert.Equal(sigma, s.EigenVal(0), sigma * 1e-6);
            Assert.Equal(sigma * 8 / sys.Material.Em, sys.GetNode(8, 2).u.x, sigma * 8 / sys.Material.Em * 1e-6);
        }

        [Fact]
        public void CantileverWithHalfStiffness_EndForceBalancesTheTipLoad()
        {
            const double P = 1000.0;
            var sys = new StatSystem();
            sys.DeadLoadFactor = 0;
            var cs = sys.AddSection(sys.AddMaterial(MATERIALTYPES.STEEL, "steel"), "square");
            cs.SqrSolid(0.1);
            var n0 = sys.AddNode(0, 0, 0, BOUNDARYCONDITIONS.ALL);
            var n1 = sys.AddNode(2, 0, 0);
            var b = sys.AddBeam(n0, n1, cs);
            b.StiffnessMultiplier = 0.5;
            n1.AddLoad(0, 0, -P);

            sys.SolveSystem();

            // Recovered from the displacements of the half-stiff beam, the end force still equals the load.
            Assert.Equal(P, Math.Abs(b.ForceAtNode0.z), P * 1e-6);
        }

        [Fact]
        public void CantileverUnderSelfWeightAcrossItsAxis_DoesNotTwist()
        {
            var sys = new StatSystem();
            sys.DeadLoadFactor = 1;
            sys.GravityDirection = new CVector(0, -1, 0);
            var cs = sys.AddSection(sys.AddMaterial(MATERIALTYPES.STEEL, "steel"), "square");
            cs.SqrSolid(0.1);
            var n0 = sys.AddNode(0, 0, 0, BOUNDARYCONDITIONS.ALL);
            var n1 = sys.AddNode(2, 0, 0);
            sys.AddBeam(n0, n1, cs);

            sys.SolveSystem();

            // The load bends the beam about z; nothing turns it about its own axis.
            Assert.True(n1.r.z != 0);
            Assert.Equal(0, n1.r.x, Math.Abs(n1.r.z) * 1e-9);
        }

        [Fact]
        public void ClampedBeamUnderSelfWeight_InterpolatedRotationIsTheSlopeOfTheDeflection()
        {
            var sys = new StatSystem();
            sys.DeadLoadFactor = 1;
            var cs = sys.AddSection(sys.AddMaterial(MATERIALTYPES.STEEL, "steel"), "square");
            cs.SqrSolid(0.1);
            var b = sys.AddBeam(sys.AddNode(0, 0, 0, BOUNDARYCONDITIONS.ALL), sys.AddNode(4, 0, 0, BOUNDARYCONDITIONS.ALL), cs);
            sys.SolveSystem();

            const double t = 0.25, h = 1e-4;
            var at = new StatBeamResults { t = t };
            var before = new StatBeamResults { t = t - h };
            var after = new StatBeamResults { t = t + h };
            b.GetInterpolatedAxisResultsAt(sys.GravityDirection, 1, at);
            b.GetInterpolatedAxisResultsAt(sys.GravityDirection, 1, before);
            b.GetInterpolatedAxisResultsAt(sys.GravityDirection, 1, after);

            // The rotation about y is minus the slope of the z deflection.
            double slope = (after.AxisdeflL.z - before.AxisdeflL.z) / (2 * h * b.Length0);
            Assert.Equal(-slope, at.AxisrotL.y, Math.Abs(slope) * 1e-6);
        }

        [Fact]
        public void HollowRectangle_TorsionConstantIsThatOfTheThinWalledTube()
        {
            // Bredt: J = 4 Am^2 t / s with the mid-line area Am = 0.095 * 0.195 and length s = 2 * (0.095 + 0.195).
            var hollow = new StatCrossSection("tube", null);
            hollow.RectangleHollow(0.1, 0.2, 0.005);
            var solid = new StatCrossSection("bar", null);
            solid.RectangleSolid(0.1, 0.2);

            double am = 0.095 * 0.195;
            Assert.Equal(4 * am * am * 0.005 / (2 * (0.095 + 0.195)), hollow.Jxx, 1e-12);
            Assert.InRange(hollow.Jxx, 0, solid.Jxx);
        }

        [Fact]
        public void ShellUnderUniaxialTension_VonMisesEqualsTheStress()
        {
            // A 1 x 1 membrane, thickness 0.01, pulled along x by F at its right edge.
            const double F = 1000.0, th = 0.01;
            var sys = new StatSystem();
            sys.DeadLoadFactor = 0;
            var steel = sys.AddMaterial(MATERIALTYPES.STEEL, "steel");
            var held = BOUNDARYCONDITIONS.Z | BOUNDARYCONDITIONS.ROTATIONS;
            var n0 = sys.AddNode(0, 0, 0, held | BOUNDARYCONDITIONS.X | BOUNDARYCONDITIONS.Y);
            var n1 = sys.AddNode(1, 0, 0, held);
            var n2 = sys.AddNode(1, 1, 0, held);
            var n3 = sys.AddNode(0, 1, 0, held | BOUNDARYCONDITIONS.X);
            var q = sys.AddQuad(n0, n1, n2, n3, steel, th);
            n1.AddLoad(F / 2, 0, 0);
            n2.AddLoad(F / 2, 0, 0);

            sys.SolveSystem();

            double sigma = F / th;
            Assert.Equal(sigma, q.Stress.XX, sigma * 1e-6);
            Assert.Equal(sigma, q.VonMisesStressMax, sigma * 1e-6);
        }

        [Fact]
        public void Plate2D_GlobalStiffness_GivesNoForceForARigidShift()
        {
            var sys = new StatSystem2D();
            sys.SetDimensions(0, 0, 2, 2, 2);
            double[] k = sys.GetGlobalStiffnessMatrix();
            int n = sys.Nodes.Count * 2;

            // Shifting every node by 1 in x strains nothing, so every row of K sums to zero over the x columns.
            for (int r = 0; r < n; r++)
            {
                double f = 0;
                for (int c = 0; c < n; c += 2) f += k[r * n + c];
                Assert.Equal(0, f, k[r * n + r] * 1e-9 + 1e-9);
            }
            Assert.True(k[8 * n + 8] > 0);
        }

        [Fact]
        public void UnsupportedBlock_OptimizationStopsAndGivesBackTheLoadCase()
        {
            // Nothing holds the block, so the first solve fails and the optimisation ends there.
            var sys = new StatSystem3D();
            sys.SetDimensions(0, 0, 0, 2, 1, 1, 2);
            sys.LoadCases.Add(new LoadCase(1, "A"));
            sys.LoadCases.Add(new LoadCase(1, "B"));
            sys.CurrentLoadCase = 1;
            sys.OptEndTime = DateTime.MinValue;
            sys.Optimization(1, true);

            Assert.Equal(1, sys.CurrentLoadCase);
            Assert.NotEqual(DateTime.MinValue, sys.OptEndTime);
        }

        [Fact]
        public void Plate2D_DeadLoad_AddsUpToThePlateWeight()
        {
            var sys = new StatSystem2D();
            sys.SetDimensions(0, 0, 4, 2, 4);
            sys.DeadLoadFactor = 1;
            sys.ApplyDeadLoad();

            double sum = 0;
            foreach (var nd in sys.Nodes.Values) sum += nd.DeadLoad.y;
            double weight = 4 * 2 * sys.Thickness * sys.Material.SpecificWeight;
            Assert.Equal(-weight, sum, weight * 1e-9);
        }
    }
}
