/*
 * Packs a set of slice sources onto a build bed, lays them out in rows and exports every layer as
 * a pair of 1‑bit bitmaps plus a text file describing the build. Open‑file dialogs feed the Add
 * methods, and each of those passes the new item to InsertInfo. InsertInfo keeps folderList sorted
 * and then calls ReArrange, which recomputes every item's X0/Y0 and the layout bounds. Every
 * change to the list or the bed size goes through ReArrange, so the bounds are current when
 * CollateAndExport uses them with DPIX/DPIY to size the output image.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using CSerializer;


namespace MonolithLib
{
    public class MLSlicePacking : VObjectNotifySerializeBase
    {
        private MLSliceInfo selectedInfo;
        /// <summary>
        /// Ordered by InsertInfo by descending Height, then Width; ReArrange places items in this
        /// order.
        /// </summary>
        private ObservableCollection<MLSliceInfo> folderList = new ObservableCollection<MLSliceInfo>(); 
		/// <summary>
		/// Defaults that the constructor always overwrites; DPIX and DPIY convert bed units to
		/// pixels on export.
		/// </summary>
		protected double mDPIX = 600;
		protected double mDPIY = 300;
		protected double mDPIZ = 845;
        protected double previewLevel;

        /// <summary>
        /// Bed size in the same units as item Width and Height; only bedWidth limits where
        /// ReArrange wraps a row.
        /// </summary>
        protected double bedWidth = 8;
        protected double bedHeight = 8;
        protected double bedDepth = 6;
        /// <summary>
        /// Extent of the current layout, written by ReArrange and used to size the exported
        /// bitmaps.
        /// </summary>
        protected double bounsdWidth;
        protected double bounsdHeight;
        protected double bounsdDepth;
        public MLSlicePacking(double dpiX, double dpiY, double dpiZ)
        {
            mDPIX = dpiX;
            mDPIY = dpiY;
            mDPIZ = dpiZ;
        }

        public ObservableCollection<MLSliceInfo> FolderList
        {
            get { return folderList;}
        }
        
        public void Clear()
        {
            folderList.Clear();
            // Re-laying out an empty list sets all three bounds back to zero.
            ReArrange();
        }


        public MLSliceInfo SelectedInfo
        {
            get { return selectedInfo; }
            set
            {
                // The previous item is unflagged first, so this setter leaves at most one item
                // marked; assigning null just deselects.
                if (selectedInfo != null)
                {
                    selectedInfo.IsSelected = false;
                }
                selectedInfo = value;
                if (selectedInfo != null)
                {
                    selectedInfo.IsSelected = true;
                }
                NotifyPropertyChanged("SelectedInfo");
            }
        }


        /// <summary>
        /// Each chosen .txt file is made a full path and passed to AddFolderFromFile; files it
        /// rejects with null are skipped silently, and a cancelled dialog does nothing.
        /// </summary>
        public void SelectConfigFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".txt"; // Default file extension
            dialog.Filter = "Settings Files(*.txt)|*.txt";
            dialog.Multiselect = true;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                if (dialog.FileNames != null && dialog.FileNames.Length > 0)
                {
                    foreach (string filen in dialog.FileNames)
                    {
                        string filename = Path.GetFullPath(filen);
                        this.AddFolderFromFile(filename);
                    }
                }
            }
        }
        public void SelectSingleImage()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
            dialog.Multiselect = true;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                if (dialog.FileNames != null && dialog.FileNames.Length > 0)
                {
                    foreach (string filen in dialog.FileNames)
                    {
                        string filename = Path.GetFullPath(filen);
                        this.AddImageFromFile(filename);
                    }
                }
            }
        }
        /// <summary>
        /// Only one image can be picked here, and its full path is passed to
        /// AddSliceFolderFromFile.
        /// </summary>
        public void SelectSliceInFolder()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
            dialog.Multiselect = false;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                string filename = Path.GetFullPath(dialog.FileName);
                this.AddSliceFolderFromFile(filename); 
            }
        }
		
		/// <summary>
		/// Returns null and inserts nothing when the new item reports a zero ResolutionX, so
		/// callers must check the result.
		/// </summary>
		public MLSliceFromSingleImage AddImageFromFile(string _filename)
		{
			MLSliceFromSingleImage f = new MLSliceFromSingleImage(this, _filename);
            if (f.ResolutionX == 0 ) return null;
            this.InsertInfo(f);
			return f;
		}
		public MLSliceFolderInfo AddFolderFromFile(string _configfilename)
		{
			MLSliceFolderInfo f = new MLSliceFolderInfo(this, _configfilename);
            // A folder item is also rejected when either its A or its B file list is empty.
            if (f.ResolutionX == 0 || f.FileNamesA.Count==0 || f.FileNamesB.Count==0) return null;
            this.InsertInfo(f);
			return f;
		}
        public MLSliceFromImageFolder AddSliceFolderFromFile(string _oneimage)
        {
            MLSliceFromImageFolder f = new MLSliceFromImageFolder(this, _oneimage);
            if (f.ResolutionX == 0) return null;
            this.InsertInfo(f);
            return f;
        }
        /// <summary>
        /// Unlike the other Add methods, this one inserts the new item with no check.
        /// </summary>
        public MLSliceFromSparseStack AddImageStack()
        {
            MLSliceFromSparseStack f = new MLSliceFromSparseStack(this);
            this.InsertInfo(f);
            return f;
        }
        /// <summary>
        /// Inserts before the first item that newf is at least as tall as (or as tall and at least
        /// as wide as), so equal items go before existing ones. Example: heights [3,2,1] and a new
        /// item of height 2 give -1 against 3, then 0 against the old 2, so it lands at index 1:
        /// [3,2new,2,1].
        /// </summary>
        public void InsertInfo(MLSliceInfo newf)
        {
            if (this.folderList.Count == 0)
            {
                this.folderList.Add(newf);
            }
            else
            {
                int insertpoint = -1;
                for (int i = 0; i < folderList.Count; i++)
                {
                    if (MLSlicePacking.CompareFi(newf, folderList[i]) >= 0)
                    {
                        insertpoint = i;
                        break;
                    }
                }
				if (insertpoint == -1)
				{
					folderList.Add(newf);
				}
				else
				{
                    folderList.Insert(insertpoint, newf);
				}
            }
            ReArrange();
        }
        /// <summary>
        /// Positive when f0 is taller, or equally tall and wider; zero only when both Height and
        /// Width match.
        /// </summary>
        static int CompareFi(MLSliceInfo f0, MLSliceInfo f1)
        {
            int diff = f0.Height.CompareTo(f1.Height);
            if (diff == 0) diff = f0.Width.CompareTo(f1.Width);
            return diff;
        }
        public void RemoveFolder(MLSliceInfo finfo)
        {
            // A null item is ignored; removing an item that isn't in the list still re-lays out.
            if (finfo == null) return;
            folderList.Remove(finfo);
            ReArrange();
        }
        /// <summary>
        /// Row (shelf) layout with a 0.05 margin: items go left to right, and when the next one
        /// would pass bedWidth a new row starts below the tallest item so far. Example with
        /// bedWidth 8 and three items 3 wide: x0 goes 0.05, 3.1, 6.15; the third needs
        /// 6.15+3+0.05=9.2 &gt; 8, so it wraps.
        /// </summary>
        public void ReArrange()
        {
            double spacing = 0.05;

            double x0 = spacing;
            double y0 = spacing;
            double maxright = 0;
            double maxbottom = 0;
            double overheight = 0;
            double maxdepth = 0;
            foreach (MLSliceInfo fi in this.folderList)
            {
                // overheight is zero only at the start of a row, so the first item in a row is
                // always placed there, even when it is wider than the bed.
                if ((overheight!=0) && (x0 + fi.Width + spacing) > bedWidth)
                {
                    y0 += overheight + spacing;
                    x0 = spacing;
                    overheight = 0;
                }
                fi.Y0 = y0;
                fi.X0 = x0;
                // After this step x0 includes the trailing spacing, so maxright counts it, while
                // maxbottom stops at the item's bottom edge.
                x0 += fi.Width + spacing;
                overheight = Math.Max(fi.Height, overheight);

                maxright = Math.Max(x0, maxright);
                maxbottom = Math.Max(y0 + fi.Height, maxbottom);
                maxdepth = Math.Max(fi.Depth, maxdepth);
            }
            this.BounsdWidth = maxright;
            this.BounsdHeight = maxbottom;
            this.BounsdDepth = maxdepth;
        }
        public void CollateAndExport()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "bmp Files(*.bmp)|*.bmp";
            var result = dialog.ShowDialog();
            if (result == true)
            {
                CollateAndExport(dialog.FileName);
            }
        }
        /// <summary>
        /// Writes nothing when the list is empty. Otherwise it creates folders a_&lt;name&gt; and
        /// b_&lt;name&gt; beside the chosen file, with spaces in the name changed to underscores.
        /// It then writes one bitmap pair per layer up to the largest ResolutionZ and finally a
        /// &lt;name&gt;.txt next to them.
        /// </summary>
        public void CollateAndExport(string _fname)
        {
            if (this.folderList.Count == 0) return;
            int zmax = 0;
            foreach (MLSliceInfo fi in this.folderList)
            {
                zmax = Math.Max(zmax, fi.ResolutionZ);
            }
            string filename = _fname;
            string namenoext = Path.GetFileNameWithoutExtension(filename);
            string namepath = Path.GetDirectoryName(filename);
            namenoext = namenoext.Replace(' ', '_');
            System.IO.Directory.CreateDirectory(namepath + "\\a_" + namenoext);
            System.IO.Directory.CreateDirectory(namepath + "\\b_" + namenoext);
            string fileA = Path.GetDirectoryName(filename) + "\\a_" + namenoext + "\\" + "a";
            string fileB = Path.GetDirectoryName(filename) + "\\b_" + namenoext + "\\" + "b";
            // Bounds times resolution, truncated; e.g. a width of 6.15 at 600 DPI gives 3690
            // pixels.
            int maxw = (int)(bounsdWidth * DPIX);
            int maxh = (int)(bounsdHeight * DPIY);
            ML1BPPDualMaterialHelper imgh = new ML1BPPDualMaterialHelper(maxw, maxh);
            for (int z = 0; z < zmax; z++)
            {
                // The same helper is reused for every layer, so it is cleared before each item
                // draws its slice z into it.
                imgh.Clear();
                foreach (MLSliceInfo fi in this.folderList)
                {
                    fi.Apply(imgh, z);
                }
                string fni0, fni1;
                // The layer number is padded to four digits, e.g. z=7 writes a_0007.bmp and
                // b_0007.bmp.
                fni0 = fileA + "_" + z.ToString("0000") + ".bmp";
                fni1 = fileB + "_" + z.ToString("0000") + ".bmp";
                imgh.Write(fni0, fni1);
            }
            // Layer thickness is fixed here regardless of DPIZ; the slice count written is zmax,
            // which can be zero, leaving the folders and text file with no bitmaps.
            double layert = 0.03;
            //write *.txt file
            StreamWriter wa = new StreamWriter(namepath + "\\" + namenoext + ".txt");
            wa.WriteLine("[Build]");
            wa.WriteLine("Format version = 1;");
            wa.WriteLine("Layer thickness = " + layert + ";");
            wa.WriteLine("Number of slices = " + zmax + ";");
            wa.WriteLine("[Materials]");
            wa.WriteLine("Material1 = " + fileA + "_xxxx.bmp");
            wa.WriteLine("Material2 = " + fileB + "_xxxx.bmp");
            wa.Close();
        }
 
        public double DPIX
        {
            get { return mDPIX; }
            set 
            {
                mDPIX = value;
                NotifyPropertyChanged("DPIX");
            }
        }
		
		public double DPIY
        {
            get { return mDPIY; }
            set 
            {
                mDPIY = value;
                NotifyPropertyChanged("DPIY");
            }
        }
        public double DPIZ
        {
            get { return mDPIZ; }
            set {
				mDPIZ = value;
                this.NotifyPropertyChanged("DPIZ");
			}
        }
        public double PreviewLevel
        {
            get {return previewLevel;}
            set {
                previewLevel = value;
                NotifyPropertyChanged("PreviewLevel");
            }
        }

        public double BounsdWidth { 
            get { return bounsdWidth; }
            set {
                bounsdWidth = value;
                NotifyPropertyChanged("BounsdWidth");
            }
        }

        public double BounsdHeight { 
            get { return bounsdHeight; }
            set {
                bounsdHeight = value;
                NotifyPropertyChanged("BounsdHeight");
            }
        }
        public double BounsdDepth { 
            get { return bounsdDepth; }
            set {
                bounsdDepth = value;
                NotifyPropertyChanged("BounsdDepth");
            }
        }

        public double BedWidth{
            get { return bedWidth; }
            set {
                bedWidth = value;
                // ReArrange runs before the notification, so listeners already see the updated
                // bounds.
                this.ReArrange();
                this.NotifyPropertyChanged("BedWidth");
            }
        }
        public double BedHeight{
            get { return bedHeight; }
            set {
                bedHeight = value;
                this.ReArrange();
                this.NotifyPropertyChanged("BedHeight");
            }
        }
        public double BedDepth{
            get { return bedDepth; }
            set {
                bedDepth = value;
                this.ReArrange();
                this.NotifyPropertyChanged("BedDepth");
            }
        }
    }

}
