using System.Windows;

namespace WinFormControlExtensions
{
    /// <summary>
    /// Interface for the controls and the data object
    /// used to pass messages to the data object anout value change initiated by controls
    /// </summary>
    public interface ICOListener
    {
        /// <summary>
        /// Called with the name of the property whose value a control changed.
        /// </summary>
        void COValueChanged(string _PropertyName);
    }

}
