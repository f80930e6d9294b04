/*
 * Turns the voxel model into images: 4-byte-per-pixel previews for the screen and, for export, a
 * pair of material bitmaps per printer layer. Each pixel is decided in the same order. If the mesh
 * slice cell is OutResult, the pixel is left empty. If the curve slice cell is OutResult, the
 * voxel field decides: channel 0 must lie between the iso values, and channel 1 goes to the
 * pattern to choose material 1 or 2. Any other curve value picks a material directly. Export runs
 * on its own thread via ThreadProc and SaveAllRasters, with VoxelRasterThreadData carrying
 * settings, progress and cancellation.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Shapes;

using MonolithLib;
using System.Threading.Tasks;

namespace MonolithCore
{
    /// <summary>
    /// Random is not safe to share across threads, so each thread lazily creates its own. Each is
    /// seeded from one shared generator under a lock, so threads that start together do not draw
    /// identical sequences.
    /// </summary>
    public static class ThreadSafeRandom
    {        
        [ThreadStatic]
        private static Random _local;
     
        public static int Next()
        {
            if (_local == null)
            {
                int seed;
                lock (_global) 
                { 
                    seed = _global.Next();
                }
                _local = new Random(seed);
            }
            return _local.Next();
        }    
 
        public static double NextDouble()
        {
            if (_local == null)
            {
                int seed;
                lock (_global) { seed = _global.Next(); }
                _local = new Random(seed);
            }
            return _local.NextDouble();
        }

        /// <summary>
        /// Static readonly, so it is initialized with the type before either method locks on it.
        /// </summary>
        private static readonly Random _global = new Random();
    }

    public class MLRasterizer
    {
        public MLRoot VoxelsRoot;

        public MLRasterizer(MLRoot _voxelDataObject)
        {
            VoxelsRoot = _voxelDataObject;
        }

        public static void ThreadProc(object _data)
        {
            // Any argument other than a VoxelRasterThreadData is ignored.
            VoxelRasterThreadData td = _data as VoxelRasterThreadData;
            if (td == null) return;
            td.Rasterizer.SaveAllRasters(td);
        }

        /// <summary>
        /// Returns once the thread has started. The dialog gets the same thread data first. Threads
        /// created this way are foreground by default, so the process stays alive until the export
        /// ends.
        /// </summary>
        public void LaunchRasterExport(string _fileName, PatternType _pattern, IProgressDialog _dialog)
        {
            VoxelRasterThreadData td = new VoxelRasterThreadData(_fileName, this, _pattern);
            td.Dialog = _dialog;
            _dialog.SetThreadData(td);
            Thread t = new Thread(ThreadProc);

            t.Start(td);
        }

        public void GetPreviewDimensions(ref int _w, ref int _h)
        {
            GetPreviewDimensions(VoxelsRoot, VoxelsRoot.DPIX, VoxelsRoot.DPIY, ref _w, ref _h);
        }

        /// <summary>
        /// Width is DP.x times dpiX, truncated and then rounded down to a multiple of 16; height is
        /// only truncated. Example: 750.4 becomes 750 and then 736.
        /// </summary>
        public void GetPreviewDimensions(VoxelImage _voxelData, double _dpiX, double _dpiY, ref int _w, ref int _h)
        {
            _w = (int)(_voxelData.DP.x * _dpiX);
            _w = (_w / 16) * 16;
            _h = (int)(_voxelData.DP.y * _dpiY);

        }

        public void GenerateRasterPreviewParallel(
            Int32Rect r,
            VoxelImage _voxelData
            , double _z
            , ref byte[] _pixels
            , double _dpiX
            , double _dpiY
            , ref int rx, ref int ry
            , PatternType _pattern
            , double _isoValue1
            , double _isoValue2
            , double _rasterSizeX
            , double _rasterSizeY
            , double _rasterSizeZ)
        {
            if (_pattern == null) return;

            int w = 0, h = 0;
            GetPreviewDimensions(_voxelData, _dpiX, _dpiY, ref w, ref h);

            // Both slicers are rerun at this z on the root's frame and DotsAlongX by DotsAlongY
            // grid, with a slab one layer (1 / DPIZ) thick. The pixel loop below reads them at
            // preview pixel coordinates.
            VoxelsRoot.Curves.SliceAt(_z, 1.0 / VoxelsRoot.DPIZ, VoxelsRoot.X0, VoxelsRoot.Y0, VoxelsRoot.X1, VoxelsRoot.Y1, VoxelsRoot.DotsAlongX, VoxelsRoot.DotsAlongY);
            VoxelsRoot.Meshes.SliceAt(_z, 1.0 / VoxelsRoot.DPIZ, VoxelsRoot.X0, VoxelsRoot.Y0, VoxelsRoot.X1, VoxelsRoot.Y1, VoxelsRoot.DotsAlongX, VoxelsRoot.DotsAlongY);

            double dx = (_voxelData.X1 - _voxelData.X0) / w;
            double dy = (_voxelData.Y1 - _voxelData.Y0) / h;
            rx = Math.Min(r.Width, w);
            ry = Math.Min(r.Height, h);

            // Clips the requested rectangle to the w by h preview. Example: with w = 736, r.X =
            // 700 and r.Width = 100, rx = 100, i0 = 700 and i1 = 800 is clipped to 736, so rx
            // becomes 36.
            int i0 = r.X;
            if (i0 < 0) i0 = 0;
            else if (i0 >= w) i0 = w - 1;
            int i1 = i0 + rx;
            if (i1 >= w) i1 = w;

            int j0 = r.Y;
            if (j0 < 0) j0 = 0;
            else if (j0 >= h) j0 = h - 1;
            int j1 = j0 + ry;
            if (j1 >= h) j1 = h;

            rx = i1 - i0;
            ry = j1 - j0;

            if (rx == 0 || ry == 0) return;

            // The buffer is reallocated only when too small. A larger buffer is reused, with the
            // rx by ry block packed at its start.
            if (_pixels.Length < rx * ry * 4)
            {
                _pixels = new byte[rx * ry * 4];
            }

            byte cr1 = _voxelData.Color1.R;
            byte cg1 = _voxelData.Color1.G;
            byte cb1 = _voxelData.Color1.B;
            byte cr2 = _voxelData.Color2.R;
            byte cg2 = _voxelData.Color2.G;
            byte cb2 = _voxelData.Color2.B;

            // Lambdas cannot capture ref parameters, so the buffer and the width are copied into
            // locals.
            var data = _pixels;

            int resx = rx;

            // Runs for pixel index b, at row b / resx and column b % resx. Each call writes only
            // its own 4 bytes, in blue, green, red, alpha order, and uses its own CVoxelData, so
            // parallel calls share no mutable state.
            Action<int> im = (b) => {
                CVoxelData _voxel = new CVoxelData(_voxelData.ChannelCount);
                int j = b / resx;
                int i = b % resx;

                _voxel.x = _voxelData.X0 + (i0 + i) * dx;
                _voxel.y = _voxelData.Y0 + (j0 + j) * dy;
                _voxel.z = _z;
                int _ri = b * 4;
                byte curveSlice = VoxelsRoot.Curves.Slicer.GetPixel(i0 + i, j0 + j);
                byte meshSlice = VoxelsRoot.Meshes.Slicer.GetPixel(i0 + i, j0 + j);
                
                // Outside the mesh slice the pixel is opaque green.
                if (meshSlice == MLMeshSlicing.OutResult)
                {
                    data[_ri++] = 0;
                    data[_ri++] = 255;
                    data[_ri++] = 0;
                    data[_ri++] = 255;

                    return;
                }
                if (curveSlice == MLMeshSlicing.OutResult)
                {
                    // If the field returns false, the four bytes keep whatever the buffer held.
                    if (_voxelData.GetDataAtPointCyclical(ref _voxel))
                    {

                        if ((_voxel.v[0] < _isoValue1) || (_voxel.v[0] > _isoValue2))
                        {

                            data[_ri++] = 0;
                            data[_ri++] = 0;
                            data[_ri++] = 0;
                            data[_ri++] = 255;

                            return;
                        }

                        if (_pattern.GetPixelAt(_voxel.x, _voxel.y, _voxel.z, _rasterSizeX, _rasterSizeY, _rasterSizeZ, _voxel.v[1]) == 0)
                        {
                            data[_ri++] = cb1;
                            data[_ri++] = cg1;
                            data[_ri++] = cr1;
                            data[_ri++] = 255;
                        }
                        else
                        {
                            data[_ri++] = cb2;
                            data[_ri++] = cg2;
                            data[_ri++] = cr2;
                            data[_ri++] = 255;
                        }

                    }
                }
                else
                {
                    // InResult gives color 1, 2 gives color 2 and anything else gives black.
                    if (curveSlice == MLMeshSlicing.InResult)
                    {
                        data[_ri++] = cb1;
                        data[_ri++] = cg1;
                        data[_ri++] = cr1;
                        data[_ri++] = 255;
                    }
                    else if (curveSlice == 2)
                    {
                        data[_ri++] = cb2;
                        data[_ri++] = cg2;
                        data[_ri++] = cr2;
                        data[_ri++] = 255;
                    }
                    else
                    {
                        data[_ri++] = 0;
                        data[_ri++] = 0;
                        data[_ri++] = 0;
                        data[_ri++] = 255;

                    }
                }


            };

            // Parallel.For returns only after every index has run.
            Parallel.For(0, rx*ry, im);


        }

        public void GenerateRasterPreview(Int32Rect r, ref byte[] _pixels, ref int rx, ref int ry )
        {
            GenerateRasterPreviewParallel(r,VoxelsRoot
                                , VoxelsRoot.SectionZ
                                , ref _pixels
                                , VoxelsRoot.DPIX
                                , VoxelsRoot.DPIY
                                , ref rx, ref ry
                                , VoxelsRoot.SelectedPattern
                                , VoxelsRoot.IsoValue1
                                , VoxelsRoot.IsoValue2
                                , VoxelsRoot.RasterSizeX
                                , VoxelsRoot.RasterSizeY
                                , VoxelsRoot.RasterSizeZ);
        }

        /// <summary>
        /// Computes w and h first and renders them as one full-size rectangle.
        /// </summary>
        public void GenerateRasterPreview(ref byte[] _pixels, ref int rx, ref int ry)
        { int w = 0, h = 0;
            GetPreviewDimensions(ref w, ref h);
            GenerateRasterPreviewParallel(new Int32Rect(0, 0, w, h), VoxelsRoot
                                                , VoxelsRoot.SectionZ
                                                , ref _pixels
                                                , VoxelsRoot.DPIX
                                                , VoxelsRoot.DPIY
                                                , ref rx, ref ry
                                                , VoxelsRoot.SelectedPattern
                                                , VoxelsRoot.IsoValue1
                                                , VoxelsRoot.IsoValue2
                                                , VoxelsRoot.RasterSizeX
                                                , VoxelsRoot.RasterSizeY
                                                , VoxelsRoot.RasterSizeZ);
        }


        /// <summary>
        /// Export body, run on the worker thread. For a file named "my part.cfg" in directory D, it
        /// writes D\a_my_part\a_0000.bmp and D\b_my_part\b_0000.bmp, and so on for each layer. It
        /// then writes D\my_part.txt naming the layer count and both bitmap patterns.
        /// </summary>
        public void SaveAllRasters(VoxelRasterThreadData _threadData)
        {
            string _fileName = _threadData.FileName;
            VoxelImage _voxelData = _threadData.Voxels;

            string n = System.IO.Path.GetFileNameWithoutExtension(_fileName);
            string _dir = System.IO.Path.GetDirectoryName(_fileName);
            n = n.Replace(' ', '_');

            Directory.CreateDirectory(_dir + "\\a_" + n);
            Directory.CreateDirectory(_dir + "\\b_" + n);

            string pa = System.IO.Path.GetDirectoryName(_fileName) + "\\a_" + n + "\\a";
            string pb = System.IO.Path.GetDirectoryName(_fileName) + "\\b_" + n + "\\b";

            // Layer count and bitmap size are the model extent (RepeatZ * DZ and so on) times dots
            // per unit, truncated.
            int zc = (int)(_voxelData.RepeatZ * _voxelData.DZ * _threadData.DPIZ);
            int rx = (int)(_voxelData.RepeatX * _voxelData.DX * _threadData.DPIX);
            int ry = (int)(_voxelData.RepeatY * _voxelData.DY * _threadData.DPIY);
            // A single helper is reused for every layer; GenerateRasters1bit resizes and clears it
            // each time.
            ML1BPPDualMaterialHelper _bitmap = new ML1BPPDualMaterialHelper(rx, ry);
             

            // Start is given the layer total. When Step returns false, the loop ends early, and
            // the text file and Stop still follow.
            _threadData.Start(zc);
            for (int z = 0; z < zc; z++)
            {
                if (_threadData.Step(z) == false) break;
                GenerateRasters1bit(VoxelsRoot.PrinterLayerToZ(z), ref _bitmap, _threadData);

                string fa = pa + "_" + z.ToString("0000") + ".bmp";
                string fb = pb + "_" + z.ToString("0000") + ".bmp";

                _bitmap.Write(fa, fb);

            }


            // The thickness written to the file is this fixed value, independent of DPIZ.
            double slThick = 0.030;
            StreamWriter sw = new StreamWriter(_dir + "\\" + n + ".txt");

            sw.WriteLine("[Build]");
            sw.WriteLine("Format version = 1;");
            sw.WriteLine("Layer thickness = " + slThick + ";");
            sw.WriteLine("Number of slices = " + zc + ";");
            sw.WriteLine("[Materials]");
            // xxxx stands for the four-digit layer number in the bitmap names.
            sw.WriteLine("Material1 = " + pa + "_xxxx.bmp");
            sw.WriteLine("Material2 = " + pb + "_xxxx.bmp");

            sw.Close();
            _threadData.Stop();


        }



        public void GenerateRasters1bit(double _z, ref ML1BPPDualMaterialHelper _bitmap, VoxelRasterThreadData _threadData)
        {
            GenerateRasters1bit(_threadData.Voxels, _z, ref _bitmap, _threadData.Pattern, _threadData.IsoValue1, _threadData.IsoValue2, _threadData.RasterSizeX, _threadData.RasterSizeY, _threadData.RasterSizeZ, _threadData.DPIX, _threadData.DPIY, _threadData.DPIZ, _threadData.CurveSlicer, _threadData.MeshSlicer);
        }


        /// <summary>
        /// Paints one layer. Material 1 and 2 pixels are set through SetPixel1 and SetPixel2, and
        /// pixels that get neither stay cleared. Pixel (i, j) samples the field at X0 + i * dx, Y0
        /// + j * dy, and reads both slicers at the same (i, j).
        /// </summary>
        public void GenerateRasters1bit(VoxelImage _voxelData, double _z, ref ML1BPPDualMaterialHelper _bitmap, PatternType _stencil, double _isoValue1, double _isoValue2, double _rasterSizeX, double _rasterSizeY, double _rasterSizeZ, double _dpiX, double _dpiY, double _dpiZ, MLCurvesSlicing _cslicer, MLMeshSlicing _mslicer)
        {
            if (_stencil == null) return;

            int rx = (int)(_voxelData.RepeatX * _voxelData.DX * _dpiX);
            int ry = (int)(_voxelData.RepeatY * _voxelData.DY * _dpiY);
            _bitmap.SetResolution(rx, ry);
            _bitmap.Clear();

            MLCurvesSlicing C = null;
            // Slicing runs on clones. The mesh clone has its own raster but shares the triangle
            // index, so the thread data's slicer cells are left untouched.
            if (_cslicer != null) { C = _cslicer.Clone(); C.SliceAt(_z, 1.0 / _dpiZ); }

            MLMeshSlicing M = null;
            if (_mslicer != null) { M = _mslicer.Clone(); M.SliceAt(_z, 1.0 / _dpiZ); }

            // World size of one bitmap pixel. Example: RepeatX * DX = 50 with rx = 1000 gives dx =
            // 0.05.
            double dx = _voxelData.RepeatX * _voxelData.DX / rx; // of a pixel
            double dy = _voxelData.RepeatY * _voxelData.DY / ry;

                CVoxelData _voxel = new CVoxelData(_voxelData.ChannelCount);
                _voxel.z = _z;

                // Defaults used when a slicer is absent: the curve value defers to the voxel
                // field, and the mesh value masks nothing.
                byte curveSlice = MLMeshSlicing.OutResult;
                byte meshSlice = MLMeshSlicing.InResult;

                for (int j = 0; j < ry; j++)
                {
                    _voxel.y = _voxelData.Y0 + j * dy;
                    for (int i = 0; i < rx; i++)
                    {
                        _voxel.x = _voxelData.X0 + i * dx;

                        if (C != null) curveSlice = C.GetPixel(i, j);
                        if (M != null) meshSlice = M.GetPixel(i, j);

                        if (meshSlice == MLMeshSlicing.OutResult) continue;

                        if (curveSlice == MLMeshSlicing.OutResult)
                        {
                            if (_voxelData.GetDataAtPointCyclical(ref _voxel))
                            {
                                if ((_voxel.v[0] < _isoValue1) || (_voxel.v[0] > _isoValue2)) continue;
                                if (_stencil.GetPixelAt(_voxel.x, _voxel.y, _voxel.z, _rasterSizeX, _rasterSizeY, _rasterSizeZ, _voxel.v[1]) == 0) _bitmap.SetPixel1(i, j);
                                else _bitmap.SetPixel2(i, j);
                            }
                        }
                        else
                        {
                            // InResult + 1, that is 2, selects material 2, just as the preview
                            // paints 2 in color 2. Other values leave the pixel empty.
                            if (curveSlice == MLMeshSlicing.InResult) _bitmap.SetPixel1(i, j);
                            else if (curveSlice == MLMeshSlicing.InResult + 1) _bitmap.SetPixel2(i, j);
                        }
                    }

                }

        }


    }



}
