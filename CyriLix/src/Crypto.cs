/*
 * Wraps the coredll CryptoAPI behind static methods that take and return byte arrays. They cover
 * password-based and random-session-key encryption and decryption, MD5 signing and verification
 * with the container's signature key, and export of public and session key blobs. The class also
 * has a KernelIoControl device ID query and a window activation helper. Every operation acquires
 * its own provider context, creates the key or hash it needs, and releases each handle in a
 * finally block, so no handle outlives a call. The static constructor selects RC4 and runs
 * Initialize, which makes sure the default key container holds signature and exchange key pairs
 * before any method reads them. Every failed API call goes through Failed, which always throws
 * SystemException with the last error code and the system message.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

namespace CyriLix
{
	/// <summary>
	/// This class provides a toolkit of the most popular cryptographic functions available in
	/// a standard Win32 API. 
	/// (See Microsoft Win32 Cryptographic Functions for more details (http://www.microsoft.com/library/psdk/security/418/secu/faq/sf032022.htm) )
	/// All Crypto class methods are static, so there is no need creating class instances.
	/// Also any client code deals with byte arrays only, conversion of other data types to byte arrays is
	/// left for client implementation.
	/// </summary>
	internal class Crypto
	{
		//forbids creating instances of class
		private Crypto()
		{
		}

		#region private class WinApi
	
		/// <summary>
		/// Win-API wrappers, CE versions.
		/// </summary>
		internal class WinApi
		{
			//Win-API cryptographic algorithms constants
			private const uint ALG_CLASS_HASH = 4 << 13;
			private const uint ALG_TYPE_ANY   = 0;
			private const uint ALG_CLASS_DATA_ENCRYPT = 3 << 13;
			private const uint ALG_TYPE_STREAM = 8 << 8;
			private const uint ALG_TYPE_BLOCK = 6 << 8;

			private const uint ALG_SID_DES = 1;
			private const uint ALG_SID_RC4 = 1;
			private const uint ALG_SID_RC2 = 2;
			private const uint ALG_SID_MD5 = 3;

			/// <summary>
			/// Each identifier is built from class, type and sub-ID bits. MD5 is (4 &lt;&lt; 13) |
			/// 0 | 3 = 0x8003 and RC4 is (3 &lt;&lt; 13) | (8 &lt;&lt; 8) | 1 = 0x6801. DES gives
			/// 0x6601 and RC2 gives 0x6602, sharing the block type 0x600.
			/// </summary>
			public static readonly uint CALG_MD5 = ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5;
			public static readonly uint CALG_DES = ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_DES;
			public static readonly uint CALG_RC2 = ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_RC2;
			public static readonly uint CALG_RC4 = ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_STREAM | ALG_SID_RC4;

			//CryptAcquireContext constants
            public const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
			public const uint	PROV_RSA_FULL = 1;
			/// <summary>
			/// With CRYPT_VERIFYCONTEXT the context opens no key container, so it can hash and
			/// derive keys but cannot reach the stored signature or exchange pairs. The passphrase
			/// methods need only hashing and derivation, and they use this flag.
			/// </summary>
			public const uint	CRYPT_VERIFYCONTEXT  = 0xF0000000;

			//CryptGenKey related constants
			public const uint	CRYPT_EXPORTABLE	= 0x00000001;
			/// <summary>
			/// Initialize passes this only after opening the existing default container has failed,
			/// so that the container is created.
			/// </summary>
			public const uint	CRYPT_NEWKEYSET		= 0x00000008;
			public const uint	SIMPLEBLOB			= 0x1;
			public const uint	PUBLICKEYBLOB       = 0x6;
			public const uint	PRIVATEKEYBLOB		= 0x7;
			public const uint	PLAINTEXTKEYBLOB	= 0x8;
			public const uint	OPAQUEKEYBLOB		= 0x9;
			public const uint	PUBLICKEYBLOBEX		= 0xA;
			public const uint	SYMMETRICWRAPKEYBLOB = 0xB;

			//key types
			public const uint	AT_KEYEXCHANGE	= 1;
			public const uint	AT_SIGNATURE	= 2;

			public const uint HP_HASHVAL =		0x0002;
			public const uint HP_HASHSIZE =		0x0004;

			public enum HashParamType : uint
			{
				HP_HASHVAL = WinApi.HP_HASHVAL,
				HP_HASHSIZE = WinApi.HP_HASHSIZE
			}

			//DLL imports (CryptDll Win-API library redirects to platform-specific library)
			private const string CryptDll = "coredll.dll";

			//KernelIoControl DLL
			private const string KernelDll = "coredll.dll";

			// FormatMessage constants
			public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

			//import CryptAcquireContext
			[DllImport(CryptDll)]
			public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
			//CryptReleaseContext
			[DllImport(CryptDll)]
			public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
			//CryptGenKey
			[DllImport(CryptDll)]
			public static extern bool CryptGenKey(IntPtr hProv, uint Algid, uint dwFlags, ref IntPtr phKey);
			//CryptGetUserKey
			[DllImport(CryptDll)]
			public static extern bool CryptGetUserKey(IntPtr hProv, uint Algid, ref IntPtr phKey);
			//CryptExportKey
			[DllImport(CryptDll)]
			public static extern bool CryptExportKey(IntPtr hKey, IntPtr hExpKey, uint dwBlobType, uint dwFlags, byte [] pbData, ref uint pdwDataLen);
			//CryptImportKey
			[DllImport(CryptDll)]
			public static extern bool CryptImportKey(IntPtr hKey, byte [] pbData, uint pdwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey); 
			//CryptDeriveKey
			[DllImport(CryptDll)]
			public static extern bool CryptDeriveKey(IntPtr hProv, uint Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);
			//CryptCreateHash
			[DllImport(CryptDll)]
			public static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash); 
			//CryptHashData
			[DllImport(CryptDll)]
			public static extern bool CryptHashData(IntPtr hHash, byte [] pbData, uint dwDataLen, uint dwFlags); 
			//CryptSignHash
			[DllImport(CryptDll)]
			public static extern bool CryptSignHash(IntPtr hHash, uint dwKeySpec, uint dwFlags, uint desc, byte [] pbData, ref uint pdwDataLen); 
			//CryptVerifySignature
			[DllImport(CryptDll)]
			public static extern bool CryptVerifySignature(IntPtr hHash, byte [] pbData, uint pdwDataLen, IntPtr hPubKey, uint desc, uint dwFlags); 
			//CryptEncrypt
			[DllImport(CryptDll)]
			public static extern bool CryptEncrypt(IntPtr hKey,IntPtr hHash,bool Final, uint dwFlags, byte [] pbData, ref uint pdwDataLen, uint dwBufLen);
			//CryptDecrypt
			[DllImport(CryptDll)]
			public static extern bool CryptDecrypt(IntPtr hKey,IntPtr hHash,bool Final, uint dwFlags, byte [] pbData, ref uint pdwDataLen);
			//CryptGetHashParam
			[DllImport(CryptDll)]
			public static extern bool CryptGetHashParam(IntPtr hHash, uint dwParam, byte [] pbData, ref uint pdwDataLen, uint dwFlags); 
			//CryptGenRandom
			[DllImport(CryptDll)]
			public static extern bool CryptGenRandom(IntPtr hProv, int dwLen, byte [] pbBuffer); 
			//CryptDestroyHash
			[DllImport(CryptDll)]
			public static extern bool CryptDestroyHash(IntPtr hHash); 
			//CryptDestroyKey
			[DllImport(CryptDll)]
			public static extern bool CryptDestroyKey(IntPtr hKey); 
		
			// Unlike in desktop Windows API, there's no way to call SetForegroundWindow. 
			// However, when the currently active window's thread has the mouse captured,
			// the active window cannot be changed even by the system.
			// Thus, to bring a window to be active, find which window currently has the capture
			// through Win32 APIs. Then, change the capture to the target window.
			// Finally, restore the window capture to the original window.
			[DllImport("coredll.dll")]
			private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
			[DllImport("coredll.dll")]
			private static extern IntPtr SetCapture(IntPtr hWnd);
			[DllImport("coredll.dll")]
			private static extern IntPtr GetCapture();
			/// <summary>
			/// Activates the given control by changing the window capture.
			/// </summary>
			/// <param name="ctrl">The control to be activated.</param>
			public static void ActivateWnd(Control ctrl)
			{
				// Setting Capture on the control makes GetCapture return the control's own window
				// handle. Capture is then handed back to whichever window held it before, and only
				// after that is the handle passed to SetForegroundWindow.
				IntPtr old_cap = GetCapture();
				ctrl.Capture = true;	// Change the capture to the specific control.
				IntPtr new_active = GetCapture();
				ctrl.Capture = false;	// Restore capture (actually set HWND to null).
				SetCapture(old_cap);
				SetForegroundWindow(new_active);
			}

			//GetLastError Win-API wrapper
			[DllImport("coredll.dll")]
			public static extern uint GetLastError();

			//FormatMessage Win-API wrapper
			[DllImport("coredll.dll")]
			public static extern uint FormatMessage(uint dwFlags, 
				string lpSource, uint dwMessageId, uint dwLanguageId, 
				StringBuilder lpBuffer, uint nSize, 
				string[] Arguments); 

			private static uint FILE_DEVICE_HAL = 0x00000101;
			private static uint FILE_ANY_ACCESS = 0;
			private static uint METHOD_BUFFERED = 0;

			/// <summary>
			/// (0x101 &lt;&lt; 16) + (0 &lt;&lt; 14) + (21 &lt;&lt; 2) + 0 = 0x01010054;
			/// IOCTL_HAL_RESET below uses 15 in the same slot and gives 0x0101003C.
			/// </summary>
			public static uint IOCTL_HAL_GET_DEVICEID = ((FILE_DEVICE_HAL) << 16) +
				((FILE_ANY_ACCESS) << 14) + ((21) << 2) + (METHOD_BUFFERED);
			public static uint IOCTL_HAL_RESET = ((FILE_DEVICE_HAL) << 16) +
				((FILE_ANY_ACCESS) << 14) + ((15) << 2) + (METHOD_BUFFERED);

			/// <summary>
			/// SetLastError=true is what lets GetDeviceID read the failure code through
			/// Marshal.GetLastWin32Error after this call.
			/// </summary>
			[DllImport("coredll.dll", SetLastError=true)]
			public static extern bool KernelIoControl(
			   uint IoControlCode, 
			   IntPtr InputBuffer,
			   uint InputBufferSize,
			   byte [] OutputBuffer,
			   uint OutputBufferSize, 
			   ref uint BytesReturned);
		}

		#endregion

		/// <summary>
		/// Current encrypt algorithm to use.  Defaults to RC4.
		/// </summary>
		private static uint ENCRYPT_ALGORITHM;

		/// <summary>
		/// Default password for encryption operations involving user-supplied password
		/// when such password is not supplied
		/// </summary>
		private static string PASSWORD = "<default-password>";

		/// <summary>
		/// Runs once, before the first use of any Crypto member, including Registry's calls to
		/// Failed. It fixes the algorithm that GetCryptoKey and the session-key Encrypt use, then
		/// prepares the key container. If Initialize throws, the exception surfaces as
		/// TypeInitializationException and every later use of the type fails the same way.
		/// </summary>
		static Crypto()
		{
			ENCRYPT_ALGORITHM = WinApi.CALG_RC4;
			Initialize();
		}

		/// <summary>
		/// Encrypts data with password
		/// </summary>
		/// <param name="passphrase">Password to encrypt. If passphrase is an empty string, internal
		/// default password is used to encrypt</param>
		/// <param name="data">Data to encrypt</param>
		/// <returns>Encrypted data</returns>
		public static byte [] Encrypt(string passphrase, byte [] data) 
		{
			// Derives a symmetric key from the passphrase through GetCryptoKey and encrypts a copy
			// of data. Only Decrypt with the same passphrase and the same ENCRYPT_ALGORITHM
			// reverses it, and the caller's array is never modified. A null data throws at
			// data.Length, and the finally block still releases the context.
			byte [] encrypted = null;	//encrypted data
			IntPtr hProv = IntPtr.Zero; //crypto provider
			IntPtr hKey = IntPtr.Zero;	//crypto key
			
			try
			{
				//acquire context (use default provider)
				if (!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, WinApi.CRYPT_VERIFYCONTEXT))
					Failed("CryptAcquireContext");

				// Only the exact empty string selects the default PASSWORD; any other value,
				// whitespace included, is used as given, and a null is passed on unchanged to
				// GetCryptoKey.
				string pass = (passphrase == "")?PASSWORD:passphrase;	//calculate effective password
				//get crypto key
				hKey = GetCryptoKey(hProv, pass);

				// CryptEncrypt runs twice. The first call has no buffer and writes the required
				// output size into data_len; the second encrypts in a buffer of that size. With
				// RC4 the size stays data.Length, while a block cipher with 8-byte blocks would
				// turn 10 bytes into 16.
				uint data_len = (uint)data.Length;		//calculate length of zero-filled buffer for encrypted data
				uint buf_len = (uint)data.Length;		//calculate length of zero-filled buffer for encrypted data

				//calculate required buffer length
				if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, null, ref data_len, buf_len))
					Failed("CryptEncrypt");
				encrypted = new byte[data_len];			//reallocate buffer for encrypted data
				//copy initial data to buffer
				Buffer.BlockCopy(data, 0, encrypted, 0, data.Length);
				// The size query overwrote data_len, so it is reset to the plaintext length.
				// CryptEncrypt then encrypts that many bytes in place and may grow them up to
				// buf_len.
				data_len = (uint)data.Length;			//restore data length
				buf_len = (uint)encrypted.Length;       //data buffer length parameter for encryption function

				//encrypt
				if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, encrypted, ref data_len, buf_len))
					Failed("CryptEncrypt");
			}

			//free allocated resources
			finally
			{
				// Keys are destroyed before the provider context they came from is released, the
				// reverse of the order in which they were obtained.
				if (hKey != IntPtr.Zero)
					//hash object has been already destroyed in GetCryptoKey method
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			// Every failure has already thrown through Failed, so a returned array always holds
			// the complete ciphertext.
			return encrypted;
		}

		/// <summary>
		/// Encrypts data using random secret key
		/// </summary>
		/// <param name="data">Data to encrypt</param>
		/// <param name="sess_key">Recipient of session key used in encryption function</param>
		/// <returns>Encrypted data</returns>
		public static byte [] Encrypt(byte [] data, out byte [] sess_key) 
		{
			// Encrypts under a fresh random key and returns that key as a SIMPLEBLOB wrapped with
			// the default container's exchange public key. The context is opened with flags 0
			// instead of CRYPT_VERIFYCONTEXT because ExportSessionKey needs the container's
			// AT_KEYEXCHANGE key, which Initialize creates. Decrypt(byte[], byte[]) can unwrap the
			// blob only through that same container's exchange private key.
			byte []	encrypted = null;	//encrypted data
			IntPtr	hProv = IntPtr.Zero;	//crypto provider
			IntPtr	hKey = IntPtr.Zero;	//crypto key
			
			try
			{
				//acquire context (use default provider)
				if ( !WinApi.CryptAcquireContext( ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0) )
					Failed("CryptAcquireContext");
				//get crypto key
				if (!WinApi.CryptGenKey( hProv, ENCRYPT_ALGORITHM, WinApi.CRYPT_EXPORTABLE, ref hKey))
					Failed("CryptGenKey");

				//export session key
				sess_key = ExportSessionKey(hProv, hKey);

				// Same two-pass sizing as the passphrase overload: query the ciphertext size with
				// a null buffer, then encrypt a copy in a buffer of that size.
				uint data_len = (uint)data.Length;		//calculate length of zero-filled buffer for encrypted data
				uint buf_len = (uint)data.Length;		//calculate length of zero-filled buffer for encrypted data
				
				//calculate required buffer length
				if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, null, ref data_len, buf_len))
					Failed("CryptEncrypt");

				encrypted = new byte[data_len];			//reallocate buffer for encrypted data
				//copy initial data to buffer
				Buffer.BlockCopy(data, 0, encrypted, 0, data.Length);
				// The size query replaced data_len with the ciphertext length, so it is set back
				// to the plaintext length before the real call.
				data_len = (uint)data.Length;			//restore data length
				buf_len = (uint)encrypted.Length;       //data buffer length parameter for encryption function

				//encrypt
				if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, encrypted, ref data_len, buf_len))
					Failed("CryptEncrypt");
			}

			//free allocated resources
			finally
			{
				// Only hKey and hProv are released here; ExportSessionKey releases the exchange
				// key handle it opened itself.
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return encrypted;
		}

		/// <summary>
		/// Gets signature key and exports it as public key blob
		/// </summary>
		/// <returns>Signature key</returns>
		public static byte[] ExportSignatureKey()
		{
			// Returns the public half of the container's AT_SIGNATURE pair as a PUBLICKEYBLOB, the
			// format Verify expects as pubkey. The pair is set up by the static constructor's call
			// to Initialize. Without it, CryptGetUserKey fails and Failed throws.
			byte []	sig_key = null;		//exported key
			IntPtr	hProv = IntPtr.Zero;	//crypto provider
			IntPtr	hKey = IntPtr.Zero;	//crypto key

			try
			{
				//acquire context (use default provider)
				if ( !WinApi.CryptAcquireContext( ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0) )
					Failed("CryptAcquireContext");
				//get signature key
				if (!WinApi.CryptGetUserKey( hProv, WinApi.AT_SIGNATURE, ref hKey))
					Failed("CryptGetUserKey");

				//get blob length
				uint len = 0;
				// The first export passes a null buffer so that len receives the blob size. The
				// second call fills a buffer of exactly that size and writes back the bytes used.
				if (!WinApi.CryptExportKey( hKey, IntPtr.Zero, WinApi.PUBLICKEYBLOB, 0, null, ref len))
					Failed("CryptExportKey");
				
				//create blob
				sig_key = new byte[len];
				if (!WinApi.CryptExportKey( hKey, IntPtr.Zero, WinApi.PUBLICKEYBLOB, 0, sig_key, ref len))
					Failed("CryptExportKey");
			}

			//free allocated resources
			finally
			{
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return sig_key;
		}

		/// <summary>
		/// Exports session key for given key handle (used in "Encrypt" method)
		/// </summary>
		/// <param name="hProv">Crypto provider handle</param>
		/// <param name="hKey">Key to export</param>
		/// <returns>Session key blob</returns>
		private static byte [] ExportSessionKey(IntPtr hProv, IntPtr hKey)
		{
			// Wraps hKey into a SIMPLEBLOB with the public key of the container's AT_KEYEXCHANGE
			// pair. hKey stays owned by the caller and is not destroyed here. Only the exchange
			// key handle opened in this method is released.
			byte []	sess_key = null;		//exported key
			IntPtr	hExKey = IntPtr.Zero;	//exchange key

			try
			{
				//get exchange key handle
				if (!WinApi.CryptGetUserKey( hProv, WinApi.AT_KEYEXCHANGE, ref hExKey))
					Failed("CryptGetUserKey");

				//get blob length
				uint len = 0;
				// Size query with a null buffer, then the real export. Both calls use the same
				// exchange key and blob type, so the reported size fits the second call.
				if (!WinApi.CryptExportKey( hKey, hExKey, WinApi.SIMPLEBLOB, 0, null, ref len))
					Failed("CryptExportKey");
				
				//create blob
				sess_key = new byte[len];
				if (!WinApi.CryptExportKey( hKey, hExKey, WinApi.SIMPLEBLOB, 0, sess_key, ref len))
					Failed("CryptExportKey");
			}

			//free allocated resources
			finally
			{
				if (hExKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hExKey);
			}

			return sess_key;
		}

		/// <summary>
		/// Signs data
		/// </summary>
		/// <param name="data">Data to sign</param>
		/// <returns>Signature</returns>
		public static byte [] Sign(byte [] data)
		{
			// Hashes data with MD5 and signs that hash with the default container's AT_SIGNATURE
			// private key. The signature passes Verify when checked against the ExportSignatureKey
			// blob from the same container. Its length depends on the key, not on data, so the
			// starting value of sig_len is replaced by the size query.
			byte []	signature = null;
			IntPtr	hProv = IntPtr.Zero;	//crypto provider
			IntPtr	hHash = IntPtr.Zero;	//hash object
			IntPtr	hKey = IntPtr.Zero;	//crypto key
			
			try
			{
				//acquire context (use default provider)
				if ( !WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0) )
					Failed("CryptAcquireContext");

                //create hash object
                if ( !WinApi.CryptCreateHash( hProv, WinApi.CALG_MD5, IntPtr.Zero, 0, ref hHash) )
					Failed("CryptCreateHash");
	
				//calculate data hash
				if ( !WinApi.CryptHashData( hHash, data, (uint)data.Length, 0) )
					Failed("CryptHashData");

				//calculate required buffer length
				uint sig_len = (uint)data.Length;
				// With a null buffer CryptSignHash only reports the signature size in sig_len.
				if ( !WinApi.CryptSignHash( hHash, WinApi.AT_SIGNATURE, 0, 0, null, ref sig_len) )
					Failed("CryptHashData");

				signature = new byte[sig_len];			//allocate buffer for signature
				
				//sign hash
				if ( !WinApi.CryptSignHash( hHash, WinApi.AT_SIGNATURE, 0, 0, signature, ref sig_len) )
					Failed("CryptHashData");
			}

			//free allocated resources
			finally
			{
				// The hash is destroyed before the context that created it is released.
				if (hHash != IntPtr.Zero)
					WinApi.CryptDestroyHash(hHash);
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return signature;
		}

		/// <summary>
		/// Verifies message signature
		/// </summary>
		/// <param name="data">Message itself</param>
		/// <param name="pubkey">Public key</param>
		/// <param name="signature">Signature to verify</param>
		/// <returns>true if verification successful</returns>
		public static bool Verify(byte [] data, byte [] pubkey, byte [] signature)
		{
			// Imports pubkey as a PUBLICKEYBLOB, hashes data with MD5 as Sign does, and checks
			// signature against that hash. A mismatch makes CryptVerifySignature return false,
			// which is passed to Failed and thrown. A normal return therefore always yields true.
			bool	bRet = false;
			IntPtr	hProv = IntPtr.Zero;	//crypto provider
			IntPtr	hHash = IntPtr.Zero;	//hash object
			IntPtr	hKey = IntPtr.Zero;	//crypto key
			
			try
			{
				//acquire context (use default provider)
				if ( !WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0) )
					Failed("CryptAcquireContext");

				//import public key
				uint key_len = (uint)pubkey.Length;
				// The imported key lives only in this context and is destroyed in the finally
				// block; the container's own key pairs are untouched.
				if ( !WinApi.CryptImportKey( hProv, pubkey, key_len, IntPtr.Zero, 0, ref hKey) )
					Failed("CryptImportKey");

				//create hash object
				if ( !WinApi.CryptCreateHash( hProv, WinApi.CALG_MD5, IntPtr.Zero, 0, ref hHash) )
					Failed("CryptCreateHash");

				//calculate data hash
				if ( !WinApi.CryptHashData( hHash, data, (uint)data.Length, 0) )
					Failed("CryptHashData");

				//verify signature
				bRet = WinApi.CryptVerifySignature(hHash, signature, 
					(uint)signature.Length, hKey, 0, 0);
				if (!bRet)
					Failed("CryptVerifySignature");
			}

			//free allocated resources
			finally
			{
				if (hHash != IntPtr.Zero)
					WinApi.CryptDestroyHash(hHash);
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return bRet;
		}

		/// <summary>
		/// Decrypts data using password
		/// </summary>
		/// <param name="passphrase">Password to use in decryption. If passphrase is an empty string,
		/// internal default password is used</param>
		/// <param name="data">Data to decrypt</param>
		/// <returns>Decrypted data</returns>
		public static byte [] Decrypt(string passphrase, byte [] data)
		{
			// Reverses the passphrase overload of Encrypt with the same MD5-derived key and
			// ENCRYPT_ALGORITHM. CryptDecrypt works in place, so it runs on a clone and the
			// caller's data array is left unchanged.
			byte [] decrypted;	//decrypted data
			byte [] rawdata = data.Clone() as byte [];
			IntPtr hProv = IntPtr.Zero; //crypto provider
			IntPtr hKey = IntPtr.Zero;	//crypto key

			try
			{
				//acquire context (use default provider)
				if (!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, WinApi.CRYPT_VERIFYCONTEXT))
					Failed("CryptAcquireContext");

				// Same empty-string rule as Encrypt, so data encrypted with "" decrypts with "".
				string pass = (passphrase == "")?PASSWORD:passphrase;
				//get crypto key
				hKey = GetCryptoKey(hProv, pass);
				
				//decrypt data (the encrypted data stored in 'rawdata' variable)
				uint dec_size = (uint)rawdata.Length;
				// Final is true, so any block padding is removed and dec_size comes back as the
				// plaintext length; with RC4 it equals the input length. Under RC4 a wrong
				// passphrase does not fail but yields different bytes of the same length.
				if (!WinApi.CryptDecrypt(hKey, IntPtr.Zero, true, 0, rawdata, ref dec_size))
					Failed("CryptDecrypt");

				// Only the first dec_size bytes of the clone hold plaintext; the remainder is
				// dropped.
				decrypted = new byte[dec_size];
				Buffer.BlockCopy(rawdata, 0, decrypted, 0, (int)dec_size);
			}

			//free allocated resources
			finally
			{
				if (hKey != IntPtr.Zero)
					//hash object has been already destroyed in GetCryptoKey method
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return decrypted;
		}

		/// <summary>
		/// Decrypts data using session key
		/// </summary>
		/// <param name="sess_key">Session key, returned by Encrypt function</param>
		/// <param name="data">Data to decrypt</param>
		/// <returns>Decrypted data</returns>
		public static byte [] Decrypt(byte [] sess_key, byte [] data)
		{
			// Decrypts data produced by the session-key Encrypt, working on a clone as the
			// passphrase overload does. The context opens the default container (flags 0) because
			// importing the SIMPLEBLOB needs the container's exchange private key.
			byte [] decrypted;	//decrypted data
			byte [] rawdata = data.Clone() as byte [];
			IntPtr hProv = IntPtr.Zero; //crypto provider
			IntPtr hKey = IntPtr.Zero;	//crypto key

			try
			{
				//acquire context (use default provider)
				if (!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0))
					Failed("CryptAcquireContext");

				// hPubKey is IntPtr.Zero, so the provider unwraps the SIMPLEBLOB with the
				// container's own exchange key.
				if (!WinApi.CryptImportKey(hProv, sess_key, (uint)sess_key.Length, IntPtr.Zero, 0, ref hKey))
					Failed("CryptImportKey");
				
				//decrypt data (the encrypted data stored in 'rawdata' variable)
				uint dec_size = (uint)rawdata.Length;
				// dec_size starts as the ciphertext length and comes back as the plaintext length
				// after in-place decryption of the clone.
				if (!WinApi.CryptDecrypt(hKey, IntPtr.Zero, true, 0, rawdata, ref dec_size))
					Failed("CryptDecrypt");

				decrypted = new byte[dec_size];
				Buffer.BlockCopy(rawdata, 0, decrypted, 0, (int)dec_size);
			}

			//free allocated resources
			finally
			{
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return decrypted;
		}

		/// <summary>
		/// Returns key for given passphrase and provider handle
		/// </summary>
		/// <param name="hProv">Crypto provider handle</param>
		/// <param name="passphrase">Passphrase</param>
		/// <returns>Crypto session key</returns>
		/// <remarks>Generate a hash object and feed passphrase to it</remarks>
		private static IntPtr GetCryptoKey(IntPtr hProv, string passphrase)
		{
			// Turns a passphrase into a session key by computing MD5 over its ASCII bytes and then
			// calling CryptDeriveKey with ENCRYPT_ALGORITHM. Encrypt and Decrypt both call it, so
			// the same passphrase and algorithm always give the same key. The caller owns the
			// returned handle and must destroy it. A null passphrase throws ArgumentNullException
			// from Encoding.ASCII.GetBytes.
			IntPtr	hHash = IntPtr.Zero;
			IntPtr	hKey = IntPtr.Zero;

			try
			{
                // Create the hash object
                if ( !WinApi.CryptCreateHash( hProv, WinApi.CALG_MD5, IntPtr.Zero, 0, ref hHash) )
					Failed("CryptCreateHash");

				// One byte per character: "abc" is hashed as the three bytes 0x61 0x62 0x63.
				byte[] ps = Encoding.ASCII.GetBytes(passphrase);

				//feed data to hash object
				if ( !WinApi.CryptHashData( hHash, ps, (uint)ps.Length, 0) )
					Failed("CryptHashData");

				//derive session key from hash object
				if ( !WinApi.CryptDeriveKey( hProv, ENCRYPT_ALGORITHM, hHash, WinApi.CRYPT_EXPORTABLE, ref hKey) )
					Failed("CryptDeriveKey");
			}

			//destroy hash object in any case (success or exception)
			finally
			{
				// The hash is destroyed whether derivation succeeded or threw. If CryptDeriveKey
				// throws, hKey is never returned, so no key handle reaches the caller.
				if (hHash != IntPtr.Zero)
					WinApi.CryptDestroyHash(hHash);
			}

			return hKey;
		}

		/// <summary>
		/// Initializes default crypto provider
		/// </summary>
		public static void Initialize()
		{
			// Makes sure the default key container exists and holds both an AT_SIGNATURE and an
			// AT_KEYEXCHANGE key pair, which Sign, ExportSignatureKey and the session-key Encrypt
			// and Decrypt rely on. Each step opens what already exists and creates it only when
			// opening fails. Repeat calls therefore leave existing keys in place.
			IntPtr	hProv = IntPtr.Zero;
            IntPtr hKey = IntPtr.Zero;

			try
			{
				//acquire context:
				// first, try to open the existing key container
				// on error - create a new key container
				if ((!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0)) &&
					(!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, WinApi.CRYPT_NEWKEYSET))
					)
					Failed("CryptAcquireContext");

				// create signature key pair
				if ((!WinApi.CryptGetUserKey(hProv, WinApi.AT_SIGNATURE, ref hKey)) && 
					(!WinApi.CryptGenKey(hProv, WinApi.AT_SIGNATURE, 0, ref hKey)))
					Failed("CryptGenKey");

				// destroy key handle
				if (hKey != IntPtr.Zero)
				{
					// Destroying the handle does not delete the stored pair. hKey is reset to zero
					// so the next CryptGetUserKey starts from zero and the finally block does not
					// destroy the same handle twice.
					WinApi.CryptDestroyKey(hKey);
					hKey = IntPtr.Zero;
				}

				// create exchange key pair
				if ((!WinApi.CryptGetUserKey(hProv, WinApi.AT_KEYEXCHANGE, ref hKey)) && 
					(!WinApi.CryptGenKey(hProv, WinApi.AT_KEYEXCHANGE, 0, ref hKey)))
					Failed("CryptGenKey");

				// destroy key handle
				if (hKey != IntPtr.Zero)
				{
					WinApi.CryptDestroyKey(hKey);
					hKey = IntPtr.Zero;
				}
			}

			//release allocated resources in any case (success or exception)
			finally
			{
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);

				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}
		}

		/// <summary>
		/// Throws WIN-API function execution exception
		/// </summary>
		/// <param name="command">Command name prefix</param>
		internal static void Failed(string command)
		{
			//get error number
			uint dw = WinApi.GetLastError();

			//get error message
			StringBuilder msgText = new StringBuilder(500);
			// The error code was read first, before any other call could overwrite it.
			// FormatMessage writes the system text for that code into msgText, up to 500
			// characters. If the call itself throws, "N/A." is appended instead. The method never
			// returns normally, so callers reach the line after a Failed call only on success.
			try
			{
				WinApi.FormatMessage(WinApi.FORMAT_MESSAGE_FROM_SYSTEM,
					null, dw, 0, msgText, 500, null);
			}
			catch
			{
				msgText.Append("N/A.");
			}

			//throw exception
			throw new SystemException(string.Format("{0} failed.\r\nLast error - 0x{1:x}.\r\nError message - {2}", 
				command, dw, msgText.ToString()));
		}

		/// <summary>
		/// Creates hardware device ID
		/// </summary>
		/// <returns>Hardware device ID</returns>
		/// <include file='Comments.xml' path='CLASSES/Crypto/GetDeviceID/*'/>
		public static string GetDeviceID()
		{
			// Queries the device ID through KernelIoControl into a 256-byte buffer and formats it
			// as an 8-4-4-4 dashed hex group followed by a run of two-digit hex bytes. Returns
			// null instead of throwing when the call fails.
			byte [] out_buffer = new byte[256];
			byte [] temp = new byte[4];	// location of buffer size

			uint size = (uint)out_buffer.Length;
			// The buffer's own size, 256, is written into its first four bytes before the call.
			temp = BitConverter.GetBytes(size);

			Buffer.BlockCopy(temp, 0, out_buffer, 0, 4);
			uint bytes_ret = 0;
			bool bRet = WinApi.KernelIoControl(WinApi.IOCTL_HAL_GET_DEVICEID,
				IntPtr.Zero, 0, 
				out_buffer, size, ref bytes_ret);
			if (!bRet) 
			{
				// NOTE! Some Windows CE device, such as Symbol PPT-8800, will always return
				//	false for this WinApi. Thus, if false is returned here, we do not
				//	raise any exception and just return null.
				int ec = Marshal.GetLastWin32Error();
				// A failed call gives null rather than an exception, so callers must check the
				// result.
				return null;
			}

			// convert GUID to readable string form
			int v = BitConverter.ToInt32(out_buffer, 4);
			// v (offset 4) is used below as the position of the 10 bytes printed in the dashed
			// group. a (offset 12) and b (offset 16) give the start and count of the bytes
			// appended after it. All three come from the returned buffer itself.
			int a = BitConverter.ToInt32(out_buffer, 12);
			int b = BitConverter.ToInt32(out_buffer, 16);

			StringBuilder s = new StringBuilder();
			// Example: with v = 20, bytes 20 to 23 print as X8, then 24-25, 26-27 and 28-29 as X4
			// each, followed by a dash. With a = 30 and b = 6, the loop then adds 12 hex digits.
			s.Append(String.Format("{0:X8}-{1:X4}-{2:X4}-{3:X4}-",
				BitConverter.ToInt32(out_buffer, v),
				BitConverter.ToInt16(out_buffer, (v+4)),
				BitConverter.ToInt16(out_buffer, (v+6)),
				BitConverter.ToInt16(out_buffer, (v+8))));

			for (int i = a; i < a + b; ++i)
				s.Append(String.Format("{0:X2}", out_buffer[i]));

			return s.ToString();
		}

	}
}
