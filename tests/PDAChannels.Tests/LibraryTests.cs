using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ABControls;
using CyriLix;
using CyroTo.Controls;
using Xunit;

namespace PDAChannels.Tests
{
	/// <summary>
	/// Reads back what the host's windows were told, through the host's own functions.
	/// </summary>
	static class Host
	{
		/// <summary>
		/// These are the standard style index and bits. coredll.dll is the Windows CE system
		/// library, so these calls bind only where it exists.
		/// </summary>
		public const int GWL_STYLE = -16;
		public const uint WS_VISIBLE = 0x10000000;
		public const uint WS_BORDER = 0x00800000;

		[DllImport("coredll.dll")]
		public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("coredll.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);
		[DllImport("coredll.dll")]
		public static extern int EnableWindow(IntPtr hWnd, int bEnable);
	}

	public class BrowserTests : IDisposable
	{
		readonly Form form = new Form();
		readonly List<string> events = new List<string>();

		Browser Add(int y)
		{
			Browser browser = new Browser();
			browser.Location = new Point(0, y);
			browser.Size = new Size(200, 100);
			form.Controls.Add(browser);
			browser.BeforeNavigate += (s, e) => events.Add("BeforeNavigate " + e.szTarget);
			browser.NavigateComplete += (s, e) => events.Add("NavigateComplete " + e.szTarget);
			browser.DocumentComplete += (s, e) => events.Add("DocumentComplete " + e.szTarget + " " + e.szData);
			return browser;
		}

		public void Dispose()
		{
			form.Dispose();
		}

		[Fact]
		public void AddressComesBackAsEvents()
		{
			Browser browser = Add(0);
			form.Show();
			Assert.True(browser.Init());
			browser.Text = "http://one.example/";
			Assert.Equal(new[] { "BeforeNavigate http://one.example/", "NavigateComplete http://one.example/",
				"DocumentComplete http://one.example/ " }, events.ToArray());

			events.Clear();
			browser.Refresh();
			Assert.Equal("DocumentComplete http://one.example/ ", events[2]);

			events.Clear();
			// An empty address raises no events at all.
			browser.Navigate("", Browser.NavigationFlags.NAVIGATEFLAG_ENTERED);
			Assert.Empty(events);
		}

		[Fact]
		public void AddressSetBeforeInitIsShownByInit()
		{
			Browser browser = Add(0);
			form.Show();
			browser.Text = "http://early.example/";
			Assert.Empty(events);
			Assert.True(browser.Init());
			Assert.Contains("DocumentComplete http://early.example/ ", events);
		}

		[Fact]
		public void HtmlTextIsShownAndCleared()
		{
			Browser browser = Add(0);
			form.Show();
			browser.Init();
			browser.ShowHtml("<p>Hello</p>");
			// szTarget is empty for HTML text, hence the two spaces.
			Assert.Equal(new[] { "DocumentComplete  <p>Hello</p>" }, events.ToArray());
			browser.Clear();
			events.Clear();
			browser.ShowHtml("<p>Again</p>");
			Assert.Equal(new[] { "DocumentComplete  <p>Again</p>" }, events.ToArray());
		}

		[Fact]
		public void VisibilityAndBorderReachTheControl()
		{
			Browser browser = Add(0);
			form.Show();
			browser.Init();
			// Visibility is read from hMidWnd and the border from hHtmlWnd, the windows that each
			// setting has to reach.
			IntPtr middle = Reach.Get<IntPtr>(browser, "hMidWnd");
			IntPtr html = Reach.Get<IntPtr>(browser, "hHtmlWnd");
			browser.Hide();
			Assert.Equal(0u, Host.GetWindowLong(middle, Host.GWL_STYLE) & Host.WS_VISIBLE);
			browser.Show();
			Assert.NotEqual(0u, Host.GetWindowLong(middle, Host.GWL_STYLE) & Host.WS_VISIBLE);
			browser.Border = true;
			Assert.NotEqual(0u, Host.GetWindowLong(html, Host.GWL_STYLE) & Host.WS_BORDER);
			browser.Border = false;
			Assert.Equal(0u, Host.GetWindowLong(html, Host.GWL_STYLE) & Host.WS_BORDER);
		}

		[Fact]
		public void EachBrowserHearsOnlyItsOwnControl()
		{
			Browser first = Add(0);
			Browser second = Add(100);
			List<string> firstHeard = new List<string>();
			first.DocumentComplete += (s, e) => firstHeard.Add(e.szTarget);
			form.Show();
			first.Init();
			second.Init();
			second.Text = "http://two.example/";
			// The handler on first must not fire for the second browser's navigation.
			Assert.Empty(firstHeard);
			Assert.Contains("DocumentComplete http://two.example/ ", events);
		}
	}

	public class DTPickerTests
	{
		[Fact]
		public void DateGivenComesBack()
		{
			using (Form form = new Form())
			{
				Panel panel = new Panel();
				panel.Size = new Size(120, 24);
				form.Controls.Add(panel);
				form.Show();
				DTPicker picker = new DTPicker();
				Assert.Equal(DateTime.MinValue, picker.DTPTime);

				IntPtr handle = picker.Load_DTPicker(EnumWindows.GetHWnd(panel), panel.Width, panel.Height);
				Assert.NotEqual(IntPtr.Zero, handle);
				// Loading sets today's date, and setting a date drops the time of day (15:30
				// becomes midnight).
				Assert.Equal(DateTime.Now.Date, picker.DTPTime);
				picker.DTPicker_SetDate(new DateTime(2004, 12, 13, 15, 30, 0));
				Assert.Equal(new DateTime(2004, 12, 13), picker.DTPTime);

				Assert.True(picker.SetDTP_Format("dd MMM yyyy"));
				Assert.False(picker.SetDTP_Format(null));

				picker.SetDTPFocus();
				// SetFocus returns the window that had focus and, given zero, clears focus, so
				// this reads where SetDTPFocus put it.
				Assert.Equal(handle, Host.SetFocus(IntPtr.Zero));
				picker.DTPEnable(0);
				// EnableWindow returns nonzero when the window was disabled before the call, and
				// the call itself enables it.
				Assert.NotEqual(0, Host.EnableWindow(handle, 1));
				picker.DTPEnable(1);
				Assert.Equal(0, Host.EnableWindow(handle, 1));
			}
		}
	}

	/// <summary>
	/// With this list, level 1 is refused and level 2 is accepted.
	/// </summary>
	[LicensedClass(typeof(LevelTwo), Level = new[] { 3, 2 })]
	class LevelTwo {}

	[LicensedClass(typeof(FullOnly), Trial = false)]
	class FullOnly {}

	/// <summary>
	/// The attribute value comes first, so this requires 5 &lt; Seats: seven seats pass and three
	/// fail.
	/// </summary>
	[License(Attr = "Seats", Value = 5, Cond = Comparison.LT)]
	[License(Attr = "Edition", Value = "Pro")]
	class ProWithMoreThanFiveSeats {}

	/// <summary>
	/// Attr without Value is refused as an invalid license attribute.
	/// </summary>
	[License(Attr = "Seats")]
	class SeatsWithoutValue {}

	class Methods
	{
		[LicensedMethod(typeof(Methods), Level = new[] { 1 })]
		public void Basic() {}

		[License(Attr = "Edition", Value = "Pro", Cond = Comparison.NE)]
		void NotPro() {}
	}

	public class CyriLixTests
	{
		static string Refusal(Action check)
		{
			return Assert.Throws<LicenseException>(() => check()).Message;
		}

		[Fact]
		public void GetLicenseRefusesWithoutLicence()
		{
			Assert.Equal("Cannot load license", Refusal(() => LicenseValidator.GetLicense(this)));
		}

		[Fact]
		public void GetLicenseRefusesUnsignedLicenceFile()
		{
			AssemblyName name = GetType().Assembly.GetName();
			// The file is named Assembly.Major.Minor.lmx in the program folder. It holds four
			// records of short type, int length and four bytes, which are readable but refused.
			string file = Path.Combine(Channels.ExeDir, string.Format("{0}.{1}.{2}.lmx", name.Name, name.Version.Major, name.Version.Minor));
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				for (short type = 1; type <= 4; type++)
				{
					w.Write(type);
					w.Write(4);
					w.Write(new byte[] { 1, 2, 3, 4 });
				}
			}
			try
			{
				Assert.Equal("Internal error", Refusal(() => LicenseValidator.GetLicense(this)));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ValidateRefusesExpiredLicenceAndBadSerial()
		{
			// A new licence is a trial with no custom properties, and the checks below rely on
			// that.
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.ExpirationDate = DateTime.Now.AddDays(-1);
			Assert.Equal("License has expired", Refusal(() => lic.Validate(GetType().Assembly, null)));
			lic.ExpirationDate = DateTime.Now.AddDays(30);
			lic.SerialNumber = new SerialNumberStr("0123ABCD-4567EF01-89ABCDEF");
			Assert.Equal("Invalid serial number", Refusal(() => lic.Validate(GetType().Assembly, null)));
		}

		[Fact]
		public void MadeUpSerialIsNotValid()
		{
			bool trial = false;
			Assert.False(SerialNumber.Validate("0123ABCD-4567EF01-89ABCDEF", ref trial));
			Assert.False(SerialNumber.Validate("0123ABCD-4567EF01-89ABCDEF-00", ref trial));
		}

		[Fact]
		public void ClassAttributesCheckLevelAndTrial()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.Level = 1;
			Assert.Equal("Level value limitation", Refusal(() => lic.CheckClassAttributes(typeof(LevelTwo))));
			lic.Level = 2;
			Assert.True(lic.CheckClassAttributes(typeof(LevelTwo)));

			Assert.Equal("Trial version limitation", Refusal(() => lic.CheckClassAttributes(typeof(FullOnly))));
			lic.Trial = false;
			Assert.True(lic.CheckClassAttributes(typeof(FullOnly)));
		}

		[Fact]
		public void ClassAttributesCheckCustomProperties()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			Assert.Equal("Seats property limitation", Refusal(() => lic.CheckClassAttributes(typeof(ProWithMoreThanFiveSeats))));
			lic.Custom.Add(new CustomAttribute("Seats", "7"));
			lic.Custom.Add(new CustomAttribute("Edition", "Home"));
			Assert.Equal("Edition property limitation", Refusal(() => lic.CheckClassAttributes(typeof(ProWithMoreThanFiveSeats))));
			lic.Custom["Edition"].Value = "Pro";
			Assert.True(lic.CheckClassAttributes(typeof(ProWithMoreThanFiveSeats)));
			lic.Custom["Seats"].Value = "3";
			Assert.Equal("Seats property limitation", Refusal(() => lic.CheckClassAttributes(typeof(ProWithMoreThanFiveSeats))));
			Assert.Equal("Invalid license attribute", Refusal(() => lic.CheckClassAttributes(typeof(SeatsWithoutValue))));
		}

		[Fact]
		public void ComparisonOperatorsPutTheAttributeValueFirst()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.Custom.Add(new CustomAttribute("Seats", "5"));
			// Seats is 5 in the licence, and a value passes when "value Cond 5" holds: LT passes
			// only 4.
			var passes = new Dictionary<Comparison, int[]>
			{
				{ Comparison.LT, new[] { 4 } },
				{ Comparison.LE, new[] { 4, 5 } },
				{ Comparison.EQ, new[] { 5 } },
				{ Comparison.NE, new[] { 4, 6 } },
				{ Comparison.GE, new[] { 5, 6 } },
				{ Comparison.GT, new[] { 6 } },
			};
			foreach (var cond in passes)
			{
				foreach (int value in new[] { 4, 5, 6 })
				{
					LicenseAttribute attr = new LicenseAttribute { Attr = "Seats", Value = value, Cond = cond.Key };
					if (Array.IndexOf(cond.Value, value) >= 0)
						Assert.True(attr.CheckAttribute(lic), cond.Key + " " + value);
					else
						Assert.Throws<LicenseException>(() => attr.CheckAttribute(lic));
				}
			}
		}

		[Fact]
		public void MethodAttributesAreChecked()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.Level = 2;
			Assert.Equal("Level value limitation", Refusal(() => lic.CheckMethodAttributes(typeof(Methods), "Basic")));
			// A method name that is not found passes.
			Assert.True(lic.CheckMethodAttributes(typeof(Methods), "NoSuchMethod"));
			lic.Custom.Add(new CustomAttribute("Edition", "Home"));
			Assert.True(lic.CheckMethodAttributes(typeof(Methods), "NotPro"));
			lic.Custom["Edition"].Value = "Pro";
			Assert.Equal("Edition property limitation", Refusal(() => lic.CheckMethodAttributes(typeof(Methods), "NotPro")));
		}

		[Fact]
		public void RegistrationDialogRefusesMadeUpSerialUntilCancelled()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.RegistrationRequired = true;
			Control customText = null;
			RegistrationEventHandler before = (object sender, Control ctrl, ref string title) =>
			{
				customText = ctrl;
				title = "PDA Channels registration";
			};
			bool stayed = false;
			// These are handlers for the forms shown, in order. A bad serial brings an error
			// message and then the registration form again, and Cancel ends Register with an
			// exception.
			Dialogs dialogs = new Dialogs()
				.Then<Registration>(f =>
				{
					f.SNBox1.Text = "0123ABCD";
					f.SNBox2.Text = "4567EF01";
					f.SNBox3.Text = "89ABCDEF";
					Reach.Call(f, "OKBut_Click", null, EventArgs.Empty);
				})
				.CloseMessage()
				.Then<Registration>(f =>
				{
					// The form is still visible after the error message, so it did not close on
					// the bad serial.
					stayed = f.Visible;
					Reach.Call(f, "CancelBut_Click", null, EventArgs.Empty);
				});
			LicenseValidator.BeforeRegistration += before;
			try
			{
				using (dialogs)
					Assert.Throws<LicenseException>(() => lic.Register(GetType().Assembly, null, null));
			}
			finally
			{
				// BeforeRegistration is static, so leaving the handler attached would retitle
				// dialogs in other tests.
				LicenseValidator.BeforeRegistration -= before;
			}
			Assert.Equal(new[] { "PDA Channels registration", "Serial number is not valid", "PDA Channels registration" },
				dialogs.Seen.ToArray());
			Assert.True(stayed);
			Assert.IsType<Label>(customText);
		}

		[Fact]
		public void RpnRegistrationRefusesCodeThatDoesNotMatch()
		{
			MelnoBex lic = LicenseValidator.CreateLicense();
			lic.RegistrationRequired = true;
			lic.Custom.Add(new CustomAttribute("RPN", "c i +"));
			Dialogs dialogs = new Dialogs().Then<Registration>(f =>
			{
				f.UserBox.Text = "tester";
				f.SNBox1.Text = "not a code";
				Reach.Call(f, "OKBut_Click", null, EventArgs.Empty);
			});
			using (dialogs)
				Assert.Equal("Invalid serial number", Refusal(() => lic.Register(GetType().Assembly, null, null)));
			// No queued handler is left unused.
			Assert.Equal(0, dialogs.Pending);
		}

		[Fact]
		public void RpnCalculatesOverEachCharacter()
		{
			// Each character leaves its result as the key that the next one reads.
			Assert.Equal("00131", new RPN("key c +").Calculate("AB"));
			// "c i +" ignores key, so only the last character counts: 66 + 1 = 67.
			Assert.Equal("00067", new RPN("c i +").Calculate("AB"));
		}

		[Fact]
		public void RpnOperators()
		{
			// All of these run on "A" (65). For example, "c 1 <<" gives 130, and "c ~" gives -66,
			// which is masked to 65470.
			var results = new Dictionary<string, string>
			{
				{ "c 1 -", "00064" }, { "c 2 /", "00032" }, { "c 7 %", "00002" },
				{ "c 1 &", "00001" }, { "c 2 |", "00067" }, { "c 1 ^", "00064" },
				{ "c 1 >>", "00032" }, { "c 1 <<", "00130" }, { "c 65 ==", "00001" },
				{ "c 66 <", "00001" }, { "c 66 >=", "00000" }, { "c !", "00000" }, { "c ~", "65470" },
				{ "c 0 &&", "00000" }, { "c 0 ||", "00001" },
			};
			foreach (var pair in results)
				Assert.Equal(pair.Key + " = " + pair.Value, pair.Key + " = " + new RPN(pair.Key).Calculate("A"));
		}

		[Fact]
		public void RpnRefusesBadExpressions()
		{
			// Operands are checked when the expression is set, so the constructor itself throws.
			Assert.Equal("Invalid operand in RPN expression: x", Refusal(() => new RPN("c x +")));
			Assert.Equal("Invalid RPN expression", Refusal(() => new RPN("").Calculate("A")));
			// The operator finds an empty stack.
			Assert.Equal("RPN processing error. Token: +", Refusal(() => new RPN("+").Calculate("A")));
		}

		[Fact]
		public void NoDeviceIdOnThisHost()
		{
			Assert.Null(LicenseValidator.CreateLicense().GetDeviceID());
		}
	}
}
