namespace WinFormControlExtensions
{
    partial class CGroup
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.Panel ClientPanel;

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
            this.ClientPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ClientPanel
            // 
            this.ClientPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.ClientPanel.Location = new System.Drawing.Point(0, 19);
            this.ClientPanel.Name = "ClientPanel";
            this.ClientPanel.Size = new System.Drawing.Size(91, 140);
            this.ClientPanel.TabIndex = 0;
            // 
            // ctr_group
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.Controls.Add(this.ClientPanel);
            this.Name = "ctr_group";
            this.Size = new System.Drawing.Size(166, 159);
            this.Load += new System.EventHandler(this.ctr_group_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctr_group_MouseDown);
            this.MouseEnter += new System.EventHandler(this.ctr_group_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.ctr_group_MouseLeave);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
