/*
 * A borderless WPF window that the user moves by pressing and dragging anywhere on it. Mouse down
 * captures the pointer and records the press point, mouse move shifts the window by the offset
 * from that point, and mouse up releases capture and ends the drag. Its content is a two-row grid
 * whose lower row is fixed at 16 units high.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;

namespace WinFormControlExtensions
	{
	public class CWPFWindow : Window
		{

		private bool dragging = false;
		private Point pos0;

		public System.Windows.Controls.Grid Grid = new System.Windows.Controls.Grid();


		public CWPFWindow()
			{
			this.AllowsTransparency = true; //Allow borderless windows to be completely transparent
			WindowStyle = WindowStyle.None; // don't show border
			Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 200, 200, 200));
			Background.Freeze();
			this.Topmost = false;
			this.ShowInTaskbar = false;

			this.DragMove();

			this.Width = 700;
			this.Height = 600;
			this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			this.BorderThickness = new Thickness(0);
			this.SizeToContent = System.Windows.SizeToContent.Manual;

			Content = Grid;
			Grid.RowDefinitions.Add(new RowDefinition());
			Grid.RowDefinitions.Add(new RowDefinition());
			Grid.RowDefinitions[1].Height = new GridLength(16);

			// Lets keyboard input reach this WPF window when it is opened modelessly from a
			// Windows Forms application.
			ElementHost.EnableModelessKeyboardInterop(this);
			}

		protected override void OnMouseDown(MouseButtonEventArgs e)
			{
			this.CaptureMouse();
			this.dragging = true;
			pos0 = e.GetPosition(this);
			}

		protected override void OnMouseMove(MouseEventArgs e)
			{
			Point pos;
			if (dragging)
				{
				pos = e.GetPosition(this);
				// The position is measured relative to the window, which is itself moving, so each
				// move keeps the grab point under the pointer; e.g. pressing at (50,10) and moving
				// to (60,12) shifts the window 10 right and 2 down.
				this.Left += pos.X - pos0.X;
				this.Top += pos.Y - pos0.Y;
				}
			}

		protected override void OnMouseUp(MouseButtonEventArgs e)
			{
			this.ReleaseMouseCapture();
			dragging = false;
			}
		}
	}
