using System.Drawing;
using System.Windows.Forms;

namespace PhoenixUpdate.GUI
{
	partial class fr_Main: Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))	components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fr_Main));
			this.pb_Progress = new System.Windows.Forms.ProgressBar();
			this.tb_Log = new System.Windows.Forms.TextBox();
			this.btn_Ok = new Button();
			this.SuspendLayout();
			// 
			// pb_Progress
			// 
			this.pb_Progress.Location = new System.Drawing.Point(12, 132);
			this.pb_Progress.Name = "pb_Progress";
			this.pb_Progress.Size = new System.Drawing.Size(438, 23);
			this.pb_Progress.Step = 1;
			this.pb_Progress.TabIndex = 0;
			// 
			// tb_Log
			// 
			this.tb_Log.Location = new System.Drawing.Point(12, 11);
			this.tb_Log.Multiline = true;
			this.tb_Log.Name = "tb_Log";
			this.tb_Log.ReadOnly = true;
			this.tb_Log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_Log.Size = new System.Drawing.Size(438, 115);
			this.tb_Log.TabIndex = 1;
			// 
			// btn_Ok
			// 
			this.btn_Ok.Enabled = false;
			this.btn_Ok.Location = new Point(12, 161);
			this.btn_Ok.Name = "btn_Ok";
			this.btn_Ok.Size = new Size(438, 23);
			this.btn_Ok.TabIndex = 2;
			this.btn_Ok.Text = "OK";
			this.btn_Ok.UseVisualStyleBackColor = true;
			this.btn_Ok.Click += new System.EventHandler(this.Click_OK);
			// 
			// fr_Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(462, 194);
			this.Controls.Add(this.btn_Ok);
			this.Controls.Add(this.tb_Log);
			this.Controls.Add(this.pb_Progress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "fr_Main";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Mise à jour";
			this.Load += new System.EventHandler(this.Frame_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region apparence
		private ProgressBar pb_Progress;
		private TextBox tb_Log;
		private Button btn_Ok;
		#endregion
		
		#region virtuals

		#region public
		private const int CS_NOCLOSE = 0x200;

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassStyle = cp.ClassStyle | CS_NOCLOSE;
				return cp;
			}
		}
		#endregion
		#endregion
	}
}
