using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ABControls;
using CyriLix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDAChannels.Tests
{
	/// <summary>
	/// Reaches the members that the program keeps private, by name.
	/// </summary>
	static class Reach
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, All);
				if (f != null)
					return f;
			}
			throw new MissingFieldException(name);
		}

		public static T Get<T>(object o, string name)
		{
			return (T)Field(o.GetType(), name).GetValue(o);
		}

		public static void Set(object o, string name, object value)
		{
			Field(o.GetType(), name).SetValue(o, value);
		}

		public static object Call(object o, string name, params object[] args)
		{
			try
			{
				return o.GetType().GetMethod(name, All).Invoke(o, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static string Text(object o, string name)
		{
			return Get<Control>(o, name).Text;
		}
	}

	/// <summary>
	/// Answers the modal dialogs that an action opens, on the UI thread, with a timer of the test's
	/// own: each answer takes the next dialog that shows and returns true once it is done with it.
	/// </summary>
	class Dialogs : IDisposable
	{
		readonly Queue<Func<Form, bool>> answers = new Queue<Func<Form, bool>>();
		readonly Timer timer = new Timer();
		public readonly List<string> Seen = new List<string>();

		public Dialogs()
		{
			timer.Interval = 30;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.Modal && f.Visible && answers.Count > 0 && answers.Peek()(f))
					{
						answers.Dequeue();
						break;
					}
				}
			};
			timer.Start();
		}

		public Dialogs Then(Func<Form, bool> answer)
		{
			answers.Enqueue(answer);
			return this;
		}

		/// <summary>Answers the next dialog of type T.</summary>
		public Dialogs Then<T>(Action<T> answer) where T : Form
		{
			return Then(f =>
			{
				if (!(f is T))
					return false;
				Seen.Add(f.Text);
				// Run after this tick, so that a dialog the answer opens does not hold the timer.
				f.BeginInvoke(new MethodInvoker(() => answer((T)f)));
				return true;
			});
		}

		/// <summary>Closes the next message box, keeping its text.</summary>
		public Dialogs CloseMessage()
		{
			return Then(f =>
			{
				if (f.GetType().Name != "MessageBoxForm")
					return false;
				Seen.Add(MessageText(f));
				f.Close();
				return true;
			});
		}

		public static string MessageText(Form box)
		{
			return Reach.Get<string>(box, "msgbox_text");
		}

		public int Pending
		{
			get { return answers.Count; }
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
		}
	}

	/// <summary>
	/// PDA Channels behind its licence check: Form1 built as Main builds it, then given what its
	/// constructor gives it past the check for a trial licence, on copies of the data files and
	/// with the web services stand-in on a loopback port.
	/// </summary>
	class Channels : IDisposable
	{
		public const string TrialKey = "00000-00000000-0000-0000-0000-000000000000";
		static WebServices.Server server;
		static int runs;

		public readonly Form1 Form;
		public readonly string Folder;
		readonly string prefix;

		public static string ExeDir
		{
			get { return Path.GetDirectoryName(new Uri(typeof(Form1).Assembly.GetName().CodeBase).LocalPath); }
		}

		public static void StartServices()
		{
			if (server == null)
			{
				server = new WebServices.Server(Path.Combine(ExeDir, "data.xml"), 0);
				server.Start();
			}
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port + "/");
		}

		/// <summary>Form1 as Main builds it: the licence check refuses.</summary>
		public static Form1 Refused(out string message)
		{
			Form1 form;
			using (Dialogs dialogs = new Dialogs().CloseMessage())
			{
				form = new Form1();
				message = dialogs.Seen.Count > 0 ? dialogs.Seen[0] : null;
			}
			return form;
		}

		/// <param name="trial">a trial licence, whose fixed key the constructor sets</param>
		/// <param name="data">favourite files to start with, by name, or null for the shipped ones</param>
		public Channels(bool trial = true, Dictionary<string, string> data = null)
		{
			StartServices();
			prefix = "run" + (++runs) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6) + "_";
			Folder = ExeDir;
			string message;
			Form = Refused(out message);
			Assert.Equal("Cannot load license", message);

			Form.lic = LicenseValidator.CreateLicense();
			Form.lic.Trial = trial;
			Form1.tempLicKey = trial ? TrialKey : "";
			foreach (string name in new[] { "License", "FavStock", "FavNews", "FavCur", "FavWeather" })
			{
				string text = File.ReadAllText(Path.Combine(ExeDir, name + ".xml"));
				if (data != null && data.ContainsKey(name))
					text = data[name];
				File.WriteAllText(FileOf(name), text);
			}
			Reach.Set(Form, "license", new WebLicense(prefix + "License.xml", Form));
			Reach.Set(Form, "favStock", new FavStock(prefix + "FavStock.xml", Form));
			Reach.Set(Form, "favNews", new FavNews(prefix + "FavNews.xml", Form));
			Reach.Set(Form, "favCur", new FavCur(prefix + "FavCur.xml", Form));
			Reach.Set(Form, "favWeather", new FavWeather(prefix + "FavWeather.xml", Form));
			WebLicense license = Reach.Get<WebLicense>(Form, "license");
			int weather = 0, stock = 0, news = 0;
			license.PopulateDefaults("WeatherUpd", ref weather);
			license.PopulateDefaults("StockUpd", ref stock);
			license.PopulateDefaults("NewsUpd", ref news);
			Form.updWeather = weather;
			Form.updStock = stock;
			Form.updNews = news;
			Reach.Call(Form, "CheckAutomaticUpdates");

			ImageButton button = new ImageButton();
			button.Image = new Bitmap(typeof(Form1).Assembly.GetManifestResourceStream("PDAChannels.EARTH.bmp"));
			button.Location = new Point(0, 28);
			button.Size = new Size(16, 16);
			button.Click += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Form, "imageButton1_Click");
			Reach.Set(Form, "imageButton1", button);
			Reach.Get<Panel>(Form, "NewsPanel").Controls.Add(button);
		}

		public string FileOf(string name)
		{
			return Path.Combine(Folder, prefix + name + ".xml");
		}

		/// <summary>Shows the form, which runs Form1_Load.</summary>
		public void Load(Dialogs dialogs = null)
		{
			Form.Show();
			Pump(dialogs);
		}

		/// <summary>Lets the UI thread run until the dialogs are answered and the queue is empty.</summary>
		public static void Pump(Dialogs dialogs = null)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			do
				Application.DoEvents();
			while (dialogs != null && dialogs.Pending > 0 && DateTime.Now < end);
			Application.DoEvents();
		}

		/// <summary>Runs a user's action, answering the dialogs it opens.</summary>
		public void Do(Action action, Dialogs dialogs = null)
		{
			action();
			Pump(dialogs);
		}

		public void Click(string menuOrButton)
		{
			object item = Reach.Get<object>(Form, menuOrButton);
			if (item is MenuItem)
				((MenuItem)item).PerformClick();
			else
				((Button)item).PerformClick();
		}

		public string Text(string control)
		{
			return Reach.Text(Form, control);
		}

		public T Get<T>(string field)
		{
			return Reach.Get<T>(Form, field);
		}

		public void Dispose()
		{
			if (!Form.IsDisposed)
				Form.Dispose();
			foreach (string name in new[] { "License", "FavStock", "FavNews", "FavCur", "FavWeather" })
				File.Delete(FileOf(name));
		}
	}
}
