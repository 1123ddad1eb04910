using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// TLS parameters of a connection: the server name to check, the protocols, the client certificates and the
/// server certificate check (with none, the system's own check decides).
/// </summary>
internal class Quatezo_SJ
{
	public string TargetHost;
	public SslProtocols Protocols = SslProtocols.Tls12;
	public X509CertificateCollection ClientCertificates = new X509CertificateCollection();
	public RemoteCertificateValidationCallback ValidateCertificate;
	public Quatezo_IK Quatezo_Z7A;

	public Quatezo_IK Flags { get { return Quatezo_Z7A; } set { Quatezo_Z7A = value; } }

	public Quatezo_SJ Clone()
	{
		return (Quatezo_SJ)MemberwiseClone();
	}
}
