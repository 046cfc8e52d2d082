/*
 * Encrypts and decrypts strings with a passphrase through the Windows CryptoAPI, which the nested
 * WinApi class imports from advapi32.dll. EncryptData turns the text into UTF-16 bytes, Encrypt
 * runs them through an RC2 key, and the result comes back as Base64. DecryptData undoes the same
 * steps in reverse order. Encrypt and Decrypt each open a temporary provider context, get a key
 * from GetCryptoKey, which hashes the passphrase with MD5, and release the key and the context in
 * finally blocks. A failed acquire, hash, derive, encrypt or decrypt call goes to Failed, which
 * throws, and the public methods turn that throw into a -1 return.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VelriVia.Security
{
	public class CEncryption
	{
		/// <summary>
		/// P/Invoke declarations and CryptoAPI constants used by Encrypt, Decrypt, GetCryptoKey and
		/// Failed.
		/// </summary>
		private class WinApi
		{
			#region API imports

			// Algorithm classes
			private const uint ALG_CLASS_HASH		= 0x8000;
			private const uint ALG_TYPE_ANY			= 0;
			private const uint ALG_CLASS_DATA_ENCRYPT	= (3 << 13);
			private const uint ALG_TYPE_STREAM		= (4 << 9);
			private const uint ALG_TYPE_BLOCK		= (3 << 9);

			// Algorithm IDs
			private const uint ALG_SID_DES		= 1;
			private const uint ALG_SID_RC4		= 1;
			private const uint ALG_SID_RC2		= 2;
			private const uint ALG_SID_MD5		=  3;

			// Algoritms 
			public static readonly uint CALG_MD5	= ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5;
			/// <summary>
			/// Each algorithm ID ORs together a class, a type and a sub-ID, so CALG_DES and
			/// CALG_RC2 share their class and block type and differ only in the sub-ID.
			/// </summary>
			public static readonly uint CALG_DES	= ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_DES;
			public static readonly uint CALG_RC2	= ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_RC2;
			public static readonly uint CALG_RC4	= ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_STREAM | ALG_SID_RC4;

			// Microsoft Crypto Providers
			public const string MS_DEF_PROV  = "Microsoft Base Cryptographic Provider v1.0";
			public const string MS_ENHANCED_PROV  =  "Microsoft Enhanced Cryptographic Provider v1.0";
			public const string MS_STRONG_PROV = "Microsoft Strong Cryptographic Provider";

			// Crypto Provider Types
			public const uint PROV_RSA_FULL = 1;

			//  acquisition parameters
			public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
			//  generate key parameters
			public const uint CRYPT_EXPORTABLE = 0x00000001;

			// Exported crypto API functions
			const string CryptDll = "advapi32.dll";
			const string KernelDll = "kernel32.dll";

			[DllImport(CryptDll, SetLastError=true, CharSet=CharSet.Auto)]
			public	static extern bool CryptAcquireContext (ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

			[DllImport(CryptDll, SetLastError=true)]
			public	static extern bool CryptReleaseContext ( IntPtr hProv, uint dwFlags);

			[DllImport(CryptDll)]
			public	static extern bool	CryptDeriveKey (IntPtr hProv, uint Algid,IntPtr hBaseData, uint dwFlags,  ref IntPtr phKey);

			[DllImport(CryptDll)]
			public	static extern bool	CryptCreateHash (IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

			[DllImport(CryptDll)]
			public	static extern bool	CryptHashData 	(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

			/// <summary>
			/// pdwDataLen goes in as the plaintext length and comes back as the ciphertext length;
			/// with a null pbData only the needed length is returned, which Encrypt uses to size
			/// its buffer.
			/// </summary>
			[DllImport(CryptDll, SetLastError=true)]
			public	static extern bool CryptEncrypt (IntPtr hKey, IntPtr hHash, [In, MarshalAs(UnmanagedType.Bool)]bool Final, uint dwFlags, 
				[In, Out]byte[] pbData, [In, Out]ref uint pdwDataLen, uint dwBufLen); 

			[DllImport(CryptDll, SetLastError=true)]
			public	static extern bool CryptDecrypt (IntPtr hKey, IntPtr hHash, [In, MarshalAs(UnmanagedType.Bool)]bool Final, uint dwFlags,
				 [In,Out]byte[] pbData,[In, Out]ref uint pdwDataLen);


			[DllImport(CryptDll)]
			public	static extern bool	CryptDestroyHash (IntPtr hHash);
			
			[DllImport(CryptDll)]
			public	static extern bool	CryptDestroyKey (IntPtr hKey);
			
			[DllImport(KernelDll, SetLastError=true)]
			public static extern uint GetLastError();


			[DllImport(KernelDll)]
			public	static extern uint FormatMessage(uint dwFlags, string lpSource, uint dwMessageId, 
				                    uint dwLanguageId, StringBuilder lpBuffer, 
									uint nSize, string[] Arguments);

			public const uint FORMAT_MESSAGE_FROM_SYSTEM		= 0x00001000;
			#endregion
		}

		/// <summary>
		/// The key is derived again from this passphrase on every call, so a value set through
		/// sEncryptKey applies from the next EncryptData or DecryptData call.
		/// </summary>
		private string msEncryptKey = string.Empty;

		public string sEncryptKey
		{
			get{return msEncryptKey;}
			set{msEncryptKey = value;}
		}

		public CEncryption(string tsStringKey)
		{
			msEncryptKey = tsStringKey;
		}

		/// <summary>
		/// Returns 0 and sets OutCypherData on success, or returns -1 and leaves OutCypherData as
		/// passed in when any step throws, including when InData is null.
		/// </summary>
		public int EncryptData( string InData, ref string OutCypherData)
		{
			int retval=0;
			try
			{	
				// UTF-16 uses two bytes per character here, so "Hello" becomes 10 bytes.
				byte[] b = Encoding.Unicode.GetBytes(InData);

				byte[] encrypted = Encrypt(msEncryptKey,b);

				// The 16 encrypted bytes for "Hello" become 24 Base64 characters.
				OutCypherData = Convert.ToBase64String(encrypted,0,encrypted.GetLength(0));
			} 
			catch
			{
				retval = -1;
			}
           
			return retval;
		}

		/// <summary>
		/// Returns 0 with OutData set, or returns -1 and leaves OutData unchanged on bad Base64, a
		/// decryption failure or any other throw.
		/// </summary>
		public int DecryptData( string CypherData,ref string OutData)
		{
			int retVal =0;
			try
			{
				byte[] b = Convert.FromBase64String(CypherData);
				byte[] decrypted = Decrypt(msEncryptKey,b);
				OutData =  Encoding.Unicode.GetString(decrypted,0,decrypted.GetLength(0));
			}
			catch
			{
				retVal = -1;
			}

			return retVal;

		}

		static byte[] Encrypt(string Key, byte[] data)
		{
			byte[] encrypted = null;
			IntPtr hProv = IntPtr.Zero;
			IntPtr hKey = IntPtr.Zero;

			try
			{
				if (!WinApi.CryptAcquireContext(
					ref hProv,
					null,
					WinApi.MS_DEF_PROV,
					WinApi.PROV_RSA_FULL,
					WinApi.CRYPT_VERIFYCONTEXT))
				{					
					Failed("CryptAcquireContext");
				}				

				hKey = GetCryptoKey(hProv, Key);
				{
					uint dwDataLen = (uint)data.Length;
					// This first pass only measures the output size: with RC2's 8-byte block and
					// Final set, the 10 bytes of "Hello" need 16.
					if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, null, ref dwDataLen, (uint)data.Length))
					{					
						Failed("CryptEncrypt");
					}

				
					encrypted = new byte[dwDataLen];
					Buffer.BlockCopy(data, 0, encrypted, 0, data.Length);
				
					// The sizing call overwrote dwDataLen with the padded length, so it is reset
					// to the real plaintext length for the actual encryption.
					dwDataLen = (uint)data.Length;
					uint dwBufLen = (uint)encrypted.Length;

					if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, encrypted, ref dwDataLen, dwBufLen))
					{					
						Failed("CryptEncrypt");
					}
				}
			}
			finally
			{
				// The key is destroyed before the context it came from is released.
				if (hKey != IntPtr.Zero)
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero)
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return encrypted;
		}

		static byte[] Decrypt(string Key, byte[] data)
		{
			// CryptDecrypt works in place, so decrypting a copy keeps the caller's array
			// unchanged.
			byte[] input = (byte[])data.Clone();
			byte[] decrypted = null;

			IntPtr hProv = IntPtr.Zero;
			IntPtr hKey = IntPtr.Zero;

			try
			{
				if (!WinApi.CryptAcquireContext(
					ref hProv,
					null,
					WinApi.MS_DEF_PROV,
					WinApi.PROV_RSA_FULL,
					WinApi.CRYPT_VERIFYCONTEXT))
				{					
					Failed("CryptAcquireContext");
				}

				hKey = GetCryptoKey(hProv, Key);
				{
					uint dataLen = (uint)input.Length;
					if (!WinApi.CryptDecrypt(hKey, IntPtr.Zero, true, 0, input, ref dataLen))
					{					
						Failed("CryptDecrypt");
					}

					// dataLen now excludes the padding removed from the final block, so 16 cipher
					// bytes for "Hello" give back 10.
					decrypted = new byte[dataLen];
					Buffer.BlockCopy(input, 0, decrypted, 0, (int)dataLen);
				}
			}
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
		/// The caller owns the returned key handle and must destroy it; the hash is needed only for
		/// the derivation and is destroyed here.
		/// </summary>
		static IntPtr GetCryptoKey(IntPtr hProv, string passphrase)
		{
			IntPtr hHash = IntPtr.Zero;
			IntPtr hKey = IntPtr.Zero;
			
			try
			{
				if (!WinApi.CryptCreateHash(hProv, WinApi.CALG_MD5, IntPtr.Zero, 0, ref hHash))
				{
					Failed("CryptCreateHash");
				}
			
				// CryptDeriveKey turns the MD5 hash of these bytes into the RC2 key, so the same
				// passphrase always derives the same key.
				byte[] buffer = Encoding.ASCII.GetBytes(passphrase);
			
				if (!WinApi.CryptHashData(hHash, buffer, (uint)buffer.Length, 0))
				{
					Failed("CryptHashData");
				}
			
				if (!WinApi.CryptDeriveKey(hProv, WinApi.CALG_RC2, hHash, WinApi.CRYPT_EXPORTABLE, ref hKey))
				{					
					Failed("CryptDeriveKey");
				}
			}
			finally
			{					
				if (hHash != IntPtr.Zero)
					WinApi.CryptDestroyHash(hHash);
			}

			return hKey;
		}

		/// <summary>
		/// Never returns normally: it builds a SystemException message from the last Win32 error
		/// code and its system text, and throws it.
		/// </summary>
		static void Failed(string command)
		{
			uint error = WinApi.GetLastError();
			StringBuilder sb= new StringBuilder(500);
			try
			{
				// If FormatMessage throws, the text reads "N/A."; a call that just fails leaves
				// the builder empty.
				WinApi.FormatMessage(WinApi.FORMAT_MESSAGE_FROM_SYSTEM, null, error, 0, sb, 500, null);
			}
			catch
			{
				sb.Append("N/A.");
			}
			throw new SystemException(String.Format("{0} failed.\r\nLast error - 0x{1:x}.\r\nError message - {2}", command, error, sb.ToString()));
		}
	}
}
