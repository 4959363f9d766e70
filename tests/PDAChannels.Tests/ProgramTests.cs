using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace PDAChannels.Tests
{
	/// <summary>
	/// What a user does with PDA Channels, each from where the user starts it to what the window
	/// shows.
	/// </summary>
	public class ProgramTests
	{
		static void Tab(Channels c, int index)
		{
			// Pump lets the tab change handlers run before anything is asserted.
			c.Get<TabControl>("tabControl1").SelectedIndex = index;
			Channels.Pump();
		}

		static string[] Items(ComboBox combo)
		{
			List<string> items = new List<string>();
			foreach (object item in combo.Items)
				items.Add(item.ToString());
			return items.ToArray();
		}

		static string[] Favourites(Channels c, string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(c.FileOf(name));
			List<string> items = new List<string>();
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				items.Add(node.InnerText);
			return items.ToArray();
		}

		static string Stored(Channels c, string element)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(c.FileOf("License"));
			XmlNode node = doc.DocumentElement.SelectSingleNode(element);
			// Null for a missing element, so a test can tell it apart from a stored empty value.
			return node == null ? null : node.InnerText;
		}

		static void Select(ComboBox combo, string text)
		{
			// An unknown text gives index -1, which clears the selection instead of throwing.
			combo.SelectedIndex = Array.IndexOf(Items(combo), text);
			Channels.Pump();
		}

		[Fact]
		public void StartWithoutLicenceShowsRefusalAndCloses()
		{
			string message;
			// Refused builds the form with no licence file; showing it must dispose it at once.
			Form1 form = Channels.Refused(out message);
			Assert.Equal("Cannot load license", message);
			Assert.Null(form.lic);
			form.Show();
			Channels.Pump();
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void StartWithoutServerSaysSo()
		{
			using (Channels c = new Channels())
			{
				// Sends every default web request through a local proxy address the test expects
				// to fail, so the server check at start cannot connect.
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1/");
				// Dialogs are answered in queue order: two message boxes are closed, then the
				// licence form is cancelled.
				Dialogs dialogs = new Dialogs().CloseMessage().CloseMessage().Then<Form2>(f => f.DialogResult = DialogResult.Cancel);
				using (dialogs)
					c.Load(dialogs);
				Assert.Equal("No connection to server is available!", dialogs.Seen[0]);
				Assert.True(c.Form.IsDisposed);
			}
		}

		[Fact]
		public void WebLicenceKeyIsAskedForUntilGivenUpAndNoneIsSaved()
		{
			using (Channels c = new Channels(trial: false))
			{
				Dialogs dialogs = new Dialogs()
					.Then<Form2>(f => { f.LicenseCodeBox.Text = "12345-67890123-4567-8901-2345-678901234567"; f.DialogResult = DialogResult.OK; })
					.Then<Form2>(f => f.DialogResult = DialogResult.Cancel);
				using (dialogs)
					c.Load(dialogs);
				// Pending 0 means both queued licence forms were shown, so a rejected key leads to
				// a second request.
				Assert.Equal(0, dialogs.Pending);
				Assert.Equal(new[] { "License", "License" }, dialogs.Seen.ToArray());
				// Giving up leaves the shared temporary key empty, not holding the rejected entry.
				Assert.Equal("", Form1.tempLicKey);
				Assert.True(c.Form.IsDisposed);
				// Null here means no LicCode element was written, which differs from an empty one.
				Assert.Null(Stored(c, "LicCode"));
			}
		}

		[Fact]
		public void StoredWebLicenceKeyThatFailsIsAskedForAgain()
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			data["License"] = "<License><LicCode>99999-00000000-0000-0000-0000-000000000000</LicCode><WeatherUpd /><StockUpd /><NewsUpd /></License>";
			using (Channels c = new Channels(trial: false, data: data))
			{
				// Only one Cancel is queued, so a stored key that fails must lead straight to the
				// licence form.
				Dialogs dialogs = new Dialogs().Then<Form2>(f => f.DialogResult = DialogResult.Cancel);
				using (dialogs)
					c.Load(dialogs);
				Assert.Equal(0, dialogs.Pending);
				Assert.True(c.Form.IsDisposed);
			}
		}

		[Fact]
		public void WeatherOfZipCode()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Assert.True(c.Get<Panel>("WeatherPanel").Visible);
				Assert.False(c.Get<Panel>("StockPanel").Visible);
				Assert.False(c.Get<Panel>("NewsPanel").Visible);
				c.Form.ZIPBox.Text = "90002";
				c.Click("WeatherBut");
				Assert.Equal("Los Angeles, CA", c.Text("City"));
				Assert.Equal("10:53 AM PST", c.Text("Time"));
				Assert.Equal("Rise: 6:52 AM  Set: 4:45 PM", c.Text("Sun"));
				Assert.Equal("Rise: 11:20 AM  Set: 10:02 PM", c.Text("Moon"));
				Assert.Equal("Sunny, 68ºF", c.Text("CondTemp"));
				Assert.Equal("Humidity: 45%  Heat Index: 68", c.Text("HeatHum"));
				Assert.Equal("Wind: W 8 knots  Windchill: N/A", c.Text("Wind"));
				Assert.Equal("Visibility: 10 miles  Pressure: 30.01 in", c.Text("VisPressure"));

				// Units go on real readings only, and a visibility of 999 is not one.
				c.Form.ZIPBox.Text = "10001";
				c.Click("WeatherBut");
				Assert.Equal("Wind: NW 12 knots  Windchill: 27ºF", c.Text("Wind"));
				Assert.Equal("Visibility: N/A  Pressure: 29.92 in", c.Text("VisPressure"));

				c.Form.ZIPBox.Text = "00000";
				c.Click("WeatherBut");
				Assert.Equal("Invalid ZIP code", c.Text("City"));
				Assert.Equal(" ", c.Text("Wind"));
			}
		}

		[Fact]
		public void StockQuoteOfTicker()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 2);
				c.Form.TickerBox.Text = "MSFT";
				c.Click("QuoteBut");
				Assert.Equal("Microsoft Corp (NasdaqNM:MSFT)", c.Text("Company"));
				Assert.Equal("Last Trade: 27.15", c.Text("Trade"));
				Assert.Equal("Trade Time: 12/13/2004  4:00pm", c.Text("TradeTime"));
				Assert.Equal("+0.35 (+1.31%)", c.Text("Change"));
				Assert.Equal(Color.Green, c.Get<Label>("Change").ForeColor);
				Assert.Equal("Previous Close: 26.80", c.Text("PrevClose"));
				Assert.Equal("Open: 26.85 Bid: 27.14 Ask: 27.16", c.Text("BidAsk"));
				Assert.Equal("Volume: 61,200,400", c.Text("Volume"));
				Assert.Equal("Day Range: 26.80 - 27.20", c.Text("DayRange"));
				Assert.Equal("Average Daily Volume: 63,450,000", c.Text("AvgDailyVol"));
				Assert.Equal("Dividend: 0.32 P/E: 33.10", c.Text("Dividend"));
				Assert.True(c.Form.lblChange.Visible);

				c.Form.TickerBox.Text = "IBM";
				c.Click("QuoteBut");
				Assert.Equal(Color.Red, c.Get<Label>("Change").ForeColor);

				// Another market sends the ticker with its suffix.
				Select(c.Form.Markets, "London");
				c.Form.TickerBox.Text = "VOD";
				c.Click("QuoteBut");
				Assert.Equal("Vodafone Group (London:VOD.L)", c.Text("Company"));
				Assert.Equal(Color.Black, c.Get<Label>("Change").ForeColor);

				Select(c.Form.Markets, "United States");
				c.Form.TickerBox.Text = "NOPE";
				c.Click("QuoteBut");
				Assert.Equal("Ticker not found", c.Text("Company"));
				Assert.False(c.Form.lblChange.Visible);
			}
		}

		[Fact]
		public void NewsCategoriesAndHeadlines()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 1);
				Assert.True(c.Get<Panel>("NewsPanel").Visible);
				Assert.Equal(new[] { "Banking", "Energy", "Technology" }, Items(c.Form.NewsList));
				Assert.Equal("Finance Times Wire", c.Text("NewsSource"));
				Assert.Equal("Dec 13, 2004 10:00", c.Text("NewsTime"));
				Assert.Equal("Central bank holds rates steady", c.Text("NewsText"));

				// The user scrolls to the last headline with the scroll bar's down arrow.
				Select(c.Form.NewsList, "Technology");
				VScrollBar scroll = c.Get<VScrollBar>("NewsScroll");
				// ScrollBar has no public way to press its down arrow, so its non-public
				// SmallIncrement is called by reflection. Five presses end at 2, so the value
				// stops at the last headline instead of running past it.
				MethodInfo down = typeof(ScrollBar).GetMethod("SmallIncrement", BindingFlags.NonPublic | BindingFlags.Instance);
				for (int i = 0; i < 5; i++)
					down.Invoke(scroll, null);
				Assert.Equal(2, scroll.Value);
				Assert.Equal("Software company opens a new research centre", c.Text("NewsText"));
				Assert.Equal("Dec 13, 2004 15:05", c.Text("NewsTime"));
			}
		}

		[Fact]
		public void ArticleOpensInBrowser()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 1);
				c.Get<VScrollBar>("NewsScroll").Value = 1;
				CyroTo.Controls.Browser browser = c.Get<CyroTo.Controls.Browser>("browser1");
				List<string> completed = new List<string>();
				browser.DocumentComplete += (sender, e) => completed.Add(e.szTarget);
				// The image button is clicked by calling its OnClick by name, since it gives no
				// public click.
				Reach.Call(c.Get<ABControls.ImageButton>("imageButton1"), "OnClick", EventArgs.Empty);
				Assert.Equal("http://news.example/banking/2", browser.Text);
				Assert.Equal(new[] { "http://news.example/banking/2" }, completed.ToArray());
				// The wait cursor shown during navigation must be reset once the page completes.
				Assert.Equal(Cursors.Default, Cursor.Current);
			}
		}

		[Fact]
		public void CurrencyConversion()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 3);
				ComboBox source = c.Get<ComboBox>("SrcCurrency");
				ComboBox target = c.Get<ComboBox>("TrgCurrency");
				Assert.Equal("US Dollar", source.Text);
				c.Get<TextBox>("SrcAmount").Text = "10";
				Select(source, "British Pound");
				Select(target, "Euro");
				c.Click("ConvertBut");
				// 10 British Pounds come out as 15 Euros with the test's rates, a factor of 1.5.
				Assert.Equal("15", c.Text("TrgAmount"));

				Select(target, "British Pound");
				c.Click("ConvertBut");
				// The same currency on both sides gives the amount back unchanged.
				Assert.Equal("10", c.Text("TrgAmount"));

				Select(target, "Japanese Yen");
				c.Get<TextBox>("SrcAmount").Text = "ten";
				c.Click("ConvertBut");
				// Input that is not a number shows "Error" instead of a result.
				Assert.Equal("Error", c.Text("TrgAmount"));
			}
		}

		[Fact]
		public void WeatherFavourites()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Assert.False(c.Form.menuGetFav.Checked);
				// The repeat of 90002 and the empty entry must not be stored, which leaves two
				// items.
				foreach (string zip in new[] { "90002", "10001", "90002", "" })
				{
					c.Form.ZIPBox.Text = zip;
					c.Click("menuAddFav");
				}
				Assert.Equal(new[] { "90002", "10001" }, Favourites(c, "FavWeather"));

				c.Click("menuGetFav");
				Assert.True(c.Form.ZipCombo.Visible);
				Assert.False(c.Form.ZIPBox.Visible);
				Assert.Equal(new[] { "90002", "10001" }, Items(c.Form.ZipCombo));
				Assert.Equal("Los Angeles, CA", c.Text("City"));
				c.Form.ZipCombo.SelectedIndex = 1;
				Assert.Equal("New York, NY", c.Text("City"));

				c.Click("menuDeleteFav");
				Assert.Equal(new[] { "90002" }, Favourites(c, "FavWeather"));
				Assert.Equal("Los Angeles, CA", c.Text("City"));
				c.Click("menuDeleteFav");
				Assert.Empty(Favourites(c, "FavWeather"));
				Assert.True(c.Form.ZIPBox.Visible);
				Assert.False(c.Form.ZipCombo.Visible);
			}
		}

		[Fact]
		public void TrialKeepsFiveFavourites()
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			// Starts the trial already at five favourites, so one more add hits the limit.
			data["FavWeather"] = "<Favorites><Item>1</Item><Item>2</Item><Item>3</Item><Item>4</Item><Item>5</Item></Favorites>";
			using (Channels c = new Channels(data: data))
			{
				c.Load();
				c.Click("menuGetFav");
				c.Form.ZIPBox.Text = "60601";
				Dialogs dialogs = new Dialogs().CloseMessage();
				using (dialogs)
					c.Do(() => c.Click("menuAddFav"), dialogs);
				Assert.Equal("Trial version allows no more than 5 items in the favorits list", dialogs.Seen[0]);
				Assert.Equal(5, Favourites(c, "FavWeather").Length);
			}
		}

		[Fact]
		public void StockFavourites()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 2);
				c.Form.TickerBox.Text = "IBM";
				c.Click("menuAddFav");
				Select(c.Form.Markets, "London");
				c.Form.TickerBox.Text = "VOD";
				c.Click("menuAddFav");
				Assert.Equal(new[] { "IBM", "VOD.L" }, Favourites(c, "FavStock"));

				c.Click("menuGetFav");
				// Markets stays off while favourites are listed, because each stored ticker
				// carries its own suffix, as VOD.L does.
				Assert.False(c.Form.Markets.Enabled);
				Assert.True(c.Form.TickerCombo.Visible);
				Assert.Equal("Intl Business Machines (NYSE:IBM)", c.Text("Company"));
				c.Form.TickerCombo.SelectedIndex = 1;
				Assert.Equal("Vodafone Group (London:VOD.L)", c.Text("Company"));

				// Deleting the first shows the quote of the one that takes its place.
				c.Form.TickerCombo.SelectedIndex = 0;
				c.Click("menuDeleteFav");
				Assert.Equal(new[] { "VOD.L" }, Favourites(c, "FavStock"));
				Assert.Equal("Vodafone Group (London:VOD.L)", c.Text("Company"));
				c.Click("menuDeleteFav");
				Assert.Empty(Favourites(c, "FavStock"));
				Assert.True(c.Form.TickerBox.Visible);
				Assert.True(c.Form.Markets.Enabled);
			}
		}

		[Fact]
		public void NewsFavourites()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				Tab(c, 1);
				Select(c.Form.NewsList, "Energy");
				c.Click("menuAddFav");
				Assert.Equal(new[] { "Energy" }, Favourites(c, "FavNews"));

				c.Click("menuGetFav");
				Assert.Equal(new[] { "Energy" }, Items(c.Form.NewsList));
				Assert.Equal("Crude prices ease as stocks build", c.Text("NewsText"));

				c.Click("menuDeleteFav");
				Assert.Empty(Favourites(c, "FavNews"));
				Assert.Equal(new[] { "Banking", "Energy", "Technology" }, Items(c.Form.NewsList));
				// Deleting the last news favourite enables adding again.
				Assert.True(c.Get<MenuItem>("menuAddFav").Enabled);
			}
		}

		[Fact]
		public void FavouritesShowAtStart()
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			data["FavWeather"] = "<Favorites><Item>60601</Item></Favorites>";
			using (Channels c = new Channels(data: data))
			{
				c.Load();
				// A stored favourite makes the program start in favourites mode and show its
				// weather.
				Assert.True(c.Form.menuGetFav.Checked);
				Assert.Equal("Chicago, IL", c.Text("City"));
				Assert.False(c.Get<Panel>("StockPanel").Visible);
			}
		}

		[Fact]
		public void RefreshFetchesCurrentTabAgain()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				c.Form.ZIPBox.Text = "60601";
				c.Click("menuRefresh");
				Assert.Equal("Chicago, IL", c.Text("City"));

				Tab(c, 2);
				c.Form.TickerBox.Text = "MSFT";
				c.Click("menuRefresh");
				Assert.Equal("Microsoft Corp (NasdaqNM:MSFT)", c.Text("Company"));
			}
		}

		[Fact]
		public void AutomaticUpdatesAreStoredAndRefreshOnTheirTick()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				string[] shown = null;
				Dialogs dialogs = new Dialogs().Then<Form3>(f =>
				{
					shown = new[] { f.WeatherUpd.Text, f.StockUpd.Text, f.NewsUpd.Text };
					f.WeatherUpd.Text = "2";
					f.NewsUpd.Text = "5";
					f.DialogResult = DialogResult.OK;
				});
				using (dialogs)
					c.Do(() => c.Click("menuUpdates"), dialogs);
				// With no intervals stored, the updates form opens with all three boxes empty.
				Assert.Equal(new[] { "", "", "" }, shown);
				Assert.Equal("2", Stored(c, "WeatherUpd"));
				// An interval left blank is stored as empty, not dropped.
				Assert.Equal("", Stored(c, "StockUpd"));
				Assert.Equal("5", Stored(c, "NewsUpd"));
				// The timer starts once any interval is set.
				Assert.True(c.Get<Timer>("timer1").Enabled);

				dialogs = new Dialogs().Then<Form3>(f =>
				{
					shown = new[] { f.WeatherUpd.Text, f.StockUpd.Text, f.NewsUpd.Text };
					f.WeatherUpd.Text = "9";
					f.DialogResult = DialogResult.Cancel;
				});
				using (dialogs)
					c.Do(() => c.Click("menuUpdates"), dialogs);
				Assert.Equal(new[] { "2", "", "5" }, shown);
				// Cancel keeps the stored interval of 2 and drops the 9 typed into the form.
				Assert.Equal(2, c.Form.updWeather);

				// The weather favourites refresh on every second tick.
				c.Form.ZIPBox.Text = "90002";
				Reach.Call(c.Form, "timer1_Tick", null, EventArgs.Empty);
				// Trim because a cleared label can hold a single space, as Wind does after an
				// invalid ZIP.
				Assert.Equal("", c.Text("City").Trim());
				Reach.Call(c.Form, "timer1_Tick", null, EventArgs.Empty);
				Assert.Equal("Los Angeles, CA", c.Text("City"));
			}
		}

		[Fact]
		public void ExitClosesProgram()
		{
			using (Channels c = new Channels())
			{
				c.Load();
				c.Click("menuExit");
				Channels.Pump();
				Assert.True(c.Form.IsDisposed);
			}
		}
	}
}
