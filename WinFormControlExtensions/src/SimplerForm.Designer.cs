namespace WinFormControlExtensions
{
    partial class SimplerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Panel ClientPanel;
        public System.Windows.Forms.Button buttonmax;
        public System.Windows.Forms.Button buttonKill;
        public System.Windows.Forms.Button buttonMin;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimplerForm));
            this.ClientPanel = new System.Windows.Forms.Panel();
            this.buttonKill = new System.Windows.Forms.Button();
            this.buttonMin = new System.Windows.Forms.Button();
            this.buttonmax = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ClientPanel
            // 
            this.ClientPanel.BackColor = System.Drawing.Color.White;
            this.ClientPanel.Location = new System.Drawing.Point(99, 76);
            this.ClientPanel.Name = "ClientPanel";
            this.ClientPanel.Size = new System.Drawing.Size(185, 167);
            this.ClientPanel.TabIndex = 4;
            // 
            // buttonKill
            // 
            this.buttonKill.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconkillskull;
            this.buttonKill.FlatAppearance.BorderSize = 0;
            this.buttonKill.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonKill.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonKill.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonKill.Location = new System.Drawing.Point(0, 334);
            this.buttonKill.Margin = new System.Windows.Forms.Padding(0);
            this.buttonKill.Name = "buttonKill";
            this.buttonKill.Size = new System.Drawing.Size(16, 16);
            this.buttonKill.TabIndex = 6;
            this.buttonKill.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonKill.UseVisualStyleBackColor = false;
            this.buttonKill.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonKill_MouseClick);
            // 
            // buttonMin
            // 
            this.buttonMin.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconminskull;
            this.buttonMin.FlatAppearance.BorderSize = 0;
            this.buttonMin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonMin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonMin.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMin.Location = new System.Drawing.Point(0, 350);
            this.buttonMin.Margin = new System.Windows.Forms.Padding(0);
            this.buttonMin.Name = "buttonMin";
            this.buttonMin.Size = new System.Drawing.Size(16, 16);
            this.buttonMin.TabIndex = 7;
            this.buttonMin.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonMin.UseVisualStyleBackColor = false;
            this.buttonMin.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonMin_MouseClick);
            // 
            // buttonmax
            // 
            this.buttonmax.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconmaxskull;
            this.buttonmax.FlatAppearance.BorderSize = 0;
            this.buttonmax.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonmax.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonmax.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonmax.Location = new System.Drawing.Point(0, 367);
            this.buttonmax.Margin = new System.Windows.Forms.Padding(0);
            this.buttonmax.Name = "buttonmax";
            this.buttonmax.Size = new System.Drawing.Size(16, 16);
            this.buttonmax.TabIndex = 5;
            this.buttonmax.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonmax.UseVisualStyleBackColor = false;
            this.buttonmax.MouseClick += new System.Windows.Forms.MouseEventHandler(this.buttonmax_MouseClick);
            // 
            // SimplerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(467, 384);
            this.Controls.Add(this.buttonKill);
            this.Controls.Add(this.buttonMin);
            this.Controls.Add(this.buttonmax);
            this.Controls.Add(this.ClientPanel);
            this.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SimplerForm";
            this.Text = "SimplerForm";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
