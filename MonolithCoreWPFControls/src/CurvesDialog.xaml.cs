/*
 * Loads curves from a Rhino .3dm file into the MLRoot held in the DataContext, or clears them.
 * Each import uses the material index and thickness kept on this control. Both actions call
 * PatternAltered after changing Curves.
 */
using System.Windows;
using System.Windows.Controls;
using MonolithCore;
using MonolithLib;
using CGeometrica;


namespace MonolithCoreWPFControls
{
	/// <summary>
	/// Interaction logic for CurvesDialog.xaml
	/// </summary>
	public partial class CurvesDialog : UserControl
	{

		int mImportMaterial = 1;
		double importThickness = 0.1;

		public CurvesDialog()
		{
			this.InitializeComponent();
		}


		private void ImportButton_Click(object sender, RoutedEventArgs e)
		{
			MLRoot vroot = this.DataContext as MLRoot;
			if (vroot == null)
				return;

			Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
			d.Filter = "Rhino Files(*.3dm)|*.3dm";

			if (d.ShowDialog() == true)
			{
				// The setter keeps ImportMaterial between 0 and 2, so the byte cast cannot wrap.
				vroot.Curves.LoadRhino(d.FileName, (byte)ImportMaterial, ImportThickness);
				vroot.PatternAltered();
			}
		}

		private void ClearButton_Click(object sender, RoutedEventArgs e)
		{
			MLRoot vroot = this.DataContext as MLRoot;
			if (vroot == null)
				return;

			vroot.Curves.Clear();
			vroot.PatternAltered();
		}

		public int ImportMaterial
		{
			get { return mImportMaterial; }
			set
			{
				// Values outside 0 to 2 are ignored without error, so the material keeps its last
				// accepted value, which starts at 1.
				if (value < 0 || value > 2)
					return;
				mImportMaterial = value;
			}
		}


		public double ImportThickness
		{
			get { return importThickness; }
			set
			{
				importThickness = value;
			}
		}


	}
}
