using System;
using System.Windows;

namespace WPFControlExtensions
{
    /// <summary>
    /// This is the interface for an item than can be dragged from.
    /// </summary>
    public interface IDropSource
    {
        /// <summary>
        /// The data that should be transferred when this plugin is dropped on something.
        /// </summary>
        Object DropContent { get; }
    }
}
