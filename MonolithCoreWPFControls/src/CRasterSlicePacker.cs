/*
 * Hosts a WPFSlicePacker control in a 500 by 800 resizable dialog, bound to a slice packer created
 * with fixed constructor values.
 */
using WPFControlExtensions;
using MonolithLib;

//
// CRasterSlicePacker.cs:
// Manages the rasterizer slice packer dialog.
//

namespace MonolithCoreWPFControls
{
    public class CRasterSlicePacker : CDialogResizable
    {
        public WPFSlicePacker Main = new WPFSlicePacker();
        public MLSlicePacking SlicePacker = new MLSlicePacking(600, 300, 845);

        public CRasterSlicePacker() : base()
        {
            Width = 500;
            Height = 800;
            ClientContent = Main;
            // Bindings inside the control resolve against SlicePacker.
            Main.DataContext = SlicePacker;
        }
    }
}
