using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace PDAChannels
{
	/// <summary>
	/// Base class for a favourites list stored as child elements under the root of one XML file.
	/// </summary>
	abstract class Favorites
	{
		protected XmlDocument doc = new XmlDocument();
		private string file;
		protected Form1 form;
		protected int updInterval;
		protected int selection;
		protected string key = "";

		internal Favorites() {}

		public Favorites(string fname, Form1 _form)
		{
			form = _form;
			selection = 0;
			// The file sits beside the executable. A missing or malformed file makes the
			// constructor throw.
			file = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) +
				   @"\" + fname;
			XmlTextReader reader = new XmlTextReader(file);
			try
			{
				doc.Load(reader);
			}
			finally
			{
				reader.Close();
			}
		}

		public int Interval
		{
			get { return updInterval; }
			set { updInterval = value; }
		}

		public int Selection
		{
			get { return selection; }
			set { selection = value; }
		}

		public void Add()
		{
			Add("Item", key);
		}

		public void Add(string name, string val)
		{
			try
			{
				// Empty values are ignored, and a value already in the list is not added twice.
				if(val != "")
				{
					foreach(XmlNode node1 in doc.DocumentElement.ChildNodes)
						if(node1.InnerText == val)
							return;

					// Trial licences stop at five entries.
					if(form.lic.Trial == true && Count >= 5)
					{
						MessageBox.Show("Trial version allows no more than 5 items in the favorits list", "Error");
						return;
					}
					XmlElement newElem = doc.CreateElement(name);
					XmlText newText = doc.CreateTextNode(key);

					doc.DocumentElement.AppendChild(newElem);
					doc.DocumentElement.LastChild.AppendChild(newText);

					// An IOException from saving is reported below; the new element stays in
					// memory but not on disk.
					Save();

					// Rebuild the visible list only while favourites are being shown.
					if(form.menuGetFav.Checked)
					{
						form.SetupMenu(true);
						Get();
					}
				}
			}catch(IOException)
			{
				MessageBox.Show("The item could not be saved", "Error");
			}
		}

		internal void Save()
		{
			XmlTextWriter writer= new XmlTextWriter(file, Encoding.UTF8);
			try
			{
				doc.Save(writer);
			}
			finally
			{
				writer.Close();
			}
		}

		public int Count
		{
			// Counts every child node of the root element, and this is the number the trial cap
			// checks.
			get{return doc.DocumentElement.ChildNodes.Count;}
		}

		public virtual void Get(){}

		public virtual void Unget(){}

		public virtual void SelectItem(int n){}

		public virtual void Update(){}

		public virtual void Refresh(){}

		public virtual void Delete(){}
	}

	class FavNews : Favorites
	{
		public FavNews(string fname, Form1 _form)
			: base(fname, _form)
		{
			updInterval = _form.updNews;
		}

		public override void Update()
		{
			// Requires a selected item, because with SelectedIndex at -1 the indexer throws.
			key = form.NewsList.Items[form.NewsList.SelectedIndex].ToString();
		}

		public override void Get()
		{
			int cnt = 0;

			int n = form.NewsList.SelectedIndex;
			if(n < 0)
				n = 0;

			form.NewsList.Items.Clear();
			foreach(XmlNode fav in doc.DocumentElement.ChildNodes)
			{
				cnt++;
				form.NewsList.Items.Add(fav.InnerText);
			}

			if(cnt > 0)
			{
				// Keep the previous selection when it still fits, and otherwise select the first
				// item. With no favourites, the else branch shows categories instead.
				if(n >= cnt)
					n = 0;
				form.NewsList.SelectedIndex = n;
			}
			else
			{
				form.SetupMenu(false);
				form.GetNewsCategories(n);
			}
		}

		public override void Unget()
		{
			int n = form.NewsList.SelectedIndex;
			if(n < 0)
				n = 0;

			form.NewsList.Items.Clear();
			form.GetNewsCategories(n);
		}

		public override void Refresh()
		{
			if(form.menuGetFav.Checked)
				Get();
			else
				Unget();
		}

		public override void Delete()
		{
			int n = form.NewsList.SelectedIndex;

			if(n >= 0)
			{
				string key = form.NewsList.Items[n].ToString();
				form.NewsList.Items.RemoveAt(n);


				// Only the first node with matching text is removed.
				foreach(XmlNode node1 in doc.DocumentElement.ChildNodes)
					if(node1.InnerText == key)
					{
						doc.DocumentElement.RemoveChild(node1);
						break;
					}

				Save();

				// Select the item before the removed one. Deleting index 2 selects 1, and deleting
				// index 0 selects the new first item.
				if(--n < 0)
					n = 0;

				if(form.NewsList.Items.Count > 0)
					form.NewsList.SelectedIndex = n;
				else
				{
					form.SetupMenu(false);
					form.GetNewsCategories(0);
				}
			}
		}
	}
}
