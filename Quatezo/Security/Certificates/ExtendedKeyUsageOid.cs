namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Constants for X.509 extended key usage OIDs.
	/// </summary>
	internal sealed class ExtendedKeyUsageOid
	{
		/// <summary>
		/// 服务器认证 (1.3.6.1.5.5.7.3.1)。
		/// </summary>
		public const string ServerAuthentication = "1.3.6.1.5.5.7.3.1";
		/// <summary>
		/// 客户端认证 (1.3.6.1.5.5.7.3.2)。
		/// </summary>
		public const string ClientAuthentication = "1.3.6.1.5.5.7.3.2";
		/// <summary>
		/// 代码签名 (1.3.6.1.5.5.7.3.3)。
		/// </summary>
		public const string CodeSigning = "1.3.6.1.5.5.7.3.3";
		/// <summary>
		/// 电子邮件保护 (1.3.6.1.5.5.7.3.4)。
		/// </summary>
		public const string EmailProtection = "1.3.6.1.5.5.7.3.4";
		/// <summary>
		/// 时间戳 (1.3.6.1.5.5.7.3.8)。
		/// </summary>
		public const string TimeStamping = "1.3.6.1.5.5.7.3.8";
		/// <summary>
		/// OCSP 响应对象的签名 (1.3.6.1.5.5.7.3.9)。
		/// </summary>
		public const string OcspSigning = "1.3.6.1.5.5.7.3.9";

		/// <summary>
		/// Private constructor so this holder of OID string constants is never instantiated; the
		/// constants are used directly through the class name.
		/// </summary>
		private ExtendedKeyUsageOid()
		{
		}
	}
}
