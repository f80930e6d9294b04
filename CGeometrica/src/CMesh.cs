using System;
using System.Collections.Generic;
using System.IO;
using CSerializer;

namespace CGeometrica
{
    /// <summary>
    /// Malla de triángulos: lista de vértices V y de caras F. Cada vértice guarda su índice en V
    /// (Id), que es el que usan los buffers de las mallas de render derivadas.
    /// </summary>
    public class CMesh : ICFileSerializable
    {
        public List<CVertex> V = new List<CVertex>();
        public List<CFace> F = new List<CFace>();

        public CMesh()
        {
        }

        #region construcción
        public virtual void Clear()
        {
            V.Clear();
            F.Clear();
        }

        /// <summary>
        /// añade el vértice a la lista V con el siguiente índice
        /// </summary>
        protected virtual void RegisterVertex(CVertex _v)
        {
            _v.Id = V.Count;
            V.Add(_v);
        }

        public CVertex AddVertex(double _x, double _y, double _z, double _nx, double _ny, double _nz)
        {
            CVertex v = new CVertex(new CVector(_x, _y, _z), new CVector(_nx, _ny, _nz));
            RegisterVertex(v);
            return v;
        }

        /// <summary>
        /// añade un vértice con un juego de coordenadas de textura (u, v, w)
        /// </summary>
        public CVertex AddVertex(double _x, double _y, double _z, double _nx, double _ny, double _nz, double _u, double _v, double _w)
        {
            CVertex v = new CVertex(new CVector(_x, _y, _z), new CVector(_nx, _ny, _nz));
            v.AddT(new CVector(_u, _v, _w));
            RegisterVertex(v);
            return v;
        }

        /// <summary>
        /// añade una copia del vértice (posición, normal y coordenadas de textura)
        /// </summary>
        private CVertex AddVertexCopy(CVertex _src)
        {
            CVertex v = new CVertex(_src.P, _src.N);
            for (int i = 0; i < _src.TCoords; i++) v.AddT(_src.T(i));
            RegisterVertex(v);
            return v;
        }

        /// <summary>
        /// añade la cara v0, v1, v2; una cara con un vértice repetido no se añade y se retorna null
        /// </summary>
        public virtual CFace AddFace(CVertex _v0, CVertex _v1, CVertex _v2)
        {
            if (_v0 == _v1 || _v1 == _v2 || _v2 == _v0) return null;
            CFace f = new CFace(_v0, _v1, _v2);
            F.Add(f);
            return f;
        }

        /// <summary>
        /// añade la cara con los vértices de índices i0, i1, i2
        /// </summary>
        public CFace AddFace(int _i0, int _i1, int _i2)
        {
            return AddFace(V[_i0], V[_i1], V[_i2]);
        }

        /// <summary>
        /// añade a esta malla una copia de los vértices y caras de otra
        /// </summary>
        public void AddMesh(CMesh _m)
        {
            if (_m == null) return;
            // The copies are registered in order, so a vertex of _m with index i becomes the
            // vertex at offset + i here.
            int offset = V.Count;
            foreach (CVertex v in _m.V) AddVertexCopy(v);
            foreach (CFace f in _m.F) AddFace(V[offset + f.V[0].Id], V[offset + f.V[1].Id], V[offset + f.V[2].Id]);
        }
        #endregion

        #region serialización
        /// <summary>
        /// guarda posición y normal de cada vértice (seis valores por vértice) y los índices de
        /// los vértices de cada cara
        /// </summary>
        public void Serialize(CRasterFileChunkGroup _parent)
        {
            double[] v = new double[V.Count * 6];
            for (int i = 0; i < V.Count; i++)
            {
                v[i * 6] = V[i].P.x; v[i * 6 + 1] = V[i].P.y; v[i * 6 + 2] = V[i].P.z;
                v[i * 6 + 3] = V[i].N.x; v[i * 6 + 4] = V[i].N.y; v[i * 6 + 5] = V[i].N.z;
            }
            int[] f = new int[F.Count * 3];
            for (int i = 0; i < F.Count; i++)
                for (int j = 0; j < 3; j++)
                    f[i * 3 + j] = F[i].V[j].Id;
            _parent.AddToken("Vertices", v);
            _parent.AddToken("Faces", f);
        }

        /// <summary>
        /// sustituye vértices y caras por los guardados; sin datos guardados la malla queda como está
        /// </summary>
        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            double[] v = _parent.GetDataByName("Vertices") as double[];
            int[] f = _parent.GetDataByName("Faces") as int[];
            if (v == null || f == null) return;
            Clear();
            for (int i = 0; i + 5 < v.Length; i += 6)
                AddVertex(v[i], v[i + 1], v[i + 2], v[i + 3], v[i + 4], v[i + 5]);
            for (int i = 0; i + 2 < f.Length; i += 3)
                AddFace(f[i], f[i + 1], f[i + 2]);
        }
        #endregion

        #region normales
        /// <summary>
        /// normal de cada vértice: suma de las normales de sus caras pesadas por el área, normalizada
        /// </summary>
        public virtual void ComputeNormals()
        {
            foreach (CVertex v in V) v.N.Zero();
            foreach (CFace f in F)
            {
                CVector n = f.Normal;
                f.V[0].N.Add(n);
                f.V[1].N.Add(n);
                f.V[2].N.Add(n);
            }
            foreach (CVertex v in V) v.N.Normalize();
        }

        /// <summary>
        /// invierte la orientación de todas las caras y las normales de los vértices
        /// </summary>
        public void FlipNormals()
        {
            foreach (CFace f in F)
            {
                CVertex t = f.V[1];
                f.V[1] = f.V[2];
                f.V[2] = t;
            }
            foreach (CVertex v in V) v.N.Reverse();
        }
        #endregion

        #region consultas
        public CBBox GetBBox()
        {
            CBBox box = new CBBox();
            if (V.Count == 0) return box;
            box.Min = V[0].P;
            box.Max = V[0].P;
            foreach (CVertex v in V)
            {
                box.Min.FindMin(v.P);
                box.Max.FindMax(v.P);
            }
            return box;
        }
        #endregion

        #region operaciones
        /// <summary>
        /// une los vértices que distan menos de _tol; las caras que quedan con un vértice repetido
        /// se eliminan y los índices Id se renumeran
        /// </summary>
        public virtual void MergeVertices(double _tol)
        {
            // Vertices are hashed into cells of size _tol, so each one only needs to be compared
            // with the kept vertices of its own and the 26 neighbouring cells.
            double cell = _tol > 0 ? _tol : 1e-12;
            double tol2 = _tol * _tol;
            Dictionary<long, List<CVertex>> grid = new Dictionary<long, List<CVertex>>();
            Dictionary<CVertex, CVertex> map = new Dictionary<CVertex, CVertex>();
            List<CVertex> kept = new List<CVertex>();

            foreach (CVertex v in V)
            {
                long ci = (long)Math.Floor(v.P.x / cell), cj = (long)Math.Floor(v.P.y / cell), ck = (long)Math.Floor(v.P.z / cell);
                CVertex found = null;
                for (long i = ci - 1; i <= ci + 1 && found == null; i++)
                    for (long j = cj - 1; j <= cj + 1 && found == null; j++)
                        for (long k = ck - 1; k <= ck + 1 && found == null; k++)
                        {
                            List<CVertex> l;
                            if (!grid.TryGetValue(CellKey(i, j, k), out l)) continue;
                            foreach (CVertex w in l)
                            {
                                if (w.P.DistanceToSqr(v.P) <= tol2)
                                {
                                    found = w;
                                    break;
                                }
                            }
                        }
                if (found != null)
                {
                    map[v] = found;
                    continue;
                }
                map[v] = v;
                kept.Add(v);
                List<CVertex> cl;
                long key = CellKey(ci, cj, ck);
                if (!grid.TryGetValue(key, out cl))
                {
                    cl = new List<CVertex>();
                    grid[key] = cl;
                }
                cl.Add(v);
            }

            V.Clear();
            foreach (CVertex v in kept)
            {
                v.Id = V.Count;
                V.Add(v);
            }

            List<CFace> faces = new List<CFace>(F.Count);
            foreach (CFace f in F)
            {
                f.V[0] = map[f.V[0]];
                f.V[1] = map[f.V[1]];
                f.V[2] = map[f.V[2]];
                if (f.V[0] == f.V[1] || f.V[1] == f.V[2] || f.V[2] == f.V[0]) continue;
                faces.Add(f);
            }
            F.Clear();
            F.AddRange(faces);
        }

        private static long CellKey(long i, long j, long k)
        {
            return (i * 73856093L) ^ (j * 19349663L) ^ (k * 83492791L);
        }

        /// <summary>
        /// corta la malla por la curva de nivel _iso del valor de cada vértice, que es su primera
        /// coordenada de textura (T(0).x); _below recibe la parte con valor menor que _iso y _above el
        /// resto. Los dos resultados son mallas nuevas.
        /// </summary>
        public void SplitAtContour(double _iso, ref CMesh _below, ref CMesh _above)
        {
            CMesh below = new CMesh();
            CMesh above = new CMesh();
            // Each side keeps its own copy of every original vertex and of every cut point, so
            // neighbouring triangles of one side share their vertices.
            Dictionary<CVertex, CVertex> vbelow = new Dictionary<CVertex, CVertex>();
            Dictionary<CVertex, CVertex> vabove = new Dictionary<CVertex, CVertex>();
            Dictionary<Tuple<CVertex, CVertex>, CVertex> cbelow = new Dictionary<Tuple<CVertex, CVertex>, CVertex>();
            Dictionary<Tuple<CVertex, CVertex>, CVertex> cabove = new Dictionary<Tuple<CVertex, CVertex>, CVertex>();

            foreach (CFace f in F)
            {
                bool s0 = f.V[0].T(0).x >= _iso, s1 = f.V[1].T(0).x >= _iso, s2 = f.V[2].T(0).x >= _iso;
                if (s0 == s1 && s1 == s2)
                {
                    if (s0) above.AddFace(above.CopyOf(f.V[0], vabove), above.CopyOf(f.V[1], vabove), above.CopyOf(f.V[2], vabove));
                    else below.AddFace(below.CopyOf(f.V[0], vbelow), below.CopyOf(f.V[1], vbelow), below.CopyOf(f.V[2], vbelow));
                    continue;
                }
                // The face is rotated so that its lone vertex (the one on the side the other two
                // are not on) comes first; rotating keeps the orientation.
                CVertex a, b, c;
                if (s1 == s2) { a = f.V[0]; b = f.V[1]; c = f.V[2]; }
                else if (s0 == s2) { a = f.V[1]; b = f.V[2]; c = f.V[0]; }
                else { a = f.V[2]; b = f.V[0]; c = f.V[1]; }
                bool aAbove = a.T(0).x >= _iso;

                CMesh ma = aAbove ? above : below, mb = aAbove ? below : above;
                Dictionary<CVertex, CVertex> va = aAbove ? vabove : vbelow, vb = aAbove ? vbelow : vabove;
                Dictionary<Tuple<CVertex, CVertex>, CVertex> ca = aAbove ? cabove : cbelow, cb = aAbove ? cbelow : cabove;

                // The lone vertex keeps a triangle to the two cut points; the other side keeps the
                // remaining quad, split into two triangles.
                ma.AddFace(ma.CopyOf(a, va), ma.CutOf(a, b, _iso, ca), ma.CutOf(a, c, _iso, ca));
                CVertex pab = mb.CutOf(a, b, _iso, cb), pac = mb.CutOf(a, c, _iso, cb);
                CVertex vb1 = mb.CopyOf(b, vb), vc1 = mb.CopyOf(c, vb);
                mb.AddFace(pab, vb1, vc1);
                mb.AddFace(pab, vc1, pac);
            }
            _below = below;
            _above = above;
        }

        private CVertex CopyOf(CVertex _v, Dictionary<CVertex, CVertex> _map)
        {
            CVertex v;
            if (!_map.TryGetValue(_v, out v))
            {
                v = AddVertexCopy(_v);
                _map[_v] = v;
            }
            return v;
        }

        /// <summary>
        /// vértice donde la arista _v0-_v1 cruza el valor _iso, interpolado linealmente
        /// </summary>
        private CVertex CutOf(CVertex _v0, CVertex _v1, double _iso, Dictionary<Tuple<CVertex, CVertex>, CVertex> _map)
        {
            // The edge is keyed with its lower Id first, so both faces sharing it find the same point.
            Tuple<CVertex, CVertex> key = _v0.Id <= _v1.Id ? Tuple.Create(_v0, _v1) : Tuple.Create(_v1, _v0);
            CVertex v;
            if (_map.TryGetValue(key, out v)) return v;

            double f0 = _v0.T(0).x, f1 = _v1.T(0).x;
            double t = (_iso - f0) / (f1 - f0);
            CVector n = _v0.N * (1 - t) + _v1.N * t;
            n.Normalize();
            v = new CVertex(_v0.P * (1 - t) + _v1.P * t, n);
            int count = Math.Max(_v0.TCoords, _v1.TCoords);
            for (int i = 0; i < count; i++) v.AddT(_v0.T(i) * (1 - t) + _v1.T(i) * t);
            RegisterVertex(v);
            _map[key] = v;
            return v;
        }

        /// <summary>
        /// guarda la malla como STL binario: cabecera de 80 bytes, número de triángulos y, por
        /// triángulo, la normal, los tres vértices (en float) y 2 bytes de atributos
        /// </summary>
        public void ExportSTL(string _fname)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(_fname)))
            {
                w.Write(new byte[80]);
                w.Write((uint)F.Count);
                foreach (CFace f in F)
                {
                    CVector n = f.Normal;
                    n.Normalize();
                    WriteSTLVector(w, n);
                    WriteSTLVector(w, f.P0);
                    WriteSTLVector(w, f.P1);
                    WriteSTLVector(w, f.P2);
                    w.Write((ushort)0);
                }
            }
        }

        private static void WriteSTLVector(BinaryWriter _w, CVector _v)
        {
            _w.Write((float)_v.x);
            _w.Write((float)_v.y);
            _w.Write((float)_v.z);
        }
        #endregion
    }
}
