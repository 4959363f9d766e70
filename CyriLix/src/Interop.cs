/*
 * Supporting types for the license object. CustColl holds named custom properties and serializes
 * them to one delimited string. CryptBlob and FileIO read and write typed binary blocks on a
 * stream, and LicenseParser dispatches XML nodes to registered handlers. MelnoBex is the license
 * itself: it holds the limits and runs registration, validation and attribute checks, while its
 * Generate and Load overloads are overridable and here only return false or do nothing.
 * LicenseValidator calls Load, then Register, then Validate.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;

namespace CyriLix
{
	public class CustColl : ArrayList
	{
		public CustomAttribute this[int index]
		{
			get{ return (CustomAttribute)base[index];}
			// The setter inserts at index rather than replacing, so the list grows by one and the
			// old item shifts up.
			set{Insert(index, value);}
		}
		public CustomAttribute this[string index]
		{
			// Looking up a missing name adds a property with an empty value and returns it. Reads
			// therefore never return null but do grow the list, and callers test Value == "" to
			// detect absence.
			get
			{
				for (int i = 0; i < this.Count; i++)
				{
					CustomAttribute attr = (CustomAttribute)this[i];
					if (attr.Name == index)
						return attr;
				}
				CustomAttribute tmp = new CustomAttribute(index, "");
				Add(tmp);
				return tmp;
			}
		}

		private const char delim = '\xFE';

		public override string ToString()
		{
			// An empty collection yields "". FromString turns that back into one property built
			// from the empty string, not into an empty list.
			if (Count == 0)
				return "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i=0; i<this.Count; i++)
			{
				CustomAttribute item = (CustomAttribute)this[i];
				if (i > 0)
					sb.Append(delim);
				sb.Append(item.ToString());
			}
			return sb.ToString();
		}

		public void FromString(string prop)
		{
			// Existing properties are discarded first. Example: "a", the delimiter, then "b"
			// yields two properties built from "a" and "b".
			Clear();
			string[] list = prop.Split(delim);
			foreach(string tmp in list)
			{
				CustomAttribute attr = new CustomAttribute(tmp);
				Add(attr);
			}
		}
	}
	
	/// <summary>
	/// Length mirrors the array's length and is 0 for null data, which makes FileIO.Write skip the
	/// payload.
	/// </summary>
	internal struct CryptBlob
	{
		internal BlobType Type;
		internal int Length;
		internal byte[] Blob;
		
		internal CryptBlob(BlobType type, byte[] data)
		{
			Type = type;
			if (data == null)
			{
				Length = 0;
				Blob = null;
			}
			else
			{
				Length = data.Length;
				Blob = data;
			}
		}
	}
	
	//*************************************************************
	
	internal class FileIO : IDisposable
	{
		private Stream fs;
		private bool bInitialized = false;
		private bool disposed = false;

		public FileIO(string fileName, FileMode mode)
		{
			fs = new FileStream(fileName, mode);
			bInitialized = true;
		}

		public FileIO(Stream stream)
		{
			fs = stream;
			bInitialized = true;
		}

		/// <summary>
		/// The finalizer passes false, so the stream is closed only by an explicit Dispose.
		/// </summary>
		~FileIO ()
		{ Dispose(false); }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (bInitialized)
						fs.Close();
				}
			}
			disposed = true;
		}

		internal void Write(CryptBlob blob)
		{
			// Block layout is a 2-byte type, a 4-byte length, then that many bytes, and Read
			// expects exactly this order. A new writer is made on each call and not closed,
			// leaving the shared stream open.
			BinaryWriter bw = new BinaryWriter(fs, System.Text.Encoding.GetEncoding("ASCII"));
			bw.Write((short)blob.Type);
			bw.Write((int)blob.Length);
			if (blob.Length > 0)
				bw.Write(blob.Blob);
		}

		internal void Write(string str)
		{
			BinaryWriter bw = new BinaryWriter(fs, System.Text.Encoding.GetEncoding("ASCII"));
			// BinaryWriter prefixes the string with its 7-bit encoded length, which ReadString
			// relies on. Characters outside ASCII do not survive this encoding.
			bw.Write(str);
		}

		internal void Write(byte[] arr)
		{
			BinaryWriter bw = new BinaryWriter(fs, System.Text.Encoding.GetEncoding("ASCII"));
			// Raw bytes are written with no length prefix, so a reader must already know the
			// count.
			bw.Write(arr);
		}

		internal CryptBlob Read()
		{
			BinaryReader br = new BinaryReader(fs, System.Text.Encoding.GetEncoding("ASCII"));
			CryptBlob blob = new CryptBlob();
			blob.Type = (BlobType)br.ReadInt16();
			blob.Length = br.ReadInt32();
			// A length of zero or less leaves Blob null. ReadBytes may return fewer bytes than
			// Length at the end of the stream.
			if (blob.Length > 0)
				blob.Blob = br.ReadBytes(blob.Length);
			else
				blob.Blob = null;
			return (blob);
		}

		internal string ReadString()
		{
			BinaryReader br = new BinaryReader(fs, System.Text.Encoding.GetEncoding("ASCII"));
			return br.ReadString();
		}
		
	}
	
	public class MelnoBex
	{
		/// <summary>
		/// GetLicense branches on this flag after registration, and Register clears it after a full
		/// registration.
		/// </summary>
		internal bool Valid = false;
		internal Type type;
		private CustColl CustomProperties = new CustColl();
		private int level = 0;
		/// <summary>
		/// Starts as trial. SerialNumber.Validate can change it through its ref parameter.
		/// </summary>
		internal bool trial = true;
		private bool activation = false;
		private bool registration = false;
		private SerialNumberStr serial;
		private string server;
		private string version = "";
		private DateTime expiration;
		private int launchCount = 0;
		private int daysCount = 0;
		private bool designMode = false;
		private string user = "";
		private string organization = "";

		internal bool IsTarget = false;
		/// <summary>
		/// Set in the constructor while IsTarget is still false, so it reflects only the OS
		/// platform unless reassigned.
		/// </summary>
		internal bool IsWinCE;
		internal XmlDocument doc;
		internal int embeddedLicense = 0;

		internal MelnoBex()
		{
			serial = new SerialNumberStr("");
			IsWinCE = CheckTargetPlatform();
		}
		
		public CustColl Custom
		{
			get {return CustomProperties;}
			set{CustomProperties = value;}
		}

		public int Level
		{
			get {return level;}
			set{level = value;}
		}
		
		public bool Trial
		{
			get{return trial;}
			set{trial = value;}
		}

		public bool ActivationRequired
		{
			get{return activation;}
			set{activation = value;}
		}

		public bool RegistrationRequired
		{
			get{return registration;}
			set{registration = value;}
		}

		public SerialNumberStr SerialNumber
		{
			get{return serial;}
			set{serial = value;}
		}

		public string ActivationServer
		{
			get{return server;}
			set{server = value;}
		}

		public string AssemblyVersion
		{
			get{return version;}
			set{version = value;}
		}

		public DateTime ExpirationDate
		{
			get{return expiration;}
			set{expiration = value;}
		}

		public int LaunchCount
		{
			get{return launchCount;}
			set{launchCount = value;}
		}

		public int DaysToExpire
		{
			get{return daysCount;}
			set{daysCount = value;}
		}

		public bool DesignMode
		{
			get{return designMode;}
			set{designMode = value;}
		}
		
		public string User
		{
			get{return user;}
			set{user = value;}
		}
		
		public string Organization
		{
			get{return organization;}
			set{organization = value;}
		}
		
		internal bool CheckTargetPlatform()
		{
			if (IsTarget)
				return true;
			else
				return (System.Environment.OSVersion.Platform == PlatformID.WinCE);
		}
		
		internal virtual bool Generate(out string message)
		{
			message = "";
			// Resolves the default license path from the calling assembly and defers to the path
			// overload.
			return Generate(LicenseValidator.GetLicensePath(this, Assembly.GetCallingAssembly()), out message);
		}

		internal virtual bool Generate(string saveFileName, out string message)
		{
			message = "";
			return (false);
		}
		
		internal virtual bool Generate(Stream stream, out string message)
		{
			message = "";
			return (false);
		}

		internal virtual bool Generate(out byte[] license, out string message)
		{
			license = null;
			message = "";
			return (false);
		}
		
		internal virtual void Load(byte[] license)
		{
		}
		
		internal virtual void Load(FileIO file)
		{
		}
		
		/// <summary>
		/// Wraps the stream so the virtual FileIO overload does the reading. The wrapper is not
		/// disposed here.
		/// </summary>
		internal void Load(Stream stream)
		{
			Load (new FileIO(stream));
		}

		internal Stream GetResourceStream(Assembly thisExe)
		{
			string[] resources = thisExe.GetManifestResourceNames();
			int idx = -1;
			for (int i=0; i<resources.Length; i++)
			{
				// Picks the first resource whose name ends in .lmx, for example App.License.lmx.
				if (resources[i].LastIndexOf(".lmx") == resources[i].Length - 4)
				{
					idx = i;
					break;
				}
			}
			
			if (idx < 0)
				throw new LicenseException(LicenseValidator.ExceptionTypes.LoadError, "Cannot load license");
			return thisExe.GetManifestResourceStream(resources[idx]);
		}

		public string GetDeviceID()
		{
			return Crypto.GetDeviceID();
		}

		internal bool Validate(object caller)
		{
			return Validate(Assembly.GetCallingAssembly(), caller);
		}
		
		internal const string attrValid = "Valid";
		internal const string attrValue = "Value";
		internal const string nodeLevel = "Level";
		internal const string nodeTrial = "Trial";
		internal const string nodeCustom = "Custom";
		internal const string nodeAttr = "Attributes";
		internal const string nodeEnv = "Environment";
		internal const string nodeLic = "Licensing";
		internal const string nodeSerial = "SerialNumber";
		internal const string nodeExpDate = "ExpirationDate";

		internal const string TRUE = "TRUE";
		internal const string FALSE = "FALSE";

		internal bool Register(Assembly thisExe, string path, object caller)
		{
			bool bRegister = false;
			// Nothing happens unless the license requires registration. The return value reports
			// whether this branch ran.
			if (registration)
			{
				Registration reg = new Registration();
				string text = reg.Text;
				LicenseValidator.FireEvent(this, reg.CustomText, ref text);
				reg.Text = text;
				// An empty RPN property selects serial-number registration. Otherwise RPN is built
				// from its value, and Calculate on the entered user must equal the entered serial.
				CustomAttribute attr = CustomProperties["RPN"];
				if (attr.Value == "")
				{
					if (reg.RegistrationMode())
					{
						serial = new SerialNumberStr(reg.Serial);
						user = reg.User;
						organization = reg.Organization;
						if (!CyriLix.SerialNumber.Validate(serial.ToString(), ref trial))
						{
							throw new LicenseException(LicenseValidator.ExceptionTypes.SerialNumber, "Invalid serial number");
						}
						// A full serial with a file path clears registration and Valid, so
						// GetLicense records a fresh first run straight afterwards.
						if (!trial && path != null)
						{
							registration = false;
							Valid = false;
						}
					}
				}
				else
				{
					RPN rpn;
					if (reg.RPNRegistrationMode())
					{
						user = reg.User;
						organization = reg.Organization;
						rpn = new RPN(attr.Value);
						string tmp = rpn.Calculate(user);
						if (tmp != reg.Serial)
						{
							throw new LicenseException(LicenseValidator.ExceptionTypes.SerialNumber, "Invalid serial number");
						}
						registration = false;
						Valid = false;
						trial = false;
						// After RPN registration the license becomes full and gets a freshly
						// generated non-trial serial.
						serial = new SerialNumberStr(CyriLix.SerialNumber.Generate(trial));
					}
				}
				bRegister = true;
				string message;
				// The license is regenerated to path whether or not the dialog returned true. A
				// failure throws with the generator's message.
				if (!Generate(path, out message))
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.InvalidLicenseFormat, message);
				}
				reg.Dispose();
				if (caller is Form)
					Crypto.WinApi.ActivateWnd((Form)caller);
			}
			return bRegister;
		}

		internal bool Validate(Assembly thisExe, object caller)
		{
			// check expiration
			if (ExpirationDate.Year >= 2000)
			{	
				if (ExpirationDate.Date < DateTime.Now.Date)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.LicenseExpired, "License has expired");
				}
			}
			
			// check serial number, if it is not trial
			string strSerial = serial.ToString();
			// This may update trial from the serial before the remaining limits are checked.
			if (!CyriLix.SerialNumber.Validate(strSerial, ref trial))
			{
				throw new LicenseException(LicenseValidator.ExceptionTypes.SerialNumber, "Invalid serial number");
			}
			// check launch count
			if (launchCount > 0)
			{
				CustomAttribute attr = CustomProperties["_Counter_"];
				int iCount = attr.Value == "" ? 0 : int.Parse(attr.Value);
				// A counter equal to the limit still passes. Example: LaunchCount 5 allows
				// counters 1 to 5 and rejects 6.
				if (iCount > launchCount)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.LaunchCountExceeded, "Launch count exceeded");
				}
			}
			
			// check number of days
			if (daysCount > 0)
			{
				CustomAttribute attr = CustomProperties["_StartDate_"];
				// A missing start date counts as today. Example: with DaysToExpire 30, a start 30
				// days ago passes and 31 days ago fails.
				DateTime startDate = attr.Value == "" ? DateTime.Now.Date : DateTime.Parse(attr.Value);
				TimeSpan diff = DateTime.Now.Date - startDate;
				if (diff.Days > daysCount)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.TimeLimitExceeded, "Time limit exceeded");
				}
			}
			
			// check module version
			if (AssemblyVersion != null && AssemblyVersion != "")
			{
				Version assVer = thisExe.GetName().Version;
				Version limitVer = new Version(AssemblyVersion);
				// Only major and minor are compared. Example: limit 2.3 accepts 2.3.x, 2.1 and
				// 1.9, and rejects 2.4 and 3.0.
				if (assVer.Major > limitVer.Major)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.ModuleVersion, "Invalid module version");
				}
				if (assVer.Major == limitVer.Major && assVer.Minor > limitVer.Minor)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.ModuleVersion, "Invalid module version");
				}
			}

			return (true);
		}
		
		public bool CheckClassAttributes(Type t)
		{
			bool res = true;
			LicensedClassAttribute attr = 
				(LicensedClassAttribute)Attribute.GetCustomAttribute(t, typeof(LicensedClassAttribute));
			if (attr != null)
			{
				// The level and trial check throws on a mismatch rather than returning false.
				res = attr.CheckAttributes(this);
			}
			if (res)
			{
				LicenseAttribute[] arr;
				// Every LicenseAttribute on the type is checked. CheckAttribute either returns
				// true or throws, so a failing property surfaces as a LicenseException.
				arr = (LicenseAttribute[])Attribute.GetCustomAttributes(t, typeof(LicenseAttribute));
				if (arr != null)
				{
					for (int i=0; i<arr.Length; i++)
					{
						if (!arr[i].CheckAttribute(this))
							return (false);
					}
				}
			}
			return (res);
		}

		public bool CheckMethodAttributes(Type t, string name)
		{
			// Only instance methods declared on t itself are searched, and an unknown name passes.
			// An overloaded name makes GetMethod throw AmbiguousMatchException.
			MethodInfo mi = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic
				| BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (mi == null)
				return (true);
			bool res = true;
			LicensedMethodAttribute attr = 
				(LicensedMethodAttribute)Attribute.GetCustomAttribute(mi, typeof(LicensedMethodAttribute));
			if (attr != null)
			{
				res = attr.CheckAttributes(this);
			}
			if (res)
			{
				LicenseAttribute[] arr;
				arr = (LicenseAttribute[])Attribute.GetCustomAttributes(mi, typeof(LicenseAttribute));
				if (arr != null)
				{
					for (int i=0; i<arr.Length; i++)
					{
						if (!arr[i].CheckAttribute(this))
							return (false);
					}
				}
			}
			return (res);
		}
	}

	//*************************************************************
	
	internal class LicenseParser
	{
		private XmlDocument doc;
		private Hashtable delegateTable = new Hashtable();

		internal LicenseParser(XmlDocument _doc)
		{
			doc = _doc;
		}

		internal void AddDelegate(string nodeName, LicNodeDelegate del)
		{
			// Hashtable.Add throws if the same node name is registered twice.
			delegateTable.Add(nodeName, del);
		}

		internal void Parse()
		{
			// A handler registered under "" runs on the document's first child. Each direct child
			// whose handler returns true then has its own children dispatched, one level deep
			// only.
			XmlNode logicNode = doc.FirstChild;
			if (delegateTable.Contains(""))
				((LicNodeDelegate)delegateTable[""]).Invoke(logicNode);
			
			for(int i=0; i<logicNode.ChildNodes.Count; i++)
			{
				XmlNode node = logicNode.ChildNodes[i];
				// Children without a handler, or whose handler returns false, are skipped together
				// with their subtree.
				if (delegateTable.Contains(node.Name) && ((LicNodeDelegate)delegateTable[node.Name]).Invoke(node))
				{
					for(int j=0; j<node.ChildNodes.Count; j++)
					{
						XmlNode innerNode = node.ChildNodes[j];
						if (delegateTable.Contains(innerNode.Name))
							((LicNodeDelegate)delegateTable[innerNode.Name]).Invoke(innerNode);
					}
				}
			}
		}
	}
}
