/*
 * Main window of a Windows Forms app whose tabs show weather by ZIP code, business news, stock
 * quotes and currency conversion, each filled by a web-service proxy call that passes tempLicKey.
 * The constructor builds the controls, runs the CyriLix licence check, opens the XML-backed
 * licence and favorites stores and loads the refresh intervals. Form1_Load then hosts the date
 * pickers, fills the currency and market combos from an embedded resource, runs CheckLicense and
 * shows the first tab. Each tab method points the shared Fav field at that tab's favorites, so
 * menu, button and timer handlers act on the visible tab. menuGetFav.Checked switches every tab
 * between favorites mode and manual entry mode.
 */
namespace PDAChannels {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using System.Text;
	using System.Xml;
    using CyriLix;
	using ABControls;

	[LicensedClass(typeof(global::PDAChannels.Form1))]
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Every service call in this form passes this key. It stays empty until CheckLicense
		/// accepts a key, and Form1_Load closes the window if it is still empty afterwards.
		/// </summary>
		internal static string tempLicKey;
		/// <summary>
		/// Headlines of the selected news category, indexed directly by NewsScroll.Value; null
		/// until a category has loaded.
		/// </summary>
		com.innerhost.webs.zalvarix4.BusinessShortNews[] ShortNewsList;
		/// <summary>
		/// CurrencyList holds display names and CurrencyCodeList holds codes, both in the same
		/// order as the items of SrcCurrency and TrgCurrency, so a combo index selects a code.
		/// </summary>
		string[] CurrencyList;
		string[] CurrencyCodeList;
		/// <summary>
		/// Parallel arrays like the currency pair: the index of a Markets item selects its code in
		/// MarketCodeList.
		/// </summary>
		internal string[] MarketList;
		internal string[] MarketCodeList;
		/// <summary>
		/// Used as the write index while the lists are filled; afterwards each holds its entry
		/// count.
		/// </summary>
		int CurrencyLength = 0;
		int MarketLength = 0;
		/// <summary>
		/// Favorites for the visible tab, set by each tab method before it is used; the refresh,
		/// add, delete, show and timer handlers all go through it.
		/// </summary>
		private Favorites Fav;
		FavStock favStock;
		FavNews favNews;
		FavCur favCur;
		FavWeather favWeather;
		/// <summary>
		/// Store opened on License.xml; it holds the licence key under "LicCode" and the three
		/// update intervals.
		/// </summary>
		WebLicense license;
		/// <summary>
		/// Stays null when the constructor's licence check throws, which is the signal Form1_Load
		/// tests.
		/// </summary>
		internal CyriLix.MelnoBex lic;

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage Weather;
		private System.Windows.Forms.TabPage News;
		private System.Windows.Forms.TabPage Stocks;
		private System.Windows.Forms.TabPage Currency;
		private System.Windows.Forms.Panel NewsPanel;
		internal System.Windows.Forms.ComboBox NewsList;
		private System.Windows.Forms.Label NewsSource;
		private System.Windows.Forms.Label NewsTime;
		private System.Windows.Forms.TextBox NewsText;
		private System.Windows.Forms.VScrollBar NewsScroll;
		private CyroTo.Controls.Browser browser1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel HistStockPanel;
		internal System.Windows.Forms.TextBox HistTickerBox;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Button HistQuoteBut;
		private System.Windows.Forms.Panel pnlStartDate;
		private System.Windows.Forms.Panel pnlEndDate;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private ImageButton imageButton1;
		private DTPicker startDT;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton Daily;
		private System.Windows.Forms.RadioButton Weekly;
		private System.Windows.Forms.RadioButton Monthly;
		private System.Windows.Forms.MenuItem menuRefresh;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuAddFav;
		internal System.Windows.Forms.MenuItem menuGetFav;
		private System.Windows.Forms.Panel StockPanel;
		internal System.Windows.Forms.ComboBox Markets;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label Dividend;
		private System.Windows.Forms.Label AvgDailyVol;
		private System.Windows.Forms.Label PrevClose;
		private System.Windows.Forms.Label DayRange;
		private System.Windows.Forms.Label Volume;
		private System.Windows.Forms.Label BidAsk;
		private System.Windows.Forms.Label Change;
		private System.Windows.Forms.Label TradeTime;
		private System.Windows.Forms.Label Trade;
		private System.Windows.Forms.Label Company;
		private System.Windows.Forms.Button QuoteBut;
		internal System.Windows.Forms.TextBox TickerBox;
		private System.Windows.Forms.Label label12;
		internal System.Windows.Forms.Label lblChange;
		internal System.Windows.Forms.ComboBox TickerCombo;
		private System.Windows.Forms.MenuItem menuDeleteFav;
		private System.Windows.Forms.Panel WeatherPanel;
		internal System.Windows.Forms.ComboBox ZipCombo;
		private System.Windows.Forms.Label VisPressure;
		private System.Windows.Forms.Label Wind;
		private System.Windows.Forms.Label HeatHum;
		private System.Windows.Forms.Label CondTemp;
		private System.Windows.Forms.Label Moon;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label Sun;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label Time;
		private System.Windows.Forms.Label City;
		private System.Windows.Forms.Button WeatherBut;
		internal System.Windows.Forms.TextBox ZIPBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.Panel CurrencyPanel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox TrgCurrency;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox TrgAmount;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox SrcCurrency;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button ConvertBut;
		private System.Windows.Forms.TextBox SrcAmount;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.MenuItem menuUpdates;
		private System.Windows.Forms.Timer timer1;
		private DTPicker endDT;

		/// <summary>
		/// Minutes between automatic refreshes for each topic; they are copied into the favorites
		/// objects by CheckAutomaticUpdates.
		/// </summary>
		internal int updWeather = 0;
		internal int updNews = 0;
		internal int updStock = 0;
		/// <summary>
		/// Minutes counted since CheckAutomaticUpdates last reset it; timer1_Tick compares it with
		/// the active favorites' Interval.
		/// </summary>
		int tickCount = 0;

		/// <summary>
		/// Built before the licence check, so the controls exist even when the constructor returns
		/// early below.
		/// </summary>
		public Form1()
		{
			InitializeComponent();
            try
            {
                // If either call throws a LicenseException, the message is shown and the rest of
                // the constructor is skipped, so license and the favorites stores stay null.
                lic = CyriLix.LicenseValidator.GetLicense(this);
                lic.CheckClassAttributes(typeof(Form1));
            }
            catch (CyriLix.LicenseException ex)
            {
                MessageBox.Show(ex.Message, "Error");
                lic = null;
                return;
            }
			// Empty means no key yet. A trial always gets a fixed non-empty key, so CheckLicense
			// first tries that key against the service.
			tempLicKey = "";
			if (lic.Trial)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("00000");
				sb.Append("-00000000");
				sb.Append("-0000");
				sb.Append("-0000");
				sb.Append("-0000");
				sb.Append("-000000000000");
				tempLicKey = sb.ToString();
			}
			// A drop-down list only accepts listed categories, and its SelectedIndex drives the
			// loading of headlines.
			NewsList.DropDownStyle = ComboBoxStyle.DropDownList;
			license = new WebLicense("License.xml", this);
			favStock = new FavStock("FavStock.xml", this);
			favNews = new FavNews("FavNews.xml", this);
			favCur  = new FavCur("FavCur.xml", this);
			favWeather = new FavWeather("FavWeather.xml", this);

			// Each interval keeps its preset 0 unless the licence store holds a value; 0 means no
			// automatic refresh for that topic.
			license.PopulateDefaults("WeatherUpd", ref updWeather);
			license.PopulateDefaults("StockUpd", ref updStock);
			license.PopulateDefaults("NewsUpd", ref updNews);

			// Must follow PopulateDefaults so the favorites get the loaded intervals.
			CheckAutomaticUpdates();

			// Created in code rather than in InitializeComponent; its 16×16 image sits at x 0,
			// just left of NewsSource, which starts at x 20. The bitmap must be embedded under the
			// name passed to GetManifestResourceStream.
			imageButton1 = new ImageButton();
			imageButton1.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("PDAChannels.EARTH.bmp"));
			imageButton1.Location = new Point(0, 28);
			imageButton1.Size = new Size(16, 16);
			imageButton1.Click += new System.EventHandler(this.imageButton1_Click);
			// As a child of NewsPanel it is shown and hidden by SelectPanel together with the news
			// tab.
			NewsPanel.Controls.Add(imageButton1);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuRefresh = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuDeleteFav = new System.Windows.Forms.MenuItem();
			this.menuAddFav = new System.Windows.Forms.MenuItem();
			this.menuGetFav = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.Weather = new System.Windows.Forms.TabPage();
			this.News = new System.Windows.Forms.TabPage();
			this.Stocks = new System.Windows.Forms.TabPage();
			this.Currency = new System.Windows.Forms.TabPage();
			this.NewsPanel = new System.Windows.Forms.Panel();
			this.browser1 = new CyroTo.Controls.Browser();
			this.NewsScroll = new System.Windows.Forms.VScrollBar();
			this.NewsText = new System.Windows.Forms.TextBox();
			this.NewsTime = new System.Windows.Forms.Label();
			this.NewsSource = new System.Windows.Forms.Label();
			this.NewsList = new System.Windows.Forms.ComboBox();
			this.HistStockPanel = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.Monthly = new System.Windows.Forms.RadioButton();
			this.Weekly = new System.Windows.Forms.RadioButton();
			this.Daily = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.pnlStartDate = new System.Windows.Forms.Panel();
			this.pnlEndDate = new System.Windows.Forms.Panel();
			this.HistQuoteBut = new System.Windows.Forms.Button();
			this.HistTickerBox = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.StockPanel = new System.Windows.Forms.Panel();
			this.TickerCombo = new System.Windows.Forms.ComboBox();
			this.lblChange = new System.Windows.Forms.Label();
			this.Markets = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.Dividend = new System.Windows.Forms.Label();
			this.AvgDailyVol = new System.Windows.Forms.Label();
			this.PrevClose = new System.Windows.Forms.Label();
			this.DayRange = new System.Windows.Forms.Label();
			this.Volume = new System.Windows.Forms.Label();
			this.BidAsk = new System.Windows.Forms.Label();
			this.Change = new System.Windows.Forms.Label();
			this.TradeTime = new System.Windows.Forms.Label();
			this.Trade = new System.Windows.Forms.Label();
			this.Company = new System.Windows.Forms.Label();
			this.QuoteBut = new System.Windows.Forms.Button();
			this.TickerBox = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.WeatherPanel = new System.Windows.Forms.Panel();
			this.ZipCombo = new System.Windows.Forms.ComboBox();
			this.VisPressure = new System.Windows.Forms.Label();
			this.Wind = new System.Windows.Forms.Label();
			this.HeatHum = new System.Windows.Forms.Label();
			this.CondTemp = new System.Windows.Forms.Label();
			this.Moon = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.Sun = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Time = new System.Windows.Forms.Label();
			this.City = new System.Windows.Forms.Label();
			this.WeatherBut = new System.Windows.Forms.Button();
			this.ZIPBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.CurrencyPanel = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.TrgCurrency = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.TrgAmount = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.SrcCurrency = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.ConvertBut = new System.Windows.Forms.Button();
			this.SrcAmount = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.menuUpdates = new System.Windows.Forms.MenuItem();
			this.timer1 = new System.Windows.Forms.Timer();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuRefresh);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			this.mainMenu1.MenuItems.Add(this.menuExit);
			// 
			// menuRefresh
			// 
			this.menuRefresh.Text = "Refresh";
			this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuUpdates);
			this.menuItem2.MenuItems.Add(this.menuDeleteFav);
			this.menuItem2.MenuItems.Add(this.menuAddFav);
			this.menuItem2.MenuItems.Add(this.menuGetFav);
			this.menuItem2.Text = "Favorites";
			// 
			// menuDeleteFav
			// 
			this.menuDeleteFav.Text = "Delete";
			this.menuDeleteFav.Click += new System.EventHandler(this.menuDeleteFav_Click);
			// 
			// menuAddFav
			// 
			this.menuAddFav.Text = "Add";
			this.menuAddFav.Click += new System.EventHandler(this.menuAddFav_Click);
			// 
			// menuGetFav
			// 
			this.menuGetFav.Checked = true;
			this.menuGetFav.Text = "Show";
			this.menuGetFav.Click += new System.EventHandler(this.menuGetFav_Click);
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.Weather);
			this.tabControl1.Controls.Add(this.News);
			this.tabControl1.Controls.Add(this.Stocks);
			this.tabControl1.Controls.Add(this.Currency);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 32);
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.Tab_SelChanged);
			// 
			// Weather
			// 
			this.Weather.Location = new System.Drawing.Point(4, 4);
			this.Weather.Size = new System.Drawing.Size(232, 6);
			this.Weather.Text = "Weather";
			// 
			// News
			// 
			this.News.Location = new System.Drawing.Point(4, 4);
			this.News.Size = new System.Drawing.Size(232, 6);
			this.News.Text = "News";
			// 
			// Stocks
			// 
			this.Stocks.Location = new System.Drawing.Point(4, 4);
			this.Stocks.Size = new System.Drawing.Size(232, 6);
			this.Stocks.Text = "Stock Quotes";
			// 
			// Currency
			// 
			this.Currency.Location = new System.Drawing.Point(4, 4);
			this.Currency.Size = new System.Drawing.Size(232, 6);
			this.Currency.Text = "Currency";
			// 
			// NewsPanel
			// 
			this.NewsPanel.Controls.Add(this.browser1);
			this.NewsPanel.Controls.Add(this.NewsScroll);
			this.NewsPanel.Controls.Add(this.NewsText);
			this.NewsPanel.Controls.Add(this.NewsTime);
			this.NewsPanel.Controls.Add(this.NewsSource);
			this.NewsPanel.Controls.Add(this.NewsList);
			this.NewsPanel.Location = new System.Drawing.Point(0, 32);
			this.NewsPanel.Size = new System.Drawing.Size(248, 246);
			// 
			// browser1
			// 
			this.browser1.Border = false;
			this.browser1.BrowserContextMenu = false;
			this.browser1.ClearType = false;
			this.browser1.Location = new System.Drawing.Point(0, 114);
			this.browser1.NoActiveX = false;
			this.browser1.NoImages = false;
			this.browser1.NoScripting = false;
			this.browser1.NoScroll = false;
			this.browser1.NoSelection = false;
			this.browser1.NoSounds = false;
			this.browser1.Size = new System.Drawing.Size(240, 124);
			this.browser1.TextSize = CyroTo.Controls.ZoomLevel.Default;
			this.browser1.DocumentComplete += new CyroTo.Controls.BrowserEventHandler(this.browser1_DocumentComplete);
			// 
			// NewsScroll
			// 
			this.NewsScroll.LargeChange = 5;
			this.NewsScroll.Location = new System.Drawing.Point(227, 22);
			this.NewsScroll.Maximum = 91;
			this.NewsScroll.Size = new System.Drawing.Size(13, 92);
			this.NewsScroll.ValueChanged += new System.EventHandler(this.NewsScroll_ValueChanged);
			// 
			// NewsText
			// 
			this.NewsText.Location = new System.Drawing.Point(0, 60);
			this.NewsText.Multiline = true;
			this.NewsText.ReadOnly = true;
			this.NewsText.Size = new System.Drawing.Size(227, 54);
			this.NewsText.Text = "";
			// 
			// NewsTime
			// 
			this.NewsTime.Location = new System.Drawing.Point(4, 44);
			this.NewsTime.Size = new System.Drawing.Size(227, 16);
			// 
			// NewsSource
			// 
			this.NewsSource.Location = new System.Drawing.Point(20, 28);
			this.NewsSource.Size = new System.Drawing.Size(207, 16);
			// 
			// NewsList
			// 
			this.NewsList.Size = new System.Drawing.Size(240, 22);
			this.NewsList.SelectedIndexChanged += new System.EventHandler(this.NewsList_SelectedIndexChanged);
			// 
			// HistStockPanel
			// 
			this.HistStockPanel.Controls.Add(this.panel1);
			this.HistStockPanel.Controls.Add(this.label4);
			this.HistStockPanel.Controls.Add(this.label3);
			this.HistStockPanel.Controls.Add(this.pnlStartDate);
			this.HistStockPanel.Controls.Add(this.pnlEndDate);
			this.HistStockPanel.Controls.Add(this.HistQuoteBut);
			this.HistStockPanel.Controls.Add(this.HistTickerBox);
			this.HistStockPanel.Controls.Add(this.label13);
			this.HistStockPanel.Location = new System.Drawing.Point(0, 32);
			this.HistStockPanel.Size = new System.Drawing.Size(240, 240);
			this.HistStockPanel.Visible = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.Monthly);
			this.panel1.Controls.Add(this.Weekly);
			this.panel1.Controls.Add(this.Daily);
			this.panel1.Location = new System.Drawing.Point(16, 88);
			this.panel1.Size = new System.Drawing.Size(112, 88);
			// 
			// Monthly
			// 
			this.Monthly.Location = new System.Drawing.Point(8, 64);
			this.Monthly.Size = new System.Drawing.Size(80, 16);
			this.Monthly.Text = "Monthly";
			// 
			// Weekly
			// 
			this.Weekly.Checked = true;
			this.Weekly.Location = new System.Drawing.Point(8, 36);
			this.Weekly.Size = new System.Drawing.Size(72, 16);
			this.Weekly.Text = "Weekly";
			// 
			// Daily
			// 
			this.Daily.Location = new System.Drawing.Point(8, 8);
			this.Daily.Size = new System.Drawing.Size(72, 16);
			this.Daily.Text = "Daily";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(136, 48);
			this.label4.Size = new System.Drawing.Size(24, 16);
			this.label4.Text = "To";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 48);
			this.label3.Size = new System.Drawing.Size(40, 16);
			this.label3.Text = "From";
			// 
			// pnlStartDate
			// 
			this.pnlStartDate.Location = new System.Drawing.Point(56, 48);
			this.pnlStartDate.Size = new System.Drawing.Size(72, 24);
			// 
			// pnlEndDate
			// 
			this.pnlEndDate.Location = new System.Drawing.Point(160, 48);
			this.pnlEndDate.Size = new System.Drawing.Size(72, 24);
			// 
			// HistQuoteBut
			// 
			this.HistQuoteBut.Location = new System.Drawing.Point(136, 8);
			this.HistQuoteBut.Size = new System.Drawing.Size(104, 24);
			this.HistQuoteBut.Text = "Get Quote";
			this.HistQuoteBut.Click += new System.EventHandler(this.HistQuoteBut_Click);
			// 
			// HistTickerBox
			// 
			this.HistTickerBox.Location = new System.Drawing.Point(56, 8);
			this.HistTickerBox.Size = new System.Drawing.Size(72, 22);
			this.HistTickerBox.Text = "";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(0, 10);
			this.label13.Size = new System.Drawing.Size(56, 20);
			this.label13.Text = "Ticker:";
			// 
			// StockPanel
			// 
			this.StockPanel.Controls.Add(this.TickerCombo);
			this.StockPanel.Controls.Add(this.lblChange);
			this.StockPanel.Controls.Add(this.Markets);
			this.StockPanel.Controls.Add(this.label11);
			this.StockPanel.Controls.Add(this.Dividend);
			this.StockPanel.Controls.Add(this.AvgDailyVol);
			this.StockPanel.Controls.Add(this.PrevClose);
			this.StockPanel.Controls.Add(this.DayRange);
			this.StockPanel.Controls.Add(this.Volume);
			this.StockPanel.Controls.Add(this.BidAsk);
			this.StockPanel.Controls.Add(this.Change);
			this.StockPanel.Controls.Add(this.TradeTime);
			this.StockPanel.Controls.Add(this.Trade);
			this.StockPanel.Controls.Add(this.Company);
			this.StockPanel.Controls.Add(this.QuoteBut);
			this.StockPanel.Controls.Add(this.TickerBox);
			this.StockPanel.Controls.Add(this.label12);
			this.StockPanel.Location = new System.Drawing.Point(0, 32);
			this.StockPanel.Size = new System.Drawing.Size(240, 240);
			// 
			// TickerCombo
			// 
			this.TickerCombo.Location = new System.Drawing.Point(64, 8);
			this.TickerCombo.Size = new System.Drawing.Size(72, 22);
			this.TickerCombo.Visible = false;
			this.TickerCombo.SelectedIndexChanged += new System.EventHandler(this.TickerCombo_SelectedIndexChanged);
			// 
			// lblChange
			// 
			this.lblChange.Location = new System.Drawing.Point(0, 120);
			this.lblChange.Size = new System.Drawing.Size(60, 16);
			this.lblChange.Text = "Change:";
			// 
			// Markets
			// 
			this.Markets.Location = new System.Drawing.Point(64, 40);
			this.Markets.Size = new System.Drawing.Size(174, 22);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(0, 40);
			this.label11.Size = new System.Drawing.Size(64, 20);
			this.label11.Text = "Market:";
			// 
			// Dividend
			// 
			this.Dividend.Location = new System.Drawing.Point(0, 216);
			this.Dividend.Size = new System.Drawing.Size(240, 16);
			// 
			// AvgDailyVol
			// 
			this.AvgDailyVol.Location = new System.Drawing.Point(0, 200);
			this.AvgDailyVol.Size = new System.Drawing.Size(240, 16);
			// 
			// PrevClose
			// 
			this.PrevClose.Location = new System.Drawing.Point(0, 136);
			this.PrevClose.Size = new System.Drawing.Size(240, 16);
			// 
			// DayRange
			// 
			this.DayRange.Location = new System.Drawing.Point(0, 184);
			this.DayRange.Size = new System.Drawing.Size(240, 16);
			// 
			// Volume
			// 
			this.Volume.Location = new System.Drawing.Point(0, 168);
			this.Volume.Size = new System.Drawing.Size(240, 16);
			// 
			// BidAsk
			// 
			this.BidAsk.Location = new System.Drawing.Point(0, 152);
			this.BidAsk.Size = new System.Drawing.Size(240, 16);
			// 
			// Change
			// 
			this.Change.Location = new System.Drawing.Point(60, 120);
			this.Change.Size = new System.Drawing.Size(180, 16);
			// 
			// TradeTime
			// 
			this.TradeTime.Location = new System.Drawing.Point(0, 104);
			this.TradeTime.Size = new System.Drawing.Size(240, 16);
			// 
			// Trade
			// 
			this.Trade.Location = new System.Drawing.Point(0, 88);
			this.Trade.Size = new System.Drawing.Size(240, 16);
			// 
			// Company
			// 
			this.Company.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.Company.Location = new System.Drawing.Point(0, 72);
			this.Company.Size = new System.Drawing.Size(240, 16);
			// 
			// QuoteBut
			// 
			this.QuoteBut.Location = new System.Drawing.Point(144, 8);
			this.QuoteBut.Size = new System.Drawing.Size(94, 24);
			this.QuoteBut.Text = "Get Quote";
			this.QuoteBut.Click += new System.EventHandler(this.QuoteBut_Click);
			// 
			// TickerBox
			// 
			this.TickerBox.Location = new System.Drawing.Point(64, 8);
			this.TickerBox.Size = new System.Drawing.Size(72, 22);
			this.TickerBox.Text = "";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(0, 10);
			this.label12.Size = new System.Drawing.Size(56, 20);
			this.label12.Text = "Ticker:";
			// 
			// WeatherPanel
			// 
			this.WeatherPanel.Controls.Add(this.ZipCombo);
			this.WeatherPanel.Controls.Add(this.VisPressure);
			this.WeatherPanel.Controls.Add(this.Wind);
			this.WeatherPanel.Controls.Add(this.HeatHum);
			this.WeatherPanel.Controls.Add(this.CondTemp);
			this.WeatherPanel.Controls.Add(this.Moon);
			this.WeatherPanel.Controls.Add(this.pictureBox2);
			this.WeatherPanel.Controls.Add(this.Sun);
			this.WeatherPanel.Controls.Add(this.pictureBox1);
			this.WeatherPanel.Controls.Add(this.Time);
			this.WeatherPanel.Controls.Add(this.City);
			this.WeatherPanel.Controls.Add(this.WeatherBut);
			this.WeatherPanel.Controls.Add(this.ZIPBox);
			this.WeatherPanel.Controls.Add(this.label1);
			this.WeatherPanel.Location = new System.Drawing.Point(0, 32);
			this.WeatherPanel.Size = new System.Drawing.Size(240, 240);
			// 
			// ZipCombo
			// 
			this.ZipCombo.Location = new System.Drawing.Point(70, 6);
			this.ZipCombo.Size = new System.Drawing.Size(64, 22);
			this.ZipCombo.Visible = false;
			this.ZipCombo.SelectedIndexChanged += new System.EventHandler(this.TickerCombo_SelectedIndexChanged);
			// 
			// VisPressure
			// 
			this.VisPressure.Location = new System.Drawing.Point(1, 164);
			this.VisPressure.Size = new System.Drawing.Size(238, 16);
			// 
			// Wind
			// 
			this.Wind.Location = new System.Drawing.Point(1, 148);
			this.Wind.Size = new System.Drawing.Size(238, 16);
			// 
			// HeatHum
			// 
			this.HeatHum.Location = new System.Drawing.Point(1, 132);
			this.HeatHum.Size = new System.Drawing.Size(238, 16);
			// 
			// CondTemp
			// 
			this.CondTemp.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.CondTemp.Location = new System.Drawing.Point(1, 116);
			this.CondTemp.Size = new System.Drawing.Size(216, 16);
			// 
			// Moon
			// 
			this.Moon.Location = new System.Drawing.Point(24, 100);
			this.Moon.Size = new System.Drawing.Size(216, 16);
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(0, 100);
			this.pictureBox2.Size = new System.Drawing.Size(16, 16);
			// 
			// Sun
			// 
			this.Sun.Location = new System.Drawing.Point(24, 84);
			this.Sun.Size = new System.Drawing.Size(216, 16);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 84);
			this.pictureBox1.Size = new System.Drawing.Size(16, 16);
			// 
			// Time
			// 
			this.Time.Location = new System.Drawing.Point(0, 66);
			this.Time.Size = new System.Drawing.Size(240, 16);
			// 
			// City
			// 
			this.City.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.City.Location = new System.Drawing.Point(2, 46);
			this.City.Size = new System.Drawing.Size(238, 16);
			// 
			// WeatherBut
			// 
			this.WeatherBut.Location = new System.Drawing.Point(138, 6);
			this.WeatherBut.Size = new System.Drawing.Size(102, 24);
			this.WeatherBut.Text = "Get Weather";
			this.WeatherBut.Click += new System.EventHandler(this.WeatherBut_Click);
			// 
			// ZIPBox
			// 
			this.ZIPBox.Location = new System.Drawing.Point(70, 6);
			this.ZIPBox.Size = new System.Drawing.Size(64, 22);
			this.ZIPBox.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.Text = "ZIP Code:";
			// 
			// CurrencyPanel
			// 
			this.CurrencyPanel.Controls.Add(this.label5);
			this.CurrencyPanel.Controls.Add(this.TrgCurrency);
			this.CurrencyPanel.Controls.Add(this.label6);
			this.CurrencyPanel.Controls.Add(this.TrgAmount);
			this.CurrencyPanel.Controls.Add(this.label7);
			this.CurrencyPanel.Controls.Add(this.label8);
			this.CurrencyPanel.Controls.Add(this.SrcCurrency);
			this.CurrencyPanel.Controls.Add(this.label9);
			this.CurrencyPanel.Controls.Add(this.ConvertBut);
			this.CurrencyPanel.Controls.Add(this.SrcAmount);
			this.CurrencyPanel.Controls.Add(this.label10);
			this.CurrencyPanel.Location = new System.Drawing.Point(0, 32);
			this.CurrencyPanel.Size = new System.Drawing.Size(240, 240);
			this.CurrencyPanel.Visible = false;
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Underline);
			this.label5.Location = new System.Drawing.Point(4, 112);
			this.label5.Size = new System.Drawing.Size(80, 20);
			this.label5.Text = "Convert Into";
			// 
			// TrgCurrency
			// 
			this.TrgCurrency.Location = new System.Drawing.Point(76, 168);
			this.TrgCurrency.Size = new System.Drawing.Size(160, 22);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(4, 168);
			this.label6.Size = new System.Drawing.Size(72, 20);
			this.label6.Text = "Currency:";
			// 
			// TrgAmount
			// 
			this.TrgAmount.Location = new System.Drawing.Point(76, 136);
			this.TrgAmount.ReadOnly = true;
			this.TrgAmount.Size = new System.Drawing.Size(88, 22);
			this.TrgAmount.Text = "";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(4, 136);
			this.label7.Size = new System.Drawing.Size(64, 20);
			this.label7.Text = "Amount:";
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Underline);
			this.label8.Location = new System.Drawing.Point(0, 8);
			this.label8.Size = new System.Drawing.Size(80, 20);
			this.label8.Text = "Convert From";
			// 
			// SrcCurrency
			// 
			this.SrcCurrency.Location = new System.Drawing.Point(72, 64);
			this.SrcCurrency.Size = new System.Drawing.Size(160, 22);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(0, 64);
			this.label9.Size = new System.Drawing.Size(72, 20);
			this.label9.Text = "Currency:";
			// 
			// ConvertBut
			// 
			this.ConvertBut.Location = new System.Drawing.Point(8, 208);
			this.ConvertBut.Size = new System.Drawing.Size(104, 24);
			this.ConvertBut.Text = "Convert";
			this.ConvertBut.Click += new System.EventHandler(this.ConvertBut_Click);
			// 
			// SrcAmount
			// 
			this.SrcAmount.Location = new System.Drawing.Point(72, 32);
			this.SrcAmount.Size = new System.Drawing.Size(88, 22);
			this.SrcAmount.Text = "";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(0, 32);
			this.label10.Size = new System.Drawing.Size(64, 20);
			this.label10.Text = "Amount:";
			// 
			// menuUpdates
			// 
			this.menuUpdates.Text = "Automatic Updates";
			this.menuUpdates.Click += new System.EventHandler(this.menuUpdates_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 60000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// Form1
			// 
			this.Controls.Add(this.CurrencyPanel);
			this.Controls.Add(this.WeatherPanel);
			this.Controls.Add(this.StockPanel);
			this.Controls.Add(this.NewsPanel);
			this.Controls.Add(this.HistStockPanel);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.Text = "PDA Channels";
			this.Load += new System.EventHandler(this.Form1_Load);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			// Runs the message loop until the form closes.
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// The constructor returned early, so the favorites and licence store are null; close
			// before anything touches them. A window cannot be destroyed while it is still loading,
			// so each close from here waits until loading is over.
			if (lic == null)
			{
				BeginInvoke(new MethodInvoker(Close));
				return;
			}
			// The wait cursor covers the browser, date picker and combo setup and is reset before
			// CheckLicense, which sets its own cursor.
			Cursor.Current = Cursors.WaitCursor;
			// The browser stays hidden until NewsTab shows it.
			browser1.Visible = false;
			browser1.Init();
			browser1.DocumentComplete += new CyroTo.Controls.BrowserEventHandler(this.browser1_DocumentComplete);

			// Each DTPicker is placed inside its placeholder panel through that panel's window
			// handle and sized to fill it; both start at today's date, and HistQuoteBut_Click
			// reads them through DTPTime.
			startDT = new DTPicker();
			startDT.Load_DTPicker(EnumWindows.GetHWnd(pnlStartDate), pnlStartDate.Size.Width, pnlStartDate.Size.Height) ;
			startDT.DTPicker_SetDate(DateTime.Now);

			endDT = new DTPicker();
			endDT.Load_DTPicker(EnumWindows.GetHWnd(pnlEndDate), pnlEndDate.Size.Width, pnlEndDate.Size.Height) ;
			endDT.DTPicker_SetDate(DateTime.Now);

			// Drop-down lists keep users from typing, so each selection is one of the listed
			// currencies and its index is valid in CurrencyCodeList.
			SrcCurrency.DropDownStyle = ComboBoxStyle.DropDownList;
			TrgCurrency.DropDownStyle = ComboBoxStyle.DropDownList;
			// Must run before any tab shows, because GetStocks indexes MarketCodeList by the
			// Markets selection.
			PopulateComboBoxes();

			// With no stored stock, news or weather favorites, start in manual entry mode instead
			// of favorites mode.
			if (favStock.Count == 0 && favNews.Count == 0 && favWeather.Count == 0)
				menuGetFav.Checked = false;

			// Syncs the Add and Delete menu items with the mode just chosen.
			SetupMenu(menuGetFav.Checked);
			Cursor.Current = Cursors.Default;
			// Reports its outcome only through tempLicKey, which is tested just below.
			CheckLicense();

			// CheckLicense leaves tempLicKey empty when no valid key was entered; the app cannot
			// run without one.
			if (tempLicKey == "")
			{
				BeginInvoke(new MethodInvoker(Close));
				return;
			}

			// Setting SelectedIndex to the index it already has raises no SelectedIndexChanged, so
			// the initial tab is set up here.
			Tab_SelChanged(tabControl1, EventArgs.Empty); // Force to initial tab
		}

		private void PopulateComboBoxes()
		{
			// Const.xml is an embedded resource; its root's children named "Currencies" and
			// "Markets" fill the combo boxes, and any other children are ignored.
			Stream xmlStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PDAChannels.Const.xml");
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(xmlStream);
			// The scan covers the children of the document's first node.
			XmlNode root = xmlDoc.FirstChild;
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.Name == "Currencies")
					PopulateCurrencies(node);
				if (node.Name == "Markets")
					PopulateMarkets(node);
			}
		}

		/// <summary>
		/// Combo item i always matches CurrencyCodeList[i]. Each child needs a "value" attribute or
		/// this throws. The default is the "USD" entry, or the first entry if none has that code.
		/// </summary>
		private void PopulateCurrencies(XmlNode node)
		{
			// Both arrays are sized to the child count, so every child is expected to be a
			// currency entry.
			CurrencyList = new string[node.ChildNodes.Count];
			CurrencyCodeList = new string[node.ChildNodes.Count];
			int iniUSD = 0;
			foreach (XmlNode child in node.ChildNodes)
			{
				// Only CR and LF are trimmed from the ends, so spaces and tabs stay: "\r\n
				// Euro\r\n" becomes "  Euro".
				CurrencyList[CurrencyLength] = child.InnerText.Trim(new char[] {'\r','\n'});
				SrcCurrency.Items.Add(CurrencyList[CurrencyLength]);
				TrgCurrency.Items.Add(CurrencyList[CurrencyLength]);
				CurrencyCodeList[CurrencyLength] = child.Attributes["value"].Value;
				// If more than one entry has this code, the last one becomes the default.
				if (CurrencyCodeList[CurrencyLength] == "USD")
					iniUSD = CurrencyLength;
				CurrencyLength++;
			}
			// Both sides start on the same currency, so a first Convert just copies the amount
			// with no service call.
			SrcCurrency.SelectedIndex = iniUSD;
			TrgCurrency.SelectedIndex = iniUSD;
		}

		/// <summary>
		/// Same layout as the currency list: combo item i matches MarketCodeList[i]. The default is
		/// "US", or the first entry if none has that code.
		/// </summary>
		private void PopulateMarkets(XmlNode node)
		{
			MarketList = new string[node.ChildNodes.Count];
			MarketCodeList = new string[node.ChildNodes.Count];
			int iniUS = 0;
			foreach (XmlNode child in node.ChildNodes)
			{
				MarketList[MarketLength] = child.InnerText.Trim(new char[] {'\r','\n'});
				Markets.Items.Add(MarketList[MarketLength]);
				MarketCodeList[MarketLength] = child.Attributes["value"].Value;
				// As with currencies, the last "US" entry wins if there are several.
				if (MarketCodeList[MarketLength] == "US")
					iniUS = MarketLength;
				MarketLength++;
			}
			Markets.SelectedIndex = iniUS;
		}

		/// <summary>
		/// Tries keys in a fixed order: first the probe of the service address, then the key
		/// already in tempLicKey, then the key saved in the store, then a prompt repeated until a
		/// key passes.
		/// </summary>
		private void CheckLicense()
		{
			Cursor.Current = Cursors.WaitCursor;
			com.innerhost.webs.zalvarix.WeatherFetcher zalvarix = new com.innerhost.webs.zalvarix.WeatherFetcher();
			// Probes the weather service address as a general reachability test before any licence
			// call.
			if (!CheckConnection.Once(zalvarix.Url))
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("No connection to server is available!", "Error");
				BeginInvoke(new MethodInvoker(Close));
			}
			Cursor.Current = Cursors.Default;

			if (tempLicKey != "")
			{
				// Checks the key already in tempLicKey first; a pass skips the stored licence and
				// the prompt.
				if (license.Check())
					return;

				if (lic.Trial)
				{
					Cursor.Current = Cursors.Default;
					MessageBox.Show("No connection to server is available!", "Error");
					BeginInvoke(new MethodInvoker(Close));
				}
			}

			// Next tries the key saved in the licence store; a saved key that fails is deleted so
			// the prompt below starts clean.
			int nCount = license.Count;
			if (nCount > 0)
			{
				license.Get();
				if (license.Check())
					return;

				license.Delete();
			}

			Cursor.Current = Cursors.Default;
			
			// Repeats license.Get until license.Check passes. An empty key (the user gave up)
			// closes the form; only a passing key is saved.
			do
			{
				license.Get();

				if (tempLicKey == "")
				{
					BeginInvoke(new MethodInvoker(Close));
					return;
				}
			}
			while (!license.Check());

			// Only a key that passed Check reaches this point; Save then writes the store to its
			// file so the key can be found in the store on a later start.
			license.Add("LicCode", tempLicKey);
			license.Save();
		}

		/// <summary>
		/// Called from the constructor after the intervals are read and again after the updates
		/// dialog closes. Resetting tickCount makes the minute count start over with the new
		/// intervals.
		/// </summary>
		void CheckAutomaticUpdates()
		{
			tickCount = 0;
			favStock.Interval = updStock;
			favNews.Interval = updNews;
			favWeather.Interval = updWeather;
			// Currency favorites never refresh automatically.
			favCur.Interval = 0;
			// Only turns the timer on; each favorite set with Interval 0 is skipped on every tick.
			if ((updWeather > 0) || (updNews > 0) || (updStock > 0))
				timer1.Enabled = true;
		}

		// Events
		private void Tab_SelChanged(object sender, System.EventArgs e)
		{
			SetupMenu(menuGetFav.Checked);

			// The index follows the order in which InitializeComponent adds the pages: Weather 0,
			// News 1, Stock Quotes 2, Currency 3.
			switch(tabControl1.SelectedIndex)
			{
				case 0:
					WeatherTab();
					break;
				case 1:
					NewsTab();
					break;
				case 2:
					StockTab();
					break;
				case 3:
					CurrencyTab();
					break;
				case 4:
					HistStockTab();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Shows or hides every child as well as the panel, so callers must hide combos they need
		/// hidden after showing the panel.
		/// </summary>
		void SelectPanel(Panel panel, bool bVisible)
		{
			// The panel's own visibility and its children's visibility are set together.
			panel.Visible = bVisible;
			foreach(System.Windows.Forms.Control ctrl in panel.Controls)
				ctrl.Visible = bVisible;
			
			if (bVisible)
			{
				// Update paints the invalidated area at once instead of waiting for the next paint
				// message, so the panel shows before any slow service call that follows.
				panel.Invalidate();
				panel.Update();
			}
		}

		/// <summary>
		/// WEATHER TAB
		/// </summary>
		private void WeatherTab()
		{
			// The target panel is shown first and the others hidden afterwards; each tab method
			// follows the same pattern.
			SelectPanel(WeatherPanel, true);

			// Hidden after SelectPanel made it visible; only the favorites code shows it again.
			ZipCombo.Visible = false;

			SelectPanel(StockPanel, false);
			SelectPanel(NewsPanel, false);
			SelectPanel(HistStockPanel, false);
			SelectPanel(CurrencyPanel, false);
			
			// Fav must point at the weather favorites before Get runs, so the favorites fill this
			// panel rather than another tab's.
			Fav = favWeather;
			browser1.Visible = false;
			PrepareWeather();
			if (menuGetFav.Checked)
				Fav.Get();
		}

		/// <summary>
		/// Any exception from the service call or the formatting is swallowed, so a failed request
		/// leaves the labels as they were, which is blank when PrepareWeather ran first.
		/// </summary>
		internal void GetWeather(string zip)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				com.innerhost.webs.zalvarix.WeatherFetcher zalvarix = new com.innerhost.webs.zalvarix.WeatherFetcher();
				com.innerhost.webs.zalvarix.Weather myWeather;
				myWeather = zalvarix.GetLicWeather(zip, tempLicKey);
				// A null City is how the service reports an unknown ZIP code.
				if (myWeather.City == null)
				{
					City.Text = "Invalid ZIP code";
				}
				else
				{
					// Example: City "Springfield" and State "IL" are shown as "Springfield, IL".
					City.Text = myWeather.City + ", " + myWeather.State;
					Time.Text = myWeather.Time;
					Sun.Text = String.Format("Rise: {0}  Set: {1}", myWeather.Sunrise, myWeather.Sunset);
					Moon.Text = String.Format("Rise: {0}  Set: {1}", myWeather.Moonrise, myWeather.Moonset);
					CondTemp.Text = myWeather.Conditions + ", " + myWeather.Temperature + "ºF";
					HeatHum.Text = String.Format("Humidity: {0}  Heat Index: {1}", myWeather.Humidity, myWeather.Heatindex);
					// Units are added only to real readings, so "N/A" stays bare.
					if (myWeather.Wind != "N/A")
						myWeather.Wind += " knots";
					if (myWeather.Windchill != "N/A")
						myWeather.Windchill += "ºF";
					Wind.Text = String.Format("Wind: {0}  Windchill: {1}", myWeather.Wind, myWeather.Windchill);
					// Any visibility reading containing "999" is shown as "N/A".
					if (myWeather.Visibility.IndexOf("999") >= 0)
						myWeather.Visibility = "N/A";
					VisPressure.Text = String.Format("Visibility: {0}  Pressure: {1}", myWeather.Visibility, myWeather.Pressure);
				}
				Invalidate(WeatherPanel.ClientRectangle);
				Update();
			}
			catch (Exception)
			{
			}

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Blanks every weather label so that old values never appear beside a new reply.
		/// </summary>
		internal void PrepareWeather()
		{
			City.Text = " ";
			Time.Text = " ";
			Sun.Text = " ";
			Moon.Text = " ";
			CondTemp.Text = " ";
			HeatHum.Text = " ";
			Wind.Text = " ";
			VisPressure.Text = " ";
			Invalidate(WeatherPanel.ClientRectangle);
			Update();
		}

		/// <summary>
		/// Same manual-or-favorites test as QuoteBut_Click, using ZIPBox.
		/// </summary>
		private void WeatherBut_Click(object sender, System.EventArgs e)
		{
			// A visible ZIPBox means manual entry mode; otherwise favorites mode is on and the
			// current favorites are refreshed.
			if (ZIPBox.Visible)
			{
				PrepareWeather();
				GetWeather(ZIPBox.Text);
			}
			else
				Fav.Refresh();
		}

		/// <summary>
		/// STOCK TAB
		/// </summary>
		private void StockTab()
		{
			SelectPanel(WeatherPanel, false);
			SelectPanel(StockPanel, true);

			// Re-hidden after SelectPanel showed every child; ShowStock shows lblChange again once
			// a quote arrives.
			lblChange.Visible = false;
			TickerCombo.Visible = false;

			SelectPanel(NewsPanel, false);
			SelectPanel(HistStockPanel, false);
			SelectPanel(CurrencyPanel, false);
			
			Fav = favStock;
			browser1.Visible = false;
			PrepareStock();
			// In favorites mode the market selector is disabled, so GetStocks sends tickers
			// without a market suffix.
			if (menuGetFav.Checked)
			{
				// Get runs before Markets is disabled, so any quotes Get requests are built while
				// the selector is still in the state the previous mode left it in.
				Fav.Get();
				Markets.Enabled = false;
			}
			else
				Markets.Enabled = true;
		}

		/// <summary>
		/// Blanks the quote labels and hides the "Change:" caption until ShowStock has a quote.
		/// </summary>
		internal void PrepareStock()
		{
			Company.Text = " ";
			Trade.Text = " ";
			TradeTime.Text = " ";
			Change.Text = " ";
			PrevClose.Text = " ";
			BidAsk.Text = " ";
			Volume.Text = " ";
			DayRange.Text = " ";
			AvgDailyVol.Text = " ";
			Dividend.Text = " ";

			lblChange.Visible = false;

			Invalidate(StockPanel.ClientRectangle);
			Update();
		}

		internal void ShowStock(com.innerhost.webs.zalvarix1.Stock stock)
		{
			Company.Text = String.Format("{0} ({1}:{2})",
				stock.CompanyName, stock.StockExchange, stock.Symbol);
			Trade.Text = "Last Trade: " + stock.LastPrice;
			TradeTime.Text = "Trade Time: " + stock.LastTradeDate + "  " + stock.LastTradeTime;
			lblChange.Visible = true;
			// If the Parse below throws, the labels set above keep their values and those below
			// keep the blanks from PrepareStock.
			Change.Text = String.Format("{0} ({1})", stock.PriceChange, stock.PercentageChange);

			// Throws on a non-numeric change; GetStocks catches it and then returns null.
			double dChange = double.Parse(stock.PriceChange);
			// Example: "1.25" gives green, "-0.50" gives red and "0.00" gives black.
			if (dChange > 0)
				Change.ForeColor = System.Drawing.Color.Green;
			else if (dChange < 0)
				Change.ForeColor = System.Drawing.Color.Red;
			else
				Change.ForeColor = System.Drawing.Color.Black;

			PrevClose.Text = "Previous Close: " + stock.PreviousClose;
			BidAsk.Text = String.Format("Open: {0} Bid: {1} Ask: {2}",
				stock.TodayOpen, stock.BidPrice, stock.AskPrice);
			Volume.Text = "Volume: " + stock.Volume;
			DayRange.Text = "Day Range: " + stock.DayRange;
			AvgDailyVol.Text = "Average Daily Volume: " + stock.AvgDialyVol;
			Dividend.Text = String.Format("Dividend: {0} P/E: {1}", stock.Dividend, stock.PE);
		}

		/// <summary>
		/// Returns the service's array even when it reports "Ticker not found", or null when the
		/// call or ShowStock throws.
		/// </summary>
		internal com.innerhost.webs.zalvarix1.Stock[] GetStocks(string[] ticks)
		{
			Cursor.Current = Cursors.WaitCursor;
			// A suffix is added only when the selector is enabled and not on "US". For example,
			// ticker "ABC" with market code "XX" is sent as "ABC.XX".
			bool bAddSuffix = (Markets.Enabled) && (MarketCodeList[Markets.SelectedIndex] != "US");
			// Works on a copy so the caller's ticker array is never changed by the suffixing.
			string[] tick = new string[ticks.Length];
			for (int i = 0; i < ticks.Length; i++)
			{
				if (bAddSuffix)
					tick[i] = ticks[i] + "." + MarketCodeList[Markets.SelectedIndex];
				else
					tick[i] = ticks[i];
			}

			try
			{
				com.innerhost.webs.zalvarix1.StockServices zalvarix1 = 
					new com.innerhost.webs.zalvarix1.StockServices();
				com.innerhost.webs.zalvarix1.Stock[] Stocks = zalvarix1.GetLicQuotes(tick, "", tempLicKey);
				// An empty array or a null first entry means the ticker was not found.
				if ((Stocks.Length == 0) || (Stocks[0] == null))
				{
					Company.Text = "Ticker not found";
				}
				else
				{
					// In favorites mode the caller displays the returned quotes itself.
					if (!menuGetFav.Checked)
						ShowStock(Stocks[0]);
					Invalidate(StockPanel.ClientRectangle);
					Update();
				}
				Cursor.Current = Cursors.Default;
				// The wait cursor is reset on both the return path and the exception path.
				return Stocks;
			}
			catch (Exception)
			{
			}
			Cursor.Current = Cursors.Default;
			return null;
		}
		
		private void QuoteBut_Click(object sender, System.EventArgs e)
		{
			// A visible TickerBox means manual entry mode, as in WeatherBut_Click.
			if (TickerBox.Visible)
			{
				PrepareStock();
				GetStocks(new string[] {TickerBox.Text});
			}
			else
				Fav.Refresh();
		}

		/// <summary>
		/// NEWS TAB
		/// </summary>
		private void NewsTab()
		{
			SelectPanel(WeatherPanel, false);
			SelectPanel(StockPanel, false);
			SelectPanel(NewsPanel, true);
			SelectPanel(HistStockPanel, false);
			SelectPanel(CurrencyPanel, false);
			
			Fav = favNews;
			// The news tab is the only one that shows the browser; every other tab hides it.
			browser1.Visible = true;

			if (menuGetFav.Checked)
			{
				Fav.Get();
			}
			else
				GetNewsCategories(0);
		}

		/// <summary>
		/// sel is an index into the sorted category names, not the service's order.
		/// </summary>
		internal void GetNewsCategories(int sel)
		{
			// Categories load only once. menuGetFav_Click clears the list so the next call loads
			// them again.
			if (NewsList.Items.Count == 0)
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					com.innerhost.webs.zalvarix4.BusinessNews zalvarix4 = new com.innerhost.webs.zalvarix4.BusinessNews();
					com.innerhost.webs.zalvarix4.NewsCategory[] Categories;
					Categories = zalvarix4.GetLicNewsCategory(tempLicKey);
					ArrayList list = new ArrayList();
					foreach (com.innerhost.webs.zalvarix4.NewsCategory cat in Categories)
						list.Add(cat.Name);
					// ArrayList.Sort uses the default comparer, so categories appear in
					// alphabetical order.
					list.Sort();
					for(int i = 0; i < list.Count; i++)
						NewsList.Items.Add(list[i].ToString());

					// Falls back to the first category if the requested index is past the end of
					// the list.
					if (sel >= list.Count)
						sel = 0;
					// Setting the index fires NewsList_SelectedIndexChanged, which loads that
					// category's headlines.
					NewsList.SelectedIndex = sel;
				}
				catch (Exception)
				{
				}
				Cursor.Current = Cursors.Default;
			}
		}

		private void NewsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				com.innerhost.webs.zalvarix4.BusinessNews zalvarix4 = new com.innerhost.webs.zalvarix4.BusinessNews();
				// The category name is sent as shown, taken from the combo item at the selected
				// index.
				ShortNewsList = zalvarix4.GetLicIndustryNews(NewsList.Items[NewsList.SelectedIndex].ToString(), tempLicKey);
				NewsScroll.Minimum = 0;
				// The scroll bar value is used directly as the headline index. A user can scroll
				// only to Maximum - LargeChange + 1, so that is Length - 1.
				NewsScroll.Maximum = ShortNewsList == null ? 0 : ShortNewsList.Length + NewsScroll.LargeChange - 2;
				NewsScroll.Value = 0;
				// Called by hand so the first headline shows even if Value was already 0 and
				// ValueChanged does not fire.
				NewsScroll_ValueChanged(null, null);
			}
			catch (Exception)
			{
			}
			Cursor.Current = Cursors.Default;
		}

		private void NewsScroll_ValueChanged(object sender, System.EventArgs e)
		{
			// With no headline list the three fields are cleared rather than left showing an older
			// category.
			if (ShortNewsList != null)
			{
				NewsSource.Text = ShortNewsList[NewsScroll.Value].Source;
				NewsTime.Text = ShortNewsList[NewsScroll.Value].Time;
				NewsText.Text = ShortNewsList[NewsScroll.Value].Headline;
			}
			else
			{
				NewsSource.Text = "";
				NewsTime.Text = "";
				NewsText.Text = "";
			}
		}

		/// <summary>
		/// Opens the full story behind the headline at the current scroll position.
		/// </summary>
		private void imageButton1_Click(object sender, System.EventArgs e)
		{
			if (ShortNewsList != null)
			{
				Cursor.Current = Cursors.WaitCursor;
				// Setting Text makes the browser navigate; browser1_DocumentComplete restores the
				// cursor when the page finishes loading.
				browser1.Text = ShortNewsList[NewsScroll.Value].Url;
			}
		}

		private void browser1_DocumentComplete(object sender, CyroTo.Controls.NM_HTMLVIEW e)
		{
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// HISTORICAL STOCK QUOTES TAB
		/// </summary>
		private void HistStockTab()
		{
			SelectPanel(WeatherPanel, false);
			SelectPanel(StockPanel, false);
			SelectPanel(NewsPanel, false);
			SelectPanel(HistStockPanel, true);
			SelectPanel(CurrencyPanel, false);
			
			// Shares the stock favorites with the quote tab.
			Fav = favStock;
			browser1.Visible = false;
		}

		private void HistQuoteBut_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Weekly is the default when no radio button is checked.
				string TimeFrame = "w";
				if (Daily.Checked)
					TimeFrame = "d";
				else if (Weekly.Checked)
					TimeFrame = "w";
				else if (Monthly.Checked)
					TimeFrame = "m";

				com.innerhost.webs.zalvarix3.HistoricalStockQuotes zalvarix3 = 
					new com.innerhost.webs.zalvarix3.HistoricalStockQuotes();
				com.innerhost.webs.zalvarix3.HistoricalStockRequest zalvarix3_req =
                    new com.innerhost.webs.zalvarix3.HistoricalStockRequest();

				// Day and month are sent without leading zeros: 5 March becomes "5" and "3".
				zalvarix3_req.BeginDay = startDT.DTPTime.Day.ToString();
				zalvarix3_req.BeginMonth = startDT.DTPTime.Month.ToString();
				// The service takes two-digit years, so a year of 2xyz is sent as "yz".
				zalvarix3_req.BeginYear = startDT.DTPTime.Year.ToString().Substring(2);
				zalvarix3_req.EndDay = endDT.DTPTime.Day.ToString();
				zalvarix3_req.EndMonth = endDT.DTPTime.Month.ToString();
				zalvarix3_req.EndYear = endDT.DTPTime.Year.ToString().Substring(2);
				zalvarix3_req.Ticker = HistTickerBox.Text;
				zalvarix3_req.TimeFrame = TimeFrame;
				com.innerhost.webs.zalvarix3.HistoricalStock[] hs;
				// Any exception, including one from the pickers or the service, is swallowed by
				// the empty catch below.
				hs = zalvarix3.GetLicQuotes(zalvarix3_req, tempLicKey);
				if (hs.Length > 0)
				{
					com.innerhost.webs.zalvarix3.HistoricalStock stocks = hs[0];
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// CURRENCY TAB
		/// </summary>
		private void CurrencyTab()
		{
			SelectPanel(WeatherPanel, false);
			SelectPanel(StockPanel, false);
			SelectPanel(NewsPanel, false);
			SelectPanel(HistStockPanel, false);
			SelectPanel(CurrencyPanel, true);
			
			// favCur's Interval is held at 0, so the timer never refreshes this tab.
			Fav = favCur;
			browser1.Visible = false;
		}

		private void ConvertBut_Click(object sender, System.EventArgs e)
		{
			try
			{
				int iSrc = SrcCurrency.SelectedIndex;
				int iDest = TrgCurrency.SelectedIndex;

				// Same currency on both sides copies the amount and makes no service call.
				if (iSrc == iDest)
					TrgAmount.Text = SrcAmount.Text;
				else
				{
					com.innerhost.webs.zalvarix2.Currencyws ws = new com.innerhost.webs.zalvarix2.Currencyws();
					string strRate;
					// Codes are picked by combo index through the parallel CurrencyCodeList built
					// in PopulateCurrencies.
					strRate = ws.GetLicRate(CurrencyCodeList[iSrc], CurrencyCodeList[iDest], tempLicKey);
					// A null or empty rate reply is shown as "Error". A non-numeric rate or amount
					// throws and ends in the same "Error" text.
					if (strRate == null || strRate == "")
						TrgAmount.Text = "Error";
					else
					{
						// double.Parse uses the current culture, so the decimal separator in both
						// the rate and the amount must match it.
						double dbRate = double.Parse(strRate);
						double dbSrc = double.Parse(SrcAmount.Text);
						// Example: an amount of 10 at a rate of 1.5 gives 15.
						double dbTrg = dbSrc * dbRate;
						TrgAmount.Text = dbTrg.ToString();
					}
				}

				Invalidate(CurrencyPanel.ClientRectangle);
				Update();
			}
			catch (Exception)
			{
				TrgAmount.Text = "Error";
			}
		}

		private void menuRefresh_Click(object sender, System.EventArgs e)
		{
			// Refreshes the visible tab's favorites whichever mode is on.
			Fav.Refresh();
		}

		private void menuAddFav_Click(object sender, System.EventArgs e)
		{
			// Update is called before Add, so Add works on current data.
			Fav.Update();
			Fav.Add();
		}

		private void menuGetFav_Click(object sender, System.EventArgs e)
		{
			// The toggle comes first so that everything below sees the new mode.
			menuGetFav.Checked = !menuGetFav.Checked;
			// Clearing the list forces GetNewsCategories to load the categories again after the
			// mode switch.
			NewsList.Items.Clear();
			// Starts at the first favorite after the mode switch.
			Fav.Selection = 0;
			// SetupMenu returns its argument, so the new checked state decides between Get and
			// Unget.
			if (SetupMenu(menuGetFav.Checked))
				Fav.Get();
			else
				Fav.Unget();
		}

		/// <summary>
		/// Favorites mode allows Delete but not Add; manual mode allows Add but not Delete.
		/// </summary>
		internal bool SetupMenu(bool bCheck)
		{
			if (bCheck)
			{
				menuDeleteFav.Enabled = true;
				menuAddFav.Enabled = false;
				return true;
			}
			else
			{
				menuDeleteFav.Enabled = false;
				menuAddFav.Enabled = true;
				return false;
			}
		}

		private void TickerCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Shared by TickerCombo and ZipCombo; it passes the index of whichever combo raised
			// the event to the active favorites. Removing the selected item leaves none (-1) for
			// a moment, with nothing to show.
			if (((System.Windows.Forms.ComboBox)sender).SelectedIndex >= 0)
				Fav.SelectItem(((System.Windows.Forms.ComboBox)sender).SelectedIndex);
		}

		private void menuDeleteFav_Click(object sender, System.EventArgs e)
		{
			// Acts on the visible tab's favorites.
			Fav.Delete();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuUpdates_Click(object sender, System.EventArgs e)
		{
			// Stopped while the dialog is open; CheckAutomaticUpdates restarts it and resets
			// tickCount.
			timer1.Enabled = false;
			// A zero interval is shown as a blank field; 15 is shown as "15".
			Form3 form = new Form3();
			form.WeatherUpd.Text = updWeather == 0 ? "" : updWeather.ToString();
			form.StockUpd.Text = updStock == 0 ? "" : updStock.ToString();
			form.NewsUpd.Text = updNews == 0 ? "" : updNews.ToString();
			if (form.ShowDialog() == DialogResult.OK)
			{
				// A blank field is zero, which stops those updates, as it is when read back from
				// the store.
				updWeather = form.WeatherUpd.Text == "" ? 0 : int.Parse(form.WeatherUpd.Text);
				updStock = form.StockUpd.Text == "" ? 0 : int.Parse(form.StockUpd.Text);
				updNews = form.NewsUpd.Text == "" ? 0 : int.Parse(form.NewsUpd.Text);
				// The text is stored as typed, so a blank field is saved as blank, which reads
				// back as 0.
				license.Set("WeatherUpd", form.WeatherUpd.Text);
				license.Set("StockUpd", form.StockUpd.Text);
				license.Set("NewsUpd", form.NewsUpd.Text);
				license.Save();
			}

			// Runs after OK and after Cancel alike, so the stopped timer restarts either way.
			CheckAutomaticUpdates();
		}

		/// <summary>
		/// tickCount is not reset by a tab switch. Example: with tickCount at 7, switching to a tab
		/// whose Interval is 5 means its first refresh comes at tick 10.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// The timer ticks every 60000 ms, so Interval counts minutes. Only the active tab's
			// favorites refresh. Example: with Interval 5, refreshes happen on ticks 5, 10, 15 and
			// so on.
			if ((++tickCount > 0) &&
				(Fav.Interval > 0) &&
				((tickCount % Fav.Interval) == 0))
				Fav.Refresh();
		}
	}
}
