using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// This is the interface for a control to accept drops. There are three phases for doing drop processing (at the moment)
    /// 1. StartDrop - this is when drag actions intersect with the control, passing the control back as _target
    /// 2. DragOver - this is repeatedly when the item is over it
    /// 3. Drop - this is when the item drops on the control or plugin
    /// We want to be able to drop on a control or a plugin.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// States that the object has passed over this drop target. 
        /// </summary>
        /// <remarks>
        /// This is how the target shows it can accept the drop, if the drag over passes over it
        /// </remarks>
        bool StartPreviewDrop(DropPackage _p);

        /// <summary>
        /// States that the drag has been removed from this plugin. For whatever reason,
        /// the DragDrop is no longer pending (no drop)
        /// </summary>
        void StopPreviewDrop(DropPackage _p);

        /// <summary>
        /// States that the drag has just dropped on this plugin. The plugin should accept the drop
        /// and do whatever it wants with the data. Returns true if the item should be removed
        /// once the drop is reset.
        /// </summary>
        bool SomethingDropped(DropPackage _p);
    }

}
