// Stand-in for the Mentalis.org Security Library's Org.Mentalis.Security.Ssl, which no package
// registry serves: only the members that MailAccount uses. The TLS work is handed to
// System.Net.Security.SslStream.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Org.Mentalis.Security.Ssl
{
	public enum SecureProtocol { All }

	/// <summary>
	/// Kept for the caller's sake: SslStream on .NET Framework takes no cipher list, so the
	/// system's own choice of ciphers stands.
	/// </summary>
	[Flags]
	public enum SslAlgorithms
	{
		RSA_AES_128_SHA = 1,
		RSA_AES_256_SHA = 2,
		DH_AES_128_SHA = 4,
		DH_AES_256_SHA = 8,
		SECURE_CIPHERS = 16
	}

	public enum ConnectionEnd { Client }

	/// <summary>
	/// Auto: the server certificate must validate, chain and host name, for CommonName.
	/// </summary>
	public enum CredentialVerification { Auto }

	public enum SecurityFlags { Default }

	public class SecurityOptions
	{
		public SecurityOptions(SecureProtocol protocol)
		{
			Protocol = protocol;
		}

		public SecureProtocol Protocol { get; set; }
		public SslAlgorithms AllowedAlgorithms { get; set; }
		public ConnectionEnd Entity { get; set; }
		public CredentialVerification VerificationType { get; set; }
		public SecurityFlags Flags { get; set; }
		public string CommonName { get; set; }
	}

	/// <summary>
	/// A TCP connection whose stream is TLS; the handshake runs on the first GetStream, so the
	/// timeouts set before it apply to it too.
	/// </summary>
	public class SecureTcpClient : TcpClient
	{
		private SecurityOptions options;
		private SslStream secureStream = null;

		public SecureTcpClient(string host, int port, SecurityOptions options) : base(host, port)
		{
			this.options = options;
		}

		public new Stream GetStream()
		{
			if (secureStream == null)
			{
				// Without a validation callback SslStream refuses any certificate that does not
				// validate for the name given, which is what Auto verification asks for.
				secureStream = new SslStream(base.GetStream(), false);
				secureStream.AuthenticateAsClient(options.CommonName, null,
					SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
			}
			return secureStream;
		}
	}
}
