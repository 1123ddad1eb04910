/*
 * Runs one SMTP client connection over a socket that can be upgraded to TLS, sending raw bytes and
 * assembling server replies line by line into a reused SmtpResponse. ReadResponse keeps its
 * progress in fields (readState, responseText, firstLineEnd, lastLinePrefix), so when no data is
 * ready it returns null and a later call continues the same reply. After UpgradeToSecure succeeds,
 * Send, Receive, Poll and Close go through the TLS socket. SmtpResponseHelper strips reply-code
 * prefixes and trailing whitespace from a raw reply.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Quatezo.Net.Mail;
using SmtpClient = Quatezo.Net.Mail.SmtpClient;


static class SmtpResponseHelper
{
	public static string GetResponseText(SmtpResponse response)
	{
		if (response.RawResponse == null)
			return null;

		// Matches the code plus "-" or " " at each line start, or spaces, tabs and CR before a
		// line end; for "250-a\r\n250 b\r\n" the result is "a\nb\n".
		string pattern = string.Format(CultureInfo.InvariantCulture, @"(?:^{0}(?:-{1}| )|[ \t\r]*$)", response.Code, "");
		var regex = new Regex(pattern, RegexOptions.Multiline);
		string text = regex.Replace(response.RawResponse, "");
		return text;
	}
}

class SmtpConnection
{
	const int MaxResponseLength = 65536; // response must be less than 64 kB
	const int BufferSize = 4096;

	/// <summary>
	/// Receive always fills this from index 0; decoded bytes move into pending at once, so it can
	/// be reused.
	/// </summary>
	readonly byte[] receiveBuffer = new byte[BufferSize]; // enough for line and stream chunk
	/// <summary>
	/// Decoded text not yet split into lines; it may hold the start of the next reply.
	/// </summary>
	string pending = "";

	readonly BaseSocket socket;
	readonly EndPoint remoteEndPoint;
	/// <summary>
	/// One instance is reset and refilled for every reply, so a returned response changes on the
	/// next ReadResponse.
	/// </summary>
	readonly SmtpResponse response = new SmtpResponse();

	bool disposed;
	string responseText;
	int firstLineEnd;
	readonly SmtpClient client;
	TlsSocket secureSocket;
	string lastLinePrefix;
	/// <summary>
	/// 0 means a new reply starts, 1 means its first line has just been read, 2 means a multi-line
	/// reply waits for its last line.
	/// </summary>
	int readState;
	DebugLevel debugLevel = DebugLevel.Verbose;
	SocketDebugEventHandler debugHandler;
	SocketDebugEventHandler secureDebugHandler;

	public BaseSocket Socket
	{
		get { return socket; }
	}

	public EndPoint LocalEndPoint
	{
		get { return socket.LocalEndPoint; }
	}

	public EndPoint RemoteEndPoint
	{
		get { return remoteEndPoint; }
	}

	public TlsSocket SecureSocket
	{
		get { return secureSocket; }
	}

	public SmtpConnection(SmtpClient owner, IProxySocketFactory proxy, string host, int port)
	{
		if (proxy == null)
			proxy = new Quatezo.Net.WebProxyEx();
		client = owner;

		BaseSocket s = proxy.CreateClientSocket();

		// Connecting asynchronously lets WaitForCompletion call client.CheckAbort while waiting;
		// on any failure the socket is closed before rethrowing.
		IAsyncResult r = s.BeginConnect(host, port, null, null);
		try {
			WaitForCompletion(r);
			s.EndConnect(r);
			remoteEndPoint = s.RemoteEndPoint;
			socket = s;
		}
		catch {
			s.Close();
			throw;
		}

		client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection succeeded.");
	}

	public void Close()
	{
		if (disposed)
			return;

		// With TLS active only the TLS socket is closed here; disposed makes later calls return at
		// once.
		if (secureSocket != null) {
			secureSocket.Close();
			disposed = true;
			GC.SuppressFinalize(this);
			return;
		}

		socket.Close();
		disposed = true;
		GC.SuppressFinalize(this);
	}

	public void SetDebug(DebugLevel level, SocketDebugEventHandler handler)
	{
		debugHandler = handler;
		debugLevel = level;

		if (secureSocket == null)
			return;

		// The forwarding handler is subscribed once; a null handler unsubscribes it and sets the
		// TLS log level to 0.
		if (secureDebugHandler == null) {
			if (handler == null)
				return;

			secureDebugHandler = OnSecureSocketDebug;
			secureSocket.LogLevel = level;
			secureSocket.Debug += secureDebugHandler;
		}
		else {
			if (handler != null) {
				secureSocket.LogLevel = level;
			}
			else {
				secureSocket.LogLevel = 0;
				secureSocket.Debug -= secureDebugHandler;
				secureDebugHandler = null;
			}
		}
	}

	void OnSecureSocketDebug(object sender, SocketDebugEventArgs e)
	{
		// Copying the field first keeps a concurrent SetDebug(null) from leaving a null delegate
		// to invoke.
		SocketDebugEventHandler handler = debugHandler;
		if (handler == null)
			return;

		handler(client, e);
	}

	public void UpgradeToSecure(TlsParameters parameters)
	{
		client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Upgrading connection to TLS/SSL.");

		secureSocket = new TlsSocket(socket);
		// Re-applies the stored debug settings so the new TLS socket forwards its events.
		SetDebug(debugLevel, debugHandler);
		secureSocket.Parameters = parameters;
		secureSocket.Timeout = client.Timeout;
		secureSocket.Waiting = client.CheckAbort;

		try {
			secureSocket.StartSecure();
		}
		catch {
			secureSocket.Close();
			// Clearing the field makes Send, Receive, Poll and Close use the plain socket again.
			secureSocket = null;
			throw;
		}

		client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection upgraded to TLS/SSL.");
	}

	void WaitForCompletion(IAsyncResult asyncResult)
	{
		while (!asyncResult.IsCompleted) {
			client.CheckAbort();
			Thread.Sleep(1);
		}
	}

	public void Send(byte[] buffer, int offset, int count)
	{
		byte[] buf = buffer;
		// Send may take fewer bytes than asked, so the loop continues until count reaches 0.
		while (count > 0) {
			int sent;
			if (secureSocket != null)
				sent = secureSocket.Send(buf, offset, count, SocketFlags.None);
			else
				sent = socket.Send(buf, offset, count, SocketFlags.None);

			client.Trace(TraceEventType.Transfer, MailTraceCategory.Info, "Sent data: ", buf, offset, sent);

			offset += sent;
			count -= sent;
		}
	}

	int Receive()
	{
		int received;
		if (secureSocket != null)
			received = secureSocket.Receive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None);
		else
			received = socket.Receive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None);

		// Zero bytes means the peer closed the connection; this is turned into an SmtpException.
		if (received == 0) {
			client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection closed.");
			throw new SmtpException("The server has closed the connection.", MailClientExceptionStatus.ConnectionClosed);
		}

		client.Trace(TraceEventType.Transfer, MailTraceCategory.Info, "Received data: ", receiveBuffer, 0, received);

		return received;
	}

	bool Poll()
	{
		BaseSocket activeSocket = socket;
		if (secureSocket != null)
			activeSocket = secureSocket;

		return activeSocket.Poll(1000, default(PollMode));
	}

	bool ReadLine(ref string text)
	{
		do {
			if (pending.Length > 0) {
				int lineEnd = pending.IndexOf("\r\n");
				if (lineEnd >= 0) {
					string line = pending.Substring(0, lineEnd);
					client.TraceResponseLine(line);
					text += line + "\r\n";
					pending = pending.Substring(lineEnd + 2);

					if (readState == 0)
						readState = 1;
					return true;
				}
			}

			// No data ready yet: returns false so ReadResponse can give null and resume later with
			// pending kept.
			if (!Poll())
				return false;

			int n = Receive();

			pending += client.Encoding.GetString(receiveBuffer, 0, n);
		} while (pending.Length <= MaxResponseLength);

		// Reached once pending passes 65536 characters without a CRLF.
		throw new SmtpException("SMTP response is too long.", MailClientExceptionStatus.InvalidResponse);
	}

	public SmtpResponse ReadResponse()
	{
		if (readState == 0) {
			responseText = "";
			firstLineEnd = 0;
			lastLinePrefix = null;
			response.Reset();
		}

		for (; ; ) {
			if (!ReadLine(ref responseText))
				return null;

			if (readState == 1) {
				firstLineEnd = responseText.IndexOf("\r\n");
				// A valid first line needs three code characters and a separator before CRLF, so
				// index 3 holds ' ' for a single line or '-' for more lines.
				if (firstLineEnd >= 4) {
					response.SetFirstLine(responseText, firstLineEnd);

					switch (responseText[3]) {
						case ' ':
							readState = 0;
							return response;
						case '-':
							lastLinePrefix = "\r\n" + response.Code + " ";
							readState = 2;
							break;
						default:
							throw new SmtpException("Invalid SMTP response.", MailClientExceptionStatus.InvalidResponse);
					}
				}
				else
					throw new SmtpException("Invalid SMTP response.", MailClientExceptionStatus.InvalidResponse);
			}

			if (readState == 2) {
				// For "250-a\r\n250 b\r\n", firstLineEnd is 5 and the prefix "\r\n250 " is found
				// at 5, so the last line starts at 7.
				int lastLineStart = responseText.IndexOf(lastLinePrefix, firstLineEnd);
				if (lastLineStart >= 0) {
					readState = 0;
					response.SetLastLine(responseText, lastLineStart + 2);
					return response;
				}
			}
		}
	}
}
