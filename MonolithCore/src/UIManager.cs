/*
 * Holds the voxel root and the layer UI manager as bindable properties, and declares the shared
 * enums and function delegate types. Each setter raises PropertyChanged on every assignment, even
 * when the value is unchanged. The constructor sets nothing, so both properties start null until
 * assigned.
 */
using System;
using CGeometrica;
using System.ComponentModel;
using System.Windows;
using RenderingGeneric;
using Microsoft.Win32;


namespace MonolithCore
{
	public class UIManager : INotifyPropertyChanged 
	{
		private MLLayerUIManager	layerUiManager;
		private MLRoot				voxelsRoot;
		
		public UIManager(MLRoot _VoxelsRoot)
		{
		}

		public MLLayerUIManager LayerUiManager 
		{ 
			get
			{
				return layerUiManager;
			}
			set
			{
				layerUiManager = value;
				NotifyPropertyChanged("LayerUiManager");
			}
		}
		public MLRoot VoxelsRoot 
		{ 
			get
			{
				return voxelsRoot;
			}
			set
			{
				voxelsRoot = value;
				NotifyPropertyChanged("VoxelsRoot");
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String propertyName) 
		{
		    if (null != PropertyChanged) 
		    {
		        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    }
		}
	}

	/// <summary>
	/// CONST and LIST are negative, keeping them apart from the numbered values 0 to 4.
	/// </summary>
	public enum EVARGUMENTTYPE
	{
		CONST = -2,
		LIST = -1,
		F0 = 0,
		F1 =1,
		F2 =2,
		F3 =3,
		F4 =4
	}

	public enum INTERACTIONPLANE
	{
		NONE,
		XY,
		VERTICALVIEW,
		VIEW,
		YZ,
		ZX,
	}

	/// <summary>
	/// These take zero to three doubles, or an EVXList for the list form, and all return a double.
	/// </summary>
	public delegate double Function0Delegate ();
	public delegate double Function1Delegate (double a);
	public delegate double Function2Delegate (double a, double b);
	public delegate double Function3Delegate (double a, double b, double c);
	public delegate double FunctionListDelegate (EVXList f);
	
	public delegate bool DragInfoValidationDelegate(CDragInfo info);
}
