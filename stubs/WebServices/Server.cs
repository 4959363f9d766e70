// Stand-in for the SOAP web services that PDA Channels calls: weather, stock quotes, business news
// and currency rates. It listens on 127.0.0.1 and answers requests as an HTTP proxy receives them,
// serving the licensed calls that the program makes from an XML data file. It holds no register
// of sold licences, so it refuses every licence number with a SOAP fault, except the fixed trial
// key, which it serves as a trial.
namespace WebServices
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Xml;

	public class Server
	{
		public const string TrialKey = "00000-00000000-0000-0000-0000-000000000000";
		const string Ns = "http://www.calvitec.com/";
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";

		readonly XmlDocument data = new XmlDocument();
		readonly TcpListener listener;

		public Server(string dataFile, int port)
		{
			data.Load(dataFile);
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: WebServices.exe PORT DATA.xml");
				Environment.Exit(2);
			}
			Server server = new Server(args[1], int.Parse(args[0]));
			server.Start();
			Console.WriteLine("Web services stand-in on 127.0.0.1:{0}", server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		void Listen()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					string head = ReadHead(stream);
					string[] lines = head.Split(new string[] { "\r\n" }, StringSplitOptions.None);
					string[] request = lines[0].Split(' ');
					string action = "";
					int length = 0;
					bool expectContinue = false;
					for (int i = 1; i < lines.Length; i++)
					{
						int colon = lines[i].IndexOf(':');
						if (colon < 0)
							continue;
						string name = lines[i].Substring(0, colon).Trim().ToLowerInvariant();
						string value = lines[i].Substring(colon + 1).Trim();
						if (name == "content-length")
							length = int.Parse(value);
						else if (name == "soapaction")
							action = value.Trim('"');
						else if (name == "expect")
							expectContinue = value.ToLowerInvariant() == "100-continue";
					}
					string path = new Uri(new Uri("http://localhost/"), request[1]).AbsolutePath;
					string service = Service(path);

					if (request[0] == "GET")
					{
						if (service == null)
							Reply(stream, "404 Not Found", "text/plain", "No such service");
						else
							Reply(stream, "200 OK", "text/html", "<html><body>" + service + "</body></html>");
						return;
					}
					if (expectContinue)
						Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
					byte[] body = new byte[length];
					for (int read = 0; read < length; )
					{
						int n = stream.Read(body, read, length - read);
						if (n <= 0)
							throw new IOException("Request cut short");
						read += n;
					}
					XmlDocument envelope = new XmlDocument();
					envelope.Load(new MemoryStream(body));
					string result;
					try
					{
						result = Answer(service, action, envelope);
					}
					catch (SoapFault fault)
					{
						Reply(stream, "500 Internal Server Error", "text/xml; charset=utf-8", Fault(fault.Message));
						return;
					}
					Reply(stream, "200 OK", "text/xml; charset=utf-8", result);
				}
				catch (Exception)
				{
				}
			}
		}

		class SoapFault : Exception
		{
			public SoapFault(string message) : base(message) {}
		}

		static string ReadHead(NetworkStream stream)
		{
			StringBuilder head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
					throw new IOException("Connection closed");
				head.Append((char)b);
			}
			return head.ToString(0, head.Length - 4);
		}

		static void Write(NetworkStream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		static void Reply(NetworkStream stream, string status, string type, string content)
		{
			byte[] body = Encoding.UTF8.GetBytes(content);
			Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " +
				body.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write(body, 0, body.Length);
			stream.Flush();
		}

		// The services that the proxies' addresses name, by the last part of the path.
		static string Service(string path)
		{
			string[] services = { "WeatherFetcher", "StockServices", "BusinessNews", "Currencyws" };
			string file = path.Substring(path.LastIndexOf('/') + 1);
			foreach (string service in services)
				if (string.Equals(file, service + ".asmx", StringComparison.OrdinalIgnoreCase))
					return service;
			return null;
		}

		string Answer(string service, string action, XmlDocument envelope)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soap", SoapNs);
			XmlElement call = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
			string operation = call == null ? "" : call.LocalName;
			if (action != Ns + operation)
				throw new SoapFault("SOAPAction does not match the call");
			CheckLicence(call);

			StringWriter text = new StringWriter();
			XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { Encoding = Encoding.UTF8 });
			w.WriteStartElement("soap", "Envelope", SoapNs);
			w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
			w.WriteStartElement("Body", SoapNs);
			w.WriteStartElement(operation + "Response", Ns);
			w.WriteStartElement(operation + "Result", Ns);

			switch (service + "." + operation)
			{
				case "WeatherFetcher.GetLicWeather":
					XmlElement weather = Find("Weather", "zip", Argument(call, "zipCode"));
					if (weather != null)
						CopyFields(w, weather);
					break;
				case "StockServices.GetLicQuotes":
					XmlElement tickers = (XmlElement)Child(call, "tickers");
					if (tickers != null)
					{
						foreach (XmlNode ticker in tickers.ChildNodes)
						{
							XmlElement stock = Find("Stock", "Symbol", ticker.InnerText);
							w.WriteStartElement("Stock", Ns);
							if (stock == null)
								w.WriteAttributeString("nil", XsiNs, "true");
							else
								CopyFields(w, stock);
							w.WriteEndElement();
						}
					}
					break;
				case "BusinessNews.GetLicNewsCategory":
					foreach (XmlElement category in data.DocumentElement.GetElementsByTagName("NewsCategory"))
					{
						w.WriteStartElement("NewsCategory", Ns);
						CopyFields(w, category);
						w.WriteEndElement();
					}
					break;
				case "BusinessNews.GetLicIndustryNews":
					XmlElement industry = Find("NewsCategory", "Name", Argument(call, "industry"));
					if (industry != null)
					{
						foreach (XmlElement news in industry.GetElementsByTagName("BusinessShortNews"))
						{
							w.WriteStartElement("BusinessShortNews", Ns);
							CopyFields(w, news);
							w.WriteEndElement();
						}
					}
					break;
				case "Currencyws.GetLicRate":
					w.WriteString(Rate(Argument(call, "srcCurrency"), Argument(call, "destCurrency")));
					break;
				default:
					throw new SoapFault("Operation " + operation + " is not served by " + service);
			}
			w.WriteEndDocument();
			w.Flush();
			return text.ToString();
		}

		// Every licensed call carries its licence number in a parameter named Lic...; only the
		// trial key is served.
		static void CheckLicence(XmlElement call)
		{
			foreach (XmlNode node in call.ChildNodes)
			{
				if (node.LocalName.StartsWith("Lic", StringComparison.OrdinalIgnoreCase))
				{
					if (node.InnerText != TrialKey)
						throw new SoapFault("Licence number refused");
					return;
				}
			}
			throw new SoapFault("No licence number");
		}

		static XmlNode Child(XmlElement parent, string name)
		{
			foreach (XmlNode node in parent.ChildNodes)
				if (node.LocalName == name)
					return node;
			return null;
		}

		static string Argument(XmlElement call, string name)
		{
			XmlNode node = Child(call, name);
			return node == null ? "" : node.InnerText;
		}

		// The data element whose attribute or field of that name holds the value asked for.
		XmlElement Find(string element, string key, string value)
		{
			foreach (XmlElement e in data.DocumentElement.GetElementsByTagName(element))
			{
				XmlNode field = Child(e, key);
				string found = field == null ? e.GetAttribute(key) : field.InnerText;
				if (string.Equals(found, value, StringComparison.OrdinalIgnoreCase))
					return e;
			}
			return null;
		}

		// The text fields of a data element, in the service's namespace; nested lists stay out.
		static void CopyFields(XmlWriter w, XmlElement source)
		{
			foreach (XmlNode node in source.ChildNodes)
				if (node is XmlElement && !(node.FirstChild is XmlElement))
					w.WriteElementString(node.LocalName, Ns, node.InnerText);
		}

		// Units of the destination per unit of the source: both are kept as units per US dollar.
		string Rate(string source, string destination)
		{
			XmlElement from = Find("Currency", "code", source);
			XmlElement to = Find("Currency", "code", destination);
			if (from == null || to == null)
				return "";
			double rate = double.Parse(to.GetAttribute("perDollar"), CultureInfo.InvariantCulture) /
				double.Parse(from.GetAttribute("perDollar"), CultureInfo.InvariantCulture);
			return rate.ToString(CultureInfo.InvariantCulture);
		}

		static string Fault(string message)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs +
				"\"><soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>" +
				System.Security.SecurityElement.Escape(message) + "</faultstring></soap:Fault></soap:Body></soap:Envelope>";
		}
	}
}
