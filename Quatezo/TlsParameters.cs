using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// TLS parameters of a connection: the server name to check, the protocols, the client certificates and the
/// server certificate check (with none, the system's own check decides).
/// </summary>
internal class TlsParameters
{
	public string TargetHost;
	public SslProtocols Protocols = SslProtocols.Tls12;
	public X509CertificateCollection ClientCertificates = new X509CertificateCollection();
	public RemoteCertificateValidationCallback ValidateCertificate;
	public TlsOptions Options;

	public TlsParameters Clone()
	{
		return (TlsParameters)MemberwiseClone();
	}
}
