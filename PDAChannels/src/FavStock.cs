/*
 * Keeps stock ticker favorites as child elements of the inherited XML document and shows them in
 * the form's ticker combo box. Get fills ticks and the combo in document order and fetches all
 * quotes at once into Stocks, so SelectItem reads entry n of Stocks for combo index n; the three
 * must stay in the same order. Unget returns the form to typing a single ticker, and Delete saves
 * the shorter list and reloads it.
 */
using System.Xml;

namespace PDAChannels
{
	/// <summary>
	/// Summary description for FavStock.
	/// </summary>
	internal class FavStock : Favorites
	{
		private string[] ticks;
		private com.innerhost.webs.zalvarix1.Stock[] Stocks;

		public FavStock(string fname, Form1 _form) : base(fname, _form) 
		{
			updInterval = _form.updStock;
		}

		public override void Update() 
		{
			key = form.TickerBox.Text;
			if (form.Markets.Enabled) 
			{
				if (form.MarketCodeList[form.Markets.SelectedIndex] != "US")
					key = key + "." + form.MarketCodeList[form.Markets.SelectedIndex];
			}
		}

		public override void Get() 
		{
			int i = 0;

			form.Markets.Enabled = false;
			ticks = new string[doc.DocumentElement.ChildNodes.Count];
			form.TickerCombo.Items.Clear();

			foreach( XmlNode xItem in doc.DocumentElement.ChildNodes) 
			{
				ticks[i++] = xItem.InnerText;
				form.TickerCombo.Items.Add(xItem.InnerText);
			}
			if (i > 0) 
			{
				// A remembered index past the end, such as 4 after the list shrank to 3 items,
				// falls back to 0.
				if (selection >= i)
					selection = 0;
				form.TickerBox.Visible = false;
				form.TickerCombo.Visible = true;
				Stocks = form.GetStocks(ticks);
				form.TickerCombo.SelectedIndex = selection;
			} 
			else 
			{
				form.SetupMenu(false); 
  	            form.PrepareStock();
			}
		}
		public override void Unget() 
		{
			form.Markets.Enabled = true;
			form.TickerBox.Visible = true;
			form.TickerCombo.Visible = false;
			form.lblChange.Visible = false;
			form.PrepareStock();
			form.TickerBox.Focus();
		}
		public override void SelectItem(int n) 
		{
			selection = n;
			if (Stocks != null) 
				form.ShowStock(Stocks[n]);
		}

		public override void Refresh() 
		{
			form.PrepareStock();
			if (form.menuGetFav.Checked) 
			{
				if (ticks != null && ticks.Length > 0) 
				{
					// The index is read before the refetch and passed to SelectItem, so the same
					// entry is shown again with fresh quotes.
					int n = form.TickerCombo.SelectedIndex;
					Stocks = form.GetStocks(ticks);
					SelectItem(n);
				}
				else 
				{
					Get();
				}
			} 
			else if (form.TickerBox.Text != "")
				form.GetStocks(new string[] {form.TickerBox.Text});
		}

		public override void Delete() 
		{
			int n;
			
			if ((n = form.TickerCombo.SelectedIndex) >= 0)
			{
				string s = form.TickerCombo.Items[n].ToString();

				form.TickerCombo.Items.RemoveAt(n);

				foreach( XmlNode xItem in doc.DocumentElement.ChildNodes) 
				{
					if (xItem.InnerText == s) 
					{
						doc.DocumentElement.RemoveChild(xItem);
						break;
					}
				}
				Save();

				// Selection moves to the previous item, or stays at 0 when the first was deleted.
				// Get rebuilds ticks and Stocks from the saved list, so they line up with the
				// combo again.
				if (--n < 0)
					n = 0;
				if (form.TickerCombo.Items.Count > 0)
				{
					selection = n;
					Get();
				}
				else 
				{
					form.SetupMenu(false); 
				    Unget();
				}
			}
		}
	}
}
