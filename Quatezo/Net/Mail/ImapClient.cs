using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// IMAP client: connects (plain, STARTTLS or implicit TLS), logs in, lists and selects folders,
	/// searches with <see cref="ImapCriterion"/>, lists messages into an
	/// <see cref="ImapMessageCollection"/>, downloads messages and parts, uploads, sets flags,
	/// copies, deletes and purges. One operation runs at a time; <see cref="Abort"/> and
	/// <see cref="Timeout"/> stop one that waits for the server.
	/// </summary>
	public class ImapClient : IDisposable
	{
		private readonly MailClientSession session;
		private ImapConnection connection;
		private string serverName;
		private int tag;
		private readonly List<string> capabilities = new List<string>();
		private bool authenticated;
		private Mailbox currentFolder;
		private bool disposed;

		/// <summary>The untagged responses of the last command: the text after "* " and its literals.</summary>
		private readonly List<KeyValuePair<string, ImapResponse>> untagged = new List<KeyValuePair<string, ImapResponse>>();

		public ImapClient()
		{
			session = new MailClientSession(this, "IMAP");
		}

		/// <summary>Milliseconds to wait for the server before an operation fails; 0 or less waits without end.</summary>
		public int Timeout
		{
			get { return session.Timeout; }
			set { session.Timeout = value; }
		}

		/// <summary>Checks the server's certificate on a TLS connection; with none, the system's own check decides.</summary>
		public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }

		internal Encoding Encoding
		{
			get { return session.Encoding; }
		}

		/// <summary>The folder the last <see cref="SelectFolder"/> opened, or null.</summary>
		public Mailbox CurrentFolder
		{
			get { return currentFolder; }
		}

		/// <summary>The login methods the server offers, strongest first (Auto takes the first).</summary>
		public MailClientAuthenticationMethod[] SupportedAuthenticationMethods
		{
			get
			{
				if (connection == null) throw new InvalidOperationException(ImapStrings.NotConnected);
				List<string> mechanisms = new List<string>();
				foreach (string capability in capabilities)
				{
					if (capability.StartsWith("AUTH=", StringComparison.Ordinal)) mechanisms.Add(capability.Substring(5));
				}
				List<MailClientAuthenticationMethod> methods = MailAuthentication.GetMethods(mechanisms);
				if (!capabilities.Contains("LOGINDISABLED")) methods.Add(MailClientAuthenticationMethod.ClearText);
				return methods.ToArray();
			}
		}

		#region Transport callbacks

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message)
		{
			session.Trace(eventType, message);
		}

		internal void Trace(TraceEventType eventType, MailTraceCategory category, string message, byte[] data, int offset, int count)
		{
			session.Trace(eventType, message, data, offset, count);
		}

		/// <summary>
		/// Called by the transport while it waits: stops the operation when it was aborted or the
		/// server has been silent longer than the timeout.
		/// </summary>
		internal void CheckAbort()
		{
			if (session.Aborted) throw new ImapException(ImapStrings.OperationAborted, MailClientExceptionStatus.OperationAborted);
			if (session.TimedOut) throw new ImapException(ImapStrings.TimeoutExceeded, MailClientExceptionStatus.Timeout);
		}

		#endregion

		#region Session

		public void Connect(string serverName, int serverPort, SecurityMode security)
		{
			Run(0, delegate
			{
				if (connection != null) throw new InvalidOperationException(ImapStrings.AlreadyConnected);
				this.serverName = serverName;
				try
				{
					connection = new ImapConnection(this, null, serverName, serverPort);
				}
				catch (SocketException e)
				{
					throw new ImapException(e, MailClientExceptionStatus.ConnectionFailed);
				}
				try
				{
					Greet(security);
				}
				catch
				{
					Close();
					throw;
				}
				return null;
			});
		}

		/// <summary>Reads the greeting, learns the capabilities, runs STARTTLS for the explicit mode.</summary>
		private void Greet(SecurityMode security)
		{
			if (security == SecurityMode.Implicit) connection.UpgradeToSecure(TlsParameters());
			ImapResponse literals;
			string greeting = ReadResponse(out literals);
			if (greeting.StartsWith("* PREAUTH", StringComparison.OrdinalIgnoreCase)) authenticated = true;
			else if (!greeting.StartsWith("* OK", StringComparison.OrdinalIgnoreCase)) throw new ImapException(greeting.Length > 2 ? greeting.Substring(2) : ImapStrings.UnexpectedResponse, MailClientExceptionStatus.ProtocolError);
			Execute(null, "CAPABILITY");

			if (security == SecurityMode.Explicit)
			{
				Execute(null, "STARTTLS");
				connection.UpgradeToSecure(TlsParameters());
				Execute(null, "CAPABILITY");
			}
		}

		public void Authenticate(string userName, string password, MailClientAuthenticationMethod method)
		{
			Run(1, delegate
			{
				if (authenticated) throw new InvalidOperationException(ImapStrings.AlreadyAuthenticated);
				if (userName == null || password == null) throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ImapStrings.CredentialsRequired, method));
				MailClientAuthenticationMethod[] supported = SupportedAuthenticationMethods;
				if (method == MailClientAuthenticationMethod.Auto)
				{
					if (supported.Length == 0) throw new ImapException(ImapStrings.NoSupportedAuthenticationMethod, MailClientExceptionStatus.ProtocolError);
					method = supported[0];
				}
				else if (Array.IndexOf(supported, method) < 0)
				{
					throw new ImapException(string.Format(CultureInfo.InvariantCulture, ImapStrings.AuthenticationMethodNotSupported, method), MailClientExceptionStatus.ProtocolError);
				}

				if (method == MailClientAuthenticationMethod.ClearText)
				{
					Execute(null, "LOGIN", AString(userName), AString(password));
				}
				else
				{
					MailAuthentication sasl = new MailAuthentication(method, userName, password, "imap", serverName);
					bool badChallenge = false;
					try
					{
						Execute(delegate(string challenge)
						{
							string answer = sasl.Next(challenge);
							badChallenge = answer == null;
							return answer ?? "*";
						}, "AUTHENTICATE", MailAuthentication.GetName(method));
					}
					catch (ImapException) when (badChallenge)
					{
						throw new ImapException(ImapStrings.BadDigestMd5Response, MailClientExceptionStatus.ProtocolError);
					}
				}
				authenticated = true;
				Execute(null, "CAPABILITY");
				return null;
			});
		}

		/// <summary>
		/// Turns on COMPRESS=DEFLATE: from here on both directions of the session are compressed.
		/// </summary>
		public void EnableCompression()
		{
			Run(2, delegate
			{
				Execute(null, "COMPRESS", "DEFLATE");
				connection.EnableCompression();
				return null;
			});
		}

		/// <summary>Logs out and closes the connection.</summary>
		public void Disconnect()
		{
			Run(1, delegate
			{
				try
				{
					Execute(null, "LOGOUT");
				}
				finally
				{
					Close();
				}
				return null;
			});
		}

		/// <summary>
		/// Stops the running operation at the transport's next check (within a second while it
		/// waits for the server); the operation fails with status OperationAborted and the
		/// connection is closed.
		/// </summary>
		public void Abort()
		{
			session.Abort();
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			session.Abort();
			if (!session.IsBusy) Close();
		}

		#endregion

		#region Folders

		public Mailbox[] ListMailboxes()
		{
			return (Mailbox[]) Run(2, delegate
			{
				Execute(null, "LIST", "\"\"", "\"*\"");
				List<Mailbox> result = new List<Mailbox>();
				foreach (ImapList list in Untagged("LIST"))
				{
					if (list.Count < 4) throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
					result.Add(new Mailbox(ImapUtils.DecodeModifiedUtf7(list.GetString(3)), list.GetString(2)));
				}
				return result.ToArray();
			});
		}

		/// <summary>Opens a folder for the message operations; it becomes <see cref="CurrentFolder"/>.</summary>
		public Mailbox SelectFolder(string folderName)
		{
			return (Mailbox) Run(2, delegate
			{
				currentFolder = null;
				Execute(null, "SELECT", FolderName(folderName));
				ImapMessageFlags supported = ImapMessageFlags.None, permanent = ImapMessageFlags.None;
				int count = 0;
				foreach (KeyValuePair<string, ImapResponse> response in untagged)
				{
					string text = response.Key;
					if (text.StartsWith("FLAGS ", StringComparison.OrdinalIgnoreCase))
						supported = ImapUtils.ParseFlags(FlagList(text.Substring(6), response.Value));
					else if (text.EndsWith(" EXISTS", StringComparison.OrdinalIgnoreCase))
						count = ImapUtils.ParseInt(text.Substring(0, text.Length - 7), 0);
					string flags = ResponseCode(text, "PERMANENTFLAGS");
					if (flags != null) permanent = ImapUtils.ParseFlags(FlagList(flags, response.Value));
				}
				currentFolder = new Mailbox(folderName, supported, permanent, count);
				return currentFolder;
			});
		}

		#endregion

		#region Messages

		/// <summary>The unique IDs of the messages in the current folder that meet the criterion.</summary>
		public ImapMessageIdSet Search(ImapCriterion criterion)
		{
			if (criterion == null) throw new ArgumentNullException("criterion");
			return (ImapMessageIdSet) Run(3, delegate
			{
				// Non-ASCII text goes as UTF-8 literals under CHARSET UTF-8.
				bool ascii = true;
				if (!criterion.EnsureAscii(Encoding.UTF8, ref ascii)) throw new ArgumentException(ImapStrings.CriteriaEncodingError, "criterion");
				ArrayList keys = new ArrayList();
				criterion.AppendTo(keys, false);
				List<object> command = new List<object> { "UID", "SEARCH" };
				if (!ascii) command.AddRange(new object[] { "CHARSET", "UTF-8" });
				foreach (object key in keys)
				{
					string text = key as string;
					command.Add(text == null ? key : (object) ImapUtils.QuoteIfNeeded(text) ?? Encoding.UTF8.GetBytes(text));
				}
				Execute(null, command.ToArray());

				List<string> ids = new List<string>();
				foreach (ImapList list in Untagged("SEARCH"))
				{
					for (int i = 1; i < list.Count; i++) ids.Add(list.GetString(i));
				}
				return new ImapMessageIdSet(ids.ToArray());
			});
		}

		/// <summary>All messages of the current folder, with the parts asked for.</summary>
		public ImapMessageCollection ListMessages(EnvelopeParts parts)
		{
			return (ImapMessageCollection) Run(3, delegate
			{
				return currentFolder.MessageCount == 0 ? new ImapMessageCollection() : Fetch("FETCH", "1:*", parts);
			});
		}

		/// <summary>The messages of the set (unique IDs or sequence numbers), with the parts asked for.</summary>
		public ImapMessageCollection ListMessages(ImapMessageIdSet messages, EnvelopeParts parts)
		{
			CheckSet(messages);
			return (ImapMessageCollection) Run(3, delegate
			{
				return Fetch(messages.UseUniqueId ? "UID FETCH" : "FETCH", messages.ToString(), parts);
			});
		}

		/// <summary>Writes the whole message, as the server keeps it, to the stream; returns its length.</summary>
		public long DownloadMessage(string uniqueId, Stream output)
		{
			if (output == null) throw new ArgumentNullException("output");
			if (!output.CanWrite) throw new ArgumentException(ImapStrings.StreamNotWritable, "output");
			return (long) Run(3, delegate { return Download(uniqueId, output); });
		}

		public long DownloadMessage(string uniqueId, string localPath)
		{
			return (long) Run(3, delegate
			{
				using (Stream output = File.Create(localPath))
					return Download(uniqueId, output);
			});
		}

		/// <summary>
		/// Writes the content of one part, its transfer encoding undone, to the stream; the part is
		/// named by its <see cref="ImapMessagePart.Id"/>. Returns the length written.
		/// </summary>
		public long DownloadMessagePart(string uniqueId, string partId, Stream output)
		{
			if (output == null) throw new ArgumentNullException("output");
			if (!output.CanWrite) throw new ArgumentException(ImapStrings.StreamNotWritable, "output");
			ImapMessagePart part = ImapMessagePart.FromId(partId);
			return (long) Run(3, delegate
			{
				byte[] data = FetchSection(UniqueIdSet(uniqueId).ToString(), "UID FETCH", part.Section);
				if (data == null) throw new ImapException(ImapStrings.MessagePartDownloadError, MailClientExceptionStatus.ProtocolError);
				MimeEntity entity = new MimeEntity();
				entity.Load(part.CreateMimeStream(data), false);
				byte[] content = entity.GetContent();
				output.Write(content, 0, content.Length);
				return (long) content.Length;
			});
		}

		/// <summary>
		/// Stores a message (APPEND) in the folder with the flags; returns its unique ID when the
		/// server tells it (UIDPLUS), else null.
		/// </summary>
		public string UploadMessage(string folderName, Stream message, ImapMessageFlags flags)
		{
			if (message == null) throw new ArgumentNullException("message");
			if ((flags & ImapMessageFlags.Recent) != 0) throw new ArgumentException(ImapStrings.RecentFlagReadOnly, "flags");
			return (string) Run(2, delegate
			{
				MemoryStream data = new MemoryStream();
				message.CopyTo(data);
				string status = Execute(null, "APPEND", FolderName(folderName), ImapUtils.FormatFlags(flags).ToString(), data.ToArray());
				string appended = ResponseCode(status, "APPENDUID");
				return appended == null ? null : appended.Substring(appended.IndexOf(' ') + 1);
			});
		}

		/// <summary>Adds the flags and keywords to the messages of the set.</summary>
		public void AddMessageFlags(ImapMessageIdSet messages, ImapMessageFlags flags, params string[] keywords)
		{
			Store(messages, "+FLAGS.SILENT", flags, keywords);
		}

		/// <summary>Removes the flags and keywords from the messages of the set.</summary>
		public void RemoveMessageFlags(ImapMessageIdSet messages, ImapMessageFlags flags, params string[] keywords)
		{
			Store(messages, "-FLAGS.SILENT", flags, keywords);
		}

		/// <summary>Marks the messages deleted; <see cref="Purge()"/> removes them.</summary>
		public void DeleteMessages(ImapMessageIdSet messages)
		{
			Store(messages, "+FLAGS.SILENT", ImapMessageFlags.Deleted, null);
		}

		public void CopyMessages(ImapMessageIdSet messages, string folderName)
		{
			CheckSet(messages);
			Run(3, delegate
			{
				Execute(null, messages.UseUniqueId ? "UID COPY" : "COPY", messages.ToString(), FolderName(folderName));
				return null;
			});
		}

		/// <summary>Removes the messages marked deleted from the current folder (EXPUNGE).</summary>
		public void Purge()
		{
			Run(3, delegate
			{
				Execute(null, "EXPUNGE");
				return null;
			});
		}

		/// <summary>Removes those of the messages (unique IDs) that are marked deleted (UID EXPUNGE, UIDPLUS).</summary>
		public void Purge(ImapMessageIdSet messages)
		{
			CheckSet(messages);
			if (!messages.UseUniqueId) throw new ArgumentException(ImapStrings.PurgeRequiresUniqueIds, "messages");
			Run(3, delegate
			{
				if (!capabilities.Contains("UIDPLUS")) throw new InvalidOperationException(ImapStrings.PurgeRequiresUidPlus);
				Execute(null, "UID EXPUNGE", messages.ToString());
				return null;
			});
		}

		#endregion

		#region Operations

		/// <summary>
		/// Runs one operation: one at a time; state 1 needs a connection, 2 a login, 3 a selected
		/// folder. A failure that leaves the session unknown (abort, timeout, socket error, closed
		/// connection) closes it.
		/// </summary>
		private object Run(int state, Func<object> operation)
		{
			if (disposed) throw new ObjectDisposedException(GetType().Name, ImapStrings.ObjectDisposed);
			if (!session.Begin()) throw new InvalidOperationException(ImapStrings.OperationPending);
			try
			{
				if (state >= 1 && connection == null) throw new InvalidOperationException(ImapStrings.NotConnected);
				if (state >= 2 && !authenticated) throw new InvalidOperationException(ImapStrings.NotLoggedIn);
				if (state >= 3 && currentFolder == null) throw new InvalidOperationException(ImapStrings.NoFolderSelected);
				return operation();
			}
			catch (Exception) when (disposed)
			{
				Close();
				throw new ObjectDisposedException(GetType().Name, ImapStrings.DisposedDuringOperation);
			}
			catch (SocketException e)
			{
				Close();
				throw new ImapException(e, MailClientExceptionStatus.SocketError);
			}
			catch (ImapException e) when (e.Status != MailClientExceptionStatus.ProtocolError)
			{
				Close();
				throw;
			}
			catch (IOException)
			{
				Close();
				throw;
			}
			finally
			{
				session.End();
			}
		}

		private void Close()
		{
			if (connection != null) connection.Close();
			connection = null;
			authenticated = false;
			currentFolder = null;
			capabilities.Clear();
		}

		private TlsParameters TlsParameters()
		{
			return new TlsParameters { TargetHost = serverName, ValidateCertificate = ServerCertificateValidationCallback };
		}

		/// <summary>
		/// Sends a tagged command and reads up to its completion; returns the status text ("OK
		/// ..."), a NO or BAD fails with the server's text. Parts are joined by spaces (none inside
		/// an <see cref="ImapCommandPart"/> group); a byte array goes as a literal once the server
		/// asks for it. Each continuation request after the command is answered by
		/// <paramref name="continuation"/> (given the request's text).
		/// </summary>
		private string Execute(Func<string, string> continuation, params object[] parts)
		{
			string commandTag = "A" + (++tag).ToString(CultureInfo.InvariantCulture);
			untagged.Clear();
			StringBuilder line = new StringBuilder(commandTag);
			object previous = null;
			foreach (object part in parts)
			{
				if (previous != ImapCommandPart.Begin && part != ImapCommandPart.End) line.Append(' ');
				previous = part;
				byte[] literal = part as byte[];
				if (literal == null)
				{
					line.Append(part);
					continue;
				}
				line.Append('{').Append(literal.Length).Append("}\r\n");
				Send(line.ToString());
				line.Length = 0;
				ReadUntil(commandTag, true);
				session.Touch();
				connection.Write(literal, 0, literal.Length);
			}
			Send(line.Append("\r\n").ToString());

			string reply = ReadUntil(commandTag, continuation != null);
			while (reply.StartsWith("+", StringComparison.Ordinal))
			{
				Send(continuation(reply.Substring(1).Trim()) + "\r\n");
				reply = ReadUntil(commandTag, true);
			}
			return reply;
		}

		private void Send(string text)
		{
			byte[] data = Encoding.GetBytes(text);
			session.Touch();
			connection.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Reads responses up to the command's tagged one (whose status text it returns) or, when
		/// asked, up to a continuation request (returned whole). Untagged responses are kept.
		/// </summary>
		private string ReadUntil(string commandTag, bool continuation)
		{
			while (true)
			{
				ImapResponse literals;
				string text = ReadResponse(out literals);
				if (text.StartsWith("+", StringComparison.Ordinal))
				{
					if (!continuation) throw new ImapException(ImapStrings.UnexpectedContinuation, MailClientExceptionStatus.InvalidResponse);
					return text;
				}
				if (text.StartsWith("* ", StringComparison.Ordinal))
				{
					Untagged(text.Substring(2), literals);
					continue;
				}
				if (!text.StartsWith(commandTag + " ", StringComparison.Ordinal)) throw new ImapException(ImapStrings.UnexpectedResponse, MailClientExceptionStatus.InvalidResponse);

				string status = text.Substring(commandTag.Length + 1);
				if (status.StartsWith("OK", StringComparison.OrdinalIgnoreCase)) return status;
				int space = status.IndexOf(' ');
				throw new ImapException(space < 0 ? ImapStrings.UnclassifiableError : status.Substring(space + 1), MailClientExceptionStatus.ProtocolError);
			}
		}

		/// <summary>One response: its lines joined, each literal it announces ("{n}" at a line's end) read into literals.</summary>
		private string ReadResponse(out ImapResponse literals)
		{
			literals = new ImapResponse();
			StringBuilder text = new StringBuilder();
			while (true)
			{
				session.Touch();
				int received;
				string line = connection.ReadLine(out received);
				text.Append(line);
				int open = line.LastIndexOf('{');
				if (!line.EndsWith("}", StringComparison.Ordinal) || open < 0) return text.ToString();
				int length = ImapUtils.ParseInt(line.Substring(open + 1, line.Length - open - 2), -1);
				if (length < 0) throw new ImapException(ImapStrings.InvalidLiteral, MailClientExceptionStatus.ParsingError);

				byte[] literal = new byte[length];
				for (int offset = 0; offset < length; )
				{
					session.Touch();
					offset += connection.Read(literal, offset, length - offset);
				}
				literals.AddLiteral(literal);
			}
		}

		/// <summary>Keeps an untagged response of the running command; keeps the capabilities and the current folder's size up to date.</summary>
		private void Untagged(string text, ImapResponse literals)
		{
			untagged.Add(new KeyValuePair<string, ImapResponse>(text, literals));
			if (text.StartsWith("CAPABILITY ", StringComparison.OrdinalIgnoreCase))
			{
				capabilities.Clear();
				foreach (string capability in text.Substring(11).Split(' '))
					capabilities.Add(capability.ToUpperInvariant());
			}
			else if (currentFolder != null)
			{
				string[] words = text.Split(' ');
				if (words.Length == 2 && string.Equals(words[1], "EXISTS", StringComparison.OrdinalIgnoreCase))
					currentFolder.messageCount = ImapUtils.ParseInt(words[0], currentFolder.messageCount);
				else if (words.Length == 2 && string.Equals(words[1], "EXPUNGE", StringComparison.OrdinalIgnoreCase))
					currentFolder.messageCount--;
			}
		}

		/// <summary>The untagged responses of the last command that begin with the name, parsed as lists.</summary>
		private IEnumerable<ImapList> Untagged(string name)
		{
			foreach (KeyValuePair<string, ImapResponse> response in untagged)
			{
				if (response.Key.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) || response.Key.Equals(name, StringComparison.OrdinalIgnoreCase))
					yield return ParseList(response.Key, response.Value);
			}
		}

		private ImapList ParseList(string text, ImapResponse literals)
		{
			return ImapList.Parse(text, literals, Encoding);
		}

		/// <summary>A parenthesized flag list.</summary>
		private ImapList FlagList(string text, ImapResponse literals)
		{
			ImapList list = ParseList(text, literals);
			ImapList flags = list.Count == 1 ? list.GetItem(0) as ImapList : null;
			if (flags == null) throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
			return flags;
		}

		/// <summary>The arguments of a response code ("[NAME args]") in a status text, or null.</summary>
		private static string ResponseCode(string text, string name)
		{
			int start = text.IndexOf("[" + name + " ", StringComparison.OrdinalIgnoreCase);
			if (start < 0) return null;
			start += name.Length + 2;
			int end = text.LastIndexOf(']');
			return end < start ? null : text.Substring(start, end - start);
		}

		/// <summary>
		/// FETCH into a collection: the simple parts, envelope, body structure and header block
		/// asked for in one command, then the text bodies (the first text/plain and text/html part
		/// of each message) one section at a time.
		/// </summary>
		private ImapMessageCollection Fetch(string command, string set, EnvelopeParts parts)
		{
			StringBuilder items = new StringBuilder("(UID");
			if ((parts & EnvelopeParts.Flags) != 0) items.Append(" FLAGS");
			if ((parts & EnvelopeParts.Size) != 0) items.Append(" RFC822.SIZE");
			if ((parts & EnvelopeParts.InternalDate) != 0) items.Append(" INTERNALDATE");
			if ((parts & EnvelopeParts.Envelope) != 0) items.Append(" ENVELOPE");
			if ((parts & (EnvelopeParts.BodyStructure | EnvelopeParts.Bodies)) != 0) items.Append(" BODY");
			if ((parts & EnvelopeParts.Headers) != 0) items.Append(" BODY.PEEK[HEADER]");
			Execute(null, command, set, items.Append(')').ToString());

			ImapMessageCollection messages = new ImapMessageCollection();
			foreach (KeyValuePair<int, ImapList> data in FetchResponses())
			{
				for (int i = 0; i + 1 < data.Value.Count; i += 2)
					messages.SetMessageData(data.Key, data.Value.GetString(i).ToUpperInvariant(), data.Value.GetItem(i + 1), (int) parts);
			}
			messages.RemoveMessagesWithoutUniqueId((int) parts);

			if ((parts & EnvelopeParts.Bodies) != 0)
			{
				foreach (ImapMessage message in messages)
				{
					FetchBody(messages, message, "plain", "BODY.PLAIN", parts);
					FetchBody(messages, message, "html", "BODY.HTML", parts);
				}
			}
			messages.RetainParts(parts);
			return messages;
		}

		private void FetchBody(ImapMessageCollection messages, ImapMessage message, string subType, string key, EnvelopeParts parts)
		{
			foreach (ImapMessagePart part in message.GetParts())
			{
				if (part.Kind != ImapMessagePartKind.Attachment && part.ContentType.MediaType == "text/" + subType)
				{
					byte[] data = FetchSection(message.SequenceNumber.ToString(CultureInfo.InvariantCulture), "FETCH", part.Section);
					if (data != null) messages.SetMessageData(message.SequenceNumber, key, part.CreateMimeStream(data), (int) parts);
					return;
				}
			}
		}

		/// <summary>The bytes of one section (BODY.PEEK[section]) of one message, or null when none came.</summary>
		private byte[] FetchSection(string id, string command, string section)
		{
			Execute(null, command, id, "(BODY.PEEK[" + section + "])");
			foreach (KeyValuePair<int, ImapList> data in FetchResponses())
			{
				for (int i = 0; i + 1 < data.Value.Count; i += 2)
				{
					string name = data.Value.GetString(i);
					if (name != null && name.StartsWith("BODY[", StringComparison.OrdinalIgnoreCase))
					{
						string text = data.Value.GetItem(i + 1) as string;
						return text != null ? Encoding.GetBytes(text) : data.Value.GetItem(i + 1) as byte[];
					}
				}
			}
			return null;
		}

		/// <summary>The "n FETCH (...)" responses of the last command: sequence number and item list.</summary>
		private IEnumerable<KeyValuePair<int, ImapList>> FetchResponses()
		{
			foreach (KeyValuePair<string, ImapResponse> response in untagged)
			{
				int space = response.Key.IndexOf(' ');
				if (space < 0 || !response.Key.Substring(space + 1).StartsWith("FETCH ", StringComparison.OrdinalIgnoreCase)) continue;
				ImapList list = ParseList(response.Key.Substring(space + 7), response.Value);
				ImapList items = list.Count == 1 ? list.GetItem(0) as ImapList : null;
				if (items == null) throw new ImapException(ImapStrings.ParseError, MailClientExceptionStatus.ParsingError);
				yield return new KeyValuePair<int, ImapList>(ImapUtils.ParseInt(response.Key.Substring(0, space), 0), items);
			}
		}

		private long Download(string uniqueId, Stream output)
		{
			byte[] data = FetchSection(UniqueIdSet(uniqueId).ToString(), "UID FETCH", "");
			if (data == null) throw new ImapException(ImapStrings.MessageNotFound, MailClientExceptionStatus.ProtocolError);
			output.Write(data, 0, data.Length);
			return data.Length;
		}

		private void Store(ImapMessageIdSet messages, string mode, ImapMessageFlags flags, string[] keywords)
		{
			CheckSet(messages);
			if ((flags & ImapMessageFlags.Recent) != 0) throw new ArgumentException(ImapStrings.RecentFlagReadOnly, "flags");
			ImapUtils.ValidateKeywords(keywords);
			Run(3, delegate
			{
				Execute(null, messages.UseUniqueId ? "UID STORE" : "STORE", messages.ToString(), mode, ImapUtils.FormatFlags(flags, keywords).ToString());
				return null;
			});
		}

		private static void CheckSet(ImapMessageIdSet messages)
		{
			if (messages == null) throw new ArgumentNullException("messages");
			if (messages.Count == 0) throw new ArgumentException(ImapStrings.EmptyMessageSet, "messages");
		}

		private static ImapMessageIdSet UniqueIdSet(string uniqueId)
		{
			if (uniqueId == null) throw new ArgumentNullException("uniqueId");
			return new ImapMessageIdSet(uniqueId);
		}

		/// <summary>A folder name in modified UTF-7, quoted.</summary>
		private static string FolderName(string name)
		{
			if (name == null) throw new ArgumentNullException("folderName");
			return ImapUtils.QuoteString(ImapUtils.EncodeModifiedUtf7(name));
		}

		/// <summary>A string as an atom or quoted string, or as a UTF-8 literal when it is not plain ASCII.</summary>
		private static object AString(string value)
		{
			return (object) ImapUtils.QuoteIfNeeded(value) ?? Encoding.UTF8.GetBytes(value);
		}

		#endregion
	}
}
