using System.Windows.Media.Imaging;

namespace MonolithLib
{
    /// <summary>
    /// Base of what the tool bar offers: layers and filters. The tool bar files each tool that
    /// appears in the UI under its category and shows its icon.
    /// </summary>
    public class VoxelToolBase : VoxelObject
    {
        public virtual string CategoryName
        {
            get { return ""; }
        }

        public virtual BitmapImage Icon
        {
            get { return null; }
        }
    }
}
