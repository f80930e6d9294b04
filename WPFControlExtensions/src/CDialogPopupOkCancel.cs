/*
 * Wraps a DialogDefault grid as the body of a single-open popup and turns its OK and Cancel
 * presses into the OnOKSelected and OnCANCELSelected events. The border's close button counts as
 * Cancel. OK hides the popup before raising its event, and Cancel dismisses it first.
 * ClientContent and ClientOverlay forward to the inner grid, so callers fill the area inside the
 * OK/Cancel frame without replacing the frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using HelperFrameworks;

namespace WPFControlExtensions
{
    public class CDialogPopupOkCancel : CDialogPopupUnique
    {
		
        #region Atributes

        public delegate void OKSelectedHandler(CDialog sender);
        public event OKSelectedHandler OnOKSelected;

        public delegate void CANCELSelectedHandler(CDialog sender);
        public event CANCELSelectedHandler OnCANCELSelected;

        /// <summary>
        /// Created at field initialization, so the constructor can place it and hook its buttons.
        /// </summary>
        protected DialogDefault MainGrid = new DialogDefault();
        #endregion

        #region Constructor
        public CDialogPopupOkCancel()
            : base()
        {

            // Must go through base here, because the override below forwards into MainGrid; only
            // the base setter installs the grid itself as the dialog's content.
            base.ClientContent = MainGrid;
            MainGrid.OkPressed +=(sender) => OnOk();
            MainGrid.CancelPressed +=(sender) => OnCancel();

            
            // Closing from the border takes the same path as the Cancel button, so subscribers see
            // it as a cancel.
            BorderGrid.OnCloseButtonPressed += delegate(CWindowsBorders sen) { OnCancel(); };
        }
        #endregion

        #region Functions
        public virtual void OnOk()
        {
            // CHide also releases the shared OpenPopUp slot when this popup holds it.
            this.CHide();
            OKSelected();
        }

        public virtual void OnCancel()
        {
            this.Dismiss();
            CANCELSelected();
		}

		public void OKSelected()
		{
                // With no subscribers, pressing the button only closes the popup.
                if (OnOKSelected != null)
                {
                    OnOKSelected(this);
                }
        }

        public void CANCELSelected()
        {
                if (OnCANCELSelected != null)
                {
                    OnCANCELSelected(this);
                }
            
        }
 
        #endregion

        #region members

        public override System.Windows.UIElement ClientContent
        {
            get
            {
                return MainGrid.ClientContent;
            }
            set
            {
                MainGrid.ClientContent = value;
            }
        }

        public System.Windows.UIElement ClientOverlay
        {
            get
            {
                return MainGrid.Overlay;
            }
            set
            {
                MainGrid.Overlay = value;
            }
        }
        #endregion


    }
}
