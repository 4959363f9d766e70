/*
 * Reads and writes named values held as child elements of the inherited XML document, among them a
 * LicCode element. A found or entered license key goes into the static Form1.tempLicKey. Check
 * validates that key by asking the weather service for a fixed location with it and treats a
 * returned city as success.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace PDAChannels
{
	/// <summary>
	/// Summary description for WebLicense.
	/// </summary>
	internal class WebLicense : Favorites
	{
		public WebLicense(string fname, Form1 _form) : base(fname, _form) {}

		public int Count
		{
			get 
			{
				// Besides counting, finding LicCode copies its text into Form1.tempLicKey.
				foreach( XmlNode xItem in doc.DocumentElement.ChildNodes) 
				{
					if (xItem.Name == "LicCode") 
					{
						Form1.tempLicKey = xItem.InnerText;
						return 1;
					}
				}
				return 0;
			}
		}
		public override void Get() 
		{
			foreach(XmlNode xItem in doc.DocumentElement.ChildNodes) 
			{
				if (xItem.Name == "LicCode") 
				{
					Form1.tempLicKey = xItem.InnerText;
					return;
				}
			}
			
			// With no stored code the user is asked. An entered code goes into key and tempLicKey
			// but is not written to the document here, and cancelling leaves an empty key.
			Form2 frm = new Form2();
			frm.LicenseCodeBox.Text = "";
			if (frm.ShowDialog() == DialogResult.OK) 
			{
				key = frm.LicenseCodeBox.Text;
				Form1.tempLicKey = key;
			}
			else 
			{
				Form1.tempLicKey = "";
			}
		}

		public override void Delete() 
		{
			foreach(XmlNode xItem in doc.DocumentElement.ChildNodes) 
			{
				if (xItem.Name == "LicCode") 
				{
					doc.DocumentElement.RemoveChild(xItem);
					break;
				}
			}

		}

		public void Set(string name, string val) 
		{
			foreach(XmlNode xItem in doc.DocumentElement.ChildNodes) 
			{
				if (xItem.Name == name) 
				{
					xItem.InnerText = val;
					break;
				}
			}

		}
		public void PopulateDefaults (string name, ref int val)
		{
			try
			{
				foreach (XmlNode xItem in doc.DocumentElement.ChildNodes) 
				{
					if (xItem.Name == name) 
					{
						string s = xItem.InnerText;
						// Empty text gives 0, and text that fails to parse gives 0 through the
						// catch; an absent element leaves val as it was passed in.
						val = (s == "") ? 0 : Int32.Parse(s);
						break;
					}
				}
			}
			catch (Exception) {val = 0;}
		}

		public bool Check() 
		{
			bool rc = false;

			// An empty key returns false with no network call, and any exception during the call
			// also yields false.
			if (Form1.tempLicKey != "" ) 
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				try 
				{
					com.innerhost.webs.zalvarix.WeatherFetcher wfe = new com.innerhost.webs.zalvarix.WeatherFetcher();
					com.innerhost.webs.zalvarix.Weather wth = wfe.GetLicWeather("90002", Form1.tempLicKey);
					if (wth.City != null) 
					{
						rc = true;
					}
				}
				catch (Exception){}

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			return rc;
		}
	}
}
