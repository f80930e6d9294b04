/*
 * Keeps a Direct3D triangle mesh, DXTriMesh, in step with the generic vertex and face lists of the
 * base class. Each registered vertex and each face the base accepts is copied into it as it is
 * added, and normals are copied after ComputeNormals. ReSync rewrites all vertex and index data
 * from V and F and runs after MergeVertices. Rendering and the NeedUpdate flag are passed straight
 * through to DXTriMesh.
 */
using CGeometrica;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using System;
using RenderingGeneric;
using SharpDX.DXGI;


namespace RenderingEngineDX
{
    public class DXMesh : RenderingMesh
    {

        #region Static objects

        /// <summary>
        /// The input layout for the Vertices of the TriangleMesh
        /// </summary>
        public static VertexInputLayout VertexLayout;

        /// <summary>
        /// The Sizeof size of a Vertex in Bytes
        /// </summary>
        public static int VertexSizeBytes;
        /// <summary>
        /// The number of floats that compose a Vertex
        /// </summary>
        public static int VertexSizeFloats;

        /// <summary>
        /// Slot 0 holds position and normal as 3 floats each and a texture coordinate as 2, so a
        /// vertex is 3+3+2 = 8 floats, 32 bytes. VertexSizeFloats must be changed together with
        /// these elements.
        /// </summary>
        static DXMesh()
        {
            Int32 slot = 0;
            VertexElement[] vedecl = new VertexElement[]
            {
                new VertexElement("POSITION",Format.R32G32B32_Float),
                new VertexElement("NORMAL",Format.R32G32B32_Float),
                new VertexElement("TEXCOORD0",Format.R32G32_Float)
            };
            
            // Vertex layout for the mesh
            VertexLayout = VertexInputLayout.New(slot, vedecl);

            VertexSizeFloats = 8;
            VertexSizeBytes = VertexSizeFloats * sizeof(float);

           
        }
        #endregion


        DXTriangleMesh DXTriMesh = new DXTriangleMesh();
        public DXMesh() : base() { }

        public override bool NeedUpdate { get { return DXTriMesh.NeedUpdate; } set { DXTriMesh.NeedUpdate = value; } }
        protected override void RegisterVertex(CVertex _v)
        {
            base.RegisterVertex(_v);
            // Vertices with no texture coordinates use the overload that takes no UVs.
            if (_v.TCoords == 0)
              DXTriMesh.AddVertex(_v.P.x, _v.P.y, _v.P.z, _v.N.x, _v.N.y, _v.N.z);
            else
                DXTriMesh.AddVertex(_v.P.x, _v.P.y, _v.P.z, _v.N.x, _v.N.y, _v.N.z, _v.T(0).x, _v.T(0).y);  
        }


        public override void Clear()
        {
            base.Clear();
            DXTriMesh.Clear();
        }

        public override CFace AddFace(CVertex _v0, CVertex _v1, CVertex _v2)
        {
            CFace f = base.AddFace(_v0, _v1, _v2);

            // Faces the base rejects are not copied. Vertex Ids serve as indices into DXTriMesh's
            // vertex data.
            if (f != null)
            { DXTriMesh.AddTriangle(_v0.Id, _v1.Id, _v2.Id);}
            return f;
        }

        public override void ComputeNormals()
        {
            base.ComputeNormals();
            foreach (CVertex v in V)
                DXTriMesh.SetNormal(v.Id, v.N);
        }

        /// <summary>
        /// Sets both counts first, then writes each vertex at its Id and three indices per face in
        /// F order; for example 4 faces give IndexCount 12. Setting NeedUpdate flags DXTriMesh that
        /// its data changed.
        /// </summary>
        public void ReSync()
        {
            DXTriMesh.VertexCount = V.Count;
            DXTriMesh.IndexCount = F.Count * 3;
            int p = 0;
            foreach (CVertex v in V)
                DXTriMesh.SetVertex(v.Id, v.P, v.N,v.T(0).XY);
            p = 0;
            foreach (CFace f in F)
            {
                DXTriMesh.idata[p++] = f.V[0].Id;               DXTriMesh.idata[p++] = f.V[1].Id;              DXTriMesh.idata[p++] = f.V[2].Id;
            }
            NeedUpdate = true;
        }
        public override void MergeVertices(double _tol)
        {
            base.MergeVertices(_tol);
            ReSync();
        }

        /// <summary>
        /// Releases the Direct3D mesh; DestroyUnManaged below has nothing of its own to free.
        /// </summary>
        public override void DestroyManaged()
        {
            DXTriMesh.Dispose();
        }

        public override void DestroyUnManaged()
        {
            
        }

        /// <summary>
        /// rc must be a DXRenderingContext; with any other type the cast yields null and null is
        /// passed on.
        /// </summary>
        public override void Render(RenderingContext rc)
        {
            DXTriMesh.Render(rc as DXRenderingContext);
        }
    }
}
