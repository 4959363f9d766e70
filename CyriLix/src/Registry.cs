/*
 * Thin wrappers over the coredll registry functions. They create or open a key under a predefined
 * root, write a string, 32-bit integer or byte array value, read such a value back, and close the
 * key. Handles from CreateRegKey or OpenRegKey belong to the caller and must be released with
 * CloseRegKey. Create and set failures become exceptions through Crypto.Failed, while open returns
 * false and query leaves data null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CyriLix
{
	/// <summary>
	/// Win-API registry helpers.
	/// </summary>
	internal class Registry
	{
		private Registry()
		{
		}

		/// <summary>
		/// Predefined root values passed as RootKey to CreateRegKey and OpenRegKey; REG_ROOT
		/// carries the same values for callers that cast an enum to uint.
		/// </summary>
		public const uint	HKEY_CLASSES_ROOT = 0x80000000;
        public const uint	HKEY_CURRENT_USER = 0x80000001;
        public const uint	HKEY_LOCAL_MACHINE = 0x80000002;
        public const uint	HKEY_USERS        = 0x80000003;

		public enum REG_ROOT : uint
		{
			HKEY_CLASSES_ROOT = Registry.HKEY_CLASSES_ROOT,
			HKEY_CURRENT_USER = Registry.HKEY_CURRENT_USER,
			HKEY_LOCAL_MACHINE = Registry.HKEY_LOCAL_MACHINE,
			HKEY_USERS = Registry.HKEY_USERS
		}

		/// <summary>
		/// The two disposition values CreateRegKey can return on success.
		/// </summary>
		public const uint REG_CREATED_NEW_KEY = 1;
		public const uint REG_OPENED_EXISTING_KEY = 2;

		/// <summary>
		/// RegQueryValueEx returns this when the buffer is too small, and cbData then holds the
		/// required size.
		/// </summary>
		public const int  ERROR_MORE_DATA = 234;

		#region types & constants

		/// <summary>
		/// Win-API wrappers, CE versions.
		/// </summary>
		class WinApi
		{
			public const uint REG_NONE = 0;
			public const uint REG_SZ = 1;
			public const uint REG_EXPAND_SZ = 2;
			public const uint REG_BINARY = 3;
			public const uint REG_DWORD = 4;
			public const uint REG_DWORD_LITTLE_ENDIAN = 4;
			public const uint REG_DWORD_BIG_ENDIAN = 5;
			public const uint REG_LINK = 6;
			public const uint REG_MULTI_SZ = 7;
			public const uint REG_RESOURCE_LIST = 8;

			//DLL imports (CryptDll Win-API library redirects to platform-specific library)
			private const string CryptDll = "coredll.dll";

			//KernelIoControl DLL
			private const string KernelDll = "coredll.dll";

			// registry functions
			[DllImport(CryptDll, EntryPoint="RegCreateKeyEx")]
			public static extern int RegCreateKeyEx(uint hKey, string pszSubkey, 
				uint Reserved, string pszClass, uint dwOptions, uint samDesired,
				IntPtr lpSecurity, ref IntPtr phkResult, ref uint dwDisposition);
			[DllImport(CryptDll, EntryPoint="RegOpenKeyEx")]
			public static extern int RegOpenKeyEx(uint hKey, string pszSubkey, 
				uint dwOptions, uint samDesired, ref IntPtr phkResult);
			[DllImport(CryptDll, EntryPoint="RegSetValueEx")]
			public static extern int RegSetValueEx(IntPtr hKey, string pszValueName, 
				uint Reserved, uint dwType, byte [] lpdata, uint cbData);
			[DllImport(CryptDll, EntryPoint="RegQueryValueEx", SetLastError=true)]
			public static extern int  RegQueryValueEx(IntPtr hKey, string pszValueName, 
				uint Reserved, ref uint dwType, byte [] lpdata, ref uint cbData);
			[DllImport(CryptDll, EntryPoint="RegCloseKey")]
			public static extern int RegCloseKey(IntPtr hKey);
		}

		#endregion

		#region registry methods

		/// <summary>
		/// Creates a subkey under HKEY_LOCAL_MACHINE or HKEY_USERS.
		/// </summary>
		/// <param name="RootKey">Handle to an open key</param>
		/// <param name="SubKey">Name of subkey to open</param>
		/// <param name="Handle">Handle to opened key</param>
		/// <returns>Operation result</returns>
		/// REG_CREATED_NEW_KEY (1) for new key created
		/// REG_OPENED_EXISTING_KEY (2) for existing key opened
		public static uint CreateRegKey(uint RootKey, string SubKey, ref IntPtr Handle)
		{
			uint nDisp = 0;
			// A zero result means success, and nDisp then tells whether the key was new (1) or
			// already present (2). Any other result goes to Crypto.Failed, which always throws.
			if (WinApi.RegCreateKeyEx( RootKey, SubKey, 0, "", 0, 0x000F003F, 
				IntPtr.Zero, ref Handle, ref nDisp) != 0)
				// check result and fail if needed
				Crypto.Failed("RegCreateKeyEx");

			return nDisp;
		}

		/// <summary>
		/// Opens the specified key. RegOpenKeyEx is a less restrictive version
		/// of RegCreateKeyEx. 
		/// </summary>
		/// <param name="RootKey">Handle to an open key</param>
		/// <param name="SubKey">Name of subkey to open</param>
		/// <param name="Handle">Handle to opened key</param>
		/// <returns>Operation result</returns>
		/// true if successful or false 
		/// Use RegOpenKeyEx whenever possible, especially when the process calling the call
		/// does not have write access to the registry.
		public static bool OpenRegKey(uint RootKey, string SubKey, ref IntPtr Handle)
		{
			// Unlike CreateRegKey, a nonzero result here, for example from a missing subkey, gives
			// false instead of an exception.
			return (WinApi.RegOpenKeyEx( RootKey, SubKey, 0, 0x000F003F, ref Handle) == 0);
		}

		/// <summary>
		/// Releases handle of specified key
		/// </summary>
		/// <param name="hKey">Open key handle</param>
		public static void CloseRegKey(IntPtr hKey)
		{
			WinApi.RegCloseKey(hKey);
		}

		/// <summary>
		/// Sets the data and type of a specified value under a registry key. 
		/// </summary>
		/// <param name="hKey">Handle of open registry key</param>
		/// <param name="ValueName">Name of value to set</param>
		/// <param name="data">String, DWORD or byte array data</param>
		/// <include file='Comments.xml' path='CLASSES/Registry/SetRegValue/*'/>
		public static void SetRegValue(IntPtr hKey, string ValueName, object data)
		{
			// Picks the registry type from the runtime type of data. Other types keep type 0
			// (REG_NONE), bytes null and size 0, and RegSetValueEx receives them that way. A null
			// data throws NullReferenceException at data.GetType().
			uint type = 0;
			int  size = 0;
			byte [] bytes = null;

			if (data is string)
			{
				type = WinApi.REG_SZ;
				// UTF-16LE bytes without a terminating null: "ab" becomes the 4 bytes 61 00 62 00.
				bytes = Encoding.Unicode.GetBytes(data.ToString());
				size = bytes.Length;
			}
			else if (data is uint || data is int)
			{
				type = WinApi.REG_DWORD;
				// Marshal.SizeOf gives 4 for both int and uint. Convert.ToUInt32 throws
				// OverflowException for a negative int, so only non-negative ints get this far.
				size = Marshal.SizeOf(data.GetType());
				bytes = BitConverter.GetBytes(Convert.ToUInt32(data));
			}
			else if (data.GetType().IsArray)
			{
				type = WinApi.REG_BINARY;
				// The cast needs a byte[]; any other array type throws InvalidCastException.
				bytes = (byte [])data;
				size = bytes.Length;
			}
			// commit data to registry
			int nRet = WinApi.RegSetValueEx(hKey, ValueName, 0, 
				type, bytes, (uint)size);
			// check result and fail if needed
			if (nRet != 0)
				Crypto.Failed("RegSetValueEx");
		}

		/// <summary>
		/// Retrieves the type and data for a specified value name associated with an open registry key. 
		/// </summary>
		/// <param name="hKey">Handle to an open key</param>
		/// <param name="ValueName">Name of value to query</param>
		/// <param name="dwType">Data type</param>
		/// <param name="data">Value data (string, DWORD or byte array)</param>
		/// <include file='Comments.xml' path='CLASSES/Registry/QueryRegValue/*'/>
		public static void QueryRegValue(IntPtr hKey, string ValueName, out uint dwType, out object data)
		{
			// On a failed query or a type other than REG_SZ, REG_BINARY or REG_DWORD, data stays
			// null.
			data = null;
            dwType = 0;

			// The first attempt uses a 256-byte buffer. A larger value returns ERROR_MORE_DATA
			// with cbData set to its size, and exactly one retry follows with a buffer of that
			// size.
			uint cbData = 256;
			int nRet = 0;
			byte [] szVal = new byte[cbData];

            nRet = WinApi.RegQueryValueEx(hKey, ValueName, 0, ref dwType, szVal, ref cbData);
			if (nRet == ERROR_MORE_DATA)
			{
				// buffer too small, reallocate and query again
				szVal = new byte[cbData];
				nRet = WinApi.RegQueryValueEx( hKey, ValueName, 0, ref dwType, szVal, ref cbData );
			}
			if (nRet != 0)
				return;

			if (dwType == WinApi.REG_SZ)
			{
				// All cbData bytes are decoded, so a terminating null stored with the value ends
				// up as a trailing '\0' character in the string.
				data = Encoding.Unicode.GetString(szVal, 0, (int)cbData);
			}
			else if (dwType == WinApi.REG_BINARY)
			{
				// Copies only the cbData bytes the query reported, leaving out the rest of the
				// buffer.
				byte [] bytes = new byte[cbData];
				Buffer.BlockCopy(szVal, 0, bytes, 0, (int)cbData);
				data = bytes;
			}
			else if (dwType == WinApi.REG_DWORD)
			{
				// Reads the first four bytes with BitConverter, the same conversion SetRegValue
				// used to write int and uint values.
				uint rval = BitConverter.ToUInt32(szVal, 0);
				data = rval;
			}
		}

		#endregion
	}
}
