namespace PDAChannels {
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Automatic Updates: minutes between refreshes of the weather, stock and news favourites;
	/// an empty box means no automatic refresh.
	/// </summary>
	public class Form3 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// These are plain text boxes with no digit check, so whoever reads them after OK must
		/// handle text that is not a number.
		/// </summary>
		internal System.Windows.Forms.TextBox WeatherUpd;
		internal System.Windows.Forms.TextBox StockUpd;
		internal System.Windows.Forms.TextBox NewsUpd;
		private System.Windows.Forms.Button OKBut;
		private System.Windows.Forms.Button CancelBut;

		public Form3()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.WeatherUpd = new System.Windows.Forms.TextBox();
			this.StockUpd = new System.Windows.Forms.TextBox();
			this.NewsUpd = new System.Windows.Forms.TextBox();
			this.OKBut = new System.Windows.Forms.Button();
			this.CancelBut = new System.Windows.Forms.Button();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 12);
			this.label1.Size = new System.Drawing.Size(150, 20);
			this.label1.Text = "Weather (minutes):";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 44);
			this.label2.Size = new System.Drawing.Size(150, 20);
			this.label2.Text = "Stock Quotes (minutes):";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 76);
			this.label3.Size = new System.Drawing.Size(150, 20);
			this.label3.Text = "News (minutes):";
			// 
			// WeatherUpd
			// 
			this.WeatherUpd.Location = new System.Drawing.Point(160, 10);
			this.WeatherUpd.Size = new System.Drawing.Size(72, 22);
			this.WeatherUpd.Text = "";
			// 
			// StockUpd
			// 
			this.StockUpd.Location = new System.Drawing.Point(160, 42);
			this.StockUpd.Size = new System.Drawing.Size(72, 22);
			this.StockUpd.Text = "";
			// 
			// NewsUpd
			// 
			this.NewsUpd.Location = new System.Drawing.Point(160, 74);
			this.NewsUpd.Size = new System.Drawing.Size(72, 22);
			this.NewsUpd.Text = "";
			// 
			// OKBut
			// 
			this.OKBut.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBut.Location = new System.Drawing.Point(16, 112);
			this.OKBut.Size = new System.Drawing.Size(64, 24);
			this.OKBut.Text = "OK";
			// 
			// CancelBut
			// 
			this.CancelBut.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBut.Location = new System.Drawing.Point(152, 112);
			this.CancelBut.Size = new System.Drawing.Size(64, 24);
			this.CancelBut.Text = "Cancel";
			// 
			// Form3
			// 
			this.AcceptButton = this.OKBut;
			this.CancelButton = this.CancelBut;
			this.ClientSize = new System.Drawing.Size(240, 148);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.WeatherUpd);
			this.Controls.Add(this.StockUpd);
			this.Controls.Add(this.NewsUpd);
			this.Controls.Add(this.OKBut);
			this.Controls.Add(this.CancelBut);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Automatic Updates";
		}
		#endregion
	}
}
