/*
 * Creates a WPF Application on demand so WPF windows hosted in this WinForms program can find
 * shared styles, merging two XAML dictionaries from the controls assembly into its resources. Once
 * an Application exists, further calls do nothing.
 */
using System;
using System.Windows;

using MonolithCore;

namespace Monolith
{
  public class WPFResourceHelper
    {
	  static public ResourceDictionary ResourceD;
	  static public ResourceDictionary ResourceDataTemplates;
	  static public void EnsureApplicationResources()
	  {
		  if (Application.Current == null)
		  {
			  // create the Application object
			  new Application();
			  // merge in your application resources
			  try
			  {
				  Uri path2 = new Uri("/MonolithCoreWPFControls;Component/ReTemplates.xaml", UriKind.RelativeOrAbsolute);
				  ResourceD = Application.LoadComponent(path2) as ResourceDictionary;
				  Application.Current.Resources.MergedDictionaries.Add(ResourceD);

				  path2 = new Uri("/MonolithCoreWPFControls;Component/DataTemplates.xaml", UriKind.RelativeOrAbsolute);
				  ResourceDataTemplates = Application.LoadComponent(path2) as ResourceDictionary;
				  Application.Current.Resources.MergedDictionaries.Add(ResourceDataTemplates);

			  } catch (Exception e)
			  {
				  // A load failure is only written to the console; the Application stays created,
				  // so later calls will not retry loading.
				  Console.WriteLine(e.Message);
			  }
		  }
	  }
	  static public string AppName = "Monolith";
	 }
}
