using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// A TLS client connection over another socket, through <see cref="SslStream"/>. Reads go through a buffer of
/// its own, so a poll answers true while decrypted bytes wait, even when the raw socket has nothing to read.
/// </summary>
internal class TlsSocket : BaseSocket
{
	readonly BaseSocket inner;
	SslStream ssl;
	readonly byte[] readBuffer = new byte[32 * 1024];
	int readOffset;
	int readCount;
	bool endOfStream;
	IAsyncResult pendingRead;

	public TlsSocket(BaseSocket inner)
	{
		this.inner = inner;
	}

	public event SocketDebugEventHandler Debug;

	/// <summary>Trace level of the Debug event.</summary>
	public DebugLevel LogLevel { get; set; }

	/// <summary>TLS parameters.</summary>
	public TlsParameters Parameters { get; set; }

	/// <summary>Timeout in milliseconds for the handshake and for each read; 0 or less waits without end.</summary>
	public int Timeout { get; set; }

	/// <summary>
	/// A waiting client's check, called each second while the handshake waits: it throws the client's own abort or
	/// timeout. A client that sets it keeps its own timeout, in place of the read timeout above.
	/// </summary>
	public Action Waiting { get; set; }

	/// <summary>The socket under the TLS layer.</summary>
	public BaseSocket Inner { get { return inner; } }

	public override EndPoint LocalEndPoint { get { return inner.LocalEndPoint; } }

	public override EndPoint RemoteEndPoint { get { return inner.RemoteEndPoint; } }

	public override int Available { get { return readCount > 0 ? readCount : inner.Available; } }

	public override SocketStatus GetState() { return inner.GetState(); }

	void OnDebug(DebugLevel level, string text)
	{
		SocketDebugEventHandler handler = Debug;
		if (handler != null && LogLevel >= level)
			handler(this, new SocketDebugEventArgs(text, level, 0));
	}

	/// <summary>Runs the TLS handshake as a client.</summary>
	public void StartSecure()
	{
		TlsParameters parameters = Parameters ?? new TlsParameters();
		string host = parameters.TargetHost;
		if (host == null)
		{
			IPEndPoint remote = inner.RemoteEndPoint as IPEndPoint;
			host = remote == null ? "" : remote.Address.ToString();
		}

		OnDebug(DebugLevel.Info, "Negotiating TLS with " + host + ".");
		ssl = new SslStream(new SocketStream(this), false, (sender, certificate, chain, errors) => {
			bool accepted = parameters.ValidateCertificate != null
				? parameters.ValidateCertificate(sender, certificate, chain, errors)
				: errors == SslPolicyErrors.None;
			OnDebug(DebugLevel.Info, string.Format("Server certificate {0}: {1}, {2}.", certificate == null ? "(none)" : certificate.Subject, errors, accepted ? "accepted" : "rejected"));
			return accepted;
		});
		IAsyncResult handshake = ssl.BeginAuthenticateAsClient(host, parameters.ClientCertificates, parameters.Protocols, false, null, null);
		while (Waiting != null && !handshake.AsyncWaitHandle.WaitOne(1000))
			Waiting();
		if (!handshake.AsyncWaitHandle.WaitOne(Timeout > 0 ? Timeout : -1))
		{
			inner.Close();
			throw new TimeoutException("The TLS handshake timed out.");
		}
		ssl.EndAuthenticateAsClient(handshake);
		OnDebug(DebugLevel.Info, string.Format("TLS negotiated: {0}, {1}.", ssl.SslProtocol, ssl.CipherAlgorithm));
	}

	bool ReadCompleted(int microSeconds)
	{
		if (readCount > 0 || endOfStream)
			return true;
		if (pendingRead == null)
			pendingRead = ssl.BeginRead(readBuffer, 0, readBuffer.Length, null, null);
		if (!pendingRead.IsCompleted && !pendingRead.AsyncWaitHandle.WaitOne(microSeconds < 0 ? -1 : microSeconds / 1000))
			return false;
		IAsyncResult done = pendingRead;
		pendingRead = null;
		readOffset = 0;
		readCount = ssl.EndRead(done);
		endOfStream = readCount == 0;
		return true;
	}

	/// <summary>True while decrypted bytes wait or the peer has closed; write and error polls go to the socket.</summary>
	public override bool Poll(int microSeconds, PollMode mode)
	{
		if (mode != PollMode.Read)
			return inner.Poll(microSeconds, mode);
		return ReadCompleted(microSeconds);
	}

	public override int Receive(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		if (!ReadCompleted(Timeout > 0 ? Timeout * 1000 : -1))
			throw new SocketException(10060);
		int n = Math.Min(count, readCount);
		Array.Copy(readBuffer, readOffset, buffer, offset, n);
		readOffset += n;
		readCount -= n;
		return n;
	}

	public override int Send(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		ssl.Write(buffer, offset, count);
		return count;
	}

	public override void Shutdown(SocketShutdown how)
	{
		inner.Shutdown(how);
	}

	/// <summary>Sends the TLS close alert and leaves the socket under it open, for the plain protocol to go on.</summary>
	public void StopSecure()
	{
		OnDebug(DebugLevel.Info, "Closing TLS.");
		ssl.ShutdownAsync().Wait(Timeout > 0 ? Timeout : -1);
	}

	/// <summary>Sends the TLS close alert, then closes the socket under it.</summary>
	public override void Close()
	{
		try
		{
			if (ssl != null && ssl.IsAuthenticated && inner.GetState() == SocketStatus.Connected)
				StopSecure();
		}
		catch (Exception)
		{
			// the peer may be gone already
		}
		finally
		{
			inner.Close();
		}
	}
	public RemoteCertificateValidationCallback ValidateCertificate { get { return Parameters == null ? null : Parameters.ValidateCertificate; } }
	public int Receive(byte[] buffer) { return Receive(buffer, 0, buffer.Length, SocketFlags.None); }

	/// <summary>The stream SslStream reads and writes: the socket under the TLS layer.</summary>
	sealed class SocketStream : Stream
	{
		readonly TlsSocket owner;

		public SocketStream(TlsSocket owner)
		{
			this.owner = owner;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int timeout = owner.Waiting == null ? owner.Timeout : 0;
			if (timeout > 0 && !owner.inner.Poll(timeout * 1000, PollMode.Read))
				throw new IOException("The TLS connection timed out.", new SocketException(10060));
			return owner.inner.Receive(buffer, offset, count, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			owner.inner.SendAll(buffer, offset, count, SocketFlags.None);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
