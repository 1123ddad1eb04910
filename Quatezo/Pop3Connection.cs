using System;
using System.Net.Sockets;
using System.Security.Authentication;
using Quatezo.Net;
using Quatezo.Net.Mail;

#region Class Pop3Connection

/// <summary>
/// Secure Sockets Layer or Transport Layer Security client and connection functionality.
/// </summary>
internal class Pop3Connection
{
    /// <summary>
    /// Count of unconsumed bytes at the start of inputBuffer. The line reader leaves them there,
    /// and the next line or data read uses them before it receives anything new.
    /// </summary>
    int bufferedCount;

    /// <summary>
    /// A single response line, CRLF included, must fit in these 4 KiB, or the line reader throws
    /// "response is too long".
    /// </summary>
    readonly byte[] inputBuffer = new byte[BufferSize];

    private bool closed;

    const int BufferSize = 4 * 1024;
    readonly BaseSocket socket;
    readonly System.Net.EndPoint remoteEndPoint;

    /// <summary>
    /// Gets the underlying socket.
    /// </summary>
    public BaseSocket Socket
    {
        get { return socket; }
    }

    /// <summary>
    /// Gets the local endpoint to which the client is bound.
    /// </summary>
    public System.Net.EndPoint LocalEndPoint
    {
        get { return socket.LocalEndPoint; }
    }

    /// <summary>
    /// Gets the remote endpoint of the server.
    /// </summary>
    public System.Net.EndPoint RemoteEndPoint
    {
        get { return remoteEndPoint; }
    }

    /// <summary>
    /// Gets the TLS socket.
    /// </summary>
    public TlsSocket SecureSocket
    {
        get { return tlsSocket; }
    }

    readonly Quatezo.Net.Mail.Pop3Client client;

    DebugLevel traceLevel = DebugLevel.Verbose;
    TlsSocket tlsSocket;
    SocketDebugEventHandler debugCallback;
    SocketDebugEventHandler tlsDebugHandler;

    public Pop3Connection(Quatezo.Net.Mail.Pop3Client pop3Client, IProxySocketFactory proxy, string host, int port)
    {
        client = pop3Client;

        // A null proxy means a default WebProxyEx, which still supplies the socket.
        if (proxy == null)
            proxy = new Quatezo.Net.WebProxyEx();

        BaseSocket connectingSocket = proxy.CreateClientSocket();
        System.IAsyncResult asyncResult = connectingSocket.BeginConnect(host, port, null, null);
        try {
            // The connect is started asynchronously and waited on here, so CheckAbort runs about
            // every millisecond while it is pending.
            WaitForCompletion(asyncResult);
            connectingSocket.EndConnect(asyncResult);
            remoteEndPoint = connectingSocket.RemoteEndPoint;
            // The field is assigned only after the connect has finished. On failure the half-open
            // socket is closed and the original exception is rethrown.
            socket = connectingSocket;
        }
        catch {
            connectingSocket.Close();
            throw;
        }

        client.Trace(System.Diagnostics.TraceEventType.Verbose, MailTraceCategory.Info, "Connection succeeded.");
    }

    public void Close()
    {
        // The closed flag lets repeated calls return at once, so the transport is closed only
        // once.
        if (closed)
            return;

        // When TLS is active only the TLS layer is closed. The raw socket is closed directly only
        // if no upgrade happened.
        if (tlsSocket != null) {
            // Close TLS/SSL layer.
            tlsSocket.Close();
            closed = true;
            GC.SuppressFinalize(this);
        }
        else {
            // Close raw socket.
            socket.Close();
            closed = true;
            GC.SuppressFinalize(this);
        }
    }

    public void SetDebug(DebugLevel level, SocketDebugEventHandler callback)
    {
        // The callback and level are stored even before the TLS upgrade, because UpgradeToSecure calls
        // this method again to apply them to the new TLS socket.
        debugCallback = callback;       // Set log callback.
        traceLevel = level;  // Set protocol trace detail level.

        if (tlsSocket == null)
            return;

        // The handler is subscribed at most once. A non-null callback afterwards only changes the
        // level, and a null callback unsubscribes it and turns TLS tracing off.
        if (tlsDebugHandler == null) {
            if (callback == null)
                return;

            tlsDebugHandler = OnTlsDebug;

            // Set internal TLS callback for local tracing.
            tlsSocket.LogLevel = level;
            tlsSocket.Debug += tlsDebugHandler;
        }
        else {
            if (callback != null) {
                tlsSocket.LogLevel = level; // Set trace detail level.
                return;
            }

            tlsSocket.Debug -= tlsDebugHandler;
            tlsDebugHandler =  null;
            tlsSocket.LogLevel = DebugLevel.None;     // Disable local tracing.
        }
    }

    void OnTlsDebug(object sender, SocketDebugEventArgs e)
    {
        // The callback is read into a local so that clearing it at the same moment cannot cause a
        // null call.
        var debug = debugCallback;
        if (debug == null) {
            return;
        }
        
        debug(this.client, e);
    }

    public void UpgradeToSecure(TlsParameters clientCertificate)
    {
        client.Trace(System.Diagnostics.TraceEventType.Verbose, MailTraceCategory.Info, "Upgrading connection to TLS/SSL.");
        
        // The TLS layer wraps the socket that is already connected. From here on Poll, Receive and
        // Send use tlsSocket instead of the raw socket.
        tlsSocket = new TlsSocket(socket);
        SetDebug(traceLevel, debugCallback); // Apply trace details.

        // Configure client certificate.
        tlsSocket.Parameters = clientCertificate;
        
        // Propagate timeout.
        tlsSocket.Timeout = client.Timeout;
        tlsSocket.Waiting = client.CheckAbort;

        try {
            tlsSocket.StartSecure();
        }
        catch {
            tlsSocket.Close();
            // After a failed handshake tlsSocket is reset to null, so the object reports no TLS
            // layer.
            tlsSocket = null;
            throw;
        }

        client.Trace(System.Diagnostics.TraceEventType.Verbose, MailTraceCategory.Info, "Connection upgraded to TLS/SSL.");
    }

    void WaitForCompletion(System.IAsyncResult asyncResult)
    {
        while (!asyncResult.IsCompleted) {
            client.CheckAbort();
            System.Threading.Thread.Sleep(1);
        }
    }

    bool Poll(int microSeconds)
    {
        BaseSocket target = socket;
        
        if (tlsSocket != null)
            target = tlsSocket;

        // The readability check goes to whichever layer currently carries the traffic.
        return target.Poll(microSeconds, PollMode.Read);
    }

    /// <summary>
    /// Reads data from the underlying transport layer.
    /// </summary>
    /// <returns>Number of bytes received.</returns>
    public int ReadData(DotUnstuffingStream output, bool allowTrailingData)
    {
        // Take over unconsumed head of input buffer.
        int count;
        // Bytes left over from an earlier line read are passed on first, and no new receive
        // happens in that call.
        if (bufferedCount > 0) {
            count = bufferedCount;
            bufferedCount = 0;
        }
        else {
            count = Receive(inputBuffer, 0, inputBuffer.Length);
        }

        long streamBytesWritten = output.BytesWritten;
        output.Write(inputBuffer, 0, count);
        // The returned count is the number of bytes the output accepted, measured by the change in
        // BytesWritten, not the number of bytes written to it.
        count = (int)(output.BytesWritten - streamBytesWritten);

        if (output.TerminatorFound) {
            // The argument is in microseconds: 10 * 1000 is a 10 ms check for data arriving after
            // the end of data.
            bool dataAvailable = Poll(10 * 1000);
            if (dataAvailable) {
                // Check for connection closure.
                if ((tlsSocket != null ? tlsSocket.Available : socket.Available) == 0) {
                    client.Trace(System.Diagnostics.TraceEventType.Verbose, MailTraceCategory.Info, "Connection closed.");
                    throw new Quatezo.Net.Mail.Pop3Exception("The server has closed the connection.",
                        MailClientExceptionStatus.ConnectionClosed);
                }

                if (!allowTrailingData) {
                    throw new Quatezo.Net.Mail.Pop3Exception("Unexpected data following end of data.",
                        MailClientExceptionStatus.InvalidResponse);
                }

                output.ResetTerminator();
            }
        }
        else {
            if (allowTrailingData) {
                bool moreData = Poll(10 * 1000);
                if (output.DataAfterTerminator && !moreData) {
                    output.ResetTerminator();
                }
            }
        }

        return count;
    }

    public string ReadLine(out int bytesRead)
    {
        string response;
        // bytesRead counts only bytes received in this call. Bytes already in the buffer are not
        // counted.
        bytesRead = 0;

        // Data left inside the input buffer?
        int lineLength = FindLineEnd(inputBuffer, 0, bufferedCount);
        // The loop receives into the free tail of the buffer until a CRLF appears. A full
        // 4096-byte buffer with no CRLF is rejected.
        while (lineLength < 0) {
            int received = Receive(inputBuffer, bufferedCount, inputBuffer.Length - bufferedCount);
            bufferedCount += received;
            bytesRead += received;

            lineLength = FindLineEnd(inputBuffer, 0, bufferedCount);
            if (lineLength < 0) {
                if (bufferedCount >= inputBuffer.Length) {
                    throw new Quatezo.Net.Mail.Pop3Exception("POP3 response is too long.", MailClientExceptionStatus.InvalidResponse);
                }

                continue;
            }

            break;
        }

        // lineLength includes the CRLF, so 2 bytes are cut off. Example: a buffer holding
        // "+OK\r\nXY" gives lineLength 5 and the text "+OK". The 2 bytes "XY" then move to index 0
        // and bufferedCount becomes 2.
        response = client.Encoding.GetString(inputBuffer, 0, lineLength - 2);
        bufferedCount -= lineLength;
        System.Array.Copy(inputBuffer, lineLength, inputBuffer, 0, bufferedCount);
        
        return response;
    }

    int Receive(byte[] buffer, int offset, int count)
    {
        while (true) {
            if (client.IsAborted) {
                client.CheckAbort();
            }

            // Each wait lasts at most 1 s (1,000,000 µs), and CheckAbort runs between waits, so a
            // silent server does not block without end.
            bool readable = Poll(1 * 1000 * 1000);
            if (readable)
                break;

            client.CheckAbort();
        }

        int received;
        if (tlsSocket != null)
            received = tlsSocket.Receive(buffer, offset, count, 
                System.Net.Sockets.SocketFlags.None);
        else
            received = socket.Receive(buffer, offset, count, 
                System.Net.Sockets.SocketFlags.None);

        // A zero-byte receive after the socket was reported readable means the peer closed the
        // connection.
        if (received == 0) {
            client.Trace(System.Diagnostics.TraceEventType.Verbose, MailTraceCategory.Info, "Connection closed.");
            throw new Quatezo.Net.Mail.Pop3Exception("The server has closed the connection.",
                MailClientExceptionStatus.ConnectionClosed);
        }

        client.Trace(System.Diagnostics.TraceEventType.Transfer, MailTraceCategory.Info, "Received data: ", buffer, offset,
            received);

        return received;
    }
    /// <summary>
    /// Writes data to the underlying transport layer.
    /// </summary>
    public void Send(byte[] data)
    {
        int offset = 0, remaining = data.Length;
        // The send may take only part of the data, so the loop continues from the new offset until
        // every byte is sent. Empty data sends nothing.
        while (remaining > 0) {
            int sent;
            if (tlsSocket != null) {
                sent = tlsSocket.Send(data, offset, remaining,
                    System.Net.Sockets.SocketFlags.None);
            }
            else {
                sent = socket.Send(data, offset, remaining,
                    System.Net.Sockets.SocketFlags.None);
            }

            client.Trace(System.Diagnostics.TraceEventType.Transfer, MailTraceCategory.Info, "Sent data: ", data, offset,
                sent);

            offset += sent;
            remaining -= sent;
        }
    }

    static int FindLineEnd(byte[] buffer, int offset, int count)
    {
        int end = offset + count;
        // The search starts at offset + 1 so that buffer[i - 1] is always valid. It returns the
        // index just after the LF, or -1 if there is no CRLF. A count of 0 or 1 always gives -1.
        for (int i = offset + 1; i < end; i++) {
            if (buffer[i] == '\n' && buffer[i - 1] == '\r') {
                return i + 1;
            }
        }
        return -1;
    }
}
#endregion
