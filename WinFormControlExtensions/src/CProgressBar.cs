/*
 * Draws a progress bar with a remaining-time estimate and a small kill button. Callers set
 * Progress as a fraction from 0 to 1. Each set recomputes the estimate from the time since Start
 * and repaints. The kill button only raises StopIt while Running, which paints the background red
 * until Stop clears it. When Animate is on, a 60 ms timer forces pending repaints between updates.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace WinFormControlExtensions
{
    public class CProgressBar : UserControl
    {
        /// <summary>
        /// Running is set by Start and cleared by Stop. StopIt is set only by the kill button and
        /// cleared by Stop.
        /// </summary>
        public bool Running;
        public bool StopIt;
        private System.ComponentModel.IContainer components = null;
        public CProgressBar()
        {

            InitializeComponent();
            DoubleBuffered = true;
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 60;
            timer.Tick += new EventHandler(timer_Tick);
            buttonKill.Click += new EventHandler(buttonKill_Click);
        }

        private void buttonKill_Click(object sender, EventArgs e)
        {
            if (Running)
            {
                StopIt = true;
                this.Invalidate();
            }
        }
       

        /// <summary>
        /// Calls Control.Update, which paints any area already invalidated. It does not recompute
        /// the estimate; only UpdateBar does that.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Update();
        }
        DateTime StartTime;
        double secondselapsed;
    
        double ETAseconds;
        double progress;
        bool animate;
        public bool Animate
        {
            set
            {
                animate = value;
            }
            get
            {
                return animate;
            }
        }
      System.Windows.Forms.Timer timer;
        public double Progress
        {
            set
            {
                
                progress = value;
                UpdateBar();
            }
            get
            {
                return progress;
            }
        }
        public void Start()
        {
            Running = true;
            StartTime = System.DateTime.Now;
            // The timer only runs if Animate was set before Start.
            if (animate)
                timer.Start();
            // Going through the property runs UpdateBar, so the estimate resets to 0 and the bar
            // repaints empty.
            Progress = 0;
        }
        public void UpdateBar()
        {
            DateTime t = DateTime.Now;
            TimeSpan el = t - StartTime ;
            secondselapsed = el.TotalSeconds;
            if (progress == 0)
                ETAseconds = 0;
            else
                ETAseconds = secondselapsed * (1 - progress) / progress;
            Invalidate();
        }
        public void Stop()
        {
            Running = false;
            StopIt = false;
            timer.Stop();
            Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (StopIt)
            {
                e.Graphics.FillRectangle(Brushes.Red, ClientRectangle);
            }
            RectangleF r = ClientRectangle;
            // The bar begins at x=18, to the right of the 16-pixel kill button placed at x=1, and
            // its width is that remaining span scaled by progress.
            r.X += 18;
            r.Width -= 18;
            r.Width =(float)( r.Width * progress);
            
            e.Graphics.FillRectangle(Brushes.Black, r);
            Rectangle l = ClientRectangle;
            e.Graphics.DrawLine(Pens.White, 0, Height - 1, Width, Height - 1);
            // Splits the estimate into minutes and seconds. Example: 90 s shows as "1:30.0".
            int min = (int)(ETAseconds / 60);
            double sec = ETAseconds - min * 60;
            e.Graphics.DrawString(min.ToString() + ":" + sec.ToString("0.0"), this.Font, Brushes.White, 18, 0);
            e.Graphics.DrawString((progress*100).ToString("0.0") + "%", this.Font, Brushes.White, Width - 40, 0);

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.buttonKill = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonKill
            // 
            this.buttonKill.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconkillskull;
            this.buttonKill.FlatAppearance.BorderSize = 0;
            this.buttonKill.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonKill.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonKill.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonKill.Location = new System.Drawing.Point(1, 1);
            this.buttonKill.Margin = new System.Windows.Forms.Padding(0);
            this.buttonKill.Name = "buttonKill";
            this.buttonKill.Size = new System.Drawing.Size(16, 16);
            this.buttonKill.TabIndex = 7;
            this.buttonKill.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonKill.UseVisualStyleBackColor = false;
            // 
            // CProgressBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonKill);
            this.Name = "ctr_progressive";
            this.Size = new System.Drawing.Size(227, 18);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonKill;
    }
}
