namespace WinFormControlExtensions
{
    partial class CForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.Button buttonKill;
        public System.Windows.Forms.Button buttonMin;
        public System.Windows.Forms.Button buttonmax;
      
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
            this.buttonKill = new System.Windows.Forms.Button();
            this.buttonMin = new System.Windows.Forms.Button();
            this.buttonmax = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonKill
            // 
            this.buttonKill.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconkillskull;
            this.buttonKill.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonKill.FlatAppearance.BorderSize = 0;
            this.buttonKill.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonKill.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonKill.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonKill.Location = new System.Drawing.Point(0, 236);
            this.buttonKill.Margin = new System.Windows.Forms.Padding(0);
            this.buttonKill.Name = "buttonKill";
            this.buttonKill.Size = new System.Drawing.Size(16, 16);
            this.buttonKill.TabIndex = 9;
            this.buttonKill.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonKill.UseVisualStyleBackColor = false;
            // 
            // buttonMin
            // 
            this.buttonMin.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconminskull;
            this.buttonMin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonMin.FlatAppearance.BorderSize = 0;
            this.buttonMin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonMin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonMin.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMin.Location = new System.Drawing.Point(0, 252);
            this.buttonMin.Margin = new System.Windows.Forms.Padding(0);
            this.buttonMin.Name = "buttonMin";
            this.buttonMin.Size = new System.Drawing.Size(16, 16);
            this.buttonMin.TabIndex = 10;
            this.buttonMin.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonMin.UseVisualStyleBackColor = false;
            // 
            // buttonmax
            // 
            this.buttonmax.BackgroundImage = global::WinFormControlExtensions.Properties.Resources.iconmaxskull;
            this.buttonmax.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonmax.FlatAppearance.BorderSize = 0;
            this.buttonmax.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonmax.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonmax.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonmax.Location = new System.Drawing.Point(0, 269);
            this.buttonmax.Margin = new System.Windows.Forms.Padding(0);
            this.buttonmax.Name = "buttonmax";
            this.buttonmax.Size = new System.Drawing.Size(16, 16);
            this.buttonmax.TabIndex = 8;
            this.buttonmax.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buttonmax.UseVisualStyleBackColor = false;
            // 
            // ctr_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(306, 291);
            this.Controls.Add(this.buttonKill);
            this.Controls.Add(this.buttonMin);
            this.Controls.Add(this.buttonmax);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ctr_Form";
            this.Text = "ctr_Form";
            this.ResumeLayout(false);

        }

        #endregion

        protected bool closeButtonCloses = true;
    }
}
