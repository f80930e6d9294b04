/*
 * Main panel that drives the MLRoot taken from the DataContext. Menu handlers open a file dialog
 * and pass the chosen path to MLRoot or new layer methods. These load, save, import and export
 * .lith, .vol, image slice, STL, VRML and Rhino files. The file and update handlers return without
 * action when the DataContext is not an MLRoot. A resize window is created with the panel and
 * follows its DataContext. SliceCount is exposed through INotifyPropertyChanged and sets the slice
 * count for the slice exports.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using MonolithCore;
using MonolithLib;
using CGeometrica;
using WPFControlExtensions;
using System.IO;
using System.Windows.Threading;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// Interaction logic for the main data panel
	/// </summary>
	public partial class MainControlPanel : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Created once in the constructor and reused for every Resize click.
		/// </summary>
		public CResizeVoxelsWindow ResizeDialog;

		public MainControlPanel()
		{
			this.InitializeComponent();

			ResizeDialog = new CResizeVoxelsWindow();
			ResizeButton.Click += new RoutedEventHandler(ResizeButton_Click);

			List<FIELDRENDERING> list = new List<FIELDRENDERING>();
			// Lists the integer values 0 to 4 cast to FIELDRENDERING; enum members with other
			// values do not appear in the combo.
			for (int i = 0; i < 5; i++)
				list.Add((FIELDRENDERING)i);

			RenderingModeCombo.ItemsSource = list;

			this.DataContextChanged += new DependencyPropertyChangedEventHandler(MainControlPanel_DataContextChanged);

		}

		void MainControlPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Keeps the resize window working on the same root as the panel each time the
			// DataContext changes.
			ResizeDialog.DataContext = e.NewValue;
		}


		/// <summary>
		/// Depth-first search for the first item whose Header equals header. With _recursive set,
		/// it searches each item's submenu before moving on to the next sibling. Every entry must
		/// be a MenuItem and every Header a string or null, since both casts throw
		/// InvalidCastException otherwise. Returns null when nothing matches.
		/// </summary>
		public MenuItem GetMenuItem(ItemCollection mc, string header, bool _recursive)
		{
			foreach (MenuItem mi in mc)
			{
				if ((string)mi.Header == header)
					return mi;
				else if (_recursive)
				{
					MenuItem found = GetMenuItem(mi.Items, header, _recursive);
					if (found != null)
						return found;
				}
			}
			return null;
		}


		public MLRoot VoxelsRoot
		{
			get
			{
				return this.DataContext as MLRoot;
			}
		}

		void ResizeButton_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing while the window is showing, so repeated clicks do not open it again.
			if(ResizeDialog.IsVisible)
				return;
			ResizeDialog.CShow();
		}

		#region file menu events
		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;
			VoxelsRoot.UpdateCheck();
		}

		private void AutomaticUpdateCheck_Checked(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;
			// Automatic checking hides the manual update button. With no root the visibility is
			// left as it is.
			updateButton.Visibility = Visibility.Collapsed;
		}

		private void AutomaticUpdateCheck_Unchecked(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;
			updateButton.Visibility = Visibility.Visible;
		}

		private void MI_Load_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
			d.DefaultExt = ".lith";
			d.Filter = "Monolith Files(*.lith)|*.lith";

			if (d.ShowDialog() == true)
			{
				string directory = System.IO.Path.GetDirectoryName(d.FileName);
				// Makes the file's folder the process working directory before loading, so
				// relative paths opened during the load resolve against it. The change stays in
				// effect afterwards.
				Directory.SetCurrentDirectory(directory);
				VoxelsRoot.LoadFile(d.FileName);
			}
		}

		private void MI_Save_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".lith";
			d.Filter = "Monolith Files(*.lith)|*.lith";

			if (d.ShowDialog() == true)
			{
				VoxelsRoot.SaveFile(d.FileName);
			}
		}

		private void MI_SaveWithResources_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".lith";
			d.Filter = "Monolith Files(*.lith)|*.lith";

			if (d.ShowDialog() == true)
			{
				string directory = System.IO.Path.GetDirectoryName(d.FileName);
				string fileName = System.IO.Path.GetFileNameWithoutExtension(d.FileName);
				// For model.lith in folder F this gives F\model_resources. CreateDirectory does
				// nothing if the folder already exists. Resources are gathered before the .lith
				// file is written.
				string resources = directory + "\\" + fileName + "_resources";
				Directory.CreateDirectory(resources);

				VoxelsRoot.GatherResources(directory, resources);

				VoxelsRoot.SaveFile(d.FileName);
			}
		}


		private void MI_ExportVol_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".vol";
			d.Filter = "vol Files(*.vol)|*.vol";

			if (d.ShowDialog() == true)
			{
				VoxelsRoot.SaveVolFile(d.FileName);
			}
		}

		private void MI_ImportVol_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
			d.DefaultExt = ".vol";
			d.Filter = "vol Files(*.vol)|*.vol";

			if (d.ShowDialog() == true)
			{
				VoxelLayerBaked vl = new VoxelLayerBaked();
				// The new baked layer joins the root first and is then filled from the .vol file.
				VoxelsRoot.AddLayer(vl);
				vl.Import(d.FileName);
			}
		}

		private void MI_RefVol_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
			d.DefaultExt = ".vol";
			d.Filter = "vol Files(*.vol)|*.vol";

			if (d.ShowDialog() == true)
			{
				VoxelLayerFromFile vl = new VoxelLayerFromFile();
				VoxelsRoot.AddLayer(vl);
				// Unlike the .vol import, this layer only receives the chosen path through
				// FileName.
				vl.FileName = d.FileName;
			}
		}


		private void MI_ImportSlices_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog();
			// Any file type may be picked; its path goes to ImportSlices on a new baked layer.
			d.DefaultExt = ".*";
			d.Filter = "image Files(*.*)|*.*";

			if (d.ShowDialog() == true)
			{
				VoxelLayerBaked vl = new VoxelLayerBaked();
				VoxelsRoot.AddLayer(vl);
				vl.ImportSlices(d.FileName);
			}
		}

		private void MI_STLExport_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".stl";
			d.Filter = "STL Files(*.stl)|*.stl";

			if (d.ShowDialog() == true)
			{
				VoxelsRoot.WriteSTLFile(d.FileName);
			}
		}

		private void MI_VRMLExport_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".wrl";
			d.Filter = "VRML Files(*.wrl)|*.wrl";

			if (d.ShowDialog() == true)
			{
				VoxelsRoot.WriteVRMLFile(d.FileName);
			}
		}

		private void MI_3DMExport_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".3dm";
			d.Filter = "Rhino Files(*.3dm)|*.3dm";

			if (d.ShowDialog() == true)
			{
				VoxelsRoot.WriteRhinoFile(d.FileName);
			}
		}
		#endregion

		int sliceCount = 10;
		public int SliceCount
		{
			get { return sliceCount; }
			set
			{
				// Values outside 1 to 200 are ignored and raise no PropertyChanged.
				if (value < 1 || value > 200)
					return;
				sliceCount = value;
				NotifyPropertyChanged("SliceCount");
			}
		}
		private void MI_3DMSlicesExport_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".3dm";
			d.Filter = "Rhino Files(*.3dm)|*.3dm";

			if (d.ShowDialog() == true)
			{
				// Passes SliceCount plus one, so the default of 10 sends 11.
				VoxelsRoot.WriteRhinoSlicesFile(d.FileName, sliceCount+1);
			}
		}


		private void MI_STLSlicesExport_Click(object sender, RoutedEventArgs e)
		{
			if (VoxelsRoot == null)
				return;

			Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog();
			d.DefaultExt = ".stl";
			d.Filter = "STL Files(*.stl)|*.stl";

			if (d.ShowDialog() == true)
			{
				// Same count rule as the Rhino slice export: SliceCount plus one.
				VoxelsRoot.WriteSTLSlicesFile(d.FileName, sliceCount+1);
			}
		}





		#region INotifyPropertyChanged Members

		protected void NotifyPropertyChanged(string propertyName)
		{
			// Raises PropertyChanged only when a handler is attached.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion


		/// <summary>
		/// Marks the mouse button event handled so it stops routing to ancestor elements.
		/// </summary>
		private void DummyHandledMouseEventSink(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}
	}
}
