/*
 * Uploads mesh vertices and faces to OpenGL buffer objects and draws them as indexed triangles.
 * Each vertex is packed as 8 floats: position, normal and the x and y of texture coordinate 0,
 * giving a 32-byte stride. Each face becomes three uint indices taken from its vertices' Id.
 * ValidateVBO rebuilds both buffers on first use or when NeedUpdate is set. Render binds the data
 * to attribute slots 0–2 for shaders, while the client-array path feeds fixed-function pointers
 * with the same layout. RenderEdges and RenderNormals draw straight from the mesh data in
 * immediate mode, without buffers.
 */
using System;
using CGeometrica;
using RenderingGeneric;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using GLGeometry;

namespace GLGeometry {
    public class GLMesh : RenderingMesh {
		/// <summary>
		/// Starts true so the first render uploads data; set it back to true after editing V or F
		/// to force a re-upload.
		/// </summary>
		private bool needUpdate = true;
		private float[] vertexnbuffer;
		private uint[] indexbuffer;
		/// <summary>
		/// Zero means not generated. DestroyUnManaged resets both ids, so the next validation
		/// creates new buffers.
		/// </summary>
		private uint VBOid, IBOid;

        public override bool NeedUpdate {
            get { return needUpdate;}
            set { needUpdate = value;}
        }

        public GLMesh() { }

        public override void DestroyManaged() {
        }

        /// <summary>
        /// Deletes the GL buffers and drops the CPU copies. A later Render recreates all of them
        /// through ValidateVBO.
        /// </summary>
        public override void DestroyUnManaged() {
            if (VBOid != 0) {
                GL.DeleteBuffers(1, ref VBOid);
            }
            VBOid = 0;

            if (IBOid != 0) {
                GL.DeleteBuffers(1, ref IBOid);
            }
            IBOid = 0;

            vertexnbuffer = null;
            indexbuffer = null;
        }

        #region VBO
        private void GenBuffers() {
            // Both ids are generated together, so a non-zero VBOid means IBOid exists as well.
            if (VBOid != 0) return;
            //Generate Buffers
            GL.GenBuffers(1, out VBOid);
            GL.GenBuffers(1, out IBOid);
		}

		private void UpdateVertexBuffer() {
            if (VBOid == 0) GenBuffers();

            //Fill VBO
            if (vertexnbuffer == null || vertexnbuffer.Length != V.Count * 8) {
                // The array is reused while the vertex count is unchanged; for example, 100
                // vertices need 800 floats, or 3200 bytes.
                vertexnbuffer = new float[V.Count * 8];
            }

            int c = 0;
            for (int i = 0; i < V.Count; i++) {
                // Byte offsets within a vertex are 0 for position, 12 for normal and 24 for the
                // texture coordinate, matching the pointer setup in the start methods.
                vertexnbuffer[c++] = (float)V[i].P.x;
                vertexnbuffer[c++] = (float)V[i].P.y;
                vertexnbuffer[c++] = (float)V[i].P.z;
                vertexnbuffer[c++] = (float)V[i].N.x;
                vertexnbuffer[c++] = (float)V[i].N.y;
                vertexnbuffer[c++] = (float)V[i].N.z;
                vertexnbuffer[c++] = (float)V[i].T(0).x;
                vertexnbuffer[c++] = (float)V[i].T(0).y;
            }

            GL.BindBuffer(BufferTarget.ArrayBuffer, VBOid);
            GL.BufferData<float>(BufferTarget.ArrayBuffer, (IntPtr)(vertexnbuffer.Length * sizeof(float)), vertexnbuffer, BufferUsageHint.StaticDraw);
            GL.BufferSubData<float>(BufferTarget.ArrayBuffer, (IntPtr)0, (IntPtr)(vertexnbuffer.Length * sizeof(float)), vertexnbuffer);
		}

		private void UpdateIndexBuffer() {
            if (VBOid == 0) GenBuffers();

            //Fill IBO
            if (indexbuffer == null || indexbuffer.Length != F.Count * 3) {
                // The vertex buffer is written in V order, so each vertex Id must equal its index
                // in V to address the right vertex.
                indexbuffer = new uint[F.Count * 3];
            }

            int c = 0;
            for (int i = 0; i < F.Count; i++) {
                for (int j = 0; j < 3; j++) {
                    indexbuffer[c++] = (uint)F[i].V[j].Id;
                }
            }

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, IBOid);
            GL.BufferData<uint>(BufferTarget.ElementArrayBuffer, (IntPtr)(indexbuffer.Length * sizeof(uint)), indexbuffer, BufferUsageHint.StaticDraw);
		}
		
		private void RenderUsingVBO() {
			StartVBORender();
			MidVBORender();
			EndVBORender();
		}
        #endregion

        /// <summary>
        /// StartVBORenderWithShader validates the buffers first, which MidVBORender needs because
        /// it draws indexbuffer.Length indices.
        /// </summary>
        public override void Render(RenderingContext rc) {
            //VALIDATE VBO´S
            StartVBORenderWithShader(rc, rc.CurrentShaderVariant);
            MidVBORender();
            EndVBORenderWithShader();
        }

        public void ValidateVBO() {
            // Indices and vertices are always rebuilt together, even if only one of them changed.
            if (VBOid == 0 || NeedUpdate) {
                UpdateIndexBuffer();
                UpdateVertexBuffer();
                NeedUpdate = false;
            }
        }

        //---UTILS
        private void StartVBORenderWithShader(RenderingContext rc,ShaderProgram shader) {
            ValidateVBO();
            GL.BindBuffer(BufferTarget.ArrayBuffer, VBOid);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, IBOid);

            GL.EnableVertexAttribArray(0);
            // Stride 32 is 8 floats of 4 bytes; the offsets 0, 12 and 24 select position, normal
            // and texture coordinate.
            GL.VertexAttribPointer(0,3,VertexAttribPointerType.Float,false,32,0);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 32, 12);
            GL.EnableVertexAttribArray(2);
            GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, false, 32, 24);

            // With a null shader the attributes stay bound and drawing uses whatever program is
            // current.
            if (shader == null) return;
            rc.UseShader(shader);
            // Names slots 0, 1 and 2 to match the pointers set above.
            GL.BindAttribLocation((shader as GLShaderProgram).ID, 0, "aVertex");
            GL.BindAttribLocation((shader as GLShaderProgram).ID, 1, "aNormal");
            GL.BindAttribLocation((shader as GLShaderProgram).ID, 2, "aTexCoord");
		}

        private void EndVBORenderWithShader() {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

            GL.DisableVertexAttribArray(0);
            GL.DisableVertexAttribArray(1);
            GL.DisableVertexAttribArray(2);
        }

		/// <summary>
		/// Fixed-function variant that uses client arrays over the same interleaved layout.
		/// </summary>
		private void StartVBORender() {
            ValidateVBO();

			GL.BindBuffer(BufferTarget.ArrayBuffer, VBOid);

			GL.EnableClientState(ArrayCap.VertexArray);			
			GL.VertexPointer(3,VertexPointerType.Float,32,new IntPtr(00));

            GL.EnableClientState(ArrayCap.NormalArray);
			GL.NormalPointer(NormalPointerType.Float,32,new IntPtr(12));

            GL.EnableClientState(ArrayCap.TextureCoordArray);
            GL.TexCoordPointer(2, TexCoordPointerType.Float, 32, new IntPtr(24));

			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IBOid);
		}

		private void EndVBORender() {
		    GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
			
			GL.DisableClientState(ArrayCap.VertexArray);
			GL.DisableClientState(ArrayCap.NormalArray);
		}
		
		private void MidVBORender() {
			// Count is the number of indices, not triangles; for example, 50 faces give 150.
			GL.DrawElements(PrimitiveType.Triangles,indexbuffer.Length,DrawElementsType.UnsignedInt,new IntPtr(0));
		}

		private void RenderAttr() {
			GL.Color4(0.8, 0.8, 0.8, 1);
			GL.Begin(PrimitiveType.Triangles);
			foreach (CFace f in F) {
				for (int i = 0;i < 3;i ++) {	
                    CVector tc = f.V[i].T(0);
					GL.VertexAttrib3( 2 , tc.x, tc.y, tc.z);
					GL.VertexAttrib3( 1, f.V[i].N.x, f.V[i].N.y, f.V[i].N.z);
                    GL.VertexAttrib3( 0, f.V[i].P.x, f.V[i].P.y, f.V[i].P.z);
                }
            }
            GL.End();
        }
		
		public void RenderEdges(){
			// Emits three segments per face, so an edge shared by two faces is drawn twice.
			GL.Begin(PrimitiveType.Lines);	
			foreach (CFace f in F){
                GL.Vertex3(f.V[0].P.x, f.V[0].P.y, f.V[0].P.z);
                GL.Vertex3(f.V[1].P.x, f.V[1].P.y, f.V[1].P.z);
                GL.Vertex3(f.V[1].P.x, f.V[1].P.y, f.V[1].P.z);
                GL.Vertex3(f.V[2].P.x, f.V[2].P.y, f.V[2].P.z);
                GL.Vertex3(f.V[2].P.x, f.V[2].P.y, f.V[2].P.z);
                GL.Vertex3(f.V[0].P.x, f.V[0].P.y, f.V[0].P.z);
            }
			GL.End();
		}
		
        public void RenderNormals(double _scale) {         
            GL.Begin(PrimitiveType.Lines);
            foreach (CVertex v in V) {
                GL.Vertex3(v.P.x, v.P.y, v.P.z);
                GL.Vertex3(v.P.x + v.N.x * _scale, v.P.y + v.N.y * _scale, v.P.z + v.N.z * _scale);     
            }
            GL.End();
        }
	}
}
