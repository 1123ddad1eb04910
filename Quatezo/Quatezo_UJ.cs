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
internal class Quatezo_UJ : Quatezo_Y
{
	readonly Quatezo_Y inner;
	SslStream ssl;
	readonly byte[] readBuffer = new byte[32 * 1024];
	int readOffset;
	int readCount;
	bool endOfStream;
	IAsyncResult pendingRead;

	public Quatezo_UJ(Quatezo_Y inner)
	{
		this.inner = inner;
	}

	public event Quatezo_KI Debug;

	/// <summary>Trace level of the Debug event.</summary>
	public Quatezo_JI Quatezo_HYE { get; set; }

	/// <summary>TLS parameters.</summary>
	public Quatezo_SJ Quatezo_IPD { get; set; }

	public Quatezo_SJ Quatezo_WOD { get { return Quatezo_IPD; } set { Quatezo_IPD = value; } }

	/// <summary>Timeout in milliseconds for the handshake and for each read; 0 or less waits without end.</summary>
	public int Quatezo_UOC { get; set; }

	/// <summary>
	/// A waiting client's check, called each second while the handshake waits: it throws the client's own abort or
	/// timeout. A client that sets it keeps its own timeout, in place of the read timeout above.
	/// </summary>
	public Action Waiting { get; set; }

	/// <summary>The socket under the TLS layer.</summary>
	public Quatezo_Y Inner { get { return inner; } }

	public override EndPoint Quatezo_XOC { get { return inner.Quatezo_XOC; } }

	public override EndPoint Quatezo_YOC { get { return inner.Quatezo_YOC; } }

	public override int Quatezo_VOC { get { return readCount > 0 ? readCount : inner.Quatezo_VOC; } }

	public override Quatezo_V Quatezo_GNC() { return inner.Quatezo_GNC(); }

	void OnDebug(Quatezo_JI level, string text)
	{
		Quatezo_KI handler = Debug;
		if (handler != null && Quatezo_HYE >= level)
			handler(this, new Quatezo_FI(text, level, 0));
	}

	/// <summary>Runs the TLS handshake as a client.</summary>
	public void Quatezo_TSE()
	{
		Quatezo_SJ parameters = Quatezo_IPD ?? new Quatezo_SJ();
		string host = parameters.TargetHost;
		if (host == null)
		{
			IPEndPoint remote = inner.Quatezo_YOC as IPEndPoint;
			host = remote == null ? "" : remote.Address.ToString();
		}

		OnDebug(Quatezo_JI.B, "Negotiating TLS with " + host + ".");
		ssl = new SslStream(new SocketStream(this), false, (sender, certificate, chain, errors) => {
			bool accepted = parameters.ValidateCertificate != null
				? parameters.ValidateCertificate(sender, certificate, chain, errors)
				: errors == SslPolicyErrors.None;
			OnDebug(Quatezo_JI.B, string.Format("Server certificate {0}: {1}, {2}.", certificate == null ? "(none)" : certificate.Subject, errors, accepted ? "accepted" : "rejected"));
			return accepted;
		});
		IAsyncResult handshake = ssl.BeginAuthenticateAsClient(host, parameters.ClientCertificates, parameters.Protocols, false, null, null);
		while (Waiting != null && !handshake.AsyncWaitHandle.WaitOne(1000))
			Waiting();
		if (!handshake.AsyncWaitHandle.WaitOne(Quatezo_UOC > 0 ? Quatezo_UOC : -1))
		{
			inner.Quatezo_CMC();
			throw new TimeoutException("The TLS handshake timed out.");
		}
		ssl.EndAuthenticateAsClient(handshake);
		OnDebug(Quatezo_JI.B, string.Format("TLS negotiated: {0}, {1}.", ssl.SslProtocol, ssl.CipherAlgorithm));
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
	public override bool Quatezo_TNC(int microSeconds, Quatezo_W mode)
	{
		if (mode != Quatezo_W.Read)
			return inner.Quatezo_TNC(microSeconds, mode);
		return ReadCompleted(microSeconds);
	}

	public override int Quatezo_OOC(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		if (!ReadCompleted(Quatezo_UOC > 0 ? Quatezo_UOC * 1000 : -1))
			throw new SocketException(10060);
		int n = Math.Min(count, readCount);
		Array.Copy(readBuffer, readOffset, buffer, offset, n);
		readOffset += n;
		readCount -= n;
		return n;
	}

	public override int Quatezo_JOC(byte[] buffer, int offset, int count, SocketFlags flags)
	{
		ssl.Write(buffer, offset, count);
		return count;
	}

	public override void Quatezo_FOC(SocketShutdown how)
	{
		inner.Quatezo_FOC(how);
	}

	/// <summary>Sends the TLS close alert and leaves the socket under it open, for the plain protocol to go on.</summary>
	public void StopSecure()
	{
		OnDebug(Quatezo_JI.B, "Closing TLS.");
		ssl.ShutdownAsync().Wait(Quatezo_UOC > 0 ? Quatezo_UOC : -1);
	}

	/// <summary>Sends the TLS close alert, then closes the socket under it.</summary>
	public override void Quatezo_CMC()
	{
		try
		{
			if (ssl != null && ssl.IsAuthenticated && inner.Quatezo_GNC() == Quatezo_V.B)
				StopSecure();
		}
		catch (Exception)
		{
			// the peer may be gone already
		}
		finally
		{
			inner.Quatezo_CMC();
		}
	}

	// The names the FTP control and data connections use.
	public Quatezo_SJ SecureProtocol { get { return Quatezo_IPD; } set { Quatezo_IPD = value; } }
	public Quatezo_SJ SecureSocketStreamParameters { get { return Quatezo_IPD; } set { Quatezo_IPD = value; } }
	public Quatezo_JI SecureDebugFlags { get { return Quatezo_HYE; } set { Quatezo_HYE = value; } }
	public Quatezo_JI LogLevel { get { return Quatezo_HYE; } set { Quatezo_HYE = value; } }
	public int ReceiveTimeout { get { return Quatezo_UOC; } set { Quatezo_UOC = value; } }
	public int Timeout { get { return Quatezo_UOC; } set { Quatezo_UOC = value; } }
	public RemoteCertificateValidationCallback ValidateCertificate { get { return Quatezo_IPD == null ? null : Quatezo_IPD.ValidateCertificate; } }
	public void StartSecure() { Quatezo_TSE(); }
	public void BeginSecure() { Quatezo_TSE(); }
	public void Send(byte[] buffer) { Quatezo_XNC(buffer); }
	public int Receive(byte[] buffer) { return Quatezo_OOC(buffer, 0, buffer.Length, SocketFlags.None); }

	/// <summary>The stream SslStream reads and writes: the socket under the TLS layer.</summary>
	sealed class SocketStream : Stream
	{
		readonly Quatezo_UJ owner;

		public SocketStream(Quatezo_UJ owner)
		{
			this.owner = owner;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int timeout = owner.Waiting == null ? owner.Quatezo_UOC : 0;
			if (timeout > 0 && !owner.inner.Quatezo_TNC(timeout * 1000, Quatezo_W.Read))
				throw new IOException("The TLS connection timed out.", new SocketException(10060));
			return owner.inner.Quatezo_OOC(buffer, offset, count, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			owner.inner.Quatezo_XNC(buffer, offset, count, SocketFlags.None);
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
