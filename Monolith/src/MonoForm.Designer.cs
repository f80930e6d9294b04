using System.Drawing;
using System.Windows.Forms;


using OpenTK;
using OpenTK.Graphics.OpenGL;


namespace Monolith
{
	partial class MonoForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonoForm));
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.glControl = new OpenTK.GLControl();
			this.ClientPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();




			// 
			// ClientPanel
			// 
			this.ClientPanel.Controls.Add(this.panel1);
			this.ClientPanel.Location = new System.Drawing.Point(18, 2);
			this.ClientPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.ClientPanel.Size = new System.Drawing.Size(815, 574);
			// 
			// buttonmax
			// 
			this.buttonmax.FlatAppearance.BorderSize = 0;
			this.buttonmax.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.buttonmax.Location = new System.Drawing.Point(1, 540);
			this.buttonmax.Size = new System.Drawing.Size(19, 18);
			// 
			// buttonKill
			// 
			this.buttonKill.FlatAppearance.BorderSize = 0;
			this.buttonKill.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.buttonKill.Location = new System.Drawing.Point(1, 558);
			this.buttonKill.Size = new System.Drawing.Size(19, 18);
			// 
			// buttonMin
			// 
			this.buttonMin.FlatAppearance.BorderSize = 0;
			this.buttonMin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.buttonMin.Location = new System.Drawing.Point(1, 522);
			this.buttonMin.Size = new System.Drawing.Size(19, 18);
			// 
			// toolTip1
			// 
			this.toolTip1.BackColor = System.Drawing.Color.White;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.glControl);
			this.panel1.Cursor = System.Windows.Forms.Cursors.Default;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(815, 574);
			this.panel1.TabIndex = 5;
			// 
			// glControl
			// 
			this.glControl.BackColor = System.Drawing.Color.White;
			this.glControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.glControl.Location = new System.Drawing.Point(0, 0);
			this.glControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.glControl.Name = "glControl";
			this.glControl.Size = new System.Drawing.Size(815, 574);
			this.glControl.TabIndex = 0;
			this.glControl.VSync = false;
			// 
			// MonoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.ClientSize = new System.Drawing.Size(835, 578);
			this.Font = new System.Drawing.Font("Calibri", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "MonoForm";
			this.Text = "monolith";
			this.ClientPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel panel1;
	}
}
