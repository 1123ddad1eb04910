/*
 * Reads a file's bytes from an FTP data connection, either as a raw stream or as block-mode
 * records that each start with a 3-byte header. While reading, it polls the control connection now
 * and then for a reply that ends the transfer early. Read checks its arguments and logs failures,
 * while ReadCore does the socket work and keeps blockRemaining and endOfData across calls. Close
 * either aborts an unfinished transfer or shuts the connection down in order. Sockets, the stored
 * reply and the transfer counters live in FtpStreamBase fields, and results go back to the control
 * object through FinishTransfer or AbortTransfer.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using Quatezo.IO;
using Quatezo.Net;

class FtpDownloadStream : FtpStreamBase
{
    /// <summary>
    /// Set when the server signals end of data, either by an EOF block or by a zero-byte receive;
    /// after that ReadCore returns 0 without touching the socket, and Close takes the orderly path
    /// instead of aborting.
    /// </summary>
    bool endOfData;
    /// <summary>
    /// Makes Close run only once; it is set even when teardown throws.
    /// </summary>
    bool closed;
    /// <summary>
    /// Set when ReadCore fails while a data socket still exists, so Close reports the broken
    /// transfer with FinishTransfer instead of sending an abort.
    /// </summary>
    bool failed;
    /// <summary>
    /// Payload bytes still owed by the current block-mode block; at 0 the next read first consumes
    /// a new 3-byte header.
    /// </summary>
    int blockRemaining;
    /// <summary>
    /// Tick value of the last control-connection poll, so ReadCore polls on entry at most about
    /// every 5 seconds.
    /// </summary>
    int lastResponseCheck;

    public FtpDownloadStream(Quatezo.Net.Ftp ftp, FtpStreamBase parent, string filePath, long position, long length)
        : base(ftp, parent, filePath, position, length, null) {
    }

    public override bool CanRead {
        get {
            return true;
        }
    }

    /// <summary>
    /// If the stored reply is already outside group 1, any further reply counts as unexpected;
    /// otherwise the new reply is stored and only groups 1 and 2 are accepted. Either failure
    /// force-closes the stream and throws an FtpException built from the reply, while no reply
    /// changes nothing.
    /// </summary>
    void CheckServerResponse() {

	    FtpResponse response = m_control.PollResponse(true);

        if (response != null) {

            if (m_clonedResponse.Group != 1) {
                
                m_clonedResponse = response;
                ForceClose(ForceCloseReason.WriteModeUnexpectedReply);
                throw new FtpException(m_clonedResponse);
            }

            m_clonedResponse = response;
	        
            if (m_clonedResponse.Group != 1 && m_clonedResponse.Group != 2) {
                
                ForceClose(ForceCloseReason.WriteModeServerError);
                throw new FtpException(m_clonedResponse);
            }
	    }
    }

    /// <summary>
    /// Performs one read and returns the bytes received, or 0 at end of data: wait until the data
    /// socket is readable, in block mode read a header once the previous block is used up, then
    /// receive at most the rest of that block.
    /// </summary>
    internal int ReadCore(byte[] buffer, int offset, int count) {

        try {
			
	        if (m_socket == null)
		        throw new ObjectDisposedException("FtpStream");
            
            if (endOfData)
                return 0;

            BaseSocket socket = m_socket;

	        if (m_secureSocket != null)
		        socket = m_secureSocket;

            // Check if there is a new response from the server yet
            int now = m_control.UpdateLastActivity();

            // A negative result, from a wrapped or reset tick counter, also forces a check.
            // Example: last check at 1000 and now 7200 gives 6200 > 5000, so the control
            // connection is polled and lastResponseCheck becomes 7200.
            int elapsed = now - lastResponseCheck;

            if (elapsed < 0 || elapsed > 5000) {
                
                lastResponseCheck = now;
                CheckServerResponse();
            }
			
            while (true) {

                // Waits in one-second steps, since the timeout is in microseconds; each step
                // without data polls the control reply and calls m_control.CheckAbort, giving both
                // a chance to end the wait.
                if (socket.Poll(1000000, PollMode.Read))
                    break;

                CheckServerResponse();
                m_control.CheckAbort();
            }
			
	        if (m_transferMode == FtpTransferMode.Block) {
		        
                if (blockRemaining == 0) {

                    // Receive may return fewer bytes than asked for, so the loop keeps filling the
                    // unfilled tail of the header until all 3 bytes arrive; a return of 0 means
                    // the connection ended mid-header.
                    byte[] header = new byte[3];
                    int remaining = header.Length;
				
		            // Get descriptor code and byte count
		            do {
			            int received;

                        if (m_secureSocket != null)
			                received = m_secureSocket.Receive(header, header.Length - remaining, remaining, SocketFlags.None);
		                else
                            received = m_socket.Receive(header, header.Length - remaining, remaining, SocketFlags.None);

		                if (received == 0)
                            throw new FtpException(FtpMessages.UnsupportedBlockDescriptor, FtpExceptionStatus.InvalidResponse);

			            remaining -= received;

		            } while (remaining > 0);

		            int descriptor = header[0];
                    // The byte count is big-endian: header bytes 0, 1, 44 give 1 * 256 + 44 = 300
                    // payload bytes in this block.
                    blockRemaining = header[1] * 256 + header[2];
			
		            switch (descriptor) {
				
			            case 0: // Normal
				            break;

			            case 64: // EOF
				            // The call returns 0 without reading any payload the EOF header
				            // counted, and later calls return 0 through endOfData.
				            endOfData = true;
				            m_lastOpenTick = Environment.TickCount;
				            return 0;
						
			            default:
				            throw new FtpException(FtpMessages.UnsupportedBlockDescriptor, FtpExceptionStatus.InvalidResponse);
		            }
                }

                // Keeps the next header from being read as data: with 100 bytes left and a
                // 4096-byte request, at most 100 are received. A normal header with a count of 0
                // makes this request zero bytes.
                count = Math.Min(blockRemaining, count);
            }

            // Get the payload
	        if (m_secureSocket != null)
                count = m_secureSocket.Receive(buffer, offset, count, SocketFlags.None);
	        else
                count = m_socket.Receive(buffer, offset, count, SocketFlags.None);

            if (count > 0)
                m_control.ReportDebugInformation(TraceEventType.Transfer, FtpTraceType.Info, "Received {0} bytes of data.", count);
			
	        // Uses the count actually received, so a short read leaves the rest of the block for
	        // the next call.
	        if (m_transferMode == FtpTransferMode.Block)
                blockRemaining -= count;
            
	        m_transferred += count;
            
	        // A zero-byte receive is taken as end of data, as in stream mode, where the server
	        // closes the connection after the last byte.
	        if (count == 0) {
                m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "{0} bytes transferred.", m_transferred);
                endOfData = true;
            }
			
	        return count;
               
		} catch {
	
	        // Abort data connection
	        if (m_socket != null) {

                failed = true;
                m_socket.Close();
            }

	        throw;
        }
    }

    /// <summary>
    /// A zero count returns 0 at once, before any socket wait or control poll.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {

        if (buffer == null)
	        throw new ArgumentNullException("buffer");
        if (offset < 0)
	        throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
        if (count < 0)
	        throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
        if (buffer.Length - offset < count)
	        throw new ArgumentException(FtpMessages.InvalidOffset);
        if (count == 0)
            return 0;

		try {

            return ReadCore(buffer, offset, count);

		} catch (Exception ex) {

            m_control.ReportDebugInformation(TraceEventType.Error, FtpTraceType.Info, "Error while reading data: {0}", ex);
			throw;
		}
    }

    public override void Close() {

        if (closed)
            return;
        
        try {

            // The transfer is unfinished when no end of data was seen and the stored reply is
            // still in group 1. It is then aborted, or only finished if the data connection
            // already failed, and m_socket is set to null so later reads throw
            // ObjectDisposedException.
            if (endOfData != true && m_clonedResponse.Group == 1) {

                if (failed != true) {

                    m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Aborting downloading data connection.");

                    m_control.AbortTransfer(this, m_transferred);
                }
                else {

                    m_control.ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Data connection failed.");
                    m_control.FinishTransfer();
                }

                m_transferMode = FtpTransferMode.Stream;
                m_socket = null;

                closed = true;
                return;
            }

            try {

                if (m_transferMode == FtpTransferMode.Block) {

                    // This return is inside the try whose finally still runs, so FinishTransfer is
                    // called, but the data socket is neither shut down nor closed.
                    if (endOfData) {
                        closed = true;
                        return;
                    }
                    
                    // Reached in block mode only without end of data and after a reply outside
                    // group 1; the mode is reset to Stream and the socket is torn down below.
                    m_transferMode = FtpTransferMode.Stream;
                }

                try {

                    // Shutdown errors are only logged, so closing the socket below still happens.
                    if (m_secureSocket == null && m_socket != null)
                        m_socket.Shutdown(SocketShutdown.Both);

                } catch (Exception ex) {
                    
                    m_control.ReportDebugInformation(TraceEventType.Transfer, FtpTraceType.Info, "Error while closing data connection: {0}", ex);
                }
                
                if (m_secureSocket != null) {
                    
                    m_secureSocket.Close();
                    m_secureSocket = null;
                    m_socket = null;
                    
                    m_isTransferClosed = true;
                }
                else if (m_socket != null) {
                    
                    m_socket.Close();
                    m_socket = null;
                    
                    m_isTransferClosed = true;
                }

            } finally {

	            // Runs on every path out of the inner try, including the early block-mode return
	            // and failures.
	            closed = true;
                m_control.FinishTransfer(this, m_clonedResponse, m_ftpPath, 0L, m_remoteFile, false, true);
            }

        } catch (Exception ex) {

            m_control.ReportDebugInformation(TraceEventType.Error, FtpTraceType.Info, "Error while closing data connection: {0}", ex);
            throw;
        }
    }
}
