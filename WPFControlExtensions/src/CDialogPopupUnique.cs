/*
 * Tracks the most recently shown popup in a static slot. Showing a new one first dismisses the
 * previously recorded popup. Hiding clears the slot only if this instance holds it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace WPFControlExtensions
{
    public class CDialogPopupUnique : CDialog
    {
        #region Atributes
        /// <summary>
        /// Shared by every instance of this class and its subclasses.
        /// </summary>
        public static CDialogPopupUnique OpenPopUp;
     
        #endregion

        #region  Constructor
        public CDialogPopupUnique()
            : base()
        {
            this.Topmost = true;
        }
        #endregion

        #region Functions
        
        public override void CShow(double _x = -1.0d, double _y = -1.0d)
        {
            if (OpenPopUp != null)
            {
                OpenPopUp.Dismiss();
            }
            base.CShow(_x, _y);
            OpenPopUp = this;
        }

        public override void CHide()
        {
            // Keeps an older popup's hide from clearing the slot now held by a newer one.
            if (OpenPopUp == this)
            {
                OpenPopUp = null;
            }
            base.CHide();
        }

        public override void Dismiss()
        {
            base.Dismiss();
        }
        
        #endregion
    }
}
