/*
 * Checks the geometry types against rotations, products and points worked out by hand. Quaternions
 * are composed, inverted and sent through Euler angles and back. A rigid transform maps points and
 * maps them back through its inverse. A transform set from a plain matrix must recover its
 * rotation, and one must survive a save to a raster file and a reload. Every vector comparison
 * goes through Near, which bounds the distance between two vectors rather than testing each
 * component on its own.
 */
using System;
using System.IO;
using CGeometrica;
using CSerializer;
using Xunit;

namespace Monolith.Tests.CGeometrica
{
    public class TransformTests
    {
        /// <summary>
        /// The Euclidean distance must be under 1e-9, so the rounding error of all three components
        /// together is held to that bound. On failure the message prints both vectors.
        /// </summary>
        static void Near(CVector expected, CVector actual)
        {
            Assert.True(expected.DistanceTo(actual) < 1e-9, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void QuaternionsComposeInOrderAndTheirReciprocalUndoesTheRotation()
        {
            CQuaternion qz = new CQuaternion(), qx = new CQuaternion();
            // The axis (0, 0, 5) is not of unit length, yet the test expects a plain quarter turn,
            // so FromRotationAxis must not let the axis length change the angle.
            qz.FromRotationAxis(new CVector(0, 0, 5), Math.PI / 2);
            qx.RotationX(Math.PI / 2);
            CVector p = new CVector(1, 2, 3);

            // 90 degrees about Z takes (x, y, z) to (-y, x, z); about X, (x, y, z) to (x, -z, y).
            Near(new CVector(-2, 1, 3), qz.TransformVector(p));
            // qz * qx applies qx first: (1, -3, 2), then qz: (3, 1, 2).
            CQuaternion q = qz * qx;
            Near(new CVector(3, 1, 2), q.TransformVector(p));
            // The composed quaternion's OrthoMatrix must turn p exactly as the quaternion itself
            // does.
            Near(q.TransformVector(p), q.OrthoMatrix.TransformVector(p));
            // Reciprocal, applied after q, must give back (1, 2, 3).
            Near(p, q.Reciprocal().TransformVector(q.TransformVector(p)));

            CQuaternion back = new CQuaternion();
            // The round trip through AnglesXYZ and FromAnglesXYZ is judged by where it sends p,
            // not by comparing quaternion components, so q and -q, which are the same rotation,
            // both pass.
            back.FromAnglesXYZ(q.AnglesXYZ);
            Near(q.TransformVector(p), back.TransformVector(p));
        }

        [Fact]
        public void RigidTransformMapsPointsAndItsInverseBringsThemBack()
        {
            CRigidTransform t = new CRigidTransform();
            t.Angles = new CVector(0, 0, Math.PI / 2);
            t.Scales = new CVector(2, 3, 4);
            t.Translation = new CVector(10, 20, 30);
            CVector p = new CVector(1, 1, 1);

            // Scale (2, 3, 4), turn 90 degrees about Z to (-3, 2, 4), then move.
            CVector w = t.Matrix.TransformPoint(p);
            Near(new CVector(7, 22, 34), w);
            // MatrixInv must undo scale, rotation and translation together, bringing (7, 22, 34)
            // back to (1, 1, 1).
            Near(p, t.MatrixInv.TransformPoint(w));
        }

        /// <summary>
        /// The first row turns 1.2 radians, where the trace 1 + 2cos(1.2) is about 1.72, so it
        /// takes the ordinary path. None of the four axes has unit length.
        /// </summary>
        [Theory]
        [InlineData(1, -2, 0.5, 1.2)]
        [InlineData(3, 1, -1, Math.PI - 1e-4)]
        [InlineData(1, -3, 1, Math.PI - 1e-4)]
        [InlineData(-1, 1, 3, Math.PI - 1e-4)]
        public void RigidTransformSetFromAMatrixKeepsItsRotationInQ(double x, double y, double z, double angle)
        {
            // Near pi the matrix trace is about zero, and the quaternion is read from the largest
            // diagonal term, which the last three axes pick in turn.
            CQuaternion q = new CQuaternion();
            q.FromRotationAxis(new CVector(x, y, z), angle);
            CRigidTransform src = new CRigidTransform();
            // The rotation goes in through Q and the translation on its own, and then only
            // src.Matrix is carried over to t.
            src.Q = q;
            src.Translation = new CVector(1, 2, 3);

            CRigidTransform t = new CRigidTransform();
            t.Matrix = src.Matrix;
            CVector v = new CVector(0.5, -1, 2);
            // The comparison is made through a rotated vector, so a recovered Q of either sign
            // passes.
            Near(q.TransformVector(v), t.Q.TransformVector(v));
            // TransformVector leaves out the translation (1, 2, 3); otherwise this would not match
            // the quaternion's result.
            Near(q.TransformVector(v), t.Matrix.TransformVector(v));
        }

        [Fact]
        public void MatrixProductsAndTransformsMatchHandValues()
        {
            CVector p = new CVector(1, 1, 1);
            CMatrix t = CMatrix.TranslateTransform(1, 2, 3), s = CMatrix.ScaleTransform(2);
            // t * s scales first, s * t translates first.
            Near(new CVector(3, 4, 5), (t * s).TransformPoint(p));
            // s * t: (1, 1, 1) + (1, 2, 3) = (2, 3, 4), then doubled gives (4, 6, 8).
            Near(new CVector(4, 6, 8), (s * t).TransformPoint(p));
            // The expected value fits a uniform scale of 2 followed by a move of (1, 0, 0): 2*(1,
            // 0, 0) + (1, 0, 0) = (3, 0, 0).
            Near(new CVector(3, 0, 0), CMatrix.ScaleTranslateTransform(2, 1, 0, 0).TransformPoint(new CVector(1, 0, 0)));
            // With six arguments the first three scale each axis on its own, so (1, 1, 1) becomes
            // (2, 3, 4).
            Near(new CVector(2, 3, 4), CMatrix.ScaleTranslateTransform(2, 3, 4, 0, 0, 0).TransformVector(p));

            CMatrix m = new CMatrix();
            m.FromBaseVectors(new CVector(0, 1, 0), new CVector(-2, 0, 0), new CVector(0, 0, 3), new CVector(5, 6, 7));
            // Columns are the images of the axes: 1*(0,1,0) + 2*(-2,0,0) + 3*(0,0,3) + (5,6,7).
            Near(new CVector(1, 7, 16), m.TransformPoint(1, 2, 3));
            CMatrix r = new CMatrix();
            // The product of m and its inverse must be the identity. In the 16-entry array the
            // diagonal sits at indices 0, 5, 10 and 15, the ones with i % 5 == 0, and each entry
            // is checked to 12 decimal places.
            CMatrix.Multiply4x4(m, m.Inverse(), r);
            for (int i = 0; i < 16; i++)
                Assert.Equal(i % 5 == 0 ? 1.0 : 0.0, r.M[i], 12);
        }

        [Fact]
        public void RigidTransformRoundTripsThroughSerializerFile()
        {
            CRigidTransform src = new CRigidTransform();
            CMatrix m = CMatrix.ScaleTranslateTransform(1, 2, 0.5, -4, 5, 6);
            CQuaternion q = new CQuaternion();
            q.FromRotationAxis(new CVector(1, 1, 0), 0.8);
            // The source gets one general matrix (a rotation after a non-uniform scale and a move)
            // instead of separate fields, so the transform has to split it into its parts before
            // anything is saved.
            src.Matrix = q.OrthoMatrix * m;

            // A fresh GUID keeps parallel runs from sharing a file, and the finally block deletes
            // it even when an assertion fails.
            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crf");
            try
            {
                CRasterFile f = new CRasterFile();
                // The group name "T" written here must match the one read back by GetGroup.
                CFileSerializableAttr.AutoSerialize(src, f.Root.AddGroup("T"));
                f.Write(fname);

                CRasterFile g = new CRasterFile();
                g.Read(fname);
                CRigidTransform dst = new CRigidTransform();
                CFileSerializableAttr.AutoDeSerialize(dst, g.Root.GetGroup("T"));

                // Whatever members the serializer stores must be enough to rebuild the same 16
                // matrix entries to 9 places and the same scales.
                for (int i = 0; i < 16; i++)
                    Assert.Equal(src.Matrix.M[i], dst.Matrix.M[i], 9);
                Near(src.Scales, dst.Scales);
            }
            finally
            {
                File.Delete(fname);
            }
        }
    }
}
