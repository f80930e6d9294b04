using System.Windows;
using System.Windows.Controls;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// Interaction logic for DataTemplates.xaml
	/// </summary>
	public partial class DataTemplatesDictionary 
	{
		/// <summary>
		/// InitializeComponent loads the templates declared in the matching XAML.
		/// </summary>
		public DataTemplatesDictionary()
		{
			InitializeComponent();
		}
	}
}
