using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// One SASL exchange of a mail client (IMAP AUTHENTICATE, POP3 AUTH, SMTP AUTH): the client
	/// sends the mechanism name, then answers each base64 challenge of the server with
	/// <see cref="Next"/> until the server accepts or refuses. Also the POP3 APOP digest.
	/// </summary>
	internal sealed class MailAuthentication
	{
		private readonly MailClientAuthenticationMethod method;
		private readonly string userName;
		private readonly string password;
		private readonly string digestUri;
		private int step;
		private string expectedServerResponse;

		/// <param name="service">The protocol's service name for DIGEST-MD5: "imap", "pop", "smtp".</param>
		/// <param name="host">The server's host name for DIGEST-MD5.</param>
		public MailAuthentication(MailClientAuthenticationMethod method, string userName, string password, string service, string host)
		{
			if (GetName(method) == null)
				throw new ArgumentOutOfRangeException("method");
			this.method = method;
			this.userName = userName;
			this.password = password;
			this.digestUri = service + "/" + host;
		}

		/// <summary>
		/// The SASL mechanism name of a method, or null for the protocol's own login (ClearText,
		/// Apop) and Auto.
		/// </summary>
		public static string GetName(MailClientAuthenticationMethod method)
		{
			switch (method)
			{
				case MailClientAuthenticationMethod.Plain: return "PLAIN";
				case MailClientAuthenticationMethod.Login: return "LOGIN";
				case MailClientAuthenticationMethod.CramMD5: return "CRAM-MD5";
				case MailClientAuthenticationMethod.DigestMD5: return "DIGEST-MD5";
				default: return null;
			}
		}

		/// <summary>
		/// The methods among the SASL mechanism names a server offers, strongest first (the order
		/// Auto tries them in); names this class cannot answer are left out.
		/// </summary>
		public static List<MailClientAuthenticationMethod> GetMethods(IEnumerable<string> mechanisms)
		{
			List<MailClientAuthenticationMethod> result = new List<MailClientAuthenticationMethod>();
			foreach (MailClientAuthenticationMethod method in new[] { MailClientAuthenticationMethod.DigestMD5, MailClientAuthenticationMethod.CramMD5, MailClientAuthenticationMethod.Plain, MailClientAuthenticationMethod.Login })
			{
				foreach (string mechanism in mechanisms)
				{
					if (string.Equals(mechanism, GetName(method), StringComparison.OrdinalIgnoreCase))
					{
						result.Add(method);
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The base64 answer to the next challenge (given in base64, as the server sent it), or
		/// null when the challenge is not what the mechanism expects (a bad DIGEST-MD5 challenge
		/// or server response). After the last answer the server only accepts or refuses.
		/// </summary>
		public string Next(string challenge)
		{
			byte[] data;
			try
			{
				data = Convert.FromBase64String(challenge == null ? "" : challenge.Trim());
			}
			catch (FormatException)
			{
				return null;
			}
			string text = Encoding.UTF8.GetString(data);
			string response;

			switch (method)
			{
				case MailClientAuthenticationMethod.Plain:
					response = "\0" + userName + "\0" + password;
					break;
				case MailClientAuthenticationMethod.Login:
					// The server asks for the user name first, then the password.
					response = step == 0 ? userName : password;
					break;
				case MailClientAuthenticationMethod.CramMD5:
					response = userName + " " + Hex(new HMACMD5(Encoding.UTF8.GetBytes(password)).ComputeHash(data));
					break;
				default:
					response = step == 0 ? DigestResponse(text) : (text == expectedServerResponse ? "" : null);
					break;
			}

			step++;
			return response == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(response));
		}

		/// <summary>
		/// RFC 2831: the response to the server's digest challenge; remembers the rspauth the server
		/// has to send back.
		/// </summary>
		private string DigestResponse(string challenge)
		{
			Dictionary<string, string> fields = ParseDigestChallenge(challenge);
			string nonce;
			if (fields == null || !fields.TryGetValue("nonce", out nonce))
				return null;
			string qop;
			if (fields.TryGetValue("qop", out qop) && Array.IndexOf(qop.Split(','), "auth") < 0)
				return null;

			string realm;
			fields.TryGetValue("realm", out realm);
			string cnonce = Hex(Guid.NewGuid().ToByteArray());
			const string nc = "00000001";

			MD5 md5 = MD5.Create();
			byte[] secret = md5.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + realm + ":" + password));
			byte[] a1Tail = Encoding.UTF8.GetBytes(":" + nonce + ":" + cnonce);
			byte[] a1 = new byte[secret.Length + a1Tail.Length];
			secret.CopyTo(a1, 0);
			a1Tail.CopyTo(a1, secret.Length);
			string ha1 = Hex(md5.ComputeHash(a1));
			string tail = ":" + nonce + ":" + nc + ":" + cnonce + ":auth:";

			string response = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(ha1 + tail + Hex(md5.ComputeHash(Encoding.UTF8.GetBytes("AUTHENTICATE:" + digestUri))))));
			expectedServerResponse = "rspauth=" + Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(ha1 + tail + Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(":" + digestUri))))));

			StringBuilder builder = new StringBuilder();
			builder.Append("charset=utf-8,username=\"").Append(Escape(userName)).Append('"');
			if (realm != null)
				builder.Append(",realm=\"").Append(Escape(realm)).Append('"');
			builder.Append(",nonce=\"").Append(Escape(nonce)).Append("\",nc=").Append(nc);
			builder.Append(",cnonce=\"").Append(cnonce).Append("\",digest-uri=\"").Append(Escape(digestUri)).Append('"');
			builder.Append(",response=").Append(response).Append(",qop=auth");
			return builder.ToString();
		}

		/// <summary>
		/// The name=value pairs of a digest challenge (values quoted or not); the first of repeated
		/// names wins. Null when the text is not such a list.
		/// </summary>
		private static Dictionary<string, string> ParseDigestChallenge(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			int i = 0;
			while (i < text.Length)
			{
				while (i < text.Length && (text[i] == ',' || char.IsWhiteSpace(text[i])))
					i++;
				if (i == text.Length)
					break;
				int equals = text.IndexOf('=', i);
				if (equals < 0)
					return null;
				string name = text.Substring(i, equals - i).Trim();
				StringBuilder value = new StringBuilder();
				i = equals + 1;
				if (i < text.Length && text[i] == '"')
				{
					for (i++; i < text.Length && text[i] != '"'; i++)
					{
						if (text[i] == '\\' && i + 1 < text.Length)
							i++;
						value.Append(text[i]);
					}
					if (i == text.Length)
						return null;
					i++;
				}
				else
				{
					for (; i < text.Length && text[i] != ','; i++)
						value.Append(text[i]);
				}
				if (!fields.ContainsKey(name))
					fields.Add(name, value.ToString().Trim());
			}
			return fields;
		}

		/// <summary>
		/// POP3 APOP: the MD5 digest of the greeting's timestamp (angle brackets included) and the
		/// password, in lower-case hex.
		/// </summary>
		public static string Apop(string timestamp, string password)
		{
			return Hex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(timestamp + password)));
		}

		private static string Escape(string value)
		{
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		private static string Hex(byte[] data)
		{
			StringBuilder builder = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
				builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
			return builder.ToString();
		}
	}
}
