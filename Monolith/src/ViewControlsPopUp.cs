/*
 * Borderless, transparent WPF window laid over the GL viewport to show the viewer's overlay canvas
 * with the view controls strip above it. It owns itself to the main form and follows that form's
 * moves and resizes, so it always covers the viewport exactly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;



using MonolithCore;


namespace Monolith 
{
public class ViewControlsPopUp: System.Windows.Window
{
	public Grid MainGrid;
	public MonolithCoreWPFControls.ViewControls Main;
	public UIManager UI;
	
	public ViewControlsPopUp(MonolithCore.UIManager _man)
	{
	 	// Transparency with no window chrome lets the GL drawing show through everywhere except
	 	// the overlay and controls.
	 	this.AllowsTransparency = true;
		this.WindowStyle = WindowStyle.None;
		Background = System.Windows.Media.Brushes.Transparent;
		Topmost = false;
		this.ShowInTaskbar = false;
		this.ResizeMode = ResizeMode.NoResize;
		this.BorderThickness = new Thickness(0);
		this.SizeToContent = SizeToContent.Manual;
		
		this.Height = 50.0;
		

		
		// Lets keyboard input reach this modeless WPF window while the WinForms message loop is
		// running.
		System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
		
		UI = _man;
		
		Main = new MonolithCoreWPFControls.ViewControls();
		// Voxels reads through UI, so UI must be assigned first.
		Main.Voxels = this.Voxels;
		

	
		 MainGrid = new Grid();
		this.Content = MainGrid;
		
		MainGrid.Children.Add(Voxels.Viewer.Viewport.ViewOverlay.OverlayCanvas);
		// The controls strip sits at z 100, above the overlay canvas at z 50.
		Panel.SetZIndex(Voxels.Viewer.Viewport.ViewOverlay.OverlayCanvas,50);
		
		Main.HorizontalAlignment = HorizontalAlignment.Stretch;
		Main.Height = 50.0;
		Main.VerticalAlignment = VerticalAlignment.Top;
		MainGrid.Children.Add(Main);
		Panel.SetZIndex(Main,100);
		
		
		// Shown before positioning, because PresentationSource.FromVisual in Reposition needs the
		// window to have a source.
		this.Show();

		
		System.Windows.Interop.WindowInteropHelper helper = 
		new System.Windows.Interop.WindowInteropHelper(this);
		
		// Owning the window to the form keeps it above the form and minimized with it.
		helper.Owner = Form.Handle;
		
		Form.SizeChanged += new EventHandler(Form_SizeChanged);
		Form.LocationChanged += new EventHandler(Form_LocationChanged);
		
		this.Reposition();
	}
	
	void Form_LocationChanged(object sender, EventArgs e)
	{
		Reposition();
	}
	void Form_SizeChanged(object sender, EventArgs e)
	{
		Reposition();
		Voxels.ScheduleRedraw();
	}
	/// <summary>
	/// TransformFromDevice turns device pixels into WPF units; at 150% scaling an 815 by 574 pixel
	/// viewport becomes about 543 by 383.
	/// </summary>
	public void Reposition()
	{
		var source = PresentationSource.FromVisual(this);

		// translate position and size of the GL viewport into WPF units
		System.Drawing.Point location = GLViewport.PointToScreen(new System.Drawing.Point(0,0));
		System.Windows.Point topleft = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(location.X,location.Y));
		
		System.Windows.Point downright = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(GLViewport.Width,GLViewport.Height));
	
	
	
		this.Left = topleft.X;
		this.Top = topleft.Y;
		
		this.Width = downright.X;
		this.Height = downright.Y;
	}
	
	public MonolithCore.MLRoot Voxels
	{
		get { return UI.VoxelsRoot; }
	}
	
	public MonoForm Form
	{
		get {  return (UI as UIManagerGL).MainForm; }
	}
	
	public OpenTK.GLControl GLViewport
	{
		get { return (UI as UIManagerGL).MainForm.GLViewport; }
	}
	
	}

}
