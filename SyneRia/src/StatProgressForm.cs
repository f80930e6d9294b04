/*
 * Shows the progress of an optimization made of several solver runs, plus a rich-text log, in a
 * borderless, always-on-top form. Callers are expected to call OptimizationStart, then SolverStart
 * and SolverEnd for each step, then OptimizationEnd; every public method except the constructor
 * re-invokes itself on the UI thread when called from another thread. A 60 ms timer fills the
 * lower bar from elapsed time over the expected solve time, and the upper bar from finished steps
 * plus that fraction. Dragging anywhere on the form moves it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyneRia
{
    public partial class StatProgressForm : Form
    {
        /// <summary>
        /// True between OptimizationStart and OptimizationEnd; decides whether solver events also
        /// advance the upper bar.
        /// </summary>
        bool optrunning;
        int StepsRem = 0; int StepsSoFar = 0;
        System.Random rn = new Random();
        System.Windows.Forms.Timer Tim = new System.Windows.Forms.Timer();
        TimeSpan SolveSpan = TimeSpan.Zero;
        DateTime SolveTime0 = DateTime.Now;
        public StatProgressForm()
        {
            InitializeComponent();
            Tim.Interval = 60; Tim.Tick += Tim_Tick;
        }
        public void SetProgress1(double p)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { SetProgress1(p); }; Invoke(mi); return; }
            uiProgressBar1.Value = p;
        }
        public void SetProgress2(double p)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { SetProgress2(p); }; Invoke(mi); return; }
            uiProgressBar2.Value = p;
        }
        public void SetLabel1(string s)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { SetLabel1(s); }; Invoke(mi); return; }
            label2.Text = s;
        }
        private void Tim_Tick(object sender, EventArgs e)
        {
            // SolveSpan stays zero until SolverStart sets it, so this guard avoids dividing by
            // zero.
            if (SolveSpan.TotalSeconds == 0) return;
            var sp = DateTime.Now - SolveTime0;
            // The ratio is not clamped here, so it passes 1 when a solve runs longer than
            // expected.
            SetProgress2(sp.TotalSeconds / SolveSpan.TotalSeconds);
            if (optrunning)
            {
                // With StepsRem 4, StepsSoFar 1 and half the span elapsed: (1 + 0.5) / 5 = 0.3.
                SetProgress1((StepsSoFar + sp.TotalSeconds / SolveSpan.TotalSeconds) / (StepsRem + 1));
            }
        }

        public void OptimizationStart(int steps, TimeSpan _time)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { OptimizationStart(steps, _time); }; Invoke(mi); return; }
            ClearLog();
            Tim.Enabled = true; Tim.Start();
            StepsRem = steps; StepsSoFar = 0;
            optrunning = true;
        }
        public void OptimizationEnd()
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { OptimizationEnd(); }; Invoke(mi); return; }
            Tim.Stop();
            optrunning = false;
            SetProgress1(1);
        }
        public void SolverStart(TimeSpan _time)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { SolverStart(_time); }; Invoke(mi); return; }
            // Starts the timer if it is not already running, so a solve outside an optimization
            // still animates the lower bar.
            if (!Tim.Enabled) Tim.Start();
            SolveSpan = _time;
            SolveTime0 = DateTime.Now;
            SetProgress2(0);
        }
        public void SolverEnd()
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { SolverEnd(); }; Invoke(mi); return; }
            // During an optimization the timer keeps running between steps.
            if (!optrunning) Tim.Stop();
            SetProgress2(1);
            if (optrunning)
            {
                // Uses the count before the increment: with StepsRem 4, the first SolverEnd sets
                // 0/4, then StepsSoFar becomes 1.
                SetProgress1((double)StepsSoFar / StepsRem); StepsSoFar++;
            }
        }
        public void ClearLog()
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { ClearLog(); }; Invoke(mi); return; }
            TextLog.Clear();
        }
        public void AppendToLog(string s)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { AppendToLog(s); }; Invoke(mi); return; }
            TextLog.AppendText(s);
        }
        public void AppendLineToLog(string s)
        {
            if (InvokeRequired) { MethodInvoker mi = delegate { AppendLineToLog(s); }; Invoke(mi); return; }
            TextLog.AppendText(s + '\n');
        }
        public void AppendImageToLog(Image s)
        {
            // Checked before the thread switch, so a null image never reaches the UI thread.
            if (s == null) return;
            if (InvokeRequired) { MethodInvoker mi = delegate { AppendImageToLog(s); }; Invoke(mi); return; }
            // Passes the image through the clipboard, replacing whatever it held; nothing is
            // appended if the box cannot paste bitmaps.
            Clipboard.SetImage(s);
            var da = DataFormats.GetFormat(DataFormats.Bitmap);
            if (TextLog.CanPaste(da))
            {
                TextLog.Paste(da);
                TextLog.AppendText("\n");
            }
        }




        /// <summary>
        /// Keeps both bars and the log at the full client width, with the log filling down from its
        /// own top to the bottom edge.
        /// </summary>
        private void StatProgressForm_Layout(object sender, LayoutEventArgs e)
        {
            uiProgressBar1.Location = new Point(0, uiProgressBar1.Location.Y);
            uiProgressBar1.Size = new Size(ClientRectangle.Width, 12);
            uiProgressBar2.Location = new Point(0, uiProgressBar2.Location.Y);
            uiProgressBar2.Size = new Size(ClientRectangle.Width, 12);
            TextLog.Location = new Point(0, TextLog.Location.Y);
            TextLog.Size = new Size(ClientRectangle.Width, ClientRectangle.Height - TextLog.Location.Y);
        }

        private void StatProgressForm_Load(object sender, EventArgs e)
        {
            button1.Image = Properties.Resources.closeIcon2.ToBitmap();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void StatProgressForm_MouseDown(object sender, MouseEventArgs e)
        {
            // Capture marks a drag in progress, and msdown keeps the grab point in client
            // coordinates; MouseMove shifts the form by the cursor's offset from it, so that point
            // stays under the cursor.
            this.Capture = true;
            msdown =e.Location;
        }
        private void StatProgressForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Capture)
            {
                int difx = e.X - msdown.X; int dify = e.Y - msdown.Y;
                this.Location = new Point(this.Location.X + difx, this.Location.Y + dify);
            }
        }

        private void StatProgressForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.Capture) this.Capture = false;
        }
        Point msdown = new Point();

        
    }
}
