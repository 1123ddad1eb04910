/*
 * Looks up Pop3Client methods by reflection once, when the class is first used, and holds each one
 * as a MethodInfo keyed by name and exact parameter types. Where Pop3Client has several overloads
 * of one name, the Type array picks the one wanted. Type.GetMethod with such an array finds only
 * public methods and yields null if no public overload has exactly those parameters.
 */
using System;
using System.IO;
using System.Reflection;

namespace Quatezo.Net.Mail
{
	internal static class Pop3ClientMethods
	{
		public static readonly MethodInfo Connect = typeof (
			Pop3Client).GetMethod ("Connect",
				new Type[] { typeof (string), typeof (int),
							typeof (SecurityMode) });

		/// <summary>
		/// The three Authenticate overloads are told apart only by their parameter lists: two
		/// strings and a method, the method alone, or an SSPI method with four strings.
		/// </summary>
		public static readonly MethodInfo AuthenticateWithPassword = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (string), typeof (string),
							typeof (MailClientAuthenticationMethod) });

		public static readonly MethodInfo AuthenticateWithoutPassword = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (MailClientAuthenticationMethod) });

		public static readonly MethodInfo AuthenticateSspi = typeof (
			Pop3Client).GetMethod ("Authenticate",
				new Type[] { typeof (SspiAuthenticationMethod),
						typeof (string), typeof (string),
							typeof (string), typeof (string) });

		public static readonly MethodInfo Disconnect = typeof (
			Pop3Client).GetMethod ("Disconnect",
				new Type[] { typeof (bool) });

		public static readonly MethodInfo Delete = typeof (
			Pop3Client).GetMethod ("Delete",
				new Type[] { typeof (int) });

		/// <summary>
		/// Type.EmptyTypes selects the parameterless overload, so this matches Undelete() only and
		/// not any overload that takes arguments.
		/// </summary>
		public static readonly MethodInfo Undelete = typeof (
			Pop3Client).GetMethod ("Undelete",
				Type.EmptyTypes);

		public static readonly MethodInfo SendCommand = typeof (
			Pop3Client).GetMethod ("SendCommand",
				new Type[] { typeof (string), typeof (bool) });

		public static readonly MethodInfo ReadResponse = typeof (
			Pop3Client).GetMethod ("ReadResponse",
				Type.EmptyTypes);

		public static readonly MethodInfo GetMailboxInfo = typeof (
			Pop3Client).GetMethod ("GetMailboxInfo",
				Type.EmptyTypes);

		public static readonly MethodInfo ListMessages = typeof (
			Pop3Client).GetMethod ("ListMessages",
				new Type[] { typeof (Pop3EnvelopeParts) });

		public static readonly MethodInfo DownloadMailMessage = typeof (
			Pop3Client).GetMethod ("DownloadMailMessage",
				new Type[] { typeof (int) });

		/// <summary>
		/// DownloadMessage has a file-path overload and a Stream overload, and the second Type in
		/// each array decides which one this field holds.
		/// </summary>
		public static readonly MethodInfo DownloadMessageToFile = typeof (
			Pop3Client).GetMethod ("DownloadMessage",
				new Type[] { typeof (int), typeof (string) });

		public static readonly MethodInfo DownloadMessageToStream = typeof (
			Pop3Client).GetMethod ("DownloadMessage",
				new Type[] { typeof (int), typeof (Stream) });

		public static readonly MethodInfo DownloadPop3Message = typeof (
			Pop3Client).GetMethod ("DownloadPop3Message",
				new Type[] { typeof (int), typeof (Pop3EnvelopeParts) });

		public static readonly MethodInfo DownloadMessageHeaders = typeof (
			Pop3Client).GetMethod ("DownloadMessageHeaders",
				new Type[] { typeof (int), typeof (Stream) });

		public static readonly MethodInfo GetSequenceNumber = typeof (
			Pop3Client).GetMethod ("GetSequenceNumber",
				new Type[] { typeof (string) });
	}
}
