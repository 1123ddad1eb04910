using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Quatezo.Net
{
	/// <summary>
	/// TLS settings of an FTP connection: the protocols, the client certificates, and the check of the server
	/// certificate (with none, the system's own check decides).
	/// </summary>
	public class TlsSettings
	{
		public TlsSettings()
		{
			Protocols = SslProtocols.Tls12;
			ClientCertificates = new X509CertificateCollection();
		}

		public SslProtocols Protocols { get; set; }

		public X509CertificateCollection ClientCertificates { get; set; }

		public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
	}
}
