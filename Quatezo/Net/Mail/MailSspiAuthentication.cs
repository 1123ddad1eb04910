using System;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// One SASL exchange of a mail client through the system's security package, as
	/// <see cref="MailAuthentication"/> is for the password mechanisms: the framework's own
	/// security context (System.Net.NTAuthentication, the one its HTTP and SMTP clients use),
	/// which calls SSPI on Windows and GSSAPI under Mono (NTLM there needs gss-ntlmssp, Kerberos a
	/// KDC). Answers each base64 challenge with the next base64 token.
	/// </summary>
	internal sealed class MailSspiAuthentication
	{
		private static readonly Type ContextType = typeof(WebClient).Assembly.GetType("System.Net.NTAuthentication", true);
		private static readonly MethodInfo GetOutgoingBlob = ContextType.GetMethod("GetOutgoingBlob", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(string) }, null);

		/// <summary>ISC_REQ_CONNECTION, as the framework's SMTP client asks for.</summary>
		private const int Connection = 0x800;

		private readonly object context;

		/// <param name="targetName">The service principal name, e.g. "pop/host".</param>
		/// <param name="userName">Null for the credentials of the logged-on user.</param>
		public MailSspiAuthentication(SspiAuthenticationMethod method, string targetName, string userName, string password, string domain)
		{
			string package = method == SspiAuthenticationMethod.Ntlm ? "NTLM" : method == SspiAuthenticationMethod.Kerberos ? "Kerberos" : method == SspiAuthenticationMethod.Negotiate ? "Negotiate" : null;
			if (package == null) throw new ArgumentOutOfRangeException("method");
			NetworkCredential credential = userName == null ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(userName, password, domain);
			ConstructorInfo constructor = Array.Find(ContextType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public), c => c.GetParameters().Length == 6);
			context = Invoke(constructor, null, false, package, credential, targetName, Enum.ToObject(constructor.GetParameters()[4].ParameterType, Connection), null);
		}

		/// <summary>The SASL mechanism name of a method.</summary>
		public static string GetName(SspiAuthenticationMethod method)
		{
			switch (method)
			{
				case SspiAuthenticationMethod.Ntlm: return "NTLM";
				case SspiAuthenticationMethod.Kerberos: return "GSSAPI";
				case SspiAuthenticationMethod.Negotiate: return "GSS-SPNEGO";
				default: return null;
			}
		}

		/// <summary>The base64 token that answers the server's challenge (empty for the first step).</summary>
		public string Next(string challenge)
		{
			return (string) Invoke(GetOutgoingBlob, context, string.IsNullOrEmpty(challenge) ? null : challenge) ?? "";
		}

		/// <summary>Calls the framework's member, throwing what it throws (a Win32Exception when the package fails).</summary>
		private static object Invoke(MethodBase member, object target, params object[] arguments)
		{
			try
			{
				return member is ConstructorInfo ? ((ConstructorInfo) member).Invoke(arguments) : member.Invoke(target, arguments);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
