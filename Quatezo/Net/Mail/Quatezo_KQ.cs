using System;
using System.IO;
using System.Reflection;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Method handles for Pop3Client, resolved once by name and exact parameter types.
	/// </summary>
	internal static class Quatezo_KQ
	{
		/// <summary>
		/// GetMethod with a type array searches only public methods and returns null when no
		/// signature matches. Renaming or changing a Pop3Client method therefore leaves its field
		/// null rather than failing at compile time.
		/// </summary>
		public static readonly MethodInfo Quatezo_VNC = typeof (
			Pop3Client).GetMethod ("Connect",
				new Type[] { typeof (string), typeof (int),
							typeof (SecurityMode) });

		/// <summary>
		/// The Authenticate overloads here differ only in their parameter lists, so each array must
		/// match its overload exactly.
		/// </summary>
		public static readonly MethodInfo Quatezo_SXC = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (string), typeof (string),
							typeof (MailClientAuthenticationMethod) });

		public static readonly MethodInfo Quatezo_EGF = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (MailClientAuthenticationMethod) });

		public static readonly MethodInfo Quatezo_FGF = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (SspiAuthenticationMethod),
						typeof (string), typeof (string),
							typeof (string), typeof (string) });

		public static readonly MethodInfo Quatezo_XHF = typeof (
			Pop3Client).GetMethod ("Disconnect",
				new Type[] { typeof (bool) });

		public static readonly MethodInfo Quatezo_I6G = typeof (
			Pop3Client).GetMethod ("Delete",
				new Type[] { typeof (int) });

		public static readonly MethodInfo Quatezo_J6G = typeof (
			Pop3Client).GetMethod ("Undelete",
				Type.EmptyTypes);

		public static readonly MethodInfo Quatezo_CIF = typeof (
			Pop3Client).GetMethod ("SendCommand",
				new Type[] { typeof (string), typeof (bool) });

		public static readonly MethodInfo Quatezo_TAF = typeof (
			Pop3Client).GetMethod ("ReadResponse",
				Type.EmptyTypes);

		public static readonly MethodInfo Quatezo_ZHF = typeof (
			Pop3Client).GetMethod ("GetMailboxInfo",
				Type.EmptyTypes);

		public static readonly MethodInfo Quatezo_QGF = typeof (
			Pop3Client).GetMethod ("ListMessages",
				new Type[] { typeof (Pop3EnvelopeParts) });

		public static readonly MethodInfo Quatezo_K6G = typeof (
			Pop3Client).GetMethod ("DownloadMailMessage",
				new Type[] { typeof (int) });

		/// <summary>
		/// The two DownloadMessage handles differ only in the second parameter, string versus
		/// Stream.
		/// </summary>
		public static readonly MethodInfo Quatezo_M6G = typeof (
			Pop3Client).GetMethod ("DownloadMessage",
				new Type[] { typeof (int), typeof (string) });

		public static readonly MethodInfo Quatezo_L6G = typeof (
			Pop3Client).GetMethod ("DownloadMessage",
				new Type[] { typeof (int), typeof (Stream) });

		public static readonly MethodInfo Quatezo_N6G = typeof (
			Pop3Client).GetMethod ("DownloadPop3Message",
				new Type[] { typeof (int), typeof (Pop3EnvelopeParts) });

		public static readonly MethodInfo Quatezo_O6G = typeof (
			Pop3Client).GetMethod ("DownloadMessageHeaders",
				new Type[] { typeof (int), typeof (Stream) });

		public static readonly MethodInfo Quatezo_P6G = typeof (
			Pop3Client).GetMethod ("GetSequenceNumber",
				new Type[] { typeof (string) });
	}
}
