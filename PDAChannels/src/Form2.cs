namespace PDAChannels {
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Asks for the web licence code; OK hands LicenseCodeBox.Text to WebLicense.Get.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		internal System.Windows.Forms.TextBox LicenseCodeBox;
		/// <summary>
		/// Both buttons carry a DialogResult, and AcceptButton and CancelButton map Enter and Esc
		/// to them.
		/// </summary>
		private System.Windows.Forms.Button OKBut;
		private System.Windows.Forms.Button CancelBut;

		public Form2()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.LicenseCodeBox = new System.Windows.Forms.TextBox();
			this.OKBut = new System.Windows.Forms.Button();
			this.CancelBut = new System.Windows.Forms.Button();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 8);
			this.label1.Size = new System.Drawing.Size(232, 20);
			this.label1.Text = "License code:";
			// 
			// LicenseCodeBox
			// 
			this.LicenseCodeBox.Location = new System.Drawing.Point(4, 32);
			this.LicenseCodeBox.Size = new System.Drawing.Size(232, 22);
			this.LicenseCodeBox.Text = "";
			// 
			// OKBut
			// 
			this.OKBut.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBut.Location = new System.Drawing.Point(16, 72);
			this.OKBut.Size = new System.Drawing.Size(64, 24);
			this.OKBut.Text = "OK";
			// 
			// CancelBut
			// 
			this.CancelBut.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBut.Location = new System.Drawing.Point(152, 72);
			this.CancelBut.Size = new System.Drawing.Size(64, 24);
			this.CancelBut.Text = "Cancel";
			// 
			// Form2
			// 
			this.AcceptButton = this.OKBut;
			this.CancelButton = this.CancelBut;
			this.ClientSize = new System.Drawing.Size(240, 108);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.LicenseCodeBox);
			this.Controls.Add(this.OKBut);
			this.Controls.Add(this.CancelBut);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "License";
		}
		#endregion
	}
}
