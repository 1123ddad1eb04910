/*
 * Writes a file's bytes to an FTP data connection, either straight through or, in block mode, cut
 * into records with a 3-byte header. It polls the control connection about every 5 seconds, since
 * a reply there means the server ended the upload early. Write frames data and hands it to
 * SendData, which counts the bytes and handles a connection reset or abort. Close then either
 * sends the block-mode EOF record or shuts down and closes the socket, and reports the final file
 * offset through FinishTransfer. SecureDataConnection adds steps for particular server types when
 * the state passed in is Aborted.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using Quatezo.IO;
using Quatezo.Net;
using System.Net.Security;

class FtpUploadStream : FtpStreamBase
{
    /// <summary>
    /// Taken from SecureDataConnection's delay argument; when set, Close waits 500 ms before
    /// shutting down a plain data socket.
    /// </summary>
    bool delayClose;
    /// <summary>
    /// Makes Close a no-op after the first call; SendData also sets it when the connection drops,
    /// so a later Close does nothing.
    /// </summary>
    bool closed;
    int lastResponseCheck;

    public FtpUploadStream(Quatezo.Net.Ftp ftp, FtpStreamBase parent, string filePath, long position, long length, string command)
        : base(ftp, parent, filePath, position, length, command) {
    }

    public override bool CanWrite {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Runs the base setup first; only when the state is Aborted does it record the delay flag and
    /// apply a server-specific step: one server type gets a zero-length send on the secure socket,
    /// another a 500 ms pause.
    /// </summary>
    public override void SecureDataConnection(TlsParameters source, RemoteCertificateValidationCallback message, TransferState state, bool delay) {

        base.SecureDataConnection(source, message, state, delay);

        if (state == TransferState.Aborted) {
            
            delayClose = delay;

            switch (m_control.ServerType) {
                case FtpServerType.GlobalScape:
                    m_secureSocket.SendAll(new byte[0]);
                    break;

                case FtpServerType.Nofeel:
                    System.Threading.Thread.Sleep(500);
                    break;
            }
        }
    }

    /// <summary>
    /// Sends on the secure socket when one exists, otherwise on the plain socket, then adds count
    /// to m_transferred and refreshes the control object's activity time. In block mode count
    /// includes the 3 header bytes, so a 10-byte block adds 13.
    /// </summary>
    void SendData(byte[] buffer, int offset, int count) {

        if (m_socket == null)
            throw new ObjectDisposedException("FtpStream");

        try {

            if (m_secureSocket != null) {
                
                m_secureSocket.SendAll(buffer, offset, count, SocketFlags.None);

                // A 1-microsecond read poll on the underlying socket, together with bytes waiting
                // on the secure socket, means the server sent data on a connection meant only for
                // upload, and this is treated as an error.
                if (m_socket.Poll(1, PollMode.Read) && m_secureSocket.Available > 0)
                    throw new FtpException("Incoming data detected during upload.", FtpExceptionStatus.SocketError);
            }
            else
                m_socket.SendAll(buffer, offset, count, SocketFlags.None);

            m_transferred += count;
            m_control.UpdateLastActivity();

        } catch (SocketException ex) {
            
            // 10054 and 10053 are the Winsock codes for a connection reset or aborted by the peer.
            // The transfer is finished with the offset reached so far and the exception is
            // swallowed, so a later SendData call throws ObjectDisposedException because m_socket
            // is null.
            if (ex.ErrorCode == 10054 || ex.ErrorCode == 10053) {
                
                m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Data connection closed: {0}", ex);

                m_socket.Close();
                m_socket = null;
                
                closed = true;
                m_control.FinishTransfer(this, m_clonedResponse, m_ftpPath, m_transferred + m_position, m_remoteFile, true, false);
            }
            else {
                
                // Other socket errors close and clear the plain socket before rethrowing;
                // non-socket exceptions, such as the incoming-data check, pass through and leave
                // the socket open.
                m_socket.Close();
                m_socket = null;
                
                throw;
            }
        }
    }

    /// <summary>
    /// Polls only when more than 5000 ms have passed since the last poll or the tick counter went
    /// backwards. During an upload any reply at all means the server stopped the transfer, so the
    /// stream is force-closed and an exception thrown: a premature-success message for group 2,
    /// otherwise one built from the reply.
    /// </summary>
    void CheckServerResponse() {

        int now = Environment.TickCount;
        int elapsed = now - lastResponseCheck;

        if (elapsed < 0 || elapsed > 5000) {
            
            lastResponseCheck = now;

            FtpResponse response = m_control.PollResponse(true);

            if (response != null) {
                
                ForceClose(ForceCloseReason.WriteModePrematureReply);

                if (response.Group == 2)
                    throw new FtpException(FtpMessages.PrematureSuccessResponse, FtpExceptionStatus.OperationFailed);
                
                throw new FtpException(response);
            }
        }
    }

    public override void Write(byte[] buffer, int offset, int count) {

        if (buffer == null)
            throw new ArgumentNullException("buffer");
        
        if (offset < 0)
            throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");

        if (count < 0)
            throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");

        if (buffer.Length - offset < count)
            throw new ArgumentException(FtpMessages.InvalidOffset, "offset");
        
        try {

            // Block mode frames each chunk with a 3-byte header. m_buffer must hold BufferSize
            // + 3 bytes.
            if (m_transferMode == FtpTransferMode.Block) {
                
                while (count > 0) {

                    // Each block carries at most BufferSize bytes, with its length in a 16-bit
                    // field, so a BufferSize above 65535 would not fit the header. Example: 1000
                    // bytes give header 0, 3, 232, since 3 * 256 + 232 = 1000.
                    int blockSize = Math.Min(count, BufferSize);

                    m_buffer[0] = 0;                     // descriptor code
                    m_buffer[1] = (byte)(blockSize >> 8 & 255);    // byte count high
                    m_buffer[2] = (byte)(blockSize & 255);      // byte count low

                    Array.Copy(buffer, offset, m_buffer, 3, blockSize);

                    SendData(m_buffer, 0, blockSize + 3);
                    m_control.ReportDebugInformation(TraceEventType.Transfer, FtpTraceType.Info, "Sent {0} bytes of data.", blockSize + 3);

                    count -= blockSize;
                    offset += blockSize;

                    // Checking after each block lets a server reply stop a long write between
                    // blocks; the poll itself is throttled to about every 5 seconds.
                    CheckServerResponse();
                }
            }
            else {
                
                // In stream mode the whole buffer goes out in one SendData call, even when count
                // is zero.
                SendData(buffer, offset, count);
                m_control.ReportDebugInformation(TraceEventType.Transfer, FtpTraceType.Info, "Sent {0} bytes of data.", count);

                CheckServerResponse();
            }

        } catch (Exception ex) {

            m_control.ReportDebugInformation(TraceEventType.Error, FtpTraceType.Info, "Error while writing data: {0}", ex);
            throw;
        }
    }

    public override void Close() {

        if (closed)
            return;

        m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Closing uploading data connection.");
        
        try {

            try {

                if (m_transferMode == FtpTransferMode.Block) {

                    // Ends block mode with an EOF record: descriptor 64 and a zero byte count. The
                    // return below is inside the try whose finally still runs, so FinishTransfer
                    // is called while the data socket stays open.
                    m_buffer[0] = 64;
                    m_buffer[1] = 0;
                    m_buffer[2] = 0;

                    SendData(m_buffer, 0, 3);

                    m_lastOpenTick = Environment.TickCount;
                    closed = true;
                    return;
                }

                try {

                    if (m_secureSocket == null) {

                        if (m_secureSocket != null && m_control.ServerType == FtpServerType.GlobalScape)
                            m_secureSocket.SendAll(new byte[0]);

                        if (delayClose)
                            Thread.Sleep(500);
                    }

                    // Shutting down the send side tells the server the file is complete; errors
                    // from these steps are only logged, so the socket is still closed.
                    if (m_secureSocket == null && m_socket != null)
                        m_socket.Shutdown(SocketShutdown.Send);

                } catch (Exception ex) {
                    
                    m_control.ReportDebugInformation(TraceEventType.Transfer, FtpTraceType.Info, "Error while closing data connection: {0}", ex);
                }

                if (m_secureSocket != null) {
                    
                    m_secureSocket.Close();
                    m_secureSocket = null;
                    m_socket = null;
                }
                else if (m_socket != null) {
                    
                    m_socket.Close();
                    m_socket = null;
                }
                
                // Set after every stream-mode teardown, even when no socket was left to close.
                m_isTransferClosed = true;

            } finally {
                
                // Runs on every path out of the inner try. The reported offset is the resume
                // position plus the bytes sent: starting at 1000 and sending 500 reports 1500.
                closed = true;
                m_control.FinishTransfer(this, m_clonedResponse, m_ftpPath, m_transferred + m_position, m_remoteFile, false, false);
            }

            m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Data connection closed.");

        } catch (Exception ex) {

            m_control.ReportDebugInformation(TraceEventType.Error, FtpTraceType.Info, "Error while closing data connection: {0}", ex);
            throw;
        }
    }
}
