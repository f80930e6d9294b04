/*
 * Provides a borderless, right-aligned text box that commits its text when Enter, Return, Tab or
 * Escape is pressed or when it loses focus. Every commit goes through OnTextEntered. It assigns
 * Value, whose setter optionally coerces the text to a number within Min..Max, stores it and hands
 * it to Extentions._SETPROP. The TextEntered handlers then receive the text and whether Escape was
 * used. Line breaks and tabs are stripped on every text change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormControlExtensions
{
    public class TextEnteredEventArgs : EventArgs
    {
        readonly bool cancel = false;
        readonly String text = "";
        public TextEnteredEventArgs(String _t, bool _cancel)
        {
            text = _t;
            cancel = _cancel;
        }

        public String Text
        {
            get
            {
                return text;
            }
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
        }
    }

    public class CTextBox : TextBox, ICOListener
    {
        private System.ComponentModel.IContainer components = null;

        TextEnteredHandler textEnteredHandler = null;
        [Category("Action"),
        Description("Fires when text is entered")]
        public event TextEnteredHandler TextEntered
        {
            // This is a lock-free add. If another thread replaced the delegate between the read
            // and CompareExchange, the returned value differs from prev, and the combine is
            // retried on the newer list.
            add
            {
                TextEnteredHandler ev = textEnteredHandler;
                TextEnteredHandler prev;
                do
                {
                    prev = ev;
                    TextEnteredHandler nev = (TextEnteredHandler)Delegate.Combine(prev, value);
                    ev = System.Threading.Interlocked.CompareExchange(ref textEnteredHandler, nev, prev);
                } while (ev != prev);
            }

            // Removal uses the same retry loop. Removing a handler that was never added leaves the
            // list unchanged.
            remove
            {
                TextEnteredHandler ev = textEnteredHandler;
                TextEnteredHandler prev;
                do
                {
                    prev = ev;
                    TextEnteredHandler nev = (TextEnteredHandler)Delegate.Remove(prev, value);
                    ev = System.Threading.Interlocked.CompareExchange(ref textEnteredHandler, nev, prev);
                } while (ev != prev);
            }
        }

        public CTextBox()
        {
            InitializeComponent();
            BackColor = UISettings.ActiveBackColor;
            ForeColor = UISettings.InputTextColor;
            TextAlign = HorizontalAlignment.Right;
            
        }

        /// <summary>
        /// These are the validation settings. While mIsNumber is false, ValidateText leaves the
        /// text untouched; the default range is 0..100.
        /// </summary>
        bool mIsInteger = false;
        bool mIsNumber = false;
        double mMin = 0.0;
        double mMax = 100.0;

        /// <summary>
        /// Holds the last committed text. ValidateText falls back to it when the current text does
        /// not parse as a number.
        /// </summary>
        String mValueS = "";
        public String Value
        {
            get
            {
                return mValueS;
            }
            set
            {
                // Text is written first so ValidateText can coerce it; the coerced Text, not the
                // incoming value, is what gets stored.
                Text = value;
                ValidateText();
                mValueS = Text;
                Extentions._SETPROP(this, "Value", mValueS);
            }
        }

        public void WireTo(object _object, string _property)
        {
            Extentions._WIREPROP(this, "Value", _object, _property);
        }

        /// <summary>
        /// Ignores the property name and recommits the current text, which reruns validation and
        /// raises TextEntered with Cancel false.
        /// </summary>
        public void COValueChanged(string _PropertyName)
        {
            OnTextEntered(new TextEnteredEventArgs(Text, false));
        }

        /// <summary>
        /// With Min 0, Max 100 and both flags on, "42.6" rounds to 43, "150" clamps to 100, and
        /// "abc" reverts to the last committed value. Math.Round rounds halves to even, so "2.5"
        /// becomes 2.
        /// </summary>
        public void ValidateText()
        {
            if (!mIsNumber)
            {
                return;
            }
            double v;
            if (double.TryParse(Text, out v))
            {
                if (IsInteger == true)
                {
                    v = Math.Round(v);
                }
                if (v < mMin)
                {
                    v = mMin;
                }
                else if (v > mMax)
                {
                    v = mMax;
                }
                Text = v.ToString();
            }
            else
            {
                Text = mValueS;
            }
            
            
        }
        /// <summary>
        /// Changing any of the four settings revalidates the current text at once. Assigning an
        /// equal value does nothing.
        /// </summary>
        public bool IsInteger
        {
            get
            {
                return mIsInteger;
            }
            set
            {
                if (mIsInteger != value)
                {
                    mIsInteger = value;
                    ValidateText();
                }
            }
        }
        public bool IsNumber
        {
            get
            {
                return mIsNumber;
            }
            set
            {
                if (mIsNumber != value)
                {
                    mIsNumber = value;
                    ValidateText();
                }
            }
        }
        public double Min
        {
            get
            {
                return mMin;
            }
            set
            {   
                if (mMin != value)
                {
                    mMin = value;
                    ValidateText();
                }
            }
        }
        public double Max
        {
            get
            {
                return mMax;
            }
            set
            {
                if (mMax != value)
                {
                    mMax = value;
                    ValidateText();
                }
            }
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Value is assigned before the handlers run, so they can read the validated text from
        /// Value, while e.Text still holds the text from before validation.
        /// </summary>
        protected virtual void OnTextEntered(TextEnteredEventArgs e)
        {
            Value = Text;
            if (textEnteredHandler != null)
            {
                textEnteredHandler(this, e);
            }
        }

        public void RemoveNewLineChars()
        {
            // Only line breaks and tabs are removed; other characters, including capitals, are kept.
            String tOLower = Text;
            String tResult = "";
            for (int i = 0; i < tOLower.Length; i++)
			{
                if (tOLower[i]!='\n' && tOLower[i] != '\r' && tOLower[i] != '\t')
                {
                    tResult += tOLower[i];
                }
			}
            Text = tResult;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Runs on every change, including pasted or programmatic text, so multi-line input
            // collapses to a single line.
            RemoveNewLineChars();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape commits through the same path as Enter, so Value is still updated; only the
            // Cancel flag passed to handlers differs.
            if (e.KeyCode == Keys.Escape)
            {
                OnTextEntered(new TextEnteredEventArgs(Text, true));
            }
            else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab)
            {
                OnTextEntered(new TextEnteredEventArgs(Text, false));
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // The commit runs before the base call, so TextEntered handlers fire before LostFocus
            // subscribers are notified.
            OnTextEntered(new TextEnteredEventArgs(Text, false));
            base.OnLostFocus(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // Textbox
            this.BackColor = System.Drawing.Color.Gray;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Name = "Textbox";
            this.ResumeLayout(false);
        }
        #endregion

    }
}
