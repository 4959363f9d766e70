/*
 * Finds, loads and validates the license for the calling assembly. When the license reports the
 * target platform, it also keeps a signed, encrypted copy of the license's custom properties in
 * the registry. GetLicense loads from the path beside the assembly, then from the
 * GetLocalLicensePath path, then from an embedded .lmx resource. On the target platform it then
 * runs registration and records either a first run (new registry key and new license file) or a
 * later run (registry copy read back, launch counter advanced). Non-license exceptions become
 * InternalError, and Validate runs last.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Resources;

using CyriLix;

namespace CyriLix
{
	//*************************************************************
	
	public class LicenseValidator
	{
		internal const string errLoadLicense = "Cannot load license";
		internal const string errValidLicense = "Invalid license";
		internal const string errLevel = "Level value limitation";
		internal const string errTrial = "Trial version limitation";
		internal const string errCustom = "{0} property limitation";
		internal const string errCustSet = "Invalid license attribute";
		internal const string errSerial = "Invalid serial number";
		internal const string errExpDate = "License has expired";
		internal const string errVersion = "Invalid module version";
		internal const string errLaunch = "Launch count exceeded";
		internal const string errDaysLimit = "Time limit exceeded";
		internal const string errDesignMode = "Design mode limitation";
		internal const string errDuplicate = "License already exists";
		internal const string errNoLicense = "License does not exist";
		internal const string errInternal = "Internal error";
		
		/// <summary>
		/// Multicast delegate behind BeforeRegistration. It is null while no handler is attached,
		/// which FireEvent checks.
		/// </summary>
		static RegistrationEventHandler tblDel;

		private static bool DoesPathExist (string path)
		{
			return (File.Exists(path));
		}

		private static Stream GetStream(string path, FileMode mode)
		{
			return (new FileStream(path, mode));
		}

		private static string GetLicenseName(Assembly ass)
		{
			AssemblyName name = ass.GetName();
			// Example: assembly Foo at version 2.3.x.y gives \Foo.2.3.lmx, so build and revision
			// numbers do not change the name. The leading backslash lets the result be appended
			// directly to a directory.
			return (string.Format(@"\{0}.{1}.{2}.lmx", name.Name, name.Version.Major, name.Version.Minor));
		}
		
		internal static string GetLicensePath(MelnoBex lic, Assembly ass)
		{
			// CodeBase is a URI, so it is turned into a local file path before its directory is
			// taken.
			string path = Path.GetDirectoryName(new Uri(ass.GetName().CodeBase).LocalPath);
			return (path + GetLicenseName(ass));
		}

		private static string GetLocalLicensePath(Assembly ass)
		{
			string path = Path.GetDirectoryName(new Uri(ass.GetName().CodeBase).LocalPath);
			return (path + GetLicenseName(ass));
		}

		public static MelnoBex GetLicense(object caller)
		{
			// The license file name and the embedded resource are both derived from the assembly
			// that called GetLicense.
			Assembly callAss = Assembly.GetCallingAssembly();
			Loader licCF = new Loader(true);

			string path = null;
			try
			{
				path = GetLicensePath(licCF, callAss);
				if (DoesPathExist(path))
				{
					licCF.Load (GetStream(path, FileMode.Open));
				}
				else
				{
					string localPath = GetLocalLicensePath(callAss);
					if (File.Exists(localPath))
					{
						licCF.Load (localPath);
					}
					else
					{
						// Last resort: the first manifest resource ending in .lmx. If there is
						// none, a LoadError LicenseException is thrown and passes through the
						// catch below unchanged.
						Stream stream = licCF.GetResourceStream(Assembly.GetCallingAssembly());
						FileIO file = new FileIO(stream);
						licCF.Load (file);
						// Marks the license as loaded from a resource. InitialRun stores this
						// value under _Embedded_, and SecondRun restores it.
						licCF.embeddedLicense = 1958;
					}
				}
				if (licCF.IsWinCE)
				{
					// Register may show the dialog, regenerate the file and clear Valid after a
					// full registration. The Valid test therefore has to come after it.
					licCF.Register(callAss, path, caller);
					if (!licCF.Valid)
					{
						// Initial run
						InitialRun(licCF, path, callAss);
					}
					else
					{
						// Second and subsequent runs
						SecondRun(licCF, callAss);
					}
				}
			}
			catch (LicenseException)
			{
				// License failures are rethrown untouched so callers keep the specific
				// ExceptionTypes code.
				throw;
			}
			catch (Exception)
			{
				// Any other exception, such as I/O errors, a failed int.Parse or a bad cast, is
				// reported as a generic InternalError.
				throw new LicenseException(ExceptionTypes.InternalError, errInternal);
			}
			// Runs on every call and on every platform, after the run bookkeeping, so it sees the
			// _Counter_ value that SecondRun just advanced.
			licCF.Validate(callAss, caller);
			
			return (licCF);
		}

		public static MelnoBex CreateLicense()
		{
			return (new Loader(false));
		}

		private static void InitialRun(MelnoBex lic, string path, Assembly ass)
		{
			// Without a device ID, SerialNumber.PASSWORD is used instead, so the registry key path
			// can still be formed.
			string dvcID = Crypto.GetDeviceID();
			if (dvcID == null)
				dvcID = SerialNumber.PASSWORD;
			// These four properties are what WriteReg encrypts and what SecondRun later expects.
			// The counter starts at 1, and the start date feeds the DaysToExpire check in
			// Validate.
			lic.Custom.Add(new CustomAttribute("_DeviceID_", dvcID.ToUpper()));
			lic.Custom.Add(new CustomAttribute("_Counter_", "1"));
			lic.Custom.Add(new CustomAttribute("_Embedded_", lic.embeddedLicense.ToString()));
			string message;
			string strDate = DateTime.Now.Date.ToString();
			lic.Custom.Add(new CustomAttribute("_StartDate_", strDate));
			// A disposition other than 1 from creating the key is treated as an existing license
			// for this device and serial, and is reported as DuplicateLicense.
			if (WriteReg(lic, ass) != 1)
				throw new LicenseException(ExceptionTypes.DuplicateLicense, errDuplicate);
			lic.Valid = true;
			// Valid is set before Generate writes the license, and FileMode.Create overwrites any
			// file at path.
			if (!lic.Generate(GetStream(path, FileMode.Create), out message))
			{
				throw new LicenseException(ExceptionTypes.InvalidLicenseFormat, message);
			}
		}

		private static void SecondRun(MelnoBex lic, Assembly ass)
		{
			CustomAttribute custAttr;
			// The string indexer adds an empty property when the name is missing, so a license
			// without _DeviceID_ reaches this empty-value check instead of a null reference.
			custAttr = lic.Custom["_DeviceID_"];
			if (custAttr.Value == "")
				throw new LicenseException(ExceptionTypes.InvalidCustomAttr, errCustSet);
			custAttr = lic.Custom["_Embedded_"];
			// A missing _Embedded_ comes back as an empty string, int.Parse throws, and GetLicense
			// reports InternalError.
			lic.embeddedLicense = int.Parse(custAttr.Value);
			// ReadReg replaces every custom property with the registry copy, so the counter
			// incremented next is the registry's value, not the file's.
			ReadReg(lic, ass);
			custAttr = lic.Custom["_Counter_"];
			int iCount = int.Parse(custAttr.Value) + 1;
			custAttr.Value = iCount.ToString();
			// Only the registry copy receives the new count.
			WriteReg(lic, ass);
		}

		#region WinApi-related section
		
		/// <summary>
		/// Computes an MD5 hash of the UTF-8 bytes of name through the WinApi wrappers.
		/// </summary>
		private static byte[] HashName(string name, int modifier)
		{
			IntPtr hProv = System.IntPtr.Zero;
			IntPtr hHash = System.IntPtr.Zero;
			byte[] pLen = new byte[4];
			byte[] data = System.Text.Encoding.UTF8.GetBytes(name);

			Crypto.WinApi.CryptAcquireContext(ref hProv, null, 
				"Microsoft Base Cryptographic Provider v1.0",
				Convert.ToUInt32(1), 
				Convert.ToUInt32(0xF0000000));
			Crypto.WinApi.CryptCreateHash(hProv, Crypto.WinApi.CALG_MD5,
				System.IntPtr.Zero,
				Convert.ToUInt32(0), ref hHash);
			Crypto.WinApi.CryptHashData (hHash, data, (uint)data.Length, (uint)0);
			
			uint pdw = 4;
			Crypto.WinApi.CryptGetHashParam(hHash, 
				(int)Crypto.WinApi.HashParamType.HP_HASHSIZE, pLen, ref pdw, 0);
			// The hash size is read first so the output buffer can be sized before HP_HASHVAL is
			// read. Both handles are released afterwards.
			pdw = BitConverter.ToUInt32(pLen, 0);
			data = new byte[pdw];
			Crypto.WinApi.CryptGetHashParam(hHash, (int)Crypto.WinApi.HashParamType.HP_HASHVAL, 
				data, ref pdw, 0);
			
			if (hHash != System.IntPtr.Zero)
				Crypto.WinApi.CryptDestroyHash(hHash);
			if (hProv != System.IntPtr.Zero)
				Crypto.WinApi.CryptReleaseContext(hProv, 0);
			return (data);
		}

		private static string GetSubKeyName(MelnoBex lic, Assembly ass)
		{
			return (lic.SerialNumber.ToString());
		}

		private static void ReadReg(MelnoBex lic, Assembly ass)
		{
			IntPtr hKey = System.IntPtr.Zero;
			string sName = GetSubKeyName(lic, ass);
			
			StringBuilder subKey = new StringBuilder();
			// Example: device ID ABC and serial 123 give CLSID\{ABC}\123 under HKEY_CLASSES_ROOT.
			// The doubled braces produce literal braces.
			subKey.AppendFormat(@"CLSID\{{{0}}}\{1}", lic.Custom["_DeviceID_"].Value, sName);
			
			if (!Registry.OpenRegKey(Registry.HKEY_CLASSES_ROOT, subKey.ToString(), ref hKey))
			{
				// No key for this device and serial means no first run was recorded on this
				// device.
				throw new LicenseException(ExceptionTypes.NoLicense, errNoLicense);
			}
			uint dw;
			object data;
			// The three values must be byte arrays; any other value type makes the casts throw.
			Registry.QueryRegValue(hKey, "Prop", out dw, out data);
			byte[] property = (byte[])data;
			Registry.QueryRegValue(hKey, "SKey", out dw, out data);
			byte[] sessionKey = (byte[])data;
			Registry.QueryRegValue(hKey, "Sign", out dw, out data);
			byte[] signature = (byte[])data;

			Registry.CloseRegKey (hKey);
			
			byte[] publicKey = Crypto.ExportSignatureKey();
			
			// The signature over the encrypted bytes is checked before decrypting, and a mismatch
			// is reported as an invalid license.
			if (!Crypto.Verify(property, publicKey, signature))
			{
				throw new LicenseException(ExceptionTypes.InvalidLicenseFormat, errValidLicense);
			}
			
			byte[] data2 = Crypto.Decrypt (sessionKey, property);
			// The decrypted text is in the CustColl.ToString form and replaces the current custom
			// properties.
			lic.Custom.FromString(System.Text.Encoding.UTF8.GetString(data2, 0, data2.Length));
		}

		private static uint WriteReg(MelnoBex lic, Assembly ass)
		{
			string tmp = lic.Custom.ToString();
			byte[] sessionKey = null;

			// Encrypt hands back the session key through an out parameter. It is stored next to
			// the data so ReadReg can decrypt it.
			byte[] property = Crypto.Encrypt(System.Text.Encoding.UTF8.GetBytes(tmp), out sessionKey);

			byte[] signature = Crypto.Sign(property);

			string sName = GetSubKeyName(lic, ass);
			IntPtr hKey = System.IntPtr.Zero;
			StringBuilder subKey = new StringBuilder();
			subKey.AppendFormat(@"CLSID\{{{0}}}\{1}", lic.Custom["_DeviceID_"].Value, sName);
			uint dwDisp = Registry.CreateRegKey(Registry.HKEY_CLASSES_ROOT, subKey.ToString(), ref hKey);
			// Value names are passed here with an explicit terminating NUL character.
			Registry.SetRegValue(hKey, "Prop\0", property);

			Registry.SetRegValue(hKey, "SKey\0", sessionKey);

			Registry.SetRegValue(hKey, "Sign\0", signature);
			
			Registry.CloseRegKey(hKey);
			// The disposition lets InitialRun tell a newly created key from one that already
			// existed.
			return dwDisp;
		}

		#endregion

		/// <summary>
		/// Codes carried by LicenseException.type. InternalError is 0, and the rest follow in
		/// declaration order.
		/// </summary>
		public enum ExceptionTypes : uint
		{
			InternalError = 0,
			LoadError,
			InvalidLicenseFormat,
			Level,
			Trial,
			CustomAttr,
			InvalidCustomAttr,
			SerialNumber,
			LicenseExpired,
			ModuleVersion,
			DuplicateLicense,
			NoLicense,
			LaunchCountExceeded,
			TimeLimitExceeded,
			DesignMode,
			RPNError,
		}

		#region	Custom Event
		/// <summary>
		/// Delegate invoked to update controls language and Title of dialog windows.
		/// </summary>
		public static event RegistrationEventHandler BeforeRegistration
		{
			// Synchronized accessors lock while combining delegates, so concurrent subscriptions
			// are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				tblDel = (RegistrationEventHandler) 
					Delegate.Combine(tblDel, value);
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				tblDel = (RegistrationEventHandler) 
					Delegate.Remove(tblDel, value);
			}
		}

		/// <summary>
		/// Called by Register before the dialog's mode runs. Handlers may change the dialog's
		/// custom text control, and the title is passed by ref so a handler can replace it.
		/// </summary>
		internal static void FireEvent(object sender, Control ctrl, ref string title)
		{
			if (tblDel != null)
				tblDel(sender, ctrl, ref title);
		}

		#endregion
	}

	//*************************************************************

	public class LicenseException : Exception
	{
		private uint _type;
		
		internal uint type {get {return _type;}}
			
		internal LicenseException(LicenseValidator.ExceptionTypes type, string message)
			: base(message)
		{
			// Stored as uint, so callers compare it with ExceptionTypes values cast the same way.
			_type = (uint)type;
		}
	}
}
