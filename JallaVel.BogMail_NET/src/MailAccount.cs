/*
 * Stores one POP3 account's settings under a per-account key beneath a fixed current-user registry
 * path, and opens a plain or SSL/TLS stream to its server. The constructor loads the stored values
 * only when ExistsInRegistry finds them complete, and Write stores them back. The password is
 * stored as bytes made with a DES key and IV taken from hashes of the account name, so
 * EncryptPassword and DecryptPassword need the same name. Static helpers list the stored accounts,
 * and read or delete an older set of values kept directly on the base key.
 */
namespace JallaVel.BogMail_NET
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using Org.Mentalis.Security.Ssl;
	using Microsoft.Win32;
	using System.Text;
	using System.Security.Cryptography;


	public class MailAccount
	{
		private const string keyBase = @"Software\DorvoVan\BogMail";

		/// <summary>
		/// Stored in the registry as 0 for SimplePop3 and 1 for SecurePop3; Write and LoadData must
		/// keep this mapping in step.
		/// </summary>
		public enum AccountType { SimplePop3, SecurePop3};

		string accountName = null;
		string serverName = null;
		string userName = null;
		string passWord = null;
		AccountType accountType = AccountType.SimplePop3;
		uint portNum = 0;

		public string AccountName { get { return accountName; } set { accountName = value; } }
		public string ServerName { get { return serverName; } set { serverName = value; } }
		public string UserName { get { return userName; } set { userName = value; } }
		public string Password { get { return passWord; } set { passWord = value; } }
		public uint PortNumber { get { return portNum; } set { portNum = value; } }
		public AccountType AccountClass { get { return accountType; } set { accountType = value; } }

		/// <summary>
		/// A name that is not empty but has no complete stored settings leaves the defaults: null
		/// strings, port 0 and SimplePop3.
		/// </summary>
		public MailAccount(string account)
		{
			if (account == "")
				throw new ArgumentException("Empty account name", "account");

			accountName = account;
			if (ExistsInRegistry())
				LoadData();
		}

		/// <summary>
		/// The account type picks a plain TCP or an SSL/TLS client to ServerName on PortNumber; any
		/// other type gives null.
		/// </summary>
		public Stream GetConnection()
		{
			switch (accountType)
			{
				case AccountType.SimplePop3:
				{
					// Standard connection
					TcpClient client = new TcpClient(ServerName, (int)PortNumber);
					if (client != null)
						return client.GetStream();
					break;
				}
				case AccountType.SecurePop3:
				{
					SecurityOptions options = new SecurityOptions(SecureProtocol.All);
					options.AllowedAlgorithms = SslAlgorithms.RSA_AES_128_SHA | SslAlgorithms.RSA_AES_256_SHA | SslAlgorithms.SECURE_CIPHERS | SslAlgorithms.DH_AES_128_SHA | SslAlgorithms.DH_AES_256_SHA ;
					options.Entity = ConnectionEnd.Client;
					options.VerificationType = CredentialVerification.Auto;
					options.Flags = SecurityFlags.Default;
					options.CommonName = ServerName;

					SecureTcpClient secureClient = new SecureTcpClient(ServerName, (int)PortNumber, options);
					if (secureClient != null)
					{
						// Both timeouts are in milliseconds: 30 s to receive and 20 s to send.
						secureClient.ReceiveTimeout = 30000;
						secureClient.SendTimeout = 20000;
						return secureClient.GetStream();
					}
					break;
				}
			}
			return null;
		}

		private string GetKeyName()
		{
			return String.Format(@"{0}\{1}", keyBase, accountName);	
		}

		void LoadData()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(GetKeyName());
			if (key == null)
				throw new ArgumentException("Invalid key", "GetKeyName()");

			// Mono's registry gives key names back in lower case only, so the name as written is
			// kept beside the settings: the password's key comes from it.
			accountName = (string)key.GetValue("AccountName", accountName);
			serverName = (string)key.GetValue("Server");
			userName = (string)key.GetValue("Username");
			// A missing PortNumber or AccountType reads as 0, because Convert.ToUInt32 turns null
			// into 0.
			portNum = Convert.ToUInt32(key.GetValue("PortNumber"));
			object objPass = key.GetValue("Password");
			// Write stores the password as a byte array, which is decrypted with the name read
			// above; a string value is used as it is.
			if (objPass is byte[])
				DecryptPassword((byte[])objPass);
			else
				passWord = (string)objPass;
			uint type = Convert.ToUInt32(key.GetValue("AccountType"));
			// An AccountType other than 0 or 1 leaves the current type unchanged.
			switch (type)
			{
				case 0: accountType = AccountType.SimplePop3; break;
				case 1: accountType = AccountType.SecurePop3; break;
			}
			key.Close();
		}

		/// <summary>
		/// Returns true only if the subkey holds Server, Username, Password and PortNumber;
		/// AccountType and AccountName are not required.
		/// </summary>
		public bool ExistsInRegistry()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(GetKeyName());
			if (key == null)
				return false;

			if (key.GetValue("Server") == null || key.GetValue("Username") == null || key.GetValue("Password") == null || key.GetValue("PortNumber") == null)
			{
				key.Close();
				return false;
			}
			key.Close();
			return true;
		}

		public string GetAccountTypeName()
		{
			switch (accountType)
			{
				case AccountType.SimplePop3: return "Insecure POP3";
				case AccountType.SecurePop3: return "Secure POP3 (SSL/TLS)";
			}
			return "";
		}

		// This is abit poxy, but obfuscates the storage of the password
		private SymmetricAlgorithm GetCryptoAlgorithm()
		{
			Encoding coder = Encoding.Unicode;

			// Have to do all this cos data blocks have to be the same lenght !
			byte [] nameBytes = coder.GetBytes(accountName);
			MD5 md5 = new MD5CryptoServiceProvider();
			SHA1 sha1 = new SHA1CryptoServiceProvider();
			byte [] sha1Hash = sha1.ComputeHash(nameBytes);
			byte [] md5Hash = md5.ComputeHash(nameBytes);

			// We use a DES keysize cos they all have the same key size (8 bytes)
			SymmetricAlgorithm crypto = new DESCryptoServiceProvider();
			// DES has a 64-bit key, so the key is 8 bytes; with a 20-byte SHA-1 hash, copyLength
			// is Math.Min(8, 20) = 8 and the loop runs once.
			byte [] key = new byte[crypto.KeySize / 8];
			int position = 0;
			while (position < key.Length)
			{
				int copyLength = Math.Min(key.Length - position, sha1Hash.Length);
				Array.Copy(sha1Hash, 0, key, position, copyLength);
				sha1Hash = sha1.ComputeHash(sha1Hash);
				position += copyLength;
			}
			// The IV is the first 8 of the 16 MD5 bytes, so the key and the IV depend only on
			// accountName.
			byte [] iv = new byte[crypto.BlockSize / 8];
			Array.Copy(md5Hash, iv, iv.Length); 
			crypto.Key = key;
			crypto.IV = iv;
			return crypto;
		}

		/// <summary>
		/// If the transform throws CryptographicException, Password is set to a fixed marker string
		/// and the error does not reach the caller.
		/// </summary>
		public void DecryptPassword(byte [] data)
		{
			Encoding coder = Encoding.Unicode;

			// Decrypt it
			ICryptoTransform decryptor = GetCryptoAlgorithm().CreateDecryptor();

			try
			{
				byte [] unenc = decryptor.TransformFinalBlock(data, 0, data.Length);
				passWord = coder.GetString(unenc);
			}
			catch (CryptographicException)
			{
				passWord = "BAD PASSWORD!!!!";
			}
		}

		/// <summary>
		/// Encrypts the UTF-16 bytes of the password, padded to a multiple of 8 bytes by the DES
		/// default padding.
		/// </summary>
		public byte [] EncryptPassword()
		{
			Encoding coder = Encoding.Unicode;

			byte [] passbytes = coder.GetBytes(passWord);
			ICryptoTransform encryptor = GetCryptoAlgorithm().CreateEncryptor();
			return encryptor.TransformFinalBlock(passbytes, 0, passbytes.Length);
		}

		/// <summary>
		/// Passing true makes DeleteSubKey throw when the account's subkey is absent.
		/// </summary>
		public void Erase()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(keyBase, true);
			key.DeleteSubKey(accountName, true);
			key.Close();
		}

		public void Write()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(GetKeyName());
			key.SetValue("AccountName", accountName);
			key.SetValue("Server", serverName);
			key.SetValue("Username", userName);
			key.SetValue("Password", EncryptPassword());
			key.SetValue("PortNumber", portNum);
			switch (accountType)
			{
				case AccountType.SimplePop3: key.SetValue("AccountType", 0); break;
				case AccountType.SecurePop3: key.SetValue("AccountType", 1); break;
			}
			key.Close();
		}

		/// <summary>
		/// Reads plain-text Server, Username and Password values held on the base key itself, and
		/// returns null if any of them is missing. The port is set to 110 and the type to
		/// SimplePop3. If the constructor loads a stored subkey of the same name, these values
		/// overwrite it.
		/// </summary>
		public static MailAccount GetOldAccount(string name)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(keyBase);
			if (key == null)
				return null;
			if (key.GetValue("Server") == null || key.GetValue("Username") == null || key.GetValue("Password") == null)
			{
				key.Close();
				return null;
			}
			MailAccount account = new MailAccount(name);

			account.userName = (string)key.GetValue("Username");
			account.passWord = (string)key.GetValue("Password");
			account.serverName = (string)key.GetValue("Server");
			account.accountType = AccountType.SimplePop3;
			account.portNum = 110;

			key.Close();
			return account;
		}

		/// <summary>
		/// All three values must be present, since DeleteValue throws for an absent one.
		/// </summary>
		public static void RemoveOldAccount()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(keyBase, true);
			key.DeleteValue("Username");
			key.DeleteValue("Password");
			key.DeleteValue("Server");
			key.Close();
		}

		/// <summary>
		/// An absent base key gives an empty array. A subkey that lacks a required value still
		/// yields an account that holds only its name.
		/// </summary>
		public static MailAccount[] GetAccounts()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(keyBase);
			if (key == null)
				return new MailAccount[0];
			string[] accountNames = key.GetSubKeyNames();
			key.Close();

			MailAccount[] accounts = new MailAccount[accountNames.Length];
			for (int i = 0; i < accountNames.Length; i++)
			{
				accounts[i] = new MailAccount(accountNames[i]);
			}
			return accounts;
		}
	}
}
