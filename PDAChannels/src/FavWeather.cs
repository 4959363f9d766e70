/*
 * Keeps favorite ZIP codes as child elements of the inherited XML document and lists them in the
 * form's ZIP combo box in place of the text box. Nothing is cached: SelectItem fetches weather for
 * the chosen code on each call, and Refresh does the same for the current index or for the typed
 * code.
 */
using System.Xml;

namespace PDAChannels
{
	/// <summary>
	/// Summary description for FavWeather.
	/// </summary>
	internal class FavWeather : Favorites
	{
		public FavWeather(string fname, Form1 _form) : base(fname, _form) 
		{
			updInterval = _form.updWeather;
		}

		public override void Update() 
		{
			key = form.ZIPBox.Text;
		}

		public override void Get()  
		{
			int i = 0;
 
			form.ZipCombo.Items.Clear();
			foreach( XmlNode xItem in doc.DocumentElement.ChildNodes) 
			{
				i++;
				form.ZipCombo.Items.Add(xItem.InnerText);
			}

			if (i > 0) 
			{
				// A stored index beyond the reloaded list, such as 3 with 2 codes, resets to 0.
				if (selection >= i)
					selection = 0;
				form.ZIPBox.Visible = false;
				form.ZipCombo.Visible = true;
				form.ZipCombo.SelectedIndex = selection;
			} 
			else 
			{
				form.SetupMenu(false); 
				form.PrepareWeather();
			}
		}

		public override void SelectItem(int n) 
		{
			selection = n;
			form.GetWeather(form.ZipCombo.Items[n].ToString());
		}
		public override void Unget() 
		{
			form.ZIPBox.Visible = true;
			form.ZipCombo.Visible = false;
			// With the box cleared, Refresh fetches nothing while favorites are off, since it
			// skips an empty box.
			form.ZIPBox.Text = "";
			form.PrepareWeather();
			form.ZIPBox.Focus();
		}

		public override void Refresh() 
		{
			form.PrepareWeather();
			if (form.menuGetFav.Checked) 
			{
				if (form.ZipCombo.Items.Count > 0) 
				{
					int n = form.ZipCombo.SelectedIndex;
					SelectItem(n);
				}
				else 
				{
					Get();
				}
			} 
			else if (form.ZIPBox.Text != "")
				form.GetWeather(form.ZIPBox.Text);
		}

		public override void Delete() 
		{
			int n;
			
			if ((n = form.ZipCombo.SelectedIndex) >= 0)
			{
				string s = form.ZipCombo.Items[n].ToString();

				form.ZipCombo.Items.RemoveAt(n);

				foreach( XmlNode xItem in doc.DocumentElement.ChildNodes) 
				{
					if (xItem.InnerText == s) 
					{
						doc.DocumentElement.RemoveChild(xItem);
						break;
					}
				}
				Save();

				// Unlike the stock list, deletion only moves the combo to the previous entry, or
				// to 0, without reloading from the document.
				if (--n < 0)
					n = 0;
				if (form.ZipCombo.Items.Count > 0)
					form.ZipCombo.SelectedIndex = n;
				else 
				{
					form.SetupMenu(false); 
 				    Unget();
				}
			}
		}
	}
}
