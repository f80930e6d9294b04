/*
 * Hosts a DirectX-rendered voxel view in a custom-chromed WPF window. Window_Loaded does the setup
 * in order: it sizes the window, builds the rendering context over DXView, creates the MLRoot
 * model with its UI and layer managers, overlays the viewport canvas, loads two five-slot shader
 * sets, starts a 20 ms render timer and closes the loader window. Each tick calls Render, which
 * does nothing until FormHasLoaded is set and BeginRendering succeeds. Activation, focus and
 * window-state events toggle Voxels.Frozen. The title-bar mouse handlers share mouseOffset and
 * draggingWindow to move the window by hand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using MonolithCore;
using MonolithDX.Properties;
using MonolithLib;
using MonolithCoreWPFControls;
using RenderingGeneric;
using RenderingEngineDX;

namespace MonolithDX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ticks on the UI dispatcher thread, so Render runs on the same thread as the WPF elements
        /// it invalidates; OnClosing stops it.
        /// </summary>
        DispatcherTimer RenderTimer = new DispatcherTimer();
        /// <summary>
        /// Voxels and DXContext are null until Window_Loaded assigns them, so Render checks this
        /// flag to ignore any call made before setup finishes.
        /// </summary>
        public bool FormHasLoaded = false;
        public MLRoot Voxels;
        public MLViewer Viewer;
        public DXRenderingContext DXContext;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stops the timer first so no tick reaches Render while the application shuts down.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            RenderTimer.Stop();
            Application.Current.Shutdown();
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(this);

            // Define the scaling factors
            Point screenSize = new Point(SystemParameters.FullPrimaryScreenWidth, SystemParameters.FullPrimaryScreenHeight);
            // The window takes 70% of the primary screen's width and 50% of its height; a
            // 1920-wide screen gives a 1344-wide window.
            this.Width = screenSize.X * .7;
            this.Height = screenSize.Y * .5;

            // The context wraps DXView and must exist before MLRoot, which receives it in its
            // constructor.
            DXContext = new DXRenderingContext(DXView);

            Voxels = new MLRoot(VoxelImageLayout.SHAPE_MATERIALRATIO, DXContext);
            // UIManager takes the already-built MLRoot, and the layer manager needs
            // Voxels.LayerMan, so these assignments must follow the MLRoot construction.
            Voxels.UIMan = new UIManager(Voxels);
            Voxels.UIMan.LayerUiManager = new MLLayerUIManager(Voxels.LayerMan, LayerPanel.GraphPanel);

            
            Voxels.SetDimensions(41, 2.1, 2.1, 2.1);
            ViewControls.Voxels = Voxels;
            // The viewport overlay canvas is placed in mainGrid, in DXView's column and at z-index
            // 50, so it draws over the render view rather than beside it.
            mainGrid.Children.Add(Voxels.Viewer.Viewport.ViewOverlay.OverlayCanvas);
            Panel.SetZIndex(Voxels.Viewer.Viewport.ViewOverlay.OverlayCanvas, 50);
            Grid.SetColumn(Voxels.Viewer.Viewport.ViewOverlay.OverlayCanvas, Grid.GetColumn(DXView));
            LayerPanel.DataContext = Voxels.UIMan.LayerUiManager;
            this.DataContext = Voxels;
            this.Title = "Monolith";

       

            #region Initialize Render Resources



            // Every shader follows the same two steps: CreateShader registers it under a name,
            // then Initialize loads its source from an embedded resource.
            RenderingContext renderContext = Voxels.Viewer.RenderingContext;

            Voxels.IsoSurface.Shader = renderContext.CreateShader("isosurface");
            Voxels.IsoSurface.Shader.Initialize(Properties.Resources.iso);

            // Both arrays have exactly five slots. Slot i of VoxelShadersSection is loaded from
            // the NoLight counterpart of the resource in slot i of VoxelShaders, so adding a
            // variant means growing both arrays and filling the same index in each.
            Voxels.FieldTexture.VoxelShaders = new ShaderProgram[5];
            Voxels.FieldTexture.VoxelShadersSection = new ShaderProgram[5];


            Voxels.FieldTexture.VoxelShaders[0] = renderContext.CreateShader("texture3d");
            Voxels.FieldTexture.VoxelShaders[0].Initialize(Properties.Resources.cloud);

            Voxels.FieldTexture.VoxelShaders[1] = renderContext.CreateShader("texture3dD");
            Voxels.FieldTexture.VoxelShaders[1].Initialize(Properties.Resources.cloudD);

            Voxels.FieldTexture.VoxelShaders[2] = renderContext.CreateShader("texture3dM");
            Voxels.FieldTexture.VoxelShaders[2].Initialize(Properties.Resources.cloudM);

            Voxels.FieldTexture.VoxelShaders[3] = renderContext.CreateShader("raster");
            Voxels.FieldTexture.VoxelShaders[3].Initialize(Properties.Resources.cloudR);

            Voxels.FieldTexture.VoxelShaders[4] = renderContext.CreateShader("mask");
            Voxels.FieldTexture.VoxelShaders[4].Initialize(Properties.Resources.cloudMask);



            Voxels.FieldTexture.VoxelShadersSection[0] = renderContext.CreateShader("texture3dNoLight");
            Voxels.FieldTexture.VoxelShadersSection[0].Initialize(Properties.Resources.cloudNoLight);

            Voxels.FieldTexture.VoxelShadersSection[1] = renderContext.CreateShader("texture3dNoLightD");
            Voxels.FieldTexture.VoxelShadersSection[1].Initialize(Properties.Resources.cloudDNoLight);

            Voxels.FieldTexture.VoxelShadersSection[2] = renderContext.CreateShader("texture3dNoLightM");
            Voxels.FieldTexture.VoxelShadersSection[2].Initialize(Properties.Resources.cloudMNoLight);

            Voxels.FieldTexture.VoxelShadersSection[3] = renderContext.CreateShader("texture3dNoLightRaster");
            Voxels.FieldTexture.VoxelShadersSection[3].Initialize(Properties.Resources.cloudRNoLight);

            Voxels.FieldTexture.VoxelShadersSection[4] = renderContext.CreateShader("texture3dNoLightMask");
            Voxels.FieldTexture.VoxelShadersSection[4].Initialize(Properties.Resources.cloudMaskNoLight);



            // Runs only after the isosurface shader and both shader arrays are fully filled.
            Voxels.PostInitialization();

            #endregion


            // A 20 ms interval asks for up to 50 frames per second; the dispatcher can deliver
            // fewer when the UI thread is busy.
            RenderTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            RenderTimer.Interval = TimeSpan.FromMilliseconds(20);
            RenderTimer.Start();
            // Rendering is frozen while the application is inactive and unfrozen when it becomes
            // active again or the window gets focus.
            Application.Current.Deactivated += Current_Deactivated;
            Application.Current.Activated += Current_Activated;
            this.GotFocus += MainWindow_GotFocus;

            FormHasLoaded = true;

            MLLoaderWindow.DestoryLoader();
        }

        private void MainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            Voxels.Frozen = false;
        }

        void Current_Activated(object sender, EventArgs e)
        {
            Voxels.Frozen = false;
        }

        void Current_Deactivated(object sender, EventArgs e)
        {
            Voxels.Frozen = true;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Render();
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        public void Render()
        {
            if (!FormHasLoaded)
                return;

            // A false return skips the frame, so EndRendering is only reached after BeginRendering
            // has succeeded.
            if (!DXContext.BeginRendering())
                return;

            // The viewer draws the scene, the presenter shows it, DXView is invalidated so WPF
            // recomposes the new frame, and EndRendering closes the frame.
            Voxels.Viewer.Render();
            DXContext.Device.Presenter.Present();
            DXView.InvalidateRendering();
            DXContext.EndRendering();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonMax_Click(object sender, RoutedEventArgs e)
        {
            // The button text tracks the state: "<" while maximized and "^" otherwise.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                ButtonMax.Content = "^";
            }
            else
            {
                WindowState = WindowState.Maximized;
                ButtonMax.Content = "<";
            }
        }

        private void ButtonMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void TitleBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing the mouse keeps MouseMove events coming to the title border even after
                // the cursor leaves it during a fast drag.
                TitleBorder.CaptureMouse();
                draggingWindow = true;
                e.Handled = true;

                // Maintain the point that indicates where the window was clicked
                Point windowPosition = new Point(this.Left, this.Top);
                Point mousePosition = e.GetPosition(this);
                Point mousePositionScreen = this.PointToScreen(mousePosition);
                PresentationSource source = PresentationSource.FromVisual(this);
                // PointToScreen returns device pixels, while Left and Top use device-independent
                // units. TransformFromDevice converts between them, so at 150% scaling, 300 pixels
                // becomes 200 units.
                Point mouseLocation = source.CompositionTarget.TransformFromDevice.Transform(mousePositionScreen);
                // The offset is the cursor's distance from the window's top-left corner; with Left
                // 100 and the cursor at 250, the X offset is 150.
                mouseOffset = new Point(mouseLocation.X - windowPosition.X, mouseLocation.Y - windowPosition.Y);
            }
        }

        // Handle mouse movement for window dragging
        private void TitleBorder_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless a drag started here and the capture still holds.
            if (draggingWindow && TitleBorder.IsMouseCaptured)
            {
                Point mousePosition = e.GetPosition(this);
                Point mousePositionScreen = this.PointToScreen(mousePosition);
                PresentationSource source = PresentationSource.FromVisual(this);
                Point mouseLocation = source.CompositionTarget.TransformFromDevice.Transform(mousePositionScreen);

                // Subtracting the saved offset keeps the cursor at the same spot on the window;
                // with the cursor at 400 and an offset of 150, Left becomes 250.
                this.Left = mouseLocation.X - mouseOffset.X;
                this.Top = mouseLocation.Y - mouseOffset.Y;
                e.Handled = true;
            }
        }

        // Handle mouse release to end window dragging
        private void TitleBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse ends the drag for any button, not only the left one.
            draggingWindow = false;
            TitleBorder.ReleaseMouseCapture();
        }

        /// <summary>
        /// Shared by the three title-bar handlers: MouseDown sets both fields, MouseMove reads them
        /// and MouseUp clears the flag.
        /// </summary>
        Point mouseOffset = new Point(0.0, 0.0);
        bool draggingWindow = false;
        private void TopWindow_StateChanged(object sender, EventArgs e)
        {
            // When maximized, the border columns and rows shrink to the system resize-border
            // thickness, and the top row gets 20 more units for the title bar. Rendering is also
            // unfrozen.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                TitleBorder.Background = Brushes.White;
                Voxels.Frozen = false;
                WindowBordersGrid.ColumnDefinitions[0].Width = new GridLength(SystemParameters.WindowResizeBorderThickness.Left);
                WindowBordersGrid.ColumnDefinitions[2].Width = new GridLength(SystemParameters.WindowResizeBorderThickness.Right);
                WindowBordersGrid.RowDefinitions[0].Height = new GridLength(SystemParameters.WindowResizeBorderThickness.Top + 20);
                WindowBordersGrid.RowDefinitions[2].Height = new GridLength(SystemParameters.WindowResizeBorderThickness.Bottom);
               
            }
            else if (WindowState == System.Windows.WindowState.Minimized)
            {
                // A minimized window freezes rendering until activation, focus or another state
                // change clears it.
                Voxels.Frozen = true;
            }
            else
            {
                // In the normal state the title bar gets a black brush with alpha 1 of 255, which
                // is nearly invisible. Each border cell is set back to a fixed 20 units.
                TitleBorder.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
                // Freezing makes the new brush unmodifiable; each time the window returns to the
                // normal state, a fresh brush is created.
                TitleBorder.Background.Freeze();
                WindowBordersGrid.ColumnDefinitions[0].Width = new GridLength(20);
                WindowBordersGrid.ColumnDefinitions[2].Width = new GridLength(20);
                WindowBordersGrid.RowDefinitions[0].Height = new GridLength(20);
                WindowBordersGrid.RowDefinitions[2].Height = new GridLength(20);
               
            }
        }
    }
}
