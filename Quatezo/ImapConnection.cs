/*
 * Wraps the IMAP client's TCP connection, opened through a proxy socket factory, and can later
 * layer TLS and deflate compression on it. Every send, receive and poll picks the TLS socket once
 * one exists and the plain socket otherwise. Incoming bytes go through ReceiveCore, which waits in
 * one-second polls while calling the client's CheckAbort, inflates data when compression is on,
 * and throws an ImapException when the peer sends nothing more. ReadLine keeps the bytes it reads
 * past a line ending in a shared buffer, and Read hands those out first, so line reads and raw
 * byte reads can be mixed on one stream. Write compresses with a sync flush when enabled and
 * SendCore loops until every byte is accepted.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Quatezo.Net;
using Quatezo.Net.Mail;

class ImapConnection
{
    #region Private fields

    /// <summary>
    /// Starting size of the line buffer; it also sizes the compressed receive buffer (49152 bytes)
    /// and the compressor output buffer (4096 bytes) in EnableCompression.
    /// </summary>
    private const int BufferSize = 32768;
    /// <summary>
    /// Set by Close so a second call returns at once.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// The plain connected socket, assigned only after the connect succeeds; a TLS socket, when
    /// present, wraps it.
    /// </summary>
    private BaseSocket _socket;
    /// <summary>
    /// Bytes received but not yet consumed; only the first _bufferedCount entries are valid, and
    /// ReadLine doubles the array when a line does not fit.
    /// </summary>
    private byte[] _buffer = new byte[BufferSize];
    /// <summary>
    /// Captured right after EndConnect and served from here, not read from the socket each time.
    /// </summary>
    private EndPoint _remoteEndPoint;

    /// <summary>
    /// Remembered with the handler so UpgradeToSecure can apply the same debug setup to a TLS
    /// socket created later.
    /// </summary>
    private DebugLevel _debugLevel = DebugLevel.Verbose;
    private SocketDebugEventHandler _debugHandler;

    /// <summary>
    /// Count of valid bytes at the start of _buffer; ReadLine and Read shift leftover bytes to the
    /// front so the data always starts at index zero.
    /// </summary>
    private int _bufferedCount;

    /// <summary>
    /// Owner that supplies tracing, the timeout, the text encoding and CheckAbort, which every wait
    /// loop here calls.
    /// </summary>
    private ImapClient _client;
    /// <summary>
    /// Null until UpgradeToSecure succeeds; once set, Poll, ReceiveCore, SendCore and Close all use
    /// it instead of _socket.
    /// </summary>
    private TlsSocket _secureSocket;
    /// <summary>
    /// The exact delegate instance subscribed to the TLS socket's Debug event, or null when none is
    /// subscribed, kept so the same instance can be removed later.
    /// </summary>
    private SocketDebugEventHandler _secureDebugHandler;
    /// <summary>
    /// Compressor and decompressor stay null until EnableCompression; ReceiveCore sets the
    /// decompressor back to null when it reports a state other than needing input or having output.
    /// </summary>
    private DeflateCompressor _compressor;
    private DeflateDecompressor _decompressor;
    private byte[] _compressedBuffer;
    private byte[] _compressOutputBuffer;
    #endregion

    #region Internal properties

    public BaseSocket Socket
    {
        get { return _socket; }
    }

    public EndPoint LocalEndPoint
    {
        // Read from the plain socket, even after a TLS upgrade.
        get { return _socket.LocalEndPoint; }
    }

    public EndPoint RemoteEndPoint
    {
        get { return _remoteEndPoint; }
    }

    public TlsSocket SecureSocket
    {
        get { return _secureSocket; }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Creates a client socket from the proxy factory, starts an asynchronous connect and waits for
    /// it while honouring CheckAbort. The fields are filled only after EndConnect succeeds.
    /// </summary>
    public ImapConnection(ImapClient client, IProxySocketFactory proxy, string host, int port)
    {
        // A null factory falls back to a default WebProxyEx.
        if (proxy == null)
        {
            proxy = new Quatezo.Net.WebProxyEx();
        }

        _client = client;
        BaseSocket connection = proxy.CreateClientSocket();

        // No callback is given; completion is noticed by WaitForCompletion polling IsCompleted.
        var result = connection.BeginConnect(host, port, null, null);

        try
        {
            // Busy-waits on the async connect so CheckAbort keeps running; on failure the socket
            // is closed before rethrowing.
            WaitForCompletion(result);
            connection.EndConnect(result);
            _remoteEndPoint = connection.RemoteEndPoint;
            _socket = connection;
        }
        catch
        {
            // Closing before the bare rethrow releases the socket and keeps the original exception
            // and stack trace.
            connection.Close();
            throw;
        }

        _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection succeeded.");
    }
    #endregion

    #region Internal methods

    /// <summary>
    /// Closes the TLS socket when one exists, otherwise the plain socket; after the first call,
    /// later calls do nothing.
    /// </summary>
    public void Close()
    {
        if (_disposed)
        {
            return;
        }

        if (_secureSocket != null)
        {
            _secureSocket.Close();

            _disposed = true;
            GC.SuppressFinalize(this);
        }
        else
        {
            _socket.Close();

            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Always stores the level and handler, even without a TLS socket, so a later UpgradeToSecure
    /// can attach them; only a live TLS socket gets its subscription and log level changed here.
    /// </summary>
    public void SetDebug(DebugLevel level, SocketDebugEventHandler handler)
    {
        _debugHandler = handler;
        _debugLevel = level;

        if (_secureSocket == null)
        {
            return;
        }

        // The handler subscribes at most once; a null handler unsubscribes and sets level
        // None.
        if (_secureDebugHandler == null)
        {
            // Nothing is subscribed and nothing is asked for, so there is nothing to change.
            if (handler == null)
            {
                return;
            }

            // The delegate is stored before subscribing so that the later unsubscribe removes the
            // same instance.
            _secureDebugHandler = OnSecureSocketDebug;
            _secureSocket.LogLevel = level;
            _secureSocket.Debug += _secureDebugHandler;
        }
        else
        {
            if (handler != null)
            {
                // Already subscribed: only the log level is updated and no second subscription is
                // added.
                _secureSocket.LogLevel = level;
            }
            else
            {
                _secureSocket.LogLevel = DebugLevel.None;
                _secureSocket.Debug -= _secureDebugHandler;
                _secureDebugHandler = null;
            }
        }
    }

    /// <summary>
    /// Forwards TLS socket debug events to the stored handler, passing the IMAP client as sender
    /// instead of the TLS socket.
    /// </summary>
    private void OnSecureSocketDebug(object sender, SocketDebugEventArgs e)
    {
        // Copying the field to a local means the handler checked for null is the one invoked, even
        // if SetDebug changes the field in between.
        SocketDebugEventHandler debugEvent = _debugHandler;

        if (debugEvent == null)
        {
            return;
        }

        debugEvent(_client, e);
    }

    /// <summary>
    /// Wraps the existing plain socket in a TlsSocket and runs the handshake with the given
    /// parameters, the client's timeout and CheckAbort as the waiting callback.
    /// </summary>
    public void UpgradeToSecure(TlsParameters parameters)
    {
        _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Upgrading connection to TLS/SSL.");

        _secureSocket = new TlsSocket(_socket);
        // Must come after the TLS socket is assigned: with _secureSocket still null, SetDebug
        // would only store the values and attach nothing.
        SetDebug(_debugLevel, _debugHandler);
        _secureSocket.Parameters = parameters;
        _secureSocket.Timeout = _client.Timeout;
        _secureSocket.Waiting = _client.CheckAbort;

        try
        {
            _secureSocket.StartSecure();
        }
        catch
        {
            // Clearing the field after a failed handshake makes every send, receive and poll
            // select the plain socket again.
            _secureSocket.Close();
            _secureSocket = null;
            throw;
        }

        _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection upgraded to TLS/SSL.");
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Sleeps 1 ms between checks of IsCompleted; an exception thrown by CheckAbort ends the wait
    /// and reaches the caller, which in the constructor closes the socket.
    /// </summary>
    private void WaitForCompletion(IAsyncResult asyncResult)
    {
        while (!asyncResult.IsCompleted)
        {
            _client.CheckAbort();

            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Waits up to the given microseconds for readable data on the socket now in use; 1000000 is
    /// one second.
    /// </summary>
    internal bool Poll(int microSeconds)
    {
        BaseSocket connection = _socket;

        if (_secureSocket != null)
        {
            connection = _secureSocket;
        }

        return connection.Poll(microSeconds, PollMode.Read);
    }
    #endregion

    /// <summary>
    /// Returns the next CRLF-terminated line without its CRLF, decoded with the client's encoding;
    /// bytesReceived counts only the network bytes read during this call and stays 0 when the line
    /// was already buffered.
    /// </summary>
    public string ReadLine(out int bytesReceived)
    {
        bytesReceived = 0;
        // Checks already buffered data first, so a line left over from an earlier read needs no
        // network call.
        var index = FindLineEnd(_buffer, 0, _bufferedCount);

        while (index < 0)
        {
            // Receives into the free tail of the buffer; ReceiveCore throws rather than return 0,
            // so each pass adds data.
            var length = ReceiveCore(_buffer, _bufferedCount, _buffer.Length - _bufferedCount);
            _bufferedCount += length;
            bytesReceived = bytesReceived + length;

            index = FindLineEnd(_buffer, 0, _bufferedCount);

            if (index >= 0)
            {
                break;
            }

            // A full buffer with no CRLF is doubled, e.g. 32768 to 65536 bytes, with its contents
            // copied over; it never shrinks afterwards.
            if (_bufferedCount >= _buffer.Length)
            {
                // Buffer too small.
                var newBuffer = new byte[_buffer.Length * 2];
                _buffer.CopyTo(newBuffer, 0);
                _buffer = newBuffer;
            }
        }

        // FindLineEnd returns the index after the LF, so subtracting 2 drops CR and LF: for "A1
        // OK\r\nB" the index is 7 and the text is "A1 OK".
        var Result = _client.Encoding.GetString(_buffer, 0, index - 2);
        _bufferedCount -= index;
        // Moves the unread tail (the "B" in that example, leaving a count of 1) to the front for
        // the next ReadLine or Read.
        Array.Copy(_buffer, index, _buffer, 0, _bufferedCount);

        return Result;
    }

    /// <summary>
    /// Serves bytes left in the line buffer first and goes to the network only when it is empty, so
    /// it may return fewer than count bytes. With 10 bytes buffered and count 4, it returns 4 and
    /// moves the other 6 to the front.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count)
    {
        int bytesReceived = Math.Min(count, _bufferedCount);

        if (bytesReceived > 0)
        {
            Array.Copy(_buffer, 0, buffer, offset, bytesReceived);
            _bufferedCount -= bytesReceived;
            Array.Copy(_buffer, bytesReceived, _buffer, 0, _bufferedCount);
            return bytesReceived;
        }

        return ReceiveCore(buffer, offset, count);
    }

    /// <summary>
    /// From now on Write deflates outgoing data and ReceiveCore inflates incoming data. The receive
    /// buffer is 49152 bytes and the output chunk buffer 4096.
    /// </summary>
    public void EnableCompression()
    {
        _compressor = new DeflateCompressor();
        _decompressor = new DeflateDecompressor();

        _compressedBuffer = new byte[BufferSize + BufferSize / 2];
        _compressOutputBuffer = new byte[BufferSize / 8];
    }

    /// <summary>
    /// Returns a positive number of bytes placed at buffer[offset], or throws an ImapException with
    /// ConnectionClosed status when the source yields nothing.
    /// </summary>
    private int ReceiveCore(byte[] buffer, int offset, int count)
    {
        int receivedBytes;

        while (true)
        {
            #region Ensure there is data to read

            // Wait until data is available unless decompressed data is already pending.
            if (_decompressor == null || _decompressor.State != CompressorState.OutputReady)
            {
                while (true)
                {
                    // One-second polls keep looping, and CheckAbort runs between them while no
                    // data arrives.
                    bool dataAvailable = Poll(1000000);

                    if (dataAvailable)
                    {
                        break;
                    }
                    _client.CheckAbort();
                }
            }
            #endregion

            #region Read IMAP response or decompress message body

            // Without compression, one receive goes straight into the caller's buffer and is
            // traced only when it returned data.
            if (_decompressor == null)
            {
                if (_secureSocket != null)
                {
                    receivedBytes = _secureSocket.Receive(buffer, offset, count, SocketFlags.None);
                }
                else
                {
                    receivedBytes = _socket.Receive(buffer, offset, count, SocketFlags.None);
                }

                if (receivedBytes > 0)
                {
                    _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Received data: ", buffer, offset, receivedBytes);
                }
                break;
            }

            // Reads compressed chunks and feeds them until the decompressor has output, changes
            // state, or the socket returns 0; CheckAbort runs between chunks.
            if (_decompressor.State == CompressorState.NeedsInput)
            {
                while (true)
                {
                    if (_secureSocket != null)
                    {
                        receivedBytes = _secureSocket.Receive(_compressedBuffer, 0, _compressedBuffer.Length, SocketFlags.None);
                    }
                    else
                    {
                        receivedBytes = _socket.Receive(_compressedBuffer, 0, _compressedBuffer.Length, SocketFlags.None);
                    }

                    if (receivedBytes == 0)
                    {
                        break;
                    }

                    _decompressor.Feed(_compressedBuffer, 0, receivedBytes, FlushMode.None);

                    if (_decompressor.State != CompressorState.NeedsInput)
                    {
                        break;
                    }

                    _client.CheckAbort();
                }
            }

            // OutputReady drains inflated bytes to the caller; NeedsInput here means the socket
            // ended, so 0 is reported as a closed connection; any other state finishes and drops
            // the decompressor.
            switch (_decompressor.State)
            {
                case CompressorState.OutputReady:
                    receivedBytes = _decompressor.Drain(buffer, offset, count);
                    break;
                case CompressorState.NeedsInput:
                    receivedBytes = 0;
                    break;
                default:
                    _decompressor.Finish();
                    _decompressor = null;
                    // Restarts the loop with no decompressor, so reading carries on without
                    // decompression.
                    continue;
            }
            #endregion

            break;
        }

        if (receivedBytes == 0)
        {
            _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Connection closed.");
            throw new ImapException(ImapStrings.ConnectionClosed, MailClientExceptionStatus.ConnectionClosed);
        }

        return receivedBytes;
    }

    /// <summary>
    /// Sends the bytes unchanged unless compression is enabled.
    /// </summary>
    public void Write(byte[] buffer, int offset, int count)
    {
        if (_compressor == null)
        {
            SendCore(buffer, offset, count);
            return;
        }

        // A sync flush makes all of this call's data available as output now, so a command is not
        // held inside the compressor.
        _compressor.Feed(buffer, offset, count, FlushMode.Sync);

        // Drains in chunks of up to 4096 bytes; 10000 compressed bytes would go out as 4096, 4096
        // and 1808.
        while (_compressor.State == CompressorState.OutputReady)
        {
            int length = _compressor.Drain(_compressOutputBuffer, 0, _compressOutputBuffer.Length);
            SendCore(_compressOutputBuffer, 0, length);
        }
    }

    /// <summary>
    /// A socket send may accept fewer bytes than offered, so the loop moves offset forward and
    /// retries until count reaches zero; a count of 0 sends nothing.
    /// </summary>
    private void SendCore(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int sentBytes;

            if (_secureSocket != null)
            {
                sentBytes = _secureSocket.Send(buffer, offset, count, SocketFlags.None);
            }
            else
            {
                sentBytes = _socket.Send(buffer, offset, count, SocketFlags.None);
            }

            _client.Trace(TraceEventType.Verbose, MailTraceCategory.Info, "Sent data: ", buffer, offset, sentBytes);

            offset += sentBytes;
            count -= sentBytes;
        }
    }

    /// <summary>
    /// Returns the index just after the LF of the first CR LF pair in the range, or -1. Starting at
    /// offset + 1 keeps i - 1 inside the range, and a lone CR or LF does not match. For "OK\r\n" it
    /// returns 4.
    /// </summary>
    private static int FindLineEnd(byte[] buffer, int offset, int count)
    {
        int end = offset + count;

        for (int i = offset + 1; i < end; ++i)
        {
            if (buffer[i] == '\n' && buffer[i - 1] == '\r')
            {
                return i + 1;
            }
        }

        return -1;
    }
}
