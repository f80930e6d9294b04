namespace SyneRia
{
    partial class StatProgressForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.TextLog = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.uiProgressBar2 = new UIProgressBar();
            this.uiProgressBar1 = new UIProgressBar();
            this.SuspendLayout();
            // 
            // TextLog
            // 
            this.TextLog.BackColor = System.Drawing.Color.DodgerBlue;
            this.TextLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextLog.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TextLog.ForeColor = System.Drawing.Color.White;
            this.TextLog.Location = new System.Drawing.Point(0, 94);
            this.TextLog.Name = "TextLog";
            this.TextLog.Size = new System.Drawing.Size(195, 196);
            this.TextLog.TabIndex = 0;
            this.TextLog.Text = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label1.Location = new System.Drawing.Point(-3, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(151, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Estimated Time Remaining";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.DodgerBlue;
            this.label2.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(3, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(14, 15);
            this.label2.TabIndex = 7;
            this.label2.Text = "0";
            // 
            // button1
            // 
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Red;
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(137, 1);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(24, 23);
            this.button1.TabIndex = 8;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // uiProgressBar2
            // 
            this.uiProgressBar2.BackColor = System.Drawing.Color.White;
            this.uiProgressBar2.Location = new System.Drawing.Point(0, 76);
            this.uiProgressBar2.Name = "uiProgressBar2";
            this.uiProgressBar2.Size = new System.Drawing.Size(195, 12);
            this.uiProgressBar2.TabIndex = 5;
            this.uiProgressBar2.Value = 0D;
            // 
            // uiProgressBar1
            // 
            this.uiProgressBar1.BackColor = System.Drawing.Color.White;
            this.uiProgressBar1.Location = new System.Drawing.Point(0, 58);
            this.uiProgressBar1.Name = "uiProgressBar1";
            this.uiProgressBar1.Size = new System.Drawing.Size(195, 12);
            this.uiProgressBar1.TabIndex = 4;
            this.uiProgressBar1.Value = 0.3D;
            // 
            // StatProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DodgerBlue;
            this.ClientSize = new System.Drawing.Size(196, 295);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.uiProgressBar2);
            this.Controls.Add(this.uiProgressBar1);
            this.Controls.Add(this.TextLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "StatProgressForm";
            this.Text = "StatProgressForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.StatProgressForm_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.StatProgressForm_Layout);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.StatProgressForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.StatProgressForm_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.StatProgressForm_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public System.Windows.Forms.RichTextBox TextLog;
        public UIProgressBar uiProgressBar1;
        private UIProgressBar uiProgressBar2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
    }
}
